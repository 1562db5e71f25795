// Stand-in for the missing CY framework: what CY.Veri reads of the schema (columns, labels, roles).
namespace CY.Veri;

/// <summary>A column as information_schema gives it; its COMMENT is "Label|code=Label;code=Label|referenced table".</summary>
public sealed record Kolon(string Ad, string Tip, bool NullOlur, string? Varsayilan, bool Uretilmis, bool OtoArtan, int Basamak, string Yorum)
{
    public bool VarsayilanVar => Varsayilan is not null;
    public string Etiket => Yorum.Split('|')[0] is { Length: > 0 } e ? e : Ad;
    public bool Yazilir => !Uretilmis && !OtoArtan;
    public bool Zorunlu => !NullOlur && !VarsayilanVar && Yazilir;
    public bool MetinMi => Tip is "char" or "varchar" or "text" or "mediumtext" or "longtext" or "tinytext";

    /// <summary>The option labels, code → label.</summary>
    public IReadOnlyList<(string Kod, string Ad)> Secenekler =>
        Yorum.Split('|') is { Length: > 1 } p
            ? p[1].Split(';', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split('=', 2)).Select(x => (x[0], x.Length > 1 ? x[1] : x[0])).ToList()
            : [];

    /// <summary>The table a reference column points at, else empty.</summary>
    public string Referans => Yorum.Split('|') is { Length: > 2 } p ? p[2].Trim() : string.Empty;
}

/// <summary>
/// A table; its COMMENT is "Title|name column|read roles|write roles|documents|record actions"
/// (comma-separated; * = every role; an action is a page opened on the record, numbered from 0).
/// </summary>
public sealed record TabloBilgisi(string Ad, string Yorum, IReadOnlyList<Kolon> Kolonlar)
{
    private string Parca(int i) => Yorum.Split('|') is var p && p.Length > i ? p[i].Trim() : string.Empty;
    public string Baslik => Parca(0) is { Length: > 0 } b ? b : Ad;
    public string AdAlani => Parca(1);
    private string[] Liste(int i) => Parca(i).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    public IReadOnlyList<string> OkuRolleri => Liste(2);
    public IReadOnlyList<string> YazRolleri => Liste(3);
    public IReadOnlyList<string> Belgeler => Liste(4);
    public IReadOnlyList<string> Islemler => Liste(5);
    public Kolon? Kolon(string ad) => Kolonlar.FirstOrDefault(k => k.Ad == ad);
}

/// <summary>Reads the tables of the current database once, in creation order of the schema file.</summary>
public class Sema(Veritabani db)
{
    private Dictionary<string, TabloBilgisi>? _tablolar;

    public IReadOnlyDictionary<string, TabloBilgisi> Tablolar => _tablolar ??= Oku();

    public TabloBilgisi Tablo(string ad) => Tablolar.TryGetValue(ad, out var t) ? t : throw new Hata("Tablo bulunamadı: " + ad);

    private Dictionary<string, TabloBilgisi> Oku()
    {
        var kolonlar = db.Satirlar(
            "SELECT `TABLE_NAME` AS t, `COLUMN_NAME` AS c, `DATA_TYPE` AS tip, `IS_NULLABLE` AS n, `COLUMN_DEFAULT` AS d, `EXTRA` AS e, `NUMERIC_SCALE` AS b, `COLUMN_COMMENT` AS y " +
            "FROM information_schema.`COLUMNS` WHERE `TABLE_SCHEMA` = DATABASE() ORDER BY `TABLE_NAME`, `ORDINAL_POSITION`");
        var tablolar = db.Satirlar("SELECT `TABLE_NAME` AS t, `TABLE_COMMENT` AS y FROM information_schema.`TABLES` WHERE `TABLE_SCHEMA` = DATABASE() ORDER BY `CREATE_TIME`, `TABLE_NAME`");
        return tablolar.ToDictionary(t => t.Metin("t"), t => new TabloBilgisi(t.Metin("t"), t.Metin("y"),
            kolonlar.Where(k => k.Metin("t") == t.Metin("t")).Select(k => new Kolon(
                k.Metin("c"), k.Metin("tip").ToLowerInvariant(), k.Metin("n") == "YES",
                k["d"] is not null && k.Metin("d") != "NULL" ? k.Metin("d") : null, k.Metin("e").Contains("GENERATED", StringComparison.OrdinalIgnoreCase),
                k.Metin("e").Contains("auto_increment", StringComparison.OrdinalIgnoreCase), (int)k.Tam("b"), k.Metin("y"))).ToList()));
    }
}
