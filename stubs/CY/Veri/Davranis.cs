// Stand-in for the missing CY framework: what a sector registers (CY.Veri.Davranis) and page context.
using CY.Belge;

namespace CY.Veri;

/// <summary>Holds every registration of the sector, in order, for the data layer and the host.</summary>
public class Davranis
{
    public List<(string Tablo, string Alan, Func<Kayit, Uygulama, object?> Hesap)> Sanallar { get; } = [];
    public List<(string Tablo, Func<Kayit, Kayit?, Uygulama, IReadOnlyList<Kayit>?, Kayit> Kanca)> KaydetOnceler { get; } = [];
    public List<(string Tablo, Action<Kayit, Kayit?, Uygulama, IReadOnlyList<Kayit>?> Kanca)> KaydetSonralar { get; } = [];
    public List<(string Tablo, Action<Kayit, Uygulama> Kanca)> SilOnceler { get; } = [];
    public List<(string Tablo, Action<Kayit, Uygulama> Kanca)> SilSonralar { get; } = [];
    public List<(string Tablo, Action<Kayit, Uygulama, long?> Kanca)> FormOnceler { get; } = [];
    public List<(string Tablo, Func<Uygulama, Kosul?> Kosul)> ListeKosullari { get; } = [];
    public List<(string Tablo, Func<Kayit, Uygulama, string?> Renk)> SatirRenkleri { get; } = [];
    public List<(string Tablo, Func<Kayit, Uygulama, object> Ciz)> DetayEkleri { get; } = [];
    public List<(string Tablo, int Islem, Func<Kayit, Uygulama, bool> Kosul)> IslemKosullari { get; } = [];
    public List<(int Sira, Func<Uygulama, object> Ciz)> Panolar { get; } = [];
    public List<(string Ad, Func<Uygulama, SayfaBaglami, object> Ciz)> Raporlar { get; } = [];
    public List<(string Ad, Func<Uygulama, SayfaBaglami, object> Ciz)> Sayfalar { get; } = [];
    public List<(string Ad, Action<BelgeYazici, Kayit, Uygulama> Yaz)> Belgeler { get; } = [];
    public List<Action<Uygulama>> DemoYukleyiciler { get; } = [];
    public List<(string Ad, Action<Uygulama> Calistir)> Testler { get; } = [];

    public void Sanal(string tablo, string alan, Func<Kayit, Uygulama, object?> hesap) => Sanallar.Add((tablo, alan, hesap));
    public void KaydetOnce(string tablo, Func<Kayit, Kayit?, Uygulama, IReadOnlyList<Kayit>?, Kayit> kanca) => KaydetOnceler.Add((tablo, kanca));
    public void KaydetSonra(string tablo, Action<Kayit, Kayit?, Uygulama, IReadOnlyList<Kayit>?> kanca) => KaydetSonralar.Add((tablo, kanca));
    public void SilOnce(string tablo, Action<Kayit, Uygulama> kanca) => SilOnceler.Add((tablo, kanca));
    public void SilSonra(string tablo, Action<Kayit, Uygulama> kanca) => SilSonralar.Add((tablo, kanca));
    public void FormOnce(string tablo, Action<Kayit, Uygulama, long?> kanca) => FormOnceler.Add((tablo, kanca));
    public void ListeKosul(string tablo, Func<Uygulama, Kosul?> kosul) => ListeKosullari.Add((tablo, kosul));
    public void SatirRengi(string tablo, Func<Kayit, Uygulama, string?> renk) => SatirRenkleri.Add((tablo, renk));
    public void DetayEk(string tablo, Func<Kayit, Uygulama, object> ciz) => DetayEkleri.Add((tablo, ciz));
    public void IslemKosulu(string tablo, int islem, Func<Kayit, Uygulama, bool> kosul) => IslemKosullari.Add((tablo, islem, kosul));
    public void PanoOzel(int sira, Func<Uygulama, object> ciz) => Panolar.Add((sira, ciz));
    public void Rapor(string ad, Func<Uygulama, SayfaBaglami, object> ciz) => Raporlar.Add((ad, ciz));
    public void Sayfa(string ad, Func<Uygulama, SayfaBaglami, object> ciz) => Sayfalar.Add((ad, ciz));
    public void Demo(Action<Uygulama> yukle) => DemoYukleyiciler.Add(yukle);
    public void Test(string ad, Action<Uygulama> calistir) => Testler.Add((ad, calistir));

    /// <summary>A printed document; the tables that offer it are named with the schema.</summary>
    public void BelgeYaz(string ad, Action<BelgeYazici, Kayit, Uygulama> yaz) => Belgeler.Add((ad, yaz));
}

/// <summary>What a page or report is opened with: its parameters, and the record when opened as a record action.</summary>
public class SayfaBaglami
{
    public Dictionary<string, string?> Parametreler { get; } = new(StringComparer.Ordinal);
    public string? Varlik { get; set; }
    public long? Id { get; set; }
    /// <summary>Set by the host: redraws the page with the current parameters.</summary>
    public Action? Yenileyici { get; set; }

    /// <summary>A context from an anonymous object's properties.</summary>
    public static SayfaBaglami Olustur(object? parametreler)
    {
        var b = new SayfaBaglami();
        foreach (var p in parametreler?.GetType().GetProperties() ?? [])
            b.Parametreler[p.Name] = p.GetValue(parametreler) is { } v ? Cevir.Metin(v) : null;
        return b;
    }

    public object? Al(string anahtar, object? varsayilan = null) =>
        Parametreler.TryGetValue(anahtar, out var v) && v is not null ? v : varsayilan;

    public SayfaBaglami Parametre(string anahtar, object? deger)
    {
        Parametreler[anahtar] = deger is null ? null : Cevir.Metin(deger);
        return this;
    }

    public void Yenile() => Yenileyici?.Invoke();
}
