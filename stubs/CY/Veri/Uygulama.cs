// Stand-in for the missing CY framework: the application object of CY.Veri (records, hooks, settings, users).
using System.Collections;
using System.Security.Cryptography;

namespace CY.Veri;

/// <summary>One running program: the database, the sector's registrations and the signed-in user.</summary>
public class Uygulama
{
    public Uygulama(Davranis davranis, string baglanti)
    {
        Davranis = davranis;
        Db = new Veritabani(baglanti);
        Sema = new Sema(Db);
        Kimlik = new Kimlik(this);
        Motor = new Motor(this);
    }

    public Davranis Davranis { get; }
    public Veritabani Db { get; }
    public Sema Sema { get; }
    public Kimlik Kimlik { get; }
    public Motor Motor { get; }
    /// <summary>Set by the host: shows a notice (tur: basari / uyari / hata / bilgi).</summary>
    public Action<string, string>? Bildirici { get; set; }

    public void Bildir(string tur, string mesaj) => Bildirici?.Invoke(tur, mesaj);

    /// <summary>Throws when a test's check fails.</summary>
    public void Dogrula(bool kosul, string mesaj)
    {
        if (!kosul) throw new InvalidOperationException(mesaj);
    }

    // ---------- Reading ----------

    public Kayit? Bul(string tablo, long id) => Listele(tablo, new Kosul { ["id"] = id }, null, 1).FirstOrDefault();

    public List<Kayit> Listele(string tablo, Kosul? kosul = null, string? orderBy = null, int limit = 0)
    {
        var (where, p) = Where(kosul);
        var sql = "SELECT * FROM " + Veritabani.Ad(tablo) + where + " ORDER BY " + (string.IsNullOrWhiteSpace(orderBy) ? "`id`" : orderBy)
                  + (limit > 0 ? " LIMIT " + limit : string.Empty);
        var satirlar = Db.Satirlar(sql, p);
        foreach (var s in satirlar) Sanallar(tablo, s);
        return satirlar;
    }

    public int Say(string tablo, Kosul? kosul)
    {
        var (where, p) = Where(kosul);
        return (int)Db.DegerTam("SELECT COUNT(*) FROM " + Veritabani.Ad(tablo) + where, p);
    }

    public decimal Topla(string tablo, string alan, Kosul? kosul)
    {
        var (where, p) = Where(kosul);
        return Db.DegerOndalik("SELECT COALESCE(SUM(" + Veritabani.Ad(alan) + "),0) FROM " + Veritabani.Ad(tablo) + where, p);
    }

    /// <summary>Computes the table's virtual columns in registration order.</summary>
    public void Sanallar(string tablo, Kayit k)
    {
        foreach (var (t, alan, hesap) in Davranis.Sanallar)
            if (t == tablo) k[alan] = hesap(k, this);
    }

    private static readonly string[] Islecler = ["=", "!=", "<", "<=", ">", ">=", "not in"];

