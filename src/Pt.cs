/*
 * Shared constants and helpers for the Pt partial class: document status labels, currencies and
 * tills, and the status groups the other parts use in SQL IN lists. It also holds rounding, date
 * and text helpers, the rate lookup, age, SQL placeholder and parameter building, masking and
 * per-user lookups. SeferYenile keeps sefer.satilan_pax and checkin_pax in step with the
 * reservation table; RezSonra and SeferSonra call it after saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Encodings.Web;
using System.Text.Json;
using CY.Belge;
using CY.Veri;

namespace GalvaTro;

/// <summary>
/// GalvaTro tur operatörü sektör sınıfı — domain kuralları.
///
/// Karar noktaları:
/// - Charter: tarih aralığı, çakışma, fiyat, önöde
/// - Kasa/bozdurma, TCMB kur
/// - Komisyon, manifesto hata/uyarı
/// - Rezervasyon: yolcu/doluluk/kontenjan, voucher/iptal mesajı
/// - MRZ (TD1/TD3), TCKN, KVKK anonimleştirme
/// </summary>
public static partial class Pt
{
    /// <summary>
    /// The keys match the Durum values produced by TekneBelgeListesi.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, (string Ad, string Sinif)> BelgeDurumlari =
        new Dictionary<string, (string, string)> { ["gecerli"] = ("Geçerli", "yesil"), ["yaklasiyor"] = ("Yaklaşıyor", "sari"), ["suresi_doldu"] = ("Süresi doldu", "kirmizi") };

    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public static readonly (string Kod, string Ad)[] Dovizler = [("eur", "EUR (€)"), ("usd", "USD ($)"), ("gbp", "GBP (£)"), ("try", "TL (₺)")];
    public static readonly IReadOnlyDictionary<string, string> Simge = new Dictionary<string, string> { ["eur"] = "€", ["usd"] = "$", ["gbp"] = "£", ["try"] = "₺" };

    public static readonly (string Kod, string Ad)[] KasaListesi =
    [
        ("nakit_try", "Nakit TL"), ("nakit_eur", "Nakit Euro"), ("nakit_usd", "Nakit Dolar"), ("nakit_gbp", "Nakit Sterlin"),
        ("pos", "POS (kredi kartı, TL)"), ("banka_try", "Banka TL"), ("banka_eur", "Banka Euro")
    ];
    /// <summary>
    /// Built from KasaListesi, so codes and names stay in step. KasaDoviz needs an entry for every
    /// till code, because it is indexed directly.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> Kasalar = KasaListesi.ToDictionary(x => x.Kod, x => x.Ad);
    public static readonly IReadOnlyDictionary<string, string> KasaDoviz = new Dictionary<string, string>
    {
        ["nakit_try"] = "try", ["nakit_eur"] = "eur", ["nakit_usd"] = "usd", ["nakit_gbp"] = "gbp", ["pos"] = "try", ["banka_try"] = "try", ["banka_eur"] = "eur"
    };
    /// <summary>
    /// Types listed in GirisTurleri or CikisTurleri force yon in KasaOnce; any other type keeps the
    /// direction it was given.
    /// </summary>
    private static readonly string[] GirisTurleri = ["rezervasyon_tahsilat", "charter_tahsilat", "ekstra_satis", "kanal_tahsilat", "depozito_alis"];
    private static readonly string[] CikisTurleri = ["gider_odeme", "personel_odeme", "komisyon_odeme", "depozito_iade", "iade"];

    /// <summary>
    /// Aktif statuses hold seats and Gelir statuses count as revenue, so no_show is revenue without
    /// holding a seat.
    /// </summary>
    public static readonly string[] Aktif = ["opsiyon", "kesin", "check_in"];
    public static readonly string[] Gelir = ["kesin", "check_in", "no_show"];
    public static readonly string[] Iptal = ["iptal", "iptal_hava"];
    /// <summary>
    /// SeferKapali stops new sales, SeferBitmis blocks weather cancellation, and SeferIptal marks
    /// cancelled trips.
    /// </summary>
    public static readonly string[] SeferKapali = ["satisa_kapali", "yolda", "tamamlandi", "iptal_hava", "iptal_diger"];
    public static readonly string[] SeferBitmis = ["tamamlandi", "iptal_hava", "iptal_diger"];
    public static readonly string[] SeferIptal = ["iptal_hava", "iptal_diger"];

    // ---------- Çekirdek araçlar ----------

    public static decimal Yuvarla(decimal x, int basamak = 0) => Math.Round(x, basamak, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Keeps the first ten characters, which is the date part of a date-time text; shorter text is
    /// returned whole.
    /// </summary>
    public static string Gun(object s)
    {
        var t = Cevir.Metin(s);
        return t.Length < 10 ? t : t[..10];
    }

    /// <summary>
    /// Null and list values give an empty string.
    /// </summary>
    public static string Metin(object x) => x is null || ListeMi(x) ? string.Empty : Cevir.Metin(x).Trim();

    /// <summary>
    /// Strings, byte arrays, Kayit and dictionaries are enumerable but are not treated as lists.
    /// </summary>
    public static bool ListeMi(object x) => x is IEnumerable and not string and not byte[] and not Kayit and not IDictionary;

    public static string Rol(Uygulama app) => app.Kimlik.Rol ?? string.Empty;

    /// <summary>
    /// A request with no logged-in user counts as authorised.
    /// </summary>
    public static bool Yetkili(Uygulama app) => app.Kimlik.Kullanici is null || app.Kimlik.Yonetici;

    public static string Para(object? tutar, string? doviz)
    {
        // An empty currency means try. Codes without a symbol are shown uppercased.
        var d = Tr.TrKucuk(doviz ?? string.Empty);
        if (d.Length == 0) d = "try";
        return Tr.ParaBicim(Cevir.Ondalik(tutar), Simge.TryGetValue(d, out var s) ? s : d.ToUpperInvariant());
    }

    public static decimal Kur(Uygulama app, string doviz)
    {
        var d = (doviz ?? string.Empty).ToLowerInvariant();
        // try or empty gives 1, and a missing or non-positive setting also gives 1, so a missing
        // rate never zeroes an amount.
        if (d is "" or "try") return 1m;
        var kur = Cevir.Ondalik(app.SektorAyar("kur_" + d, 0));
        return kur <= 0m ? 1m : kur;
    }

    public static string GunKodu(string tarih)
    {
        // An unparseable date falls back to Saat.Bugun. IsoGun's result minus one indexes Gunler,
        // which begins with pzt.
        var g = Tr.TarihCoz(Gun(tarih)) ?? Saat.Bugun;
        return Gunler[Tr.IsoGun(g) - 1].Kod;
    }

    public static readonly (string Kod, string Ad)[] Gunler =
        [("pzt", "Pzt"), ("sal", "Sal"), ("car", "Çar"), ("per", "Per"), ("cum", "Cum"), ("cmt", "Cmt"), ("paz", "Paz")];

    /// <summary>
    /// An unknown code is returned as is.
    /// </summary>
    public static string GunAdi(string kod) => Gunler.FirstOrDefault(g => g.Kod == kod).Ad ?? kod;

    public static int Yas(string dogum, string tarih)
    {
        // A missing or unreadable date gives 99, which YolcuOnce classes as an adult under the
        // default limits.
        if (string.IsNullOrWhiteSpace(dogum)) return 99;
        var d = Tr.TarihCoz(Gun(dogum));
        var o = Tr.TarihCoz(Gun(string.IsNullOrWhiteSpace(tarih) ? Tr.Bugun() : tarih));
        if (d is null || o is null) return 99;
        var yas = o.Value.Year - d.Value.Year;
        // A birthday not yet reached in the reference year subtracts one: born on the 10th of
        // month 6 and measured on the 9th of month 6 gives one year less. Math.Abs turns a birth
        // after the reference date into a positive number.
        if (o.Value.Month < d.Value.Month || (o.Value.Month == d.Value.Month && o.Value.Day < d.Value.Day)) yas--;
        return Math.Abs(yas);
    }

    /// <summary>
    /// 3 gives "?,?,?", and 0 still gives a single "?".
    /// </summary>
    public static string In(int adet) => string.Join(",", Enumerable.Repeat("?", Math.Max(1, adet)));

    public static object?[] P(params object?[] parcalar)
    {
        var dizi = new List<object?>();
        foreach (var p in parcalar)
        {
            // Flattens one level: P(5, ["a","b"], "x") gives 5, a, b, x, matching the In()
            // placeholders built for the same arrays.
            if (p is not IEnumerable e || p is string || p is byte[] || p is Kayit || p is IDictionary) { dizi.Add(p); continue; }
            dizi.AddRange(e.Cast<object?>());
        }
        return dizi.ToArray();
    }

    public static string? Wa(string? tel, string metin)
    {
        var n = Tr.TelefonUluslararasi(tel ?? string.Empty);
        // An empty international number gives null.
        return n.Length == 0 ? null : "https://wa.me/" + n + "?text=" + Uri.EscapeDataString(metin);
    }

    public static string Maske(string? s)
    {
        s ??= string.Empty;
        var n = Tr.KarakterSayisi(s);
        // Four characters or fewer are fully starred. Longer text keeps the first three and last
        // two with at least two stars between: ten characters give 3 + 5 stars + 2, and five give
        // 3 + 2 + 2.
        return n <= 4 ? new string('*', Math.Max(0, n)) : Tr.AltMetin(s, 0, 3) + new string('*', Math.Max(2, n - 5)) + Tr.AltMetin(s, n - 2)!;
    }

    public static DateTime Kalkis(Kayit sefer)
    {
        var saat = sefer.Metin("kalkis_saati");
        if (saat.Length == 0) saat = "00:00";
        // An empty departure time counts as 00:00. An unparseable combination falls back to the
        // date alone, then to Saat.Bugun.
        return Cevir.Tarih(Gun(sefer["tarih"]) + " " + saat) ?? Tr.TarihCoz(Gun(sefer["tarih"])) ?? Saat.Bugun;
    }

    public static long PersonelId(Uygulama app)
    {
        var k = app.Kimlik.KullaniciId ?? 0;
        // Returns the lowest personel id linked to the user, or 0 when nobody is logged in.
        return k == 0 ? 0 : app.Db.DegerTam("SELECT `id` FROM `personel` WHERE `kullanici_id` = ? ORDER BY `id` LIMIT 1", k);
    }

    public static List<long> AcenteKanallari(Uygulama app)
    {
        var k = app.Kimlik.KullaniciId ?? 0;
        return k == 0 ? [] : app.Db.KolonTam("SELECT `id` FROM `satis_kanali` WHERE `portal_kullanici` = ? ORDER BY `id`", k);
    }

    public static List<long> KaptanSeferleri(Uygulama app)
    {
        var p = PersonelId(app);
        // Trips where the user's staff record is the captain or any of the three crew slots.
        return p == 0 ? [] : app.Db.KolonTam("SELECT `id` FROM `sefer` WHERE `kaptan_id` = ? OR `tayfa1_id` = ? OR `tayfa2_id` = ? OR `tayfa3_id` = ?", p, p, p, p);
    }

    public static string SeferAdi(Uygulama app, Kayit? s) =>
        s is null ? string.Empty : Tr.TarihBicim(s["tarih"]) + " " + s.Metin("kalkis_saati") + " · " + app.GorunumAdi("urun", s.Tam("urun_id")) + " · " + app.GorunumAdi("tekne", s.Tam("tekne_id"));

    public static void SeferYenile(Uygulama app, long? id)
    {
        if (id is null or 0) return;
        // satilan_pax counts every Aktif status and checkin_pax only check_in. A null or zero id
        // does nothing.
        var satilan = app.Db.DegerTam("SELECT COALESCE(SUM(`pax`),0) FROM `rezervasyon` WHERE `sefer_id` = ? AND `durum` IN (" + In(Aktif.Length) + ")", P(id, Aktif));
        var check = app.Db.DegerTam("SELECT COALESCE(SUM(`pax`),0) FROM `rezervasyon` WHERE `sefer_id` = ? AND `durum` = 'check_in'", id);
        app.Db.Guncelle("sefer", new Kayit { ["satilan_pax"] = satilan, ["checkin_pax"] = check }, id.Value);
    }
}
