/*
 * Before/after hooks for reservations and passengers, plus payment totals, option expiry, voucher
 * text and check-in sync. RezOnce enforces role limits, copies prices from the sefer, checks seats
 * through IzinliPax and computes commission. RezSonra then refreshes the counters of the affected
 * trips with SeferYenile. YolcuOnce normalises passenger data and sets the passenger type from
 * age. YolcuRezEsitle moves a reservation between kesin/opsiyon and check_in depending on whether
 * any of its passengers is checked in.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using CY.Veri;

namespace GalvaTro;

public static partial class Pt
{
    public static Kayit RezOnce(Kayit r, Kayit? eski, Uygulama app)
    {
        var sefer = r["sefer_id"].Bos() ? null : app.Bul("sefer", r.Tam("sefer_id"));
        if (sefer is null) throw new Hata("Sefer seçin.");
        var rol = Rol(app);

        if (rol == "acente")
        {
            // Portal users only act on their own channels. Another channel's reservation cannot be
            // edited, and a channel outside their list is replaced by their first one.
            var kanallar = AcenteKanallari(app);
            if (kanallar.Count == 0) throw new Hata("Portal kullanıcınız bir satış kanalına bağlı değil; işletmeyle iletişime geçin.");
            if (eski is not null && !kanallar.Contains(eski.Tam("satis_kanali_id"))) throw new Hata("Bu rezervasyon sizin kanalınıza ait değil.");
            if (!kanallar.Contains(r.Tam("satis_kanali_id"))) r["satis_kanali_id"] = kanallar[0];
            // A portal user may not cancel closer to departure than acente_iptal_saat hours (24 by
            // default). The exception is an option whose opsiyon_bitis is still in the future.
            // With the default, cancelling 10 hours before departure is refused.
            if (eski is not null && Iptal.Contains(r.Metin("durum")) && !Iptal.Contains(eski.Metin("durum")))
            {
                var iptalSaat = app.SektorAyarOndalik("acente_iptal_saat", 24m);
                var kalkis = Kalkis(sefer);
                var acenteOpsiyonuAcik = eski.Metin("durum") == "opsiyon"
                    && !eski["opsiyon_bitis"].Bos()
                    && (Cevir.Tarih(eski["opsiyon_bitis"])?.Ticks ?? 0) > Saat.Simdi.Ticks;
                if (!acenteOpsiyonuAcik && (kalkis - Saat.Simdi).TotalSeconds < (double)iptalSaat * 3600d)
                    throw new Hata("Kalkışa " + Tr.SayiKisa(iptalSaat, 4) + " saatten az kaldığı için rezervasyon portaldan iptal edilemez; lütfen işletmeyi arayın.");
            }
        }
        else if (rol == "satis")
        {
            var pid = PersonelId(app);
            // A sales user's own staff record becomes the seller whenever one is linked.
            if (pid != 0) r["satici_id"] = pid;
        }

        r["tarih"] = Gun(sefer["tarih"]);
        foreach (var (alan, urunAlan) in new[] { ("yetiskin_fiyat", "yetiskin_fiyat"), ("cocuk_fiyat", "cocuk_fiyat"), ("bebek_fiyat", "bebek_fiyat") })
        {
            // Unit prices not given are copied from the sefer.
            if (r[alan].NullVeyaBos()) r[alan] = sefer.Ondalik(urunAlan);
        }
        if (r["doviz"].Bos()) r["doviz"] = sefer.MetinVeyaNull("doviz") ?? "eur";
        // Negative counts become 0 before the pax total, so -2 adults count as none.
        foreach (var a in new[] { "yetiskin", "cocuk", "bebek" }) r[a] = Math.Max(0, r.Tam(a));
        var yetiskin = r.Tam("yetiskin");
        var cocuk = r.Tam("cocuk");
        var bebek = r.Tam("bebek");
        var pax = yetiskin + cocuk + bebek;
        if (pax < 1) throw new Hata("Rezervasyonda en az bir yolcu olmalı.");
        var durum = r.MetinVeyaNull("durum") ?? "kesin";

        // Dolu sefere sessizce yazılan rezervasyon overbooking demek.
        if (Aktif.Contains(durum))
        {
            // Seats are checked only when the save can take new seats: a new or newly active
            // booking, a move to another trip, more pax, or a channel change. Lowering pax on an
            // unchanged booking skips the check, so a full trip can still be edited.
            var yeniKapasiteyeGirer = eski is null || !Aktif.Contains(eski.Metin("durum")) || eski.Tam("sefer_id") != sefer.Id || eski.Tam("pax") < pax || eski.Tam("satis_kanali_id") != r.Tam("satis_kanali_id");
            if (yeniKapasiteyeGirer)
            {
                if (SeferKapali.Contains(sefer.Metin("durum"))) throw new Hata("Seçilen sefer satışa kapalı (" + app.Goster("sefer", "durum", sefer["durum"]!) + ").");
                // The record's own id is excluded so its current pax are not counted twice.
                var izinli = IzinliPax(app, sefer, r.Tam("satis_kanali_id") == 0 ? null : r.Tam("satis_kanali_id"), eski?.Id);
                if (pax > izinli) throw new Hata($"Kapasite / kanal kontenjanı yetersiz: bu satış için kalan koltuk {izinli}, istenen {pax}.");
            }
            if (durum == "opsiyon" && r["opsiyon_bitis"].Bos())
            {
                var yarin = Saat.Simdi.AddDays(1);
                var kalkisOncesi = Kalkis(sefer).AddHours(-1);
                // The default option expiry is one day from now, or one hour before departure if
                // that is earlier, with seconds zeroed.
                r["opsiyon_bitis"] = (yarin < kalkisOncesi ? yarin : kalkisOncesi).ToString("yyyy-MM-dd HH:mm:00", Inv);
            }
        }

        var kanal = r["satis_kanali_id"].Bos() ? null : app.Bul("satis_kanali", r.Tam("satis_kanali_id"));
        // The default collector is the channel only when its model is kanal_tahsil; otherwise it
        // is the boat.
        if (r["tahsil_eden"].Bos()) r["tahsil_eden"] = kanal?.Metin("tahsilat_modeli") == "kanal_tahsil" ? "kanal" : "tekne";
        // 2 adults at 50 and 1 child at 25 with indirim 10 give brut 125 and brutNet 115.
        var brut = yetiskin * r.Ondalik("yetiskin_fiyat") + cocuk * r.Ondalik("cocuk_fiyat") + bebek * r.Ondalik("bebek_fiyat");
        // When noshow_ucretli is off, a no_show becomes free, with no revenue base and no
        // commission.
        var noShowUcretsiz = durum == "no_show" && !app.SektorAyarBool("noshow_ucretli", true);
        r["ucretsiz"] = noShowUcretsiz ? 1 : 0;
        var brutNet = noShowUcretsiz ? 0m : Math.Max(0m, brut - r.Ondalik("indirim"));
        r["komisyon_tutari"] = Iptal.Contains(durum) || noShowUcretsiz ? 0m : Komisyon(kanal, yetiskin, cocuk, brutNet);
        // The rate is refreshed on creation, when empty, or when the currency changes.
        if (eski is null || r["kur"].Bos() || eski.MetinVeyaNull("doviz") != r.Metin("doviz")) r["kur"] = Kur(app, r.Metin("doviz"));
        return r;
    }

    public static void RezSonra(Kayit r, Kayit? eski, Uygulama app)
    {
        SeferYenile(app, r.Tam("sefer_id"));
        // When a reservation moves, both the old and the new trip are refreshed.
        if (eski is not null && eski.Tam("sefer_id") != r.Tam("sefer_id")) SeferYenile(app, eski.Tam("sefer_id"));
    }

    public static decimal RezTahsil(Uygulama app, Kayit r)
    {
        if (r.Id == 0) return 0;
        var kur = r.Ondalik("kur");
        if (kur == 0) kur = 1m;
        decimal net = 0;
        foreach (var h in app.Db.Satirlar("SELECT `yon`, `tutar`, `doviz`, `tl_karsiligi` FROM `kasa_hareket` WHERE `rezervasyon_id` = ? AND `tur` IN ('rezervasyon_tahsilat','iade')", r.Id))
        {
            // Uses the same rule as CharterKasa: same-currency movements at face value, others as
            // tl_karsiligi divided by the reservation rate (0 treated as 1). Only
            // rezervasyon_tahsilat and iade rows are counted.
            var v = h.Metin("doviz") == r.Metin("doviz") ? h.Ondalik("tutar") : h.Ondalik("tl_karsiligi") / kur;
            net += h.Metin("yon") == "cikis" ? -v : v;
        }
        return Yuvarla(net, 2);
    }

    /// <summary>Tekneden tahsil edilecek net: gelir kapsamındaki rezervasyonun çekilmiş tutarı eksiği.</summary>
    public static decimal TeknedeTahsil(Kayit k) =>
        k.Metin("tahsil_eden") != "kanal" && Gelir.Contains(k.Metin("durum")) ? Math.Max(0m, Yuvarla(k.Ondalik("brut_tutar") - k.Ondalik("tahsil_edilen"), 2)) : 0m;

    public static int OpsiyonTemizle(Uygulama app)
    {
        var sayi = 0;
        // Handles at most 200 expired options per call, lowest id first, each saved as iptal
        // through Kaydet.
        foreach (var o in app.Listele("rezervasyon", new Kosul { ["durum"] = "opsiyon", ["opsiyon_bitis <"] = Tr.Simdi() }, "id ASC", 200))
        {
            app.Kaydet("rezervasyon", new Kayit { ["durum"] = "iptal", ["iptal_nedeni"] = "Opsiyon süresi doldu (otomatik)" }, o.Id);
            sayi++;
        }
        return sayi;
    }

    public static string VoucherMesaj(Uygulama app, Kayit r)
    {
        var sefer = app.Bul("sefer", r.Tam("sefer_id"));
        var urun = sefer is null ? null : app.Bul("urun", sefer.Tam("urun_id"));
        var firma = app.Ayar("firma_adi", "GalvaTro") ?? "GalvaTro";
        // English only when dil is en; any other value gets the Turkish text.
        var dilEn = (r.MetinVeyaNull("dil") ?? "tr") == "en";
        var adUrun = dilEn ? (urun?.MetinVeyaNull("ad_en") ?? urun?.Metin("ad") ?? string.Empty) : urun?.Metin("ad") ?? string.Empty;
        var pickup = r["pickup_noktasi"].Bos() ? string.Empty : (dilEn ? "Pick-up: " : "Alınış: ") + r.Metin("pickup_noktasi") + (r["pickup_saati"].Bos() ? string.Empty : " " + r.Metin("pickup_saati")) + "\n";
        // The on-board amount is left out for channel-collected bookings and uses the stored
        // teknede_tahsil value.
        var odeme = r.Metin("tahsil_eden") == "kanal" ? string.Empty : (dilEn ? "Amount due on board: " : "Teknede ödenecek: ") + Para(r["teknede_tahsil"], r.Metin("doviz")) + "\n";
        var tarih = Tr.TarihBicim(sefer?["tarih"]) + " " + sefer?.Metin("kalkis_saati");
        var tekne = app.GorunumAdi("tekne", sefer?.Tam("tekne_id") ?? 0);
        var iskele = sefer?.Metin("iskele") ?? string.Empty;
        if (dilEn)
            return $"Dear {r.Metin("lider_yolcu")},\nYour booking {r.Metin("rez_no")} is confirmed.\n{adUrun} — {tarih}\nBoat: {tekne} · Pier: {iskele}\nGuests: {r.Tam("pax")}\n{pickup}{odeme}{firma}";
        return $"Sayın {r.Metin("lider_yolcu")},\n{r.Metin("rez_no")} numaralı rezervasyonunuz onaylandı.\n{adUrun} — {tarih}\nTekne: {tekne} · İskele: {iskele}\nKişi: {r.Tam("pax")}\n{pickup}{odeme}{firma}";
    }

    // ---------- Yolcu ----------

    /// <summary>Yolcu kaydı before: rezervasyon/charter bağı, ad/uyruk/belge biçimi, yolcu tipi, check-in ve KVKK zamanları.</summary>
    public static Kayit YolcuOnce(Kayit y, Kayit? eski, Uygulama app)
    {
        var rez = y["rezervasyon_id"].Bos() ? null : app.Bul("rezervasyon", y.Tam("rezervasyon_id"));
        var charter = y["charter_id"].Bos() ? null : app.Bul("charter", y.Tam("charter_id"));
        if (rez is null && charter is null) throw new Hata("Yolcuyu bir rezervasyona ya da charter sözleşmesine bağlayın.");
        var tarih = Tr.Bugun();
        // Age limits default to 12 and 2. Positive values on the reservation's product override
        // them.
        long cocukUst = 12;
        long bebekUst = 2;
        if (rez is not null)
        {
            y["sefer_id"] = rez["sefer_id"];
            tarih = rez.MetinVeyaNull("tarih") ?? tarih;
            var sefer = app.Bul("sefer", rez.Tam("sefer_id"));
            var urun = sefer is null ? null : app.Bul("urun", sefer.Tam("urun_id"));
            var cocukYas = urun?.Tam("cocuk_yas_ust") ?? 0;
            var bebekYas = urun?.Tam("bebek_yas_ust") ?? 0;
            cocukUst = cocukYas > 0 ? cocukYas : 12;
            bebekUst = bebekYas > 0 ? bebekYas : 2;
        }
        else
        {
            // Charter passengers lose any sefer link and are aged at the charter start.
            y["sefer_id"] = null;
            tarih = Gun(charter!["baslangic"]);
        }
        if (!y["uyruk"].Bos())
        {
            var uyruk = Regex.Replace(y.Metin("uyruk"), "[^A-Za-z]", string.Empty);
            // Only letters are kept, at most three, uppercased: "Turkey" gives "TUR" and "tr-"
            // gives "TR".
            y["uyruk"] = (uyruk.Length > 3 ? uyruk[..3] : uyruk).ToUpperInvariant();
        }
        // Only fields present in the record are touched. Empty or TUR nationality goes through
        // TrBuyuk; other nationalities use invariant uppercasing.
        foreach (var alan in new[] { "ad", "soyad" })
            if (y.Var(alan))
                y[alan] = y.Metin("uyruk") is "" or "TUR" ? Tr.TrBuyuk(y.Metin(alan).Trim()) : y.Metin(alan).Trim().ToUpperInvariant();
        if (!y["belge_no"].Bos()) y["belge_no"] = Regex.Replace(y.Metin("belge_no"), @"\s+", string.Empty).ToUpperInvariant();
        if (!y["dogum_tarihi"].Bos())
        {
            var yas = Yas(y.Metin("dogum_tarihi"), tarih);
            // With the default limits, age 1 is bebek, 11 is cocuk and 12 is yetiskin. Without a
            // birth date the type is left as given.
            y["yolcu_tipi"] = yas < bebekUst ? "bebek" : yas < cocukUst ? "cocuk" : "yetiskin";
        }
        if (!y["checkin"].Bos())
        {
            // The check-in time is stamped only on the first check-in and cleared when check-in is
            // removed. The KVKK time below is likewise stamped only once.
            if (eski is null || eski["checkin"].Bos()) y["checkin_zamani"] = Tr.Simdi();
        }
        else y["checkin_zamani"] = null;
        if (!y["kvkk_onay"].Bos() && (eski is null || eski["kvkk_onay"].Bos())) y["kvkk_onay_zamani"] = Tr.Simdi();
        return y;
    }

    /// <summary>Yolcu check-in durumunu rezervasyon durumuna yansıtır.</summary>
    public static void YolcuRezEsitle(Uygulama app, long rezId)
    {
        var rez = rezId == 0 ? null : app.Bul("rezervasyon", rezId);
        if (rez is null) return;
        // One checked-in passenger is enough. Only kesin, opsiyon and check_in are switched; other
        // states are left alone.
        var checkin = app.Db.DegerTam("SELECT COUNT(*) FROM `yolcu` WHERE `rezervasyon_id` = ? AND `checkin` = 1", rezId) > 0;
        if (checkin && rez.Metin("durum") is "kesin" or "opsiyon")
            app.Kaydet("rezervasyon", new Kayit { ["durum"] = "check_in" }, rezId);
        else if (!checkin && rez.Metin("durum") == "check_in")
            app.Kaydet("rezervasyon", new Kayit { ["durum"] = "kesin" }, rezId);
    }
}
