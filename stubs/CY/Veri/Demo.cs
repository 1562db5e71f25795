// Stand-in for the missing CY framework: seeded random demo values of CY.Veri.
namespace CY.Veri;

/// <summary>Seeded random values: the same seed gives the same demo data.</summary>
public static class Demo
{
    private static Random _rnd = new(1);

    public static void Tohum(int tohum) => _rnd = new Random(tohum);
    public static long Sayi(long min, long maks) => _rnd.NextInt64(min, maks + 1);
    public static bool Olasilik(int yuzde) => _rnd.Next(100) < yuzde;
    public static T Sec<T>(IReadOnlyList<T> liste) => liste[_rnd.Next(liste.Count)];
    public static string Telefon() => "05" + Sayi(30, 55) + Rakamlar(7);

    public static string Tckn()
    {
        var h = new int[11];
        h[0] = _rnd.Next(1, 10);
        for (var i = 1; i < 9; i++) h[i] = _rnd.Next(10);
        h[9] = (((h[0] + h[2] + h[4] + h[6] + h[8]) * 7 - (h[1] + h[3] + h[5] + h[7])) % 10 + 10) % 10;
        h[10] = h.Take(10).Sum() % 10;
        return string.Concat(h);
    }

    public static string Vkn() => _rnd.Next(1, 10) + Rakamlar(9);

    /// <summary>A Turkish IBAN with valid ISO 7064 check digits.</summary>
    public static string Iban()
    {
        var bban = "0" + Rakamlar(4) + "0" + Rakamlar(16);
        var kalan = System.Numerics.BigInteger.Parse(bban + "2927" + "00") % 97;
        return "TR" + (98 - (int)kalan).ToString("00") + bban;
    }

    private static string Rakamlar(int adet) => string.Concat(Enumerable.Range(0, adet).Select(_ => _rnd.Next(10)));
}
