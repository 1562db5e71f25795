// Stand-in for the missing CY framework: the program window of CY.Arayuz (plain WPF; Windows only).
using CY.Veri;

namespace CY.Arayuz;

/// <summary>The main window: first run, login, navigation, lists, records, forms, pages and reports.</summary>
public class Pencere
{
    /// <summary>The open window, when the program runs with one.</summary>
    public static Pencere? Acik { get; private set; }

    public static int Ac(ArayuzSektoru sektor, Uygulama app)
    {
        Console.Error.WriteLine("Pencere yalnız Windows'ta açılır; komutlar: test, demo.");
        return 2;
    }

    public static int Ekran(ArayuzSektoru sektor, Uygulama app, string klasor)
    {
        Console.Error.WriteLine("Ekran görüntüleri yalnız Windows'ta alınır.");
        return 2;
    }

    public void KayitAc(string tablo, long id) { }
    public void ListeAc(string tablo, object? parametreler) { }
    public void SayfaAc(string ad, bool rapor, SayfaBaglami b) { }
    public long? FormAc(string tablo, long? id, object? parametreler) => null;
    public bool Sor(string mesaj, string baslik, string evet, string hayir) => false;
}
