/*
 * Trip (sefer) rules: boat and crew document expiry, the trip save hooks, completion, crew day
 * wages, weather cancellation with optional postponement, customer and channel messages, pickup
 * lists and the passenger manifest. SeferOnce fills times, capacity and prices and blocks charter
 * clashes. SeferSonra completes or cancels dependent reservations and then refreshes the trip
 * counters with SeferYenile. SeferTamamla and CharterSonra both create wages through
 * YevmiyeOlustur, which skips people who already have one for the same trip or charter. HavaIptali
 * moves fitting reservations to another trip, sets the source trip to iptal_hava and counts the
 * reservations in that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using CY.Veri;

namespace GalvaTro;

public static partial class Pt
{
    // ---------- Tekne belgeleri ----------

    public static readonly (string Alan, string Ad)[] TekneBelgeleri =
    [
        ("denize_elverislilik_bitis", "Denize elverişlilik belgesi"), ("turizm_belgesi_bitis", "Turizm / ticari yat belgesi"),
        ("tekne_sigortasi_bitis", "Tekne sigortası"), ("yolcu_sigortasi_bitis", "Yolcu ferdi kaza sigortası"),
        ("can_sali_bitis", "Can salı servisi"), ("yangin_tupu_bitis", "Yangın söndürme tüpü"), ("mavi_kart_sonraki", "Mavi Kart atık boşaltma")
    ];
    /// <summary>
    /// Only these four fields, once expired, trigger the warning in SeferOnce.
    /// </summary>
    public static readonly string[] KritikBelgeler = ["denize_elverislilik_bitis", "turizm_belgesi_bitis", "tekne_sigortasi_bitis", "yolcu_sigortasi_bitis"];
    public static readonly (string Alan, string Ad)[] PersonelBelgeleri = [("gemiadami_cuzdan_bitis", "Gemiadamı cüzdanı"), ("yeterlik_bitis", "Yeterlik belgesi"), ("saglik_raporu_bitis", "Sağlık raporu")];

    /// <summary>
    /// Kalan is the day count to the expiry date. Durum is one of the keys of BelgeDurumlari.
    /// </summary>
    public sealed record Belge(string Alan, string Ad, string Tarih, int Kalan, string Durum);

    public static List<Belge> TekneBelgeListesi(Kayit tekne, string? tarih = null)
    {
        // The reference is today, or the first ten characters of the given date.
        tarih = string.IsNullOrEmpty(tarih) ? Tr.Bugun() : Gun(tarih);
        var sonuc = new List<Belge>();
        foreach (var (alan, ad) in TekneBelgeleri)
        {
            // Empty fields are skipped, so a boat with no dates lists nothing and reads as
            // Geçerli.
            if (tekne[alan].Bos()) continue;
            var bitis = Gun(tekne[alan]);
            var kalan = Tr.GunFarki(tarih, bitis);
            // A negative count means suresi_doldu, 0 to 30 means yaklasiyor, and anything above is
            // gecerli: 30 days left still counts as approaching, 31 as valid.
            var durum = kalan < 0 ? "suresi_doldu" : kalan <= 30 ? "yaklasiyor" : "gecerli";
            sonuc.Add(new Belge(alan, ad, bitis, kalan, durum));
        }
        return sonuc;
    }

    public static string TekneBelgeDurumu(Kayit k)
    {
        var liste = TekneBelgeListesi(k);
        var bozuk = liste.Count(x => x.Durum == "suresi_doldu");
        var yakin = liste.Count(x => x.Durum == "yaklasiyor");
        // Expired outranks approaching, so when both exist only the expired count is shown.
        if (bozuk > 0) return bozuk + " belge süresi dolmuş";
        if (yakin > 0) return yakin + " belge yaklaşıyor";
        return "Geçerli";
    }

    /// <summary>Verilen tarihte süresi dolmuş personel belgeleri.</summary>
    public static string? PersonelBelgeSorun(Kayit p, string? tarih = null)
    {
        tarih = string.IsNullOrEmpty(tarih) ? Tr.Bugun() : Gun(tarih);
        var sorunlar = new List<string>();
        // A document expiring on the reference date itself is not reported; only dates strictly
        // before it are.
        foreach (var (alan, ad) in PersonelBelgeleri)
            if (!p[alan].Bos() && string.CompareOrdinal(Gun(p[alan]), tarih) < 0)
                sorunlar.Add(Tr.TrKucuk(ad) + " süresi dolmuş (" + Tr.TarihBicim(p[alan]) + ")");
        return sorunlar.Count == 0 ? null : string.Join(", ", sorunlar);
    }

    // ---------- Sefer ----------

    public static Kayit SeferOnce(Kayit s, Kayit? eski, Uygulama app)
    {
        var tekne = s["tekne_id"].Bos() ? null : app.Bul("tekne", s.Tam("tekne_id"));
        var urun = s["urun_id"].Bos() ? null : app.Bul("urun", s.Tam("urun_id"));
        if (tekne is null) throw new Hata("Tekne seçin.");
        // Times and pier come from the product only on creation, and only into empty fields.
        if (eski is null && urun is not null)
        {
            foreach (var a in new[] { "kalkis_saati", "donus_saati", "iskele" })
                if (s[a].Bos() && !urun[a].Bos()) s[a] = urun[a];
        }
        if (s["iskele"].Bos()) s["iskele"] = tekne.MetinVeyaNull("varsayilan_iskele");
        if (s["kapasite"].Bos()) s["kapasite"] = tekne.Tam("yolcu_kapasitesi");
        // Capacity defaults to the boat's licensed passenger count and may never exceed it. On
        // edit, it also cannot drop below the seats already sold.
        if (s.Tam("kapasite") > tekne.Tam("yolcu_kapasitesi"))
            throw new Hata($"Sefer kapasitesi ({s.Tam("kapasite")}) teknenin belgedeki yolcu kapasitesini ({tekne.Tam("yolcu_kapasitesi")}) aşamaz.");
        if (eski is not null && s.Tam("kapasite") < eski.Tam("satilan_pax")) throw new Hata($"Kapasite satılmış koltuk sayısının ({eski.Tam("satilan_pax")}) altına indirilemez.");
        // Missing prices come from one FiyatBul call for the trip date, and that result also fills
        // an empty currency.
        if (urun is not null && !s["tarih"].Bos())
        {
            Fiyat? fiyat = null; // fiyat yalnız bir kez çekilir
            foreach (var (alan, tip) in new[] { ("yetiskin_fiyat", "yetiskin"), ("cocuk_fiyat", "cocuk"), ("bebek_fiyat", "bebek") })
                if (s[alan].NullVeyaBos())
                {
                    fiyat ??= FiyatBul(app, urun.Id, Gun(s["tarih"]));
                    s[alan] = tip == "yetiskin" ? fiyat.Yetiskin : tip == "cocuk" ? fiyat.Cocuk : fiyat.Bebek;
                    if (s["doviz"].Bos()) s["doviz"] = fiyat.Doviz;
                }
        }
        if (s["doviz"].Bos()) s["doviz"] = urun?.MetinVeyaNull("doviz") ?? "eur";

        var durum = s.MetinVeyaNull("durum") ?? "satista";
        // The charter clash check runs for a non-cancelled trip that is new, changes date or boat,
        // or returns from a cancelled state. The trip occupies [date, TarihEkle(date, 1)).
        if (!SeferIptal.Contains(durum) && (eski is null || eski.Metin("tarih") != s.Metin("tarih") || eski.Tam("tekne_id") != tekne.Id || SeferIptal.Contains(eski.Metin("durum"))))
        {
            var t = Gun(s["tarih"]);
            var cakisma = CharterCakisma(app, tekne.Id, t, Tr.TarihEkle(t, 1)!, null);
            if (cakisma is not null) throw new Hata("Tekne bu tarihte charter sözleşmesinde: " + cakisma + ".");
        }
        // Expired critical documents only warn, and only when the trip enters satista.
        if (durum == "satista" && (eski is null || eski.MetinVeyaNull("durum") != "satista"))
        {
            var eksikler = TekneBelgeListesi(tekne, s.MetinVeyaNull("tarih")).Where(b => KritikBelgeler.Contains(b.Alan) && b.Durum == "suresi_doldu").ToList();
            if (eksikler.Count > 0) app.Bildir("uyari", tekne.Metin("ad") + ": süresi dolmuş belge var (" + string.Join(", ", eksikler.Select(b => b.Ad)) + "). Sefere çıkmadan önce yenileyin.");
        }
        return s;
    }

    public static void SeferSonra(Kayit s, Kayit? eski, Uygulama app)
    {
        var eskiDurum = eski?.MetinVeyaNull("durum");
        var durum = s.Metin("durum");
        if (durum == "tamamlandi" && eskiDurum != "tamamlandi") SeferTamamla(app, s);
        // On entering a cancelled state, every active reservation is cancelled: iptal_hava carries
        // over, while iptal_diger becomes iptal. The proposed refund is the collected amount,
        // never negative.
        if (SeferIptal.Contains(durum) && eskiDurum != durum)
        {
            var rezDurum = durum == "iptal_hava" ? "iptal_hava" : "iptal";
            foreach (var r in app.Listele("rezervasyon", new Kosul { ["sefer_id"] = s.Id, ["durum"] = Aktif }))
                app.Kaydet("rezervasyon", new Kayit
                {
                    ["durum"] = rezDurum,
                    ["iade_tutari"] = Math.Max(0, r.Ondalik("tahsil_edilen")),
                    ["iptal_nedeni"] = rezDurum == "iptal_hava" ? "Hava muhalefeti nedeniyle sefer iptal edildi" : "Sefer iptal edildi"
                }, r.Id);
        }
        // Runs last so the counters reflect the reservation changes above.
        SeferYenile(app, s.Id);
    }

    public static void SeferTamamla(Uygulama app, Kayit s)
    {
        // On completion, kesin bookings not checked in become no_show and open options are
        // cancelled; check_in rows are untouched.
        foreach (var r in app.Listele("rezervasyon", new Kosul { ["sefer_id"] = s.Id, ["durum"] = new[] { "kesin", "opsiyon" } }))
        {
            var degisim = r.Metin("durum") == "kesin" ? new Kayit { ["durum"] = "no_show" } : new Kayit { ["durum"] = "iptal", ["iptal_nedeni"] = "Opsiyon sefer tamamlanınca düştü" };
            app.Kaydet("rezervasyon", degisim, r.Id);
        }
        // Each crew member of the trip gets a multiplier of 1.
        YevmiyeOlustur(app, EkipAlanlari.Select(a => s.Tam(a.Alan)), Gun(s["tarih"]), s.Tam("tekne_id"), s.Id, null, 1);
        // An end reading of zero leaves the boat untouched.
        if (s.Ondalik("motor_saati_bit") > 0)
        {
            var tekne = app.Bul("tekne", s.Tam("tekne_id"));
            // Motor saati yalnız artarsa yazılır
            if (tekne is not null && s.Ondalik("motor_saati_bit") > tekne.Ondalik("motor_saati"))
                app.Db.Guncelle("tekne", new Kayit { ["motor_saati"] = s.Ondalik("motor_saati_bit") }, tekne.Id);
        }
    }

    public static readonly (string Alan, string Ad)[] EkipAlanlari = [("kaptan_id", "Kaptan"), ("tayfa1_id", "Ekip"), ("tayfa2_id", "Ekip"), ("tayfa3_id", "Ekip")];

    public static int YevmiyeOlustur(Uygulama app, IEnumerable<long> ekip, string tarih, long tekneId, long? seferId, long? charterId, long carpan)
    {
        var sayi = 0;
        // Each person is handled once, and zero ids are skipped.
        foreach (var pid in ekip.Distinct().Where(x => x != 0))
        {
            var p = app.Bul("personel", pid);
            // Only staff paid by yevmiye with a positive daily rate get a wage row.
            if (p is null || p.Metin("ucret_tipi") != "yevmiye" || p.Ondalik("yevmiye") <= 0) continue;
            var kosul = new Kosul { ["tur"] = "yevmiye", ["personel_id"] = pid };
            // The duplicate guard is per person and scoped to this sefer, or to the charter when
            // there is no sefer. An existing wage row means skip.
            if (seferId is > 0) kosul["sefer_id"] = seferId; else kosul["charter_id"] = charterId;
            if (app.Say("gider", kosul) > 0) continue;
            // The amount is the daily wage times the multiplier, at least 1: 1500 over 7 charter
            // days gives 10500. The currency defaults to try.
            app.Kaydet("gider", new Kayit
            {
                ["tarih"] = tarih, ["tekne_id"] = tekneId, ["sefer_id"] = seferId, ["charter_id"] = charterId,
                ["personel_id"] = pid, ["tur"] = "yevmiye", ["tutar"] = Yuvarla(p.Ondalik("yevmiye") * Math.Max(1, carpan), 2), ["doviz"] = p.MetinVeyaNull("doviz") ?? "try",
                ["odendi"] = 0, ["aciklama"] = (seferId is > 0 ? "Sefer" : "Charter") + " yevmiyesi (otomatik" + (carpan > 1 ? $", {carpan} gün" : string.Empty) + ")"
            });
            sayi++;
        }
        return sayi;
    }

    /// <summary>Erteleme (hedef varsa) ya da toplu iptal.</summary>
    public static (int Ertelenen, int IptalSayi) HavaIptali(Uygulama app, long seferId, long? hedefId = null)
    {
        var sefer = app.Bul("sefer", seferId) ?? throw new Hata("Sefer bulunamadı.");
        // Trips that are already finished or cancelled are refused.
        if (SeferBitmis.Contains(sefer.Metin("durum"))) throw new Hata("Bu sefer tamamlanmış ya da zaten iptal edilmiş.");
        var hedef = hedefId is > 0 ? app.Bul("sefer", hedefId.Value) : null;
        // The target must exist, differ from the source and be open for sale.
        if (hedefId is > 0 && (hedef is null || hedefId == seferId || SeferKapali.Contains(hedef.Metin("durum"))))
            throw new Hata("Erteleme için satışa açık başka bir sefer seçin.");
        var ertelenen = 0;
        var iptalSayi = 0;
        app.Db.Islem(() =>
        {
            if (hedefId is > 0)
                foreach (var r in app.Listele("rezervasyon", new Kosul { ["sefer_id"] = seferId, ["durum"] = Aktif }))
                {
                    var h = app.Bul("sefer", hedefId.Value);
                    var kanal = r.Tam("satis_kanali_id");
                    // IzinliPax counts from the database, so each move reduces the room left for
                    // the next reservation. Bookings that do not fit stay on the source trip.
                    // Moved ones keep opsiyon, others become kesin, and onceki_sefer_id records
                    // the source.
                    if (r.Tam("pax") <= IzinliPax(app, h!, kanal == 0 ? null : kanal, null))
                    {
                        app.Kaydet("rezervasyon", new Kayit { ["sefer_id"] = hedefId, ["onceki_sefer_id"] = seferId, ["durum"] = r.Metin("durum") == "opsiyon" ? "opsiyon" : "kesin", ["iptal_nedeni"] = "Hava muhalefeti: " + sefer.Metin("sefer_no") + " seferinden ertelendi" }, r.Id);
                        ertelenen++;
                    }
                }
            // The status change and the count both run inside the same Islem call as the moves.
            app.Kaydet("sefer", new Kayit { ["durum"] = "iptal_hava" }, seferId);
            iptalSayi = app.Say("rezervasyon", new Kosul { ["sefer_id"] = seferId, ["durum"] = "iptal_hava" });
        });
        return (ertelenen, iptalSayi);
    }

    /// <summary>Erteleme ya da iptal (varsa iade tutarıyla) mesajı.</summary>
    public static string IptalMesaji(Uygulama app, Kayit r, Kayit sefer)
    {
        var firma = app.Ayar("firma_adi", "GalvaTro") ?? "GalvaTro";
        var urun = app.Bul("urun", sefer.Tam("urun_id"));
        var dilEn = (r.MetinVeyaNull("dil") ?? "tr") == "en";
        var adUrun = dilEn ? (urun?.MetinVeyaNull("ad_en") ?? urun?.Metin("ad") ?? string.Empty) : urun?.Metin("ad") ?? string.Empty;
        var sefTarih = Tr.TarihBicim(sefer["tarih"]) + " " + sefer.Metin("kalkis_saati");
        var lider = r.Metin("lider_yolcu");
        // A reservation whose sefer_id no longer matches the given trip counts as postponed, and
        // the message names its new trip.
        if (r.Tam("sefer_id") != sefer.Id)
        {
            var yeni = app.Bul("sefer", r.Tam("sefer_id"));
            var yeniTarih = Tr.TarihBicim(yeni?["tarih"]) + " " + yeni?.Metin("kalkis_saati");
            return dilEn
                ? $"Dear {lider}, due to adverse weather our {adUrun} trip on {sefTarih} has been rescheduled to {yeniTarih}. Your booking {r.Metin("rez_no")} remains valid. {firma}"
                : $"Sayın {lider}, {sefTarih} tarihli {adUrun} turumuz hava muhalefeti nedeniyle {yeniTarih} seferine ertelenmiştir. {r.Metin("rez_no")} numaralı rezervasyonunuz geçerlidir. {firma}";
        }
        // The refund sentence appears only when iade_tutari is positive.
        var iade = r.Ondalik("iade_tutari") > 0 ? Para(r["iade_tutari"], r.Metin("doviz")) : string.Empty;
        return dilEn
            ? $"Dear {lider}, due to adverse weather our {adUrun} trip on {sefTarih} has been cancelled." + (iade.Length > 0 ? " Your payment of " + iade + " will be refunded." : string.Empty) + " We apologise for the inconvenience. " + firma
            : $"Sayın {lider}, {sefTarih} tarihli {adUrun} turumuz hava muhalefeti nedeniyle iptal edilmiştir." + (iade.Length > 0 ? " " + iade + " tutarındaki ödemeniz iade edilecektir." : string.Empty) + " Anlayışınız için teşekkür ederiz. " + firma;
    }

    public static string KanalIptalMesaji(Uygulama app, Kayit kanal, Kayit sefer, IEnumerable<Kayit> rezler)
    {
        // The message is addressed to yetkili, or to unvan when that is empty. Each reservation
        // gets a line saying postponed to its new trip, or cancelled with its refund.
        var baslik = "Sayın " + (kanal.MetinVeyaNull("yetkili") ?? kanal.Metin("unvan")) + ", " + Tr.TarihBicim(sefer["tarih"]) + " " + sefer.Metin("kalkis_saati") + " " + app.GorunumAdi("urun", sefer.Tam("urun_id")) + " seferimiz hava muhalefeti nedeniyle iptal edilmiştir. Etkilenen rezervasyonlarınız:";
        foreach (var r in rezler)
            baslik += "\n- " + r.Metin("rez_no") + (r["kanal_voucher_no"].Bos() ? string.Empty : " (" + r.Metin("kanal_voucher_no") + ")") + " " + r.Metin("lider_yolcu") + " " + r.Tam("pax") + " kişi: " + (
                r.Tam("sefer_id") != sefer.Id
                    ? "ertelendi → " + SeferAdi(app, app.Bul("sefer", r.Tam("sefer_id")))
                    : "iptal" + (r.Ondalik("iade_tutari") > 0 ? ", iade " + Para(r["iade_tutari"], r.Metin("doviz")) : string.Empty));
        return baslik + "\n" + (app.Ayar("firma_adi", "GalvaTro") ?? "GalvaTro");
    }

    /// <summary>Transfer noktası grubu: nokta, en erken alınış saati, kişi sayısı ve rezervasyonlar.</summary>
    public sealed class PickupGrubu(string nokta)
    {
        public string Nokta { get; } = nokta;
        /// <summary>
        /// "99:99" sorts after any real HH:mm value and stands for an unknown time.
        /// </summary>
        public string Saat { get; set; } = "99:99";
        public long Pax { get; set; }
        public List<Kayit> Rez { get; } = [];
    }

    public static List<PickupGrubu> PickupListesi(Uygulama app, Kayit s)
    {
        var gruplar = new List<PickupGrubu>();
        foreach (var r in app.Listele("rezervasyon", new Kosul { ["sefer_id"] = s.Id, ["durum"] = Aktif }, "pickup_saati ASC, otel ASC"))
        {
            // Active bookings only. The point is pickup_noktasi, then otel, and otherwise a
            // meeting at the pier.
            var nokta = (r.MetinVeyaNull("pickup_noktasi") ?? r.Metin("otel")).Trim();
            if (nokta.Length == 0) nokta = "İskelede buluşma";
            // One group per exact point text. The group time is the earliest pickup among its
            // bookings: 09:15 and 08:50 at the same hotel give 08:50.
            var g = gruplar.FirstOrDefault(x => x.Nokta == nokta) ?? new PickupGrubu(nokta);
            if (!gruplar.Contains(g)) gruplar.Add(g);
            var saat = r.MetinVeyaNull("pickup_saati") ?? "99:99";
            if (string.CompareOrdinal(saat, g.Saat) < 0) g.Saat = saat;
            g.Pax += r.Tam("pax");
            g.Rez.Add(r);
        }
        return gruplar.OrderBy(g => g.Saat, StringComparer.Ordinal).ToList();
    }

    public static string PickupMetin(Uygulama app, Kayit s)
    {
        var gruplar = PickupListesi(app, s);
        if (gruplar.Count == 0) return string.Empty;
        var t = "Transfer listesi — " + SeferAdi(app, s) + "\n";
        foreach (var g in gruplar)
        {
            // Groups with an unknown time show only the point.
            t += "\n" + (g.Saat != "99:99" ? g.Saat + " " : string.Empty) + g.Nokta + " (" + g.Pax + " kişi)";
            foreach (var r in g.Rez)
                t += "\n - " + r.Metin("lider_yolcu") + " " + r.Tam("pax") + " kişi" + (r["oda_no"].Bos() ? string.Empty : " oda " + r.Metin("oda_no")) + (r["telefon"].Bos() ? string.Empty : " " + Tr.TelefonBicim(r.Metin("telefon")));
        }
        return t;
    }

    public sealed record ManifestoVerisi(List<Kayit> Yolcular, List<Kayit> Ekip, Kayit? Tekne, List<string> Uyarilar, string? Engel);

    /// <summary>
    /// Manifesto verisi: yalnız check-in yapmış yolcular girer; engel varsa manifesto üretilmez.
    /// </summary>
    public static ManifestoVerisi Manifesto(Uygulama app, Kayit s)
    {
        // Only passengers on this sefer with checkin = 1 are listed.
        var yolcular = app.Listele("yolcu", new Kosul { ["sefer_id"] = s.Id, ["checkin"] = 1 }, "soyad ASC, ad ASC");
        var uyarilar = new List<string>();
        var eksik = yolcular.Count(y => y["ad"].Bos() || y["soyad"].Bos() || y["uyruk"].Bos() || y["belge_no"].Bos() || y["dogum_tarihi"].Bos());
        if (eksik > 0) uyarilar.Add(eksik + " yolcunun manifesto bilgisi eksik (ad, soyad, uyruk, belge no ve doğum tarihi zorunlu).");
        string? engel = null;
        // Only more checked-in passengers than capacity blocks the manifest; every other finding
        // is a warning.
        if (yolcular.Count > s.Tam("kapasite"))
            engel = "Check-in yapan yolcu sayısı (" + yolcular.Count + ") sefer kapasitesini (" + s.Tam("kapasite") + ") aşıyor; manifesto üretilemez.";

        var ekip = new List<Kayit>();
        // Crew is collected in EkipAlanlari order, with duplicates and missing staff dropped.
        foreach (var (alan, _) in EkipAlanlari)
        {
            var pid = s.Tam(alan);
            if (pid == 0 || ekip.Any(e => e.Id == pid)) continue;
            var p = app.Bul("personel", pid);
            if (p is not null) ekip.Add(p);
        }
        var tekne = app.Bul("tekne", s.Tam("tekne_id"));
        if (ekip.Count == 0) uyarilar.Add("Sefere kaptan atanmamış.");
        else if (tekne is not null && ekip.Count < tekne.Tam("asgari_murettebat")) uyarilar.Add("Sefer ekibi (" + ekip.Count + " kişi) asgari emniyetli mürettebat sayısının (" + tekne.Tam("asgari_murettebat") + ") altında.");
        foreach (var p in ekip)
        {
            // Documents are judged against the trip date, not today.
            var sorun = PersonelBelgeSorun(p, s.Metin("tarih"));
            if (sorun is not null) uyarilar.Add(p.Metin("ad_soyad") + ": " + sorun + ".");
        }
        // Compares the pax of check_in reservations with the listed passengers, which reveals
        // missing or extra passenger rows.
        var kisi = app.Db.DegerTam("SELECT COALESCE(SUM(`pax`),0) FROM `rezervasyon` WHERE `sefer_id` = ? AND `durum` = 'check_in'", s.Id);
        if (kisi != yolcular.Count) uyarilar.Add("Check-in yapan rezervasyonların kişi sayısı (" + kisi + ") ile manifestodaki yolcu sayısı (" + yolcular.Count + ") farklı.");
        return new ManifestoVerisi(yolcular, ekip, tekne, uyarilar, engel);
    }
}