    /// <summary>WHERE from a condition: a list means IN / NOT IN (empty: nothing / everything), null means IS NULL.</summary>
    public static (string Sql, object?[] P) Where(Kosul? kosul)
    {
        var parcalar = new List<string>();
        var p = new List<object?>();
        foreach (var (anahtar, deger) in kosul ?? [])
        {
            var bol = anahtar.Trim().Split(' ', 2);
            var alan = Veritabani.Ad(bol[0]);
            var op = bol.Length > 1 ? bol[1].Trim().ToLowerInvariant() : "=";
            if (!Islecler.Contains(op)) throw new Hata("Geçersiz koşul: " + anahtar);
            var degil = op is "not in" or "!=";
            if (deger is IEnumerable e and not string)
            {
                var liste = e.Cast<object?>().ToList();
                parcalar.Add(liste.Count == 0 ? (degil ? "1=1" : "1=0")
                    : alan + (degil ? " NOT IN (" : " IN (") + string.Join(",", liste.Select(_ => "?")) + ")");
                p.AddRange(liste);
            }
            else if (deger is null) parcalar.Add(alan + (degil ? " IS NOT NULL" : " IS NULL"));
            else
            {
                parcalar.Add(alan + " " + (op == "not in" ? "<>" : op) + " ?");
                p.Add(deger);
            }
        }
        return (parcalar.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", parcalar), p.ToArray());
    }

    // ---------- Writing ----------

    /// <summary>
    /// Saves a record: merges it over the stored row, runs KaydetOnce hooks, checks required fields,
    /// writes the table's own columns and the line items, then runs KaydetSonra hooks with the re-read row.
    /// </summary>
    public long Kaydet(string tablo, Kayit veri, long? id = null, IEnumerable<Kayit>? kalemler = null, KaydetSecenek? secenek = null)
    {
        var tb = Sema.Tablo(tablo);
        var kalemListe = kalemler?.ToList();
        long sonuc = 0;
        Db.Islem(() =>
        {
            var eski = id is > 0 ? Bul(tablo, id.Value) ?? throw new Hata("Kayıt bulunamadı.") : null;
            var k = new Kayit();
            foreach (var (a, v) in eski ?? []) k[a] = v;
            foreach (var (a, v) in veri) k[a] = v;
            foreach (var (t, kanca) in Davranis.KaydetOnceler)
                if (t == tablo) k = kanca(k, eski, this, kalemListe);

            var hatalar = tb.Kolonlar.Where(c => c.Zorunlu && Bos(k[c.Ad]))
                .ToDictionary(c => c.Ad, c => c.Etiket + " zorunlu.");
            if (hatalar.Count > 0) throw new DogrulamaHatasi(hatalar);

            var yazilacak = new Kayit();
            foreach (var c in tb.Kolonlar.Where(c => c.Yazilir && k.ContainsKey(c.Ad)))
            {
                var v = Deger(c, k[c.Ad]);
                if (eski is null ? v is not null : veri.ContainsKey(c.Ad) || Cevir.Metin(v) != Cevir.Metin(eski[c.Ad]))
                    yazilacak[c.Ad] = v;
            }
            if (eski is null)
                sonuc = Db.Ekle("INSERT INTO " + Veritabani.Ad(tablo) + " (" + string.Join(", ", yazilacak.Select(a => Veritabani.Ad(a.Key))) + ") VALUES ("
                                + string.Join(", ", yazilacak.Select(_ => "?")) + ")", yazilacak.Select(a => a.Value).ToArray());
            else
            {
                sonuc = eski.Id;
                Db.Guncelle(tablo, yazilacak, sonuc);
            }
            if (kalemListe is not null) KalemleriYaz(tablo, sonuc, kalemListe);

            var yeni = Bul(tablo, sonuc)!;
            foreach (var (t, kanca) in Davranis.KaydetSonralar)
                if (t == tablo) kanca(yeni, eski, this, kalemListe);
        });
        if (secenek?.Sessiz != true) Bildir("basari", "Kaydedildi.");
        return sonuc;
    }

    private static bool Bos(object? v) => v is null || v is string s && s.Trim().Length == 0;

    /// <summary>A value for a column: blank text is NULL outside text columns, a list is comma-joined text.</summary>
    private static object? Deger(Kolon c, object? v) => v switch
    {
        string s when s.Trim().Length == 0 && !c.MetinMi => null,
        IEnumerable e and not string and not byte[] => string.Join(",", e.Cast<object?>().Select(Cevir.Metin)),
        _ => v,
    };

    /// <summary>Replaces the line items (&lt;table&gt;_kalem) and sets the header's toplam to their sum.</summary>
    private void KalemleriYaz(string tablo, long id, List<Kayit> kalemler)
    {
        var kt = Sema.Tablo(tablo + "_kalem");
        var bag = tablo + "_id";
        Db.Sorgu("DELETE FROM " + Veritabani.Ad(kt.Ad) + " WHERE " + Veritabani.Ad(bag) + " = ?", id);
        foreach (var kalem in kalemler)
        {
            var alanlar = kt.Kolonlar.Where(c => c.Yazilir && c.Ad != bag && kalem.ContainsKey(c.Ad)).ToList();
            Db.Sorgu("INSERT INTO " + Veritabani.Ad(kt.Ad) + " (" + string.Join(", ", alanlar.Select(c => Veritabani.Ad(c.Ad)).Append(Veritabani.Ad(bag)))
                     + ") VALUES (" + string.Join(", ", alanlar.Select(_ => "?").Append("?")) + ")",
                [.. alanlar.Select(c => Deger(c, kalem[c.Ad])), id]);
        }
        Db.Sorgu("UPDATE " + Veritabani.Ad(tablo) + " SET `toplam` = (SELECT COALESCE(SUM(`tutar`),0) FROM " + Veritabani.Ad(kt.Ad)
                 + " WHERE " + Veritabani.Ad(bag) + " = ?) WHERE `id` = ?", id, id);
    }

    /// <summary>Deletes a record: SilOnce hooks (a Hata refuses), DELETE, SilSonra hooks, in one transaction.</summary>
    public void Sil(string tablo, long id)
    {
        Db.Islem(() =>
        {
            var k = Bul(tablo, id) ?? throw new Hata("Kayıt bulunamadı.");
            foreach (var (t, kanca) in Davranis.SilOnceler)
                if (t == tablo) kanca(k, this);
            Db.Sorgu("DELETE FROM " + Veritabani.Ad(tablo) + " WHERE `id` = ?", id);
            foreach (var (t, kanca) in Davranis.SilSonralar)
                if (t == tablo) kanca(k, this);
        });
    }

    // ---------- Settings ----------

    public string? Ayar(string anahtar, string? varsayilan = null) =>
        Db.DegerMetin("SELECT `deger` FROM `ayar` WHERE `anahtar` = ?", anahtar) ?? varsayilan;

    public void AyarYaz(string anahtar, string deger) =>
        Db.Sorgu("INSERT INTO `ayar` (`anahtar`, `deger`) VALUES (?, ?) ON DUPLICATE KEY UPDATE `deger` = VALUES(`deger`)", anahtar, deger);

    public object? SektorAyar(string anahtar, object? varsayilan) => Ayar("sektor_" + anahtar) ?? varsayilan;
    public string SektorAyarMetin(string anahtar, string varsayilan) => Ayar("sektor_" + anahtar) ?? varsayilan;
    public long SektorAyarTam(string anahtar, long varsayilan) => Ayar("sektor_" + anahtar) is { } v ? Cevir.Tam(v) : varsayilan;
    public decimal SektorAyarOndalik(string anahtar, decimal varsayilan) => Ayar("sektor_" + anahtar) is { } v ? Cevir.Ondalik(v) : varsayilan;
    public bool SektorAyarBool(string anahtar, bool varsayilan) =>
        Ayar("sektor_" + anahtar) is { } v ? !Cevir.Bos(v) && v.Trim().ToLowerInvariant() is not ("false" or "hayir" or "hayır") : varsayilan;

    // ---------- Names and labels ----------

    /// <summary>The record's name from the table's name column.</summary>
    public string GorunumAdi(string tablo, long id)
    {
        if (id == 0) return string.Empty;
        var alan = Sema.Tablo(tablo).AdAlani;
        var ad = alan.Length == 0 ? null : Db.DegerMetin("SELECT " + Veritabani.Ad(alan) + " FROM " + Veritabani.Ad(tablo) + " WHERE `id` = ?", id);
        return string.IsNullOrEmpty(ad) ? "#" + id : ad;
    }

    /// <summary>The option label of a column's value, else the value as text.</summary>
    public string Goster(string tablo, string alan, object? deger)
    {
        var kod = Cevir.Metin(deger);
        var secenek = Sema.Tablo(tablo).Kolon(alan)?.Secenekler.FirstOrDefault(s => s.Kod == kod);
        return secenek?.Ad ?? kod;
    }

    // ---------- Users ----------

    public const string YoneticiRolu = "yonetici";

    public long KullaniciOlustur(string adSoyad, string eposta, string sifre, string rol)
    {
        eposta = eposta.Trim().ToLowerInvariant();
        if (Db.DegerTam("SELECT COUNT(*) FROM `kullanici` WHERE `eposta` = ?", eposta) > 0)
            throw new Hata("Bu e-posta adresiyle bir kullanıcı zaten var.");
        return Db.Ekle("INSERT INTO `kullanici` (`ad_soyad`, `eposta`, `sifre`, `rol`) VALUES (?, ?, ?, ?)", adSoyad, eposta, SifreOzeti(sifre), rol);
    }

    internal static string SifreOzeti(string sifre, byte[]? tuz = null)
    {
        tuz ??= RandomNumberGenerator.GetBytes(16);
        var ozet = Rfc2898DeriveBytes.Pbkdf2(sifre, tuz, 100_000, HashAlgorithmName.SHA256, 32);
        return Convert.ToBase64String(tuz) + "$" + Convert.ToBase64String(ozet);
    }
}

/// <summary>The signed-in user; no user is the system, allowed everything.</summary>
public class Kimlik(Uygulama app)
{
    public Kayit? Kullanici { get; private set; }
    public long? KullaniciId => Kullanici?.Id;
    public string? Rol => Kullanici?.MetinVeyaNull("rol");
    public string? KullaniciAdSoyad => Kullanici?.MetinVeyaNull("ad_soyad");
    public bool Yonetici => Rol == Uygulama.YoneticiRolu;

