/*
 * Works out how many seats a sefer can still sell and at which price. Kontenjanlar turns matching
 * channel allotments into per-channel sold and remaining seats. SeferDurum subtracts sold pax and
 * unreleased allotment blocks from capacity to get the free pool, and IzinliPax picks what one
 * sale may take from these. FiyatBul supplies unit prices, and Komisyon gives a channel's
 * commission for a reservation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Encodings.Web;
using CY.Veri;

namespace GalvaTro;

public static partial class Pt
{
    /// <summary>
    /// Havuz is capacity minus sold minus still-blocked allotment seats, floored at zero.
    /// </summary>
    public sealed record SeferDurumu(long Kapasite, long Satilan, long Kalan, List<Kontenjan> Kontenjan, long Bloke, long Havuz);

    public sealed record Kontenjan(long KontenjanId, long KanalId, long Gunluk, long Satilan, long Kalan, string Release, bool Serbest, long Bloke);

    public static List<Kontenjan> Kontenjanlar(Uygulama app, Kayit sefer, long? haric = null)
    {
        var tarih = Gun(sefer["tarih"]);
        var gun = GunKodu(tarih);
        var kalkis = Kalkis(sefer);
        var sonuc = new List<Kontenjan>();
        // An allotment must be active and dated around the trip. An empty urun_id, tekne_id or
        // gunler field matches any product, boat or weekday.
        foreach (var k in app.Listele("kanal_kontenjan", new Kosul { ["aktif"] = 1, ["baslangic_tarihi <="] = tarih, ["bitis_tarihi >="] = tarih }))
        {
            if (!k["urun_id"].Bos() && k.Tam("urun_id") != sefer.Tam("urun_id")) continue;
            if (!k["tekne_id"].Bos() && k.Tam("tekne_id") != sefer.Tam("tekne_id")) continue;
            var gunler = k.Metin("gunler").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            if (gunler.Length > 0 && !gunler.Contains(gun)) continue;
            var kid = k.Tam("satis_kanali_id");
            if (kid == 0 || sonuc.Any(x => x.KanalId == kid)) continue; // aynı kanalda ilk blok geçerli
            var sql = "SELECT COALESCE(SUM(`pax`),0) FROM `rezervasyon` WHERE `sefer_id` = ? AND `satis_kanali_id` = ? AND `durum` IN (" + In(Aktif.Length) + ")";
            var b = new List<object?> { sefer.Id, kid }.Concat(Aktif.Cast<object?>()).ToList();
            // haric leaves out the reservation being edited, so its own pax do not count against
            // it.
            if (haric is > 0) { sql += " AND `id` <> ?"; b.Add(haric); }
            var doluPax = app.Db.DegerTam(sql, b.ToArray());
            var kalan = Math.Max(0, k.Tam("gunluk_koltuk") - doluPax);
            // The release time is departure minus release_saat hours. Once it has passed, the
            // allotment is free and blocks nothing.
            var release = kalkis.AddHours(-k.Tam("release_saat"));
            var serbest = Saat.Simdi >= release;
            // With gunluk_koltuk 10 and 4 sold, Kalan is 6; Bloke is 6 before release and 0 after.
            sonuc.Add(new Kontenjan(k.Id, kid, k.Tam("gunluk_koltuk"), doluPax, kalan, release.ToString("yyyy-MM-dd HH:mm", Inv), serbest, serbest ? 0 : kalan));
        }
        return sonuc;
    }

    public static SeferDurumu SeferDurum(Uygulama app, Kayit sefer, long? haric = null)
    {
        var sql = "SELECT COALESCE(SUM(`pax`),0) FROM `rezervasyon` WHERE `sefer_id` = ? AND `durum` IN (" + In(Aktif.Length) + ")";
        var b = new List<object?> { sefer.Id }.Concat(Aktif.Cast<object?>()).ToList();
        if (haric is > 0) { sql += " AND `id` <> ?"; b.Add(haric); }
        var toplam = app.Db.DegerTam(sql, b.ToArray());
        var kont = Kontenjanlar(app, sefer, haric);
        var bloke = kont.Sum(k => k.Bloke);
        var kap = sefer.Tam("kapasite");
        // Capacity 40 with 25 sold and blocks of 6 and 3 gives Kalan 15 and Havuz 6.
        return new SeferDurumu(kap, toplam, Math.Max(0, kap - toplam), kont, bloke, Math.Max(0, kap - toplam - bloke));
    }

    public static long IzinliPax(Uygulama app, Kayit sefer, long? kanalId, long? haric = null)
    {
        var d = SeferDurum(app, sefer, haric);
        // A channel with an allotment on this trip gets its unreleased remainder, plus the pool
        // only if havuzdan_satabilir is set. After release, the allotment part is 0. Any other
        // sale, including one with no channel, may use the pool only.
        if (kanalId is > 0 && d.Kontenjan.FirstOrDefault(x => x.KanalId == kanalId) is { } k)
        {
            var kanal = app.Bul("satis_kanali", kanalId.Value);
            return (k.Serbest ? 0 : k.Kalan) + ((kanal is not null && !kanal["havuzdan_satabilir"].Bos()) ? d.Havuz : 0);
        }
        return d.Havuz;
    }

    // ---------- Fiyat ----------

    public sealed record Fiyat(decimal Yetiskin, decimal Cocuk, decimal Bebek, string Doviz, string Kaynak);

    public static Fiyat FiyatBul(Uygulama app, long urunId, string tarih)
    {
        var urun = urunId != 0 ? app.Bul("urun", urunId) : null;
        // The latest-starting period covering the date with a positive adult price wins. Without
        // one, the product's own prices are used, or zeros when there is no product.
        var donem = urunId != 0 ? app.Db.Satir("SELECT * FROM `fiyat_donemi` WHERE `urun_id` = ? AND `baslangic` <= ? AND `bitis` >= ? AND `yetiskin_fiyat` > 0 ORDER BY `baslangic` DESC LIMIT 1", urunId, tarih, tarih) : null;
        var doviz = urun?.MetinVeyaNull("doviz") ?? "eur";
        if (donem is not null)
        {
            var donemDoviz = donem.Metin("doviz");
            // An empty period currency falls back to the product's currency, then to eur.
            return new Fiyat(donem.Ondalik("yetiskin_fiyat"), donem.Ondalik("cocuk_fiyat"), donem.Ondalik("bebek_fiyat"), donemDoviz.Length > 0 ? donemDoviz : doviz, donem.Metin("donem_adi"));
        }
        return new Fiyat(urun?.Ondalik("yetiskin_fiyat") ?? 0, urun?.Ondalik("cocuk_fiyat") ?? 0, urun?.Ondalik("bebek_fiyat") ?? 0, doviz, "Ürün fiyatı");
    }

    /// <summary>
    /// yuzde takes a percent of gross. kisi_basi charges adults plus children times a flat amount,
    /// with babies free. net_fiyat takes gross minus the channel's net prices, never below zero:
    /// gross 120 with 2 adults at net 40 gives 40. A null channel or unknown type gives 0.
    /// </summary>
    public static decimal Komisyon(Kayit? kanal, long yetiskin, long cocuk, decimal brut) => kanal?.Metin("komisyon_tipi") switch
    {
        "yuzde" => Yuvarla(brut * kanal.Ondalik("komisyon_orani") / 100m, 2),
        "kisi_basi" => Yuvarla((yetiskin + cocuk) * kanal.Ondalik("kisi_basi_komisyon"), 2),
        "net_fiyat" => Yuvarla(Math.Max(0, brut - (yetiskin * kanal.Ondalik("net_yetiskin_fiyat") + cocuk * kanal.Ondalik("net_cocuk_fiyat"))), 2),
        _ => 0m
    };
}
