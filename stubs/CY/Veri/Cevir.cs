// Stand-in for the missing CY framework: value conversions of CY.Veri.
using System.Collections;
using System.Globalization;

namespace CY.Veri;

/// <summary>Converts stored and typed values; dates as yyyy-MM-dd text, numbers invariant.</summary>
public static class Cevir
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private static readonly string[] TarihBicimleri = ["yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd"];

    public static string Metin(object? x) => x switch
    {
        null => string.Empty,
        string s => s,
        bool b => b ? "1" : "0",
        DateTime d => d.TimeOfDay == TimeSpan.Zero ? d.ToString("yyyy-MM-dd", Inv) : d.ToString("yyyy-MM-dd HH:mm:ss", Inv),
        IFormattable f => f.ToString(null, Inv),
        _ => x.ToString() ?? string.Empty,
    };

    public static decimal Ondalik(object? x)
    {
        switch (x)
        {
            case null: return 0m;
            case decimal d: return d;
            case bool b: return b ? 1m : 0m;
            case double or float: return (decimal)Convert.ToDouble(x, Inv);
            case IConvertible when x is not string: return Convert.ToDecimal(x, Inv);
        }
        var s = Metin(x).Trim();
        if (decimal.TryParse(s, NumberStyles.Number, Inv, out var v)) return v;
        return decimal.TryParse(s, NumberStyles.Number, Bicim.Kultur, out v) ? v : 0m;
    }

    public static long Tam(object? x) => x switch
    {
        null => 0,
        long l => l,
        int or short or sbyte or byte or uint or ushort => Convert.ToInt64(x, Inv),
        _ => (long)decimal.Truncate(Ondalik(x)),
    };

    public static DateTime? Tarih(object? x)
    {
        if (x is DateTime d) return d;
        var s = Metin(x).Trim();
        if (s.Length == 0) return null;
        return DateTime.TryParseExact(s, TarihBicimleri, Inv, DateTimeStyles.None, out var t) ? t : null;
    }

    public static bool SayisalMi(string? s) => decimal.TryParse((s ?? string.Empty).Trim(), NumberStyles.Number, Inv, out _);

    /// <summary>Null, blank text, numeric 0, "0", false and an empty list are empty.</summary>
    public static bool Bos(this object? x) => x switch
    {
        null => true,
        string s => string.IsNullOrWhiteSpace(s) || s.Trim() == "0",
        bool b => !b,
        ICollection c => c.Count == 0,
        IConvertible when x is not DateTime => Ondalik(x) == 0m,
        _ => false,
    };

    /// <summary>Only null or "" (a 0 is a value).</summary>
    public static bool NullVeyaBos(this object? x) => x is null || x is string { Length: 0 };
}