    public void OturumAc(Kayit? kullanici) => Kullanici = kullanici;

    public void OturumAc(long? kullaniciId) =>
        Kullanici = kullaniciId is > 0 ? app.Db.Satir("SELECT `id`, `ad_soyad`, `eposta`, `rol` FROM `kullanici` WHERE `id` = ?", kullaniciId) : null;

    /// <summary>Signs in with e-mail and password; false when they don't match an active user.</summary>
    public bool GirisYap(string eposta, string sifre)
    {
        var k = app.Db.Satir("SELECT `id`, `sifre` FROM `kullanici` WHERE `eposta` = ? AND `aktif` = 1", eposta.Trim().ToLowerInvariant());
        var parca = k?.Metin("sifre").Split('$');
        if (k is null || parca!.Length != 2) return false;
        if (!CryptographicOperations.FixedTimeEquals(System.Text.Encoding.ASCII.GetBytes(Uygulama.SifreOzeti(sifre, Convert.FromBase64String(parca[0]))),
                System.Text.Encoding.ASCII.GetBytes(k.Metin("sifre")))) return false;
        OturumAc(k.Id);
        return true;
    }

    public bool RolIzinli(params string[] roller) => Kullanici is null || Yonetici || roller.Contains(Rol);

    /// <summary>islem "oku" or "yaz", from the table's roles kept with the schema.</summary>
    public bool Izin(string tablo, string islem)
    {
        if (Kullanici is null || Yonetici) return true;
        var t = app.Sema.Tablo(tablo);
        var roller = islem == "yaz" ? t.YazRolleri : t.OkuRolleri;
        return roller.Contains("*") || roller.Contains(Rol);
    }
}

/// <summary>Record access: the table's read permission and its registered list conditions.</summary>
public class Motor(Uygulama app)
{
    public bool ErisimVar(string tablo, long id) =>
        app.Kimlik.Izin(tablo, "oku") && app.Say(tablo, Kisitla(tablo, new Kosul { ["id ="] = id })) > 0;

    /// <summary>Adds the table's registered list conditions (what the user may see) to the condition.</summary>
    internal Kosul Kisitla(string tablo, Kosul kosul)
    {
        foreach (var (t, liste) in app.Davranis.ListeKosullari)
            if (t == tablo && liste(app) is { } ek)
                foreach (var (a, v) in ek) kosul[a] = v;
        return kosul;
    }
}
