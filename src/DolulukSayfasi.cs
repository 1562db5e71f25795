/*
 * Builds the daily occupancy page. For one date it shows each departure as a card with its counts,
 * per-channel quota rows and action buttons. Totals sit above the cards and a quick-sale form sits
 * below them. Ciz reads the page parameters, TarihCubugu rewrites them to move between dates, and
 * HizliSatis saves a booking, with an optional cash movement, in one database transaction. Agency
 * users see only their own channels. Every navigation changes the shared SayfaBaglami parameters
 * and calls Yenile, so the page is rebuilt from scratch each time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;
using static CY.Arayuz.Ui;

namespace GalvaTro;

public static class DolulukSayfasi
{
    /// <summary>
    /// Invariant culture keeps dates and numbers in a fixed format, such as yyyy-MM-dd and plain
    /// digits, whatever the machine locale.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Returns the bare panel when an agency user has no channel. Otherwise it returns a
    /// SayfaIcerigi whose subtitle is the long form of the date.
    /// </summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // A missing or unparsable date parameter falls back to today. A parsed one is normalised
        // to yyyy-MM-dd, the form used for the query, for comparisons and for TarihCubugu.
        string tarih = Tr.TarihCoz(Pt.Metin(b.Al("tarih"))) is { } t ? t.ToString("yyyy-MM-dd", Inv) : Tr.Bugun();
        // Null means no channel restriction. For agency users this is the list of their channel
        // ids, which may be empty.
        var izinliKanallar = Pt.Rol(app) == "acente" ? Pt.AcenteKanallari(app) : null;
        // Runs before any departure status is computed below; the count it returns drives the
        // notice.
        int iptal = Pt.OpsiyonTemizle(app);

        // Ordering by id after departure time keeps cards in a stable order when two departures
        // share a time.
        var seferler = app.Listele("sefer", new Kosul { ["tarih"] = tarih }, "kalkis_saati ASC, id ASC");
        string seciliMetin = Pt.Metin(b.Al("sefer"));
        // A non-numeric or empty departure parameter becomes 0. No departure has that id, so the
        // quick-sale form below falls back to the first sellable one.
        long secili = Cevir.SayisalMi(seciliMetin) ? Cevir.Tam(seciliMetin) : 0;
        // Unrestricted users get every active channel. Agency users get exactly their own channel
        // ids, with no active filter.
        var kanallar = app.Listele("satis_kanali", izinliKanallar is null ? new Kosul { ["aktif"] = 1 } : new Kosul { ["id"] = izinliKanallar }, "unvan ASC");

        var kok = Dikey(16, [TarihCubugu(b, tarih)]);
        if (iptal > 0)
            kok.Children.Add(Uyari($"Süresi dolan {iptal} opsiyonlu rezervasyon iptal edildi; koltuklar serbest bırakıldı.", "bilgi"));
        // An empty list, as opposed to null, means an agency user with no channel, so nothing else
        // is drawn.
        if (izinliKanallar is { Count: 0 })
        {
            kok.Children.Add(Uyari("Portal kullanıcınız bir satış kanalına bağlı değil; işletmeyle iletişime geçin.", "uyari"));
            return kok;
        }
        if (seferler.Count == 0)
        {
            // Only the operations role gets the shortcut to generate departures.
            var ustBtn = app.Kimlik.RolIzinli(new[] { "operasyon" }) ? Buton("Toplu sefer üret", "ana", "takvim", () => Gezgin.Sayfa("sefer-uret")) : null;
            kok.Children.Add(Kart(Bos(Tr.TarihUzun(tarih) + " için sefer yok.", "gemi", ustBtn)));
            return new SayfaIcerigi(kok) { AltBaslik = Tr.TarihUzun(tarih) };
        }

        var kartlar = new List<UIElement>();
        var satilabilir = new List<(long Id, string Etiket)>();
        long toplamKapasite = 0, toplamSatilan = 0;
        foreach (var s in seferler)
        {
            var d = Pt.SeferDurum(app, s);
            toplamKapasite += d.Kapasite;
            toplamSatilan += d.Satilan;
            // Closed departures get no Sell button, are left out of the quick-sale list and are
            // dimmed.
            bool kapali = Pt.SeferKapali.Contains(s.Metin("durum"));
            // Example: 45 sold of 50 gives 90; 60 sold of 50 gives 120, capped at 100. Zero
            // capacity gives 0 instead of dividing by zero.
            long doluluk = d.Kapasite > 0 ? Math.Min(100L, (long)Pt.Yuvarla((decimal)d.Satilan / d.Kapasite * 100, 0)) : 0;
            long sid = s.Id;
            var gorunum = new DockPanel { LastChildFill = true };
            var durumRozetBagi = SecimRozeti(app, "sefer", "durum", s["durum"]);
            if (durumRozetBagi is FrameworkElement rozet) { rozet.VerticalAlignment = VerticalAlignment.Top; rozet.Margin = new(8, 0, 0, 0); }
            // The badge must be docked and added before the text, because LastChildFill makes the
            // last child take the remaining space.
            DockPanel.SetDock(durumRozetBagi, Dock.Right);
            gorunum.Children.Add(durumRozetBagi);
            gorunum.Children.Add(IkiSatir(s.Metin("kalkis_saati") + "  " + app.GorunumAdi("urun", s.Tam("urun_id")),
                app.GorunumAdi("tekne", s.Tam("tekne_id")) + " · " + s.Metin("iskele")));
            // 90 and above is red, 60 to 89 is orange, and anything lower is green.
            var cubuk = IlerlemeCubugu(doluluk / 100d, doluluk >= 90 ? "kirmizi" : doluluk >= 60 ? "turuncu" : "yesil", 8);
            cubuk.ToolTip = "Doluluk %" + doluluk;
            var ozet = new WrapPanel();
            // The check-in count comes from the departure row; the other four come from the
            // computed status.
            foreach (var (etiket, sayi) in new[] { ("Kapasite", d.Kapasite), ("Satılan", d.Satilan), ("Check-in", s.Tam("checkin_pax")), ("Kalan", d.Kalan), ("Havuz", d.Havuz) })
            {
                var deger = ZenginYazi(etiket + " ", (sayi.ToString(Inv), true));
                deger.FontSize = 12.5;
                deger.Margin = new(0, 0, 14, 2);
                ozet.Children.Add(deger);
            }
            var ic = Dikey(10, [gorunum, cubuk, ozet]);
            foreach (var k in d.Kontenjan)
            {
                // Agency users see only the quota rows of their own channels.
                if (izinliKanallar != null && !izinliKanallar.Contains(k.KanalId)) continue;
                // Release is read as yyyy-MM-dd HH:mm. On the departure day only HH:mm is shown;
                // otherwise dd.MM HH:mm is shown.
                string zaman = k.Release[..10] == Pt.Gun(s["tarih"]) ? k.Release[11..16] : k.Release[8..10] + "." + k.Release[5..7] + " " + k.Release[11..16];
                var satir = new WrapPanel();
                var etiket = Yazi(app.GorunumAdi("satis_kanali", k.KanalId) + ": " + k.Satilan + "/" + k.Gunluk, false, 12.5, false, false);
                etiket.Margin = new(0, 0, 8, 2);
                etiket.VerticalAlignment = VerticalAlignment.Center;
                satir.Children.Add(etiket);
                // A released quota is shown as returned to the pool. Otherwise it is shown as
                // blocked until its release time.
                satir.Children.Add(k.Serbest ? Rozet("havuza döndü", "gri", true) : Rozet("bloke · release " + zaman, "mavi", true));
                ic.Children.Add(satir);
            }
            var butonlar = new List<UIElement>();
            // Sell stores this departure as the page parameter and refreshes, so the quick-sale
            // form comes back with it preselected.
            if (!kapali) { butonlar.Add(Buton("Sat", "ana", "sepet", () => b.Parametre("sefer", sid).Yenile())); satilabilir.Add((sid, s.Metin("kalkis_saati") + " · " + app.GorunumAdi("urun", s.Tam("urun_id")) + " (kalan " + d.Kalan + ")")); }
            if (app.Kimlik.Izin("rezervasyon", "oku")) butonlar.Add(Buton("Liste", "hayalet", "liste", () => Gezgin.Liste("rezervasyon", new { sefer_id = sid })));
            if (app.Kimlik.RolIzinli(new[] { "operasyon" }))
            {
                butonlar.Add(Buton("Check-in", "hayalet", "onay", () => Gezgin.Sayfa("checkin", new { sefer = sid })));
                butonlar.Add(Buton("Transfer", "hayalet", "yazdir", () => Gezgin.Yazdir("sefer", sid, "pickup")));
                // Weather cancellation is offered only while the status is not in the finished
                // set.
                if (!Pt.SeferBitmis.Contains(s.Metin("durum"))) butonlar.Add(Buton("Hava iptali", "tehlike", "uyari", () => Gezgin.Sayfa("hava-iptali", new { sefer = sid })));
            }
            ic.Children.Add(PtArayuz.Dugmeler(butonlar));
            var kart = Kart(ic);
            if (kapali) kart.Opacity = 0.72;
            kartlar.Add(kart);
        }

        kok.Children.Add(DengeliIzgara([Istatistik("Sefer", seferler.Count.ToString(Inv), "gemi", "mavi"),
            Istatistik("Kapasite", toplamKapasite.ToString(Inv), "kullanicilar", "mor"),
            Istatistik("Satılan", toplamSatilan.ToString(Inv), "sepet", "turuncu"),
            Istatistik("Doluluk", "%" + (toplamKapasite > 0 ? (long)Pt.Yuvarla((decimal)toplamSatilan / toplamKapasite * 100, 0) : 0L), "grafik", "yesil"),
        ], 4, 16, 200));
        kok.Children.Add(Izgara(kartlar, 3, 16, 330));
        if (satilabilir.Count > 0)
        {
            // A stale selection, or the 0 from a bad parameter, falls back to the first sellable
            // departure.
            if (satilabilir.All(x => x.Id != secili)) secili = satilabilir[0].Id;
            kok.Children.Add(Kart(HizliSatis(app, b, tarih, satilabilir, secili, kanallar, izinliKanallar), "Hızlı satış"));
        }
        return new SayfaIcerigi(kok) { AltBaslik = Tr.TarihUzun(tarih) };
    }

    private static UIElement TarihCubugu(SayfaBaglami b, string tarih)
    {
        string onceki = Tr.TarihEkle(tarih, -1, "day"), sonraki = Tr.TarihEkle(tarih, 1, "day");
        // Clearing every parameter also drops any selected departure, so a new date starts with
        // the default selection.
        Action<string> git = t => { b.Parametreler.Clear(); b.Parametreler["tarih"] = t; b.Yenile(); };
        var secim = Tarih(null, Tr.TarihCoz(tarih), false);
        secim.Width = 170;
        var yigin = Yatay(8, [
            Buton("‹ " + Tr.TarihBicim(onceki), "hayalet", null, () => git(onceki)),
            secim,
            Buton("Göster", "ikincil", "takvim", () => git(secim.Deger is { } d ? d.ToString("yyyy-MM-dd", Inv) : Tr.Bugun())),
            Buton(Tr.TarihBicim(sonraki) + " ›", "hayalet", null, () => git(sonraki)),
        ]);
        // The Today button appears only when another date is shown.
        if (tarih != Tr.Bugun()) yigin.Children.Add(Buton("Bugün", "hayalet", null, () => git(Tr.Bugun())));
        return Kart(yigin);
    }

    private static UIElement HizliSatis(Uygulama app, SayfaBaglami b, string tarih, List<(long Id, string Etiket)> satilabilir, long secili, List<Kayit> kanallar, List<long>? acenteKanallari)
    {
        const int asgariYetiskin = 2;
        const int azamiKisi = 300, azamiBebek = 100;
        var sefer = Secim("Sefer", satilabilir.Select(x => new SecimOgesi(x.Id.ToString(Inv), x.Etiket)), secili.ToString(Inv));
        // Agency users default to their first channel with no placeholder. Office users get the
        // placeholder, which stands for no channel, meaning the general pool.
        var kanal = Secim("Satış kanalı", kanallar.Select(k => new SecimOgesi(k.Id.ToString(Inv), k.Metin("unvan"))), acenteKanallari is { Count: > 0 } ? acenteKanallari[0].ToString(Inv) : null, acenteKanallari is null ? "Ofis / doğrudan (genel havuz)" : null);
        var voucher = Metin("Kanal voucher no");
        // Adults start at 2 and are limited to 0–300; children share that range, and infants are
        // limited to 0–100.
        var yetiskin = Sayi("Yetişkin", asgariYetiskin, 0, null, false, null, null, 0, azamiKisi);
        var cocuk = Sayi("Çocuk", 0, 0, null, false, null, null, 0, azamiKisi);
        var bebek = Sayi("Bebek", 0, 0, null, false, null, null, 0, azamiBebek);
        var lider = Metin("Lider yolcu", null, null, true);
        var telefon = Metin("Telefon (WhatsApp)");
        var otel = Metin("Otel");
        var oda = Metin("Oda no");
        var dil = Secim("Voucher dili", [new("tr", "Türkçe"), new("en", "English")], "tr");
        var pickup = Metin("Pick-up noktası");
        var pickupSaat = Metin("Pick-up saati", null, "SS:DD");
        var durum = Secim("Durum", [new("kesin", "Kesin"), new("opsiyon", "Opsiyon (24 saat)")], "kesin");
        // Only operations and sales roles see the payment fields. For everyone else the amount and
        // till are forced to empty when the booking is saved, whatever the hidden controls hold.
        bool odemeVar = app.Kimlik.RolIzinli(new[] { "operasyon", "satis" });
        var odeme = Sayi("Alınan ödeme", null, 2, null, false, null, null, 0, null);
        // The empty code stands for no payment and never matches a till, so no cash movement
        // follows.
        var kasa = Secim("Ödeme kasası", new[] { new SecimOgesi(string.Empty, "Ödeme alınmadı") }.Concat(Pt.KasaListesi.Select(k => new SecimOgesi(k.Kod, k.Ad))), string.Empty);
        var alanlar = new List<(UIElement Eleman, AlanGenisligi Genislik)>
        {
            (sefer, AlanGenisligi.Tam),
            (kanal, AlanGenisligi.Yari),
            (voucher, AlanGenisligi.Yari),
            (yetiskin, AlanGenisligi.UcteBir),
            (cocuk, AlanGenisligi.UcteBir),
            (bebek, AlanGenisligi.UcteBir),
            (lider, AlanGenisligi.Yari),
            (telefon, AlanGenisligi.Yari),
            (otel, AlanGenisligi.UcteBir),
            (oda, AlanGenisligi.UcteBir),
            (dil, AlanGenisligi.UcteBir),
            (pickup, AlanGenisligi.Yari),
            (pickupSaat, AlanGenisligi.Ceyrek),
            (durum, AlanGenisligi.Ceyrek),
        };
        if (odemeVar)
        {
            alanlar.Add((odeme, AlanGenisligi.Yari));
            alanlar.Add((kasa, AlanGenisligi.Yari));
        }
        var form = Form([.. alanlar]);
        var kaydet = Buton("Rezervasyonu kaydet", "ana", "onay", () =>
        {
            long sid = Cevir.Tam(sefer.SeciliDeger);
            var veri = new Kayit
            {
                ["sefer_id"] = sid,
                ["satis_kanali_id"] = Cevir.Tam(kanal.SeciliDeger) is var ck && ck > 0 ? ck : null,
                ["lider_yolcu"] = lider.Deger.Trim(),
                ["telefon"] = BosIse(telefon.Deger),
                ["dil"] = dil.SeciliDeger == "en" ? "en" : "tr",
                ["otel"] = BosIse(otel.Deger),
                ["oda_no"] = BosIse(oda.Deger),
                ["pickup_noktasi"] = BosIse(pickup.Deger),
                ["pickup_saati"] = BosIse(pickupSaat.Deger),
                ["yetiskin"] = (long)(yetiskin.Deger ?? 0),
                ["cocuk"] = (long)(cocuk.Deger ?? 0),
                ["bebek"] = (long)(bebek.Deger ?? 0),
                ["kanal_voucher_no"] = BosIse(voucher.Deger),
                ["durum"] = durum.SeciliDeger == "opsiyon" ? "opsiyon" : "kesin",
            };
            // Users without the payment fields always save amount 0 and an empty till.
            decimal tutar = odemeVar ? odeme.Deger ?? 0m : 0m;
            string kasaKod = odemeVar ? kasa.SeciliDeger ?? string.Empty : string.Empty;
            long id = 0;
            // The booking and its payment are saved together in one transaction. If Dene reports
            // failure, the departure id is kept in the parameters and the form stays as typed,
            // with no refresh.
            if (!PtArayuz.Dene(app, () => app.Db.Islem(() =>
            {
                id = app.Kaydet("rezervasyon", veri);
                // Example: 500 with a known till writes an incoming movement linked to the new
                // booking; 0, or no till, saves the booking only.
                if (tutar > 0 && Pt.Kasalar.ContainsKey(kasaKod))
                {
                    long personel = Pt.PersonelId(app);
                    // A staff id of 0 is stored as null.
                    app.Kaydet("kasa_hareket", new Kayit { ["kasa"] = kasaKod, ["tur"] = "rezervasyon_tahsilat", ["yon"] = "giris", ["tutar"] = tutar, ["rezervasyon_id"] = id, ["personel_id"] = personel == 0 ? null : personel, ["aciklama"] = "Hızlı satış tahsilatı" }, null, null, KaydetSecenek.SessizSecenek);
                }
            })))
            {
                b.Parametreler["sefer"] = sid.ToString(Inv);
                return;
            }
            // Booking number, pax and gross amount are read back from the stored row, since the
            // form never sets them.
            var kayit = app.Bul("rezervasyon", id)!;
            app.Bildir("basari", kayit.Metin("rez_no") + " kaydedildi (" + kayit.Tam("pax") + " kişi, " + Pt.Para(kayit["brut_tutar"], kayit.Metin("doviz")) + "). Voucher'ı yazdırabilir ya da WhatsApp ile gönderebilirsiniz.");
            KayitIslemleri.Duyur("rezervasyon", id);
            KayitIslemleri.Duyur("sefer", sid);
            // The page is refreshed first so the new counts show, then the booking opens.
            b.Yenile();
            Gezgin.Ac("rezervasyon", id);
        });
        return Dikey(12, [form, Yatay(8, [kaydet]),
            PtArayuz.Not("Fiyat seferin fiyat döneminden gelir; komisyon kanal modeline göre hesaplanır. Kanal kontenjanı release saatine kadar kanala ayrılır, sonrasında genel havuza döner; kapasite ve kontenjan aşımı kaydedilmez.")]);
    }

    /// <summary>
    /// Blank or whitespace input becomes null so the column is left empty; other input is trimmed.
    /// </summary>
    private static string? BosIse(string s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
