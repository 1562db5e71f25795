// Stand-in for the missing CY framework: Turkish formats, dates and checks of CY.Veri.
using System.Globalization;
using System.Text.RegularExpressions;

namespace CY.Veri;

/// <summary>The clock.</summary>
public static class Saat
{
    public static DateTime Bugun => DateTime.Today;
    public static DateTime Simdi => DateTime.Now;
}

/// <summary>The display culture.</summary>
public static class Bicim
{
    public static CultureInfo Kultur { get; } = CultureInfo.GetCultureInfo("tr-TR");
}

/// <summary>Turkish formats: dates dd.MM.yyyy, money "1.234,56 €", Turkish case, TCKN.</summary>
public static class Tr
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private static readonly string[] Gunler = ["Pazartesi", "Salı", "Çarşamba", "Perşembe", "Cuma", "Cumartesi", "Pazar"];

    public static string Bugun() => Saat.Bugun.ToString("yyyy-MM-dd", Inv);
    public static string Simdi() => Saat.Simdi.ToString("yyyy-MM-dd HH:mm:ss", Inv);

    /// <summary>Adds day/week/month/year/hour/minute; a date stays a date, a date-time a date-time.</summary>
    public static string? TarihEkle(object? tarih, int miktar, string birim = "day")
    {
        var t = Cevir.Tarih(tarih);
        if (t is null) return null;
        var d = birim switch
        {
            "week" => t.Value.AddDays(7 * miktar),
            "month" => t.Value.AddMonths(miktar),
            "year" => t.Value.AddYears(miktar),
            "hour" => t.Value.AddHours(miktar),
            "minute" => t.Value.AddMinutes(miktar),
            _ => t.Value.AddDays(miktar),
        };
        var saatli = Cevir.Metin(tarih).Trim().Length > 10 || birim is "hour" or "minute";
        return d.ToString(saatli ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd", Inv);
    }

    public static DateTime? TarihCoz(string? s) => Cevir.Tarih(s);
    public static int IsoGun(DateTime d) => d.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)d.DayOfWeek;
    public static string GunAdi(int isoGun) => isoGun is >= 1 and <= 7 ? Gunler[isoGun - 1] : string.Empty;

    public static int GunFarki(object? bas, object? bit)
    {
        var b = Cevir.Tarih(bas);
        var e = Cevir.Tarih(bit);
        return b is null || e is null ? 0 : (e.Value.Date - b.Value.Date).Days;
    }

    public static string AyBasi(object? tarih) => ((Cevir.Tarih(tarih) ?? Saat.Bugun) is var t ? new DateTime(t.Year, t.Month, 1) : default).ToString("yyyy-MM-dd", Inv);

    public static string TarihBicim(object? tarih) => Cevir.Tarih(tarih)?.ToString("dd.MM.yyyy", Inv) ?? Cevir.Metin(tarih);
    public static string TarihSaatBicim(object? tarih) => Cevir.Tarih(tarih)?.ToString("dd.MM.yyyy HH:mm", Inv) ?? Cevir.Metin(tarih);
    public static string TarihUzun(string tarih) => Cevir.Tarih(tarih)?.ToString("d MMMM yyyy dddd", Bicim.Kultur) ?? tarih;

    public static string ParaBicim(object? tutar, string? simge = null) =>
        Cevir.Ondalik(tutar).ToString("N2", Bicim.Kultur) + " " + (simge ?? "₺");

    /// <summary>A number with at most the given decimals, trailing zeros dropped.</summary>
    public static string SayiKisa(object? sayi, int basamak) =>
        Math.Round(Cevir.Ondalik(sayi), basamak, MidpointRounding.AwayFromZero).ToString("#,0." + new string('#', Math.Max(0, basamak)), Bicim.Kultur);

    public static string SayiBicim(decimal sayi) => sayi.ToString("N2", Bicim.Kultur);
    public static string Kisalt(string metin, int uzunluk) => metin.Length <= uzunluk ? metin : metin[..Math.Max(0, uzunluk - 1)] + "…";
    public static string TrKucuk(string s) => s.ToLower(Bicim.Kultur);
    public static string TrBuyuk(string s) => s.ToUpper(Bicim.Kultur);
    public static int KarakterSayisi(string s) => new StringInfo(s).LengthInTextElements;

    public static string? AltMetin(string s, int bas, int? uzunluk = null)
    {
        var si = new StringInfo(s);
        if (bas < 0 || bas > si.LengthInTextElements) return null;
        var n = Math.Min(uzunluk ?? int.MaxValue, si.LengthInTextElements - bas);
        return si.SubstringByTextElements(bas, Math.Max(0, n));
    }

    /// <summary>0532 123 45 67 for Turkish numbers; others as digits with a leading +.</summary>
    public static string TelefonBicim(string tel)
    {
        var n = TelefonUluslararasi(tel);
        if (n.Length == 12 && n.StartsWith("90", StringComparison.Ordinal))
            return "0" + n[2..5] + " " + n[5..8] + " " + n[8..10] + " " + n[10..];
        return n.Length == 0 ? tel : "+" + n;
    }

    /// <summary>Digits with the country code (90 for a Turkish number), no plus; empty when there are none.</summary>
    public static string TelefonUluslararasi(string tel)
    {
        var t = (tel ?? string.Empty).Trim();
        var n = Regex.Replace(t, @"\D", string.Empty);
        if (n.Length == 0) return string.Empty;
        if (t.StartsWith('+')) return n;
        if (n.StartsWith("00", StringComparison.Ordinal)) return n[2..];
        if (n.Length == 11 && n[0] == '0') return "90" + n[1..];
        if (n.Length == 10 && n[0] == '5') return "90" + n;
        return n;
    }

    /// <summary>Turkish identity number checksum; an empty number passes only when bosGecerli.</summary>
    public static bool TcknGecerli(string tckn, bool bosGecerli)
    {
        tckn = (tckn ?? string.Empty).Trim();
        if (tckn.Length == 0) return bosGecerli;
        if (!Regex.IsMatch(tckn, @"^[1-9]\d{10}$")) return false;
        var h = tckn.Select(c => c - '0').ToArray();
        var tek = h[0] + h[2] + h[4] + h[6] + h[8];
        var cift = h[1] + h[3] + h[5] + h[7];
        return ((tek * 7 - cift) % 10 + 10) % 10 == h[9] && h.Take(10).Sum() % 10 == h[10];
    }
}
