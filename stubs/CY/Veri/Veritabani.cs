// Stand-in for the missing CY framework: the database access of CY.Veri (app.Db), on MariaDB.
using System.Globalization;
using MySqlConnector;

namespace CY.Veri;

/// <summary>Queries with positional ? parameters; nested transactions join the outer one (as savepoints).</summary>
public class Veritabani(string baglanti) : IDisposable
{
    private MySqlConnection? _baglanti;
    private MySqlTransaction? _islem;
    private int _derinlik;

    private MySqlConnection Baglanti()
    {
        if (_baglanti is null)
        {
            _baglanti = new MySqlConnection(baglanti);
            _baglanti.Open();
        }
        return _baglanti;
    }

    private MySqlCommand Komut(string sql, object?[] p)
    {
        var k = new MySqlCommand(sql, Baglanti(), _islem);
        foreach (var d in p) k.Parameters.Add(new MySqlParameter { Value = d ?? DBNull.Value });
        return k;
    }

    /// <summary>DATE → yyyy-MM-dd, DATETIME → yyyy-MM-dd HH:mm:ss, integers → long, reals → decimal.</summary>
    private static object? Oku(MySqlDataReader r, int i)
    {
        if (r.IsDBNull(i)) return null;
        var tip = r.GetDataTypeName(i).ToUpperInvariant();
        if (tip == "DATE") return r.GetDateTime(i).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        if (tip is "DATETIME" or "TIMESTAMP") return r.GetDateTime(i).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        return r.GetValue(i) switch
        {
            decimal d => d,
            double or float => Convert.ToDecimal(r.GetValue(i), CultureInfo.InvariantCulture),
            bool b => b ? 1L : 0L,
            sbyte or byte or short or ushort or int or uint or long or ulong => Convert.ToInt64(r.GetValue(i), CultureInfo.InvariantCulture),
            var v => v,
        };
    }

    public void Sorgu(string sql, params object?[] p)
    {
        using var k = Komut(sql, p);
        k.ExecuteNonQuery();
    }

    /// <summary>Runs an INSERT and returns the new id.</summary>
    public long Ekle(string sql, params object?[] p)
    {
        using var k = Komut(sql, p);
        k.ExecuteNonQuery();
        return k.LastInsertedId;
    }

    public List<Kayit> Satirlar(string sql, params object?[] p)
    {
        using var k = Komut(sql, p);
        using var r = k.ExecuteReader();
        var liste = new List<Kayit>();
        while (r.Read())
        {
            var s = new Kayit();
            for (var i = 0; i < r.FieldCount; i++) s[r.GetName(i)] = Oku(r, i);
            liste.Add(s);
        }
        return liste;
    }

    public Kayit? Satir(string sql, params object?[] p) => Satirlar(sql, p).FirstOrDefault();

    private object? Deger(string sql, object?[] p)
    {
        var s = Satir(sql, p);
        return s is null ? null : s.First().Value;
    }

    public long DegerTam(string sql, params object?[] p) => Cevir.Tam(Deger(sql, p));
    public decimal DegerOndalik(string sql, params object?[] p) => Cevir.Ondalik(Deger(sql, p));
    public string? DegerMetin(string sql, params object?[] p) => Deger(sql, p) is { } v ? Cevir.Metin(v) : null;
    public List<long> KolonTam(string sql, params object?[] p) => Satirlar(sql, p).Select(s => Cevir.Tam(s.First().Value)).ToList();

    /// <summary>A plain UPDATE of the given columns, without hooks.</summary>
    public void Guncelle(string tablo, Kayit veri, long id)
    {
        var alanlar = veri.ToList();
        if (alanlar.Count == 0) return;
        Sorgu("UPDATE " + Ad(tablo) + " SET " + string.Join(", ", alanlar.Select(a => Ad(a.Key) + " = ?")) + " WHERE `id` = ?",
            [.. alanlar.Select(a => a.Value), id]);
    }

    /// <summary>One transaction; a nested call joins the outer one and undoes only its own part on error.</summary>
    public void Islem(Action eylem)
    {
        var nokta = "sp" + _derinlik;
        if (_derinlik == 0) _islem = Baglanti().BeginTransaction();
        else Sorgu("SAVEPOINT " + nokta);
        _derinlik++;
        try
        {
            eylem();
            _derinlik--;
            if (_derinlik == 0) { _islem!.Commit(); _islem = null; }
            else Sorgu("RELEASE SAVEPOINT " + nokta);
        }
        catch
        {
            _derinlik--;
            if (_derinlik == 0) { _islem!.Rollback(); _islem = null; }
            else Sorgu("ROLLBACK TO SAVEPOINT " + nokta);
            throw;
        }
    }

    /// <summary>A quoted identifier; only letters, digits and underscores are taken.</summary>
    public static string Ad(string ad) =>
        System.Text.RegularExpressions.Regex.IsMatch(ad, "^[A-Za-z0-9_]+$") ? "`" + ad + "`" : throw new Hata("Geçersiz alan adı: " + ad);

    public void Dispose() => _baglanti?.Dispose();
}
