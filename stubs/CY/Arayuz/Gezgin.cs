// Stand-in for the missing CY framework: navigation, notices, messages and exports of CY.Arayuz.
using System.Diagnostics;
using System.IO;
using ClosedXML.Excel;
using CY.Belge;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Moves the window between records, lists, pages and reports; prints a record's document.</summary>
public static class Gezgin
{
    public static void Ac(string tablo, long id) => Pencere.Acik?.KayitAc(tablo, id);
    public static void Liste(string tablo, object? parametreler = null) => Pencere.Acik?.ListeAc(tablo, parametreler);
    public static void Sayfa(string ad, object? parametreler = null) => Pencere.Acik?.SayfaAc(ad, false, SayfaBaglami.Olustur(parametreler));
    public static void Rapor(string ad, object? parametreler) => Pencere.Acik?.SayfaAc(ad, true, SayfaBaglami.Olustur(parametreler));

    /// <summary>Opens the form of a new record, prefilled; the new id, or null when cancelled.</summary>
    public static long? YeniKayit(string tablo, object? parametreler = null) => Pencere.Acik?.FormAc(tablo, null, parametreler);

    /// <summary>Runs the registered document function on the record and writes the file.</summary>
    public static string Yazdir(string tablo, long id, string belge)
    {
        var app = Baslat.Uygulama ?? throw new Hata("Uygulama başlatılmadı.");
        var yaz = app.Davranis.Belgeler.FirstOrDefault(b => b.Ad == belge).Yaz ?? throw new Hata("Belge bulunamadı: " + belge);
        var kayit = app.Bul(tablo, id) ?? throw new Hata("Kayıt bulunamadı.");
        var baslik = Pencere.Baslikla(belge);
        var ad = app.GorunumAdi(tablo, id);
        var yazici = BelgeServisi.Yazici(app, baslik, ad);
        yaz(yazici, kayit, app);
        return DisaAktar.Pdf(app, yazici, baslik + " - " + ad);
    }
}

/// <summary>Tells the open views that a table's records changed.</summary>
public static class KayitIslemleri
{
    public static event Action<string, long?>? Duyuruldu;
    public static void Duyur(string tablo, long? id = null) => Duyuruldu?.Invoke(tablo, id);
}

/// <summary>Questions and links.</summary>
public static class Ileti
{
    /// <summary>Opens the link with the system's handler.</summary>
    public static void Baglanti(string? adres)
    {
        if (!string.IsNullOrWhiteSpace(adres)) Process.Start(new ProcessStartInfo(adres) { UseShellExecute = true });
    }

    /// <summary>A yes/no question with the given button texts; without a window the answer is no.</summary>
    public static bool Sor(string mesaj, string baslik, string evet, string hayir) => Pencere.Acik?.Sor(mesaj, baslik, evet, hayir) ?? false;
}

/// <summary>Writes documents (printable HTML) and tables (.xlsx) to the export folder; opens them in the window.</summary>
public static class DisaAktar
{
    /// <summary>The folder: the CY_CIKTI setting, else the user's documents.</summary>
    public static string Klasor()
    {
        var k = Environment.GetEnvironmentVariable("CY_CIKTI") is { Length: > 0 } ayar ? ayar
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) is { Length: > 0 } b ? b : Path.GetTempPath(),
                Baslat.Sektor?.Marka.AsciiAd ?? "CY");
        Directory.CreateDirectory(k);
        return k;
    }

    private static string Dosya(string ad, string uzanti) =>
        Path.Combine(Klasor(), string.Concat(ad.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == ':' ? '_' : c)) + uzanti);

    private static string Yazildi(string yol)
    {
        if (Pencere.Acik is not null) Ileti.Baglanti(yol);
        return yol;
    }

    public static string Pdf(Uygulama app, BelgeYazici belge, string dosyaAdi)
    {
        var yol = Dosya(dosyaAdi, ".html");
        File.WriteAllText(yol, belge.Html());
        return Yazildi(yol);
    }

    public static string Tablo(Uygulama app, string dosyaAdi, string baslik, IEnumerable<string> basliklar, IEnumerable<IReadOnlyList<object?>> satirlar)
    {
        using var kitap = new XLWorkbook();
        var sayfa = kitap.Worksheets.Add(new string(baslik.Where(c => !"[]:*?/\\".Contains(c)).Take(31).ToArray()) is { Length: > 0 } s ? s : "Sayfa1");
        var sutun = 1;
        foreach (var b in basliklar) sayfa.Cell(1, sutun++).Value = b;
        sayfa.Row(1).Style.Font.Bold = true;
        var satir = 2;
        foreach (var r in satirlar)
        {
            for (var i = 0; i < r.Count; i++)
                sayfa.Cell(satir, i + 1).Value = r[i] switch
                {
                    null => Blank.Value,
                    decimal or long or int or double => XLCellValue.FromObject(r[i]),
                    var v => Cevir.Metin(v),
                };
            satir++;
        }
        sayfa.Columns().AdjustToContents();
        var yol = Dosya(dosyaAdi, ".xlsx");
        kitap.SaveAs(yol);
        return Yazildi(yol);
    }
}
