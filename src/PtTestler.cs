/*
 * Registers the module's behaviour tests with a Davranis runner. Each d.Test lambda receives an
 * app, builds its own boats, products, trips, channels and bookings through the helpers and
 * app.Kaydet, then checks the stored results with app.Dogrula. Hazirla and Rez supply the fixed
 * fixture prices (adult 30 €, child 15 €) that most expected amounts are built from. Reddedildi
 * turns a rule violation, thrown as Hata, into a boolean. The portal and exchange-rate tests
 * change the session user and settings, and put them back in finally blocks so later tests are
 * unaffected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using CY.Arayuz;
using CY.Veri;

namespace GalvaTro;

/// <summary>
/// Modülün davranış testleri: kapasite, kanal kontenjanı, belgeli komisyon, kanal bakiyesi, döviz bozma,
/// sayım farkı, hava iptali, charter, MRZ, opsiyon ve acente portalı akışları.
/// </summary>
public static class PtTestler
{
    /// <summary>
    /// Counter shared by every call to Hazirla so that boat and product names differ between
    /// fixtures.
    /// </summary>
    private static int _sayac;

    /// <summary>Bugüne göre gün farkından tarih.</summary>
    private static string G(int fark) => Tr.TarihEkle(Tr.Bugun(), fark);

    /// <summary>Test için tekne + ürün + sefer oluşturulup seferin kimliğini döndürür.</summary>
    private static (long Tekne, long Urun, long Sefer) Hazirla(Uygulama app, long kapasite, int gun, Kayit? ek = null)
    {
        // Interlocked makes the increment atomic, so two fixtures built at the same moment still
        // get different numbers.
        int no = Interlocked.Increment(ref _sayac);
        long tekne = app.Kaydet(
            "tekne",
            new Kayit
            {
                ["ad"] = $"Test teknesi {no}",
                ["tur"] = "gunluk_tur",
                ["yolcu_kapasitesi"] = kapasite,
                ["asgari_murettebat"] = 1,
                ["aktif"] = 1,
            },
            secenek: KaydetSecenek.SessizSecenek);
        // The product prices set here (adult 30, child 15, infant 0, in eur) are the base for the
        // expected gross amounts in later tests. For example, 2 adults + 1 child = 75 €.
        long urun = app.Kaydet(
            "urun",
            new Kayit
            {
                ["ad"] = $"Test turu {no}",
                ["kategori"] = "gunluk_tur",
                ["tekne_id"] = tekne,
                ["kalkis_saati"] = "10:00",
                ["donus_saati"] = "16:00",
                ["doviz"] = "eur",
                ["yetiskin_fiyat"] = 30,
                ["cocuk_fiyat"] = 15,
                ["bebek_fiyat"] = 0,
                ["aktif"] = 1,
            },
            secenek: KaydetSecenek.SessizSecenek);
        var sefer = new Kayit
        {
            ["tarih"] = G(gun),
            ["urun_id"] = urun,
            ["tekne_id"] = tekne,
            ["durum"] = "satista",
        };
        // Keys in ek overwrite the defaults set just above. The portal test uses this to replace
        // tarih and add kalkis_saati, and the no-show test uses it to add a captain.
        if (ek is not null)
        {
            foreach (var (anahtar, deger) in ek)
            {
                sefer[anahtar] = deger;
            }
        }
        // The trip is saved last because it refers to both the boat id and the product id created
        // above.
        long seferKimlik = app.Kaydet("sefer", sefer, secenek: KaydetSecenek.SessizSecenek);
        return (tekne, urun, seferKimlik);
    }

    /// <summary>Kuralı ihlal eden kaydın reddedildiğini sınar.</summary>
    private static bool Reddedildi(Action fn)
    {
        // Returns true only when fn throws Hata. Any other exception is not caught and fails the
        // test. If fn succeeds, whatever it saved stays in place.
        try
        {
            fn();
            return false;
        }
        catch (Hata)
        {
            return true;
        }
    }

    /// <summary>
    /// A null kanal means an office sale with no channel. Infants are always 0, so the gross amount
    /// is yetiskin × 30 + cocuk × 15 from the Hazirla product.
    /// </summary>
    private static long Rez(Uygulama app, long sefer, long? kanal, long yetiskin,
        long cocuk = 0, string durum = "kesin") =>
        app.Kaydet("rezervasyon", new Kayit
        {
            ["sefer_id"] = sefer,
            ["satis_kanali_id"] = kanal,
            ["lider_yolcu"] = "Test Yolcu",
            ["yetiskin"] = yetiskin,
            ["cocuk"] = cocuk,
            ["bebek"] = 0,
            ["durum"] = durum,
        }, secenek: KaydetSecenek.SessizSecenek);

    /// <summary>
    /// Each d.Test call registers a name and a lambda. The lambdas run only when the Davranis
    /// runner executes them, not here.
    /// </summary>
    public static void Kaydet(Davranis d)
    {
        // ------------------------------------------------------- kapasite & havuz
        d.Test("Kapasite, belge sınırı ve release saatli kanal kontenjanı", app =>
        {
            // The boat holds 20 seats and the trip is five days ahead, about 120 hours. The
            // release checks below depend on that distance.
            var (tekne, urun, sefer) = Hazirla(app, kapasite: 20, gun: 5);

            // 1) Belgeli tekne kapasitesinden fazla sefer reddedilir.
            app.Dogrula(Reddedildi(() => app.Kaydet("sefer", new Kayit
            {
                ["tarih"] = G(6), ["urun_id"] = urun, ["tekne_id"] = tekne, ["kapasite"] = 25,
            }, secenek: null)),
                "Belgedeki yolcu kapasitesini aşan sefer reddedilmeli.");

            // 2) Kanal kontenjanı 8, 24 saat release — bugünden aktif.
            long kanal = app.Kaydet("satis_kanali", new Kayit
            {
                ["unvan"] = "Test acentesi K", ["tur"] = "acente", ["komisyon_tipi"] = "yok",
                ["tahsilat_modeli"] = "teknede_tahsil", ["havuzdan_satabilir"] = 0, ["aktif"] = 1,
            });
            // The allotment reserves 8 seats per day for the channel from today for 30 days, so it
            // covers the trip. A 24-hour release means the seats stay held until one day before
            // departure, which is far off at 120 hours.
            long kontenjan = app.Kaydet("kanal_kontenjan", new Kayit
            {
                ["satis_kanali_id"] = kanal, ["urun_id"] = urun, ["tekne_id"] = tekne,
                ["baslangic_tarihi"] = Tr.Bugun(), ["bitis_tarihi"] = G(30),
                ["gunluk_koltuk"] = 8, ["release_saat"] = 24, ["aktif"] = 1,
            });

            // 3) Ofis 12 koltuk satar; kalan 8 koltuk kanal payı olarak bloke kalır.
            Rez(app, sefer, null, 12);
            // 20 seats − 8 held for the channel = 12 open to the office. After the 12-seat office
            // booking, a 13th seat must be refused.
            app.Dogrula(Reddedildi(() => Rez(app, sefer, null, 1)),
                "Kanal payı (8) bloke iken ofis 13. koltuğu satamamalı.");

            // 4) Kanal kullanmadığı koltukları release öncesi serbest bırakmaz.
            Rez(app, sefer, kanal, 5);
            // The channel has used 5 of its 8 seats. The other 3 stay blocked because release is
            // still 24 hours before departure, so the office still cannot sell.
            app.Dogrula(Reddedildi(() => Rez(app, sefer, null, 1)),
                "Kanalın kullanılmayan 3 koltuğu release öncesi bloke kalmalı.");
            // SeferDurum reports the held and open seat counts. Expected: 8 − 5 = 3 blocked, and
            // 20 − 12 − 5 − 3 = 0 seats left in the pool.
            var ozet = Pt.SeferDurum(app, app.Bul("sefer", sefer)!, null);
            app.Dogrula(ozet.Bloke == 3 && ozet.Havuz == 0,
                $"Bloke 3, havuz 0 olmalı; bulunan bloke {ozet.Bloke}, havuz {ozet.Havuz}.");

            // 5) Release süresi 200 saate çekilince havuzdan satış yetkisi olmayan kanal satamaz.
            app.Kaydet("kanal_kontenjan", new Kayit { ["release_saat"] = 200 }, kontenjan);
            // With release moved to 200 hours and departure about 120 hours away, the release
            // point has already passed, so the 3 unused seats go back to the pool. This channel
            // was created with havuzdan_satabilir = 0, so it cannot sell from the pool.
            app.Dogrula(Reddedildi(() => Rez(app, sefer, kanal, 1)),
                "Release sonrası havuzdan satış yetkisi olmayan kanal satamamalı.");
            // The office takes the 3 released seats: 12 + 5 + 3 = 20, which fills the trip.
            Rez(app, sefer, null, 3);

            // 6) Dolu sefere satış yapılamaz.
            var sonDurum = app.Bul("sefer", sefer)!;
            app.Dogrula(sonDurum.Tam("satilan_pax") == 20,
                "Satılan koltuk 20 olmalı, bulunan: " + sonDurum.Tam("satilan_pax"));
            // With satilan_pax equal to capacity, even a one-seat office booking must be refused.
            app.Dogrula(Reddedildi(() => Rez(app, sefer, null, 1)), "Dolu sefere satış yapılamamalı.");
        });

        // ------------------------------------------------------- komisyon modelleri, bozdurma, sayım farkı
        d.Test("Komisyon modelleri, kanal bakiyesi ve döviz kasası", app =>
        {
            // Üç komisyon modeli de belgeli kayıttan hesaplanır.
            app.Dogrula(Pt.Komisyon(new Kayit { ["komisyon_tipi"] = "yuzde", ["komisyon_orani"] = 15 }, 2, 1, 200m) == 30m,
                "Yüzde komisyon 200 × %15 = 30 olmalı.");
            // Komisyon takes the channel record, the adult count, the child count and the gross
            // amount. Per-person commission counts adults and children: (2 + 1) × 5 = 15. Gross 75
            // is ignored here.
            app.Dogrula(Pt.Komisyon(new Kayit { ["komisyon_tipi"] = "kisi_basi", ["kisi_basi_komisyon"] = 5 }, 2, 1, 75m) == 15m,
                "Kişi başı komisyon (2 yetişkin + 1 çocuk) × 5 = 15 olmalı.");
            // Net-price commission is gross minus the net prices owed: 75 − (2 × 24 + 1 × 12) = 75
            // − 60 = 15.
            app.Dogrula(Pt.Komisyon(new Kayit { ["komisyon_tipi"] = "net_fiyat", ["net_yetiskin_fiyat"] = 24, ["net_cocuk_fiyat"] = 12 }, 2, 1, 75m) == 15m,
                "Net fiyat komisyonu 75 − (2×24 + 12) = 15 olmalı.");

            // Kanal tahsilli rezervasyon: kanal işletmeye borçlanır, teknede para alınmaz.
            var (_, _, sefer) = Hazirla(app, kapasite: 30, gun: 4);
            // Net-price channel that collects the money itself (kanal_tahsil). It may sell from
            // the pool, so this booking does not need an allotment.
            long kanal = app.Kaydet("satis_kanali", new Kayit
            {
                ["unvan"] = "Test net fiyat acentesi", ["tur"] = "acente",
                ["komisyon_tipi"] = "net_fiyat", ["net_yetiskin_fiyat"] = 24, ["net_cocuk_fiyat"] = 12,
                ["tahsilat_modeli"] = "kanal_tahsil", ["havuzdan_satabilir"] = 1, ["aktif"] = 1,
            });
            // 2 adults and 1 child give gross 2 × 30 + 15 = 75 €. Commission is 75 − (2 × 24 + 12)
            // = 15 €.
            long rez = Rez(app, sefer, kanal, 2, 1);
            var r = app.Bul("rezervasyon", rez)!;
            app.Dogrula(r.Ondalik("brut_tutar") == 75m && r.Ondalik("komisyon_tutari") == 15m,
                "Brüt 75, komisyon 15 olmalı; bulunan " + r.Metin("brut_tutar") + " / " + r.Metin("komisyon_tutari"));
            // When the channel collects, tahsil_eden is "kanal" and nothing is left to collect on
            // board.
            app.Dogrula(r.Metin("tahsil_eden") == "kanal" && r.Ondalik("teknede_tahsil") == 0m,
                "Kanal tahsilli rezervasyonda teknede tahsil edilecek 0 olmalı.");

            decimal eurKuru = Pt.Kur(app, "eur");
            var ozet = Pt.KanalOzet(app, kanal)!;
            // The channel holds 75 € and keeps 15 €, so it owes 60 €. Bakiye is in TL, so it is
            // compared with 60 × the current eur rate, within 0.05.
            app.Dogrula(Math.Abs(ozet.Bakiye - 60m * eurKuru) < 0.05m,
                "Kanal işletmeye 60 € (TL karşılığı) borçlu olmalı; bulunan " + ozet.Bakiye.ToString(Inv));

            // Mahsuplaşma: kanal ödeyince işletmeye olan borç kapanır.
            app.Kaydet("kasa_hareket", new Kayit
            {
                ["kasa"] = "banka_eur", ["tur"] = "kanal_tahsilat", ["tutar"] = 60,
                ["satis_kanali_id"] = kanal, ["aciklama"] = "Test kanal ödemesi",
            });
            // A 60 € channel payment into banka_eur brings the channel balance back to about zero.
            app.Dogrula(Math.Abs(Pt.KanalOzet(app, kanal)!.Bakiye) < 0.05m,
                "Kanal ödemesinden sonra bakiye kapanmalı.");

            // Cash balances are captured before the exchange so the test can check changes rather
            // than absolute balances.
            var kasalarOnce = Pt.KasaOzet(app, Tr.Bugun());

            // 100 € bozduruldu, kur 48,50: nakit TL +4.850, nakit € −100.
            var sonuc = Pt.Bozdur(app, "nakit_eur", "nakit_try", 100m, 48.5m);
            // Selling 100 € at 48.50 moves 100 out of nakit_eur and 100 × 48.5 = 4,850 into
            // nakit_try.
            var kasalarSonra = Pt.KasaOzet(app, Tr.Bugun());

            long hareket = app.Say("kasa_hareket", new Kosul { ["bagli_islem_no"] = sonuc.No });
            // Both legs of one exchange carry the same bagli_islem_no, which sonuc.No returns.
            app.Dogrula(hareket == 2, "Bozdurma aynı bağlı işlem numaralı iki hareket oluşturmalı.");
            // Each side is checked as the difference between the after and before snapshots, with
            // a 0.01 tolerance.
            app.Dogrula(
                Math.Abs(Pt.KasaOzetBul(kasalarSonra, "nakit_try")!.Bakiye - Pt.KasaOzetBul(kasalarOnce, "nakit_try")!.Bakiye - 4850m) < 0.01m &&
                Math.Abs(Pt.KasaOzetBul(kasalarOnce, "nakit_eur")!.Bakiye - Pt.KasaOzetBul(kasalarSonra, "nakit_eur")!.Bakiye - 100m) < 0.01m,
                "TL kasası 4.850 artmalı, EUR kasası 100 azalmalı.");

            // Gün sonu sayımı: açıklama olmadan fark işlenmez, açıklamayla işlenir.
            decimal olmasiGereken = Pt.KasaOzetBul(kasalarSonra, "nakit_try")!.Bakiye;
            // The counted amount is 10 more than the system balance. An empty explanation must
            // make GunSonu raise Hata, so no difference is posted.
            app.Dogrula(Reddedildi(() => Pt.GunSonu(app, Tr.Bugun(), new Dictionary<string, object>
            {
                ["nakit_try"] = olmasiGereken + 10m,
            }, "")), "Sayım farkı açıklamasız kaydedilmemeli.");

            var farklar = Pt.GunSonu(app, Tr.Bugun(), new Dictionary<string, object>
            {
                ["nakit_try"] = olmasiGereken + 10m,
            }, "Test sayımı");
            // GunSonu returns counted minus expected for each cash box: (olmasiGereken + 10) −
            // olmasiGereken = +10.
            app.Dogrula(Math.Abs(farklar["nakit_try"] - 10m) < 0.01m, "Sayım farkı +10 olmalı.");

            // Fark işlenince sistem bakiyesi fiziksel sayıma eşit olur.
            decimal nakitTry = Pt.KasaOzetBul(Pt.KasaOzet(app, Tr.Bugun()), "nakit_try")!.Bakiye;
            // After the +10 difference is posted, a fresh KasaOzet must equal the physical count.
            app.Dogrula(Math.Abs(nakitTry - (olmasiGereken + 10m)) < 0.01m,
                "Sayım farkı işlendikten sonra sistem bakiyesi sayılan tutara eşit olmalı.");

            // Forty bozdurmas within a second or two would share a 2-digit suffix by chance; each
            // number must still link exactly its own two movements.
            var numaralar = Enumerable.Range(0, 40).Select(_ => Pt.Bozdur(app, "nakit_eur", "nakit_try", 1m, 48.5m).No).ToList();
            // Each of the 40 numbers is counted separately and must find exactly its own two
            // movements.
            app.Dogrula(numaralar.All(n => app.Say("kasa_hareket", new Kosul { ["bagli_islem_no"] = n }) == 2),
                "Aynı saniyedeki bozdurmalar ayrı numara almalı.");
        });

        // ------------------------------------------------------- hava iptali
        d.Test("Hava iptali: erteleme, iade ve komisyon", app =>
        {
            // This trip has 10 seats, four days ahead. It is the one the weather cancellation will
            // cancel.
            var (tekne, urun, iptalEdilecek) = Hazirla(app, kapasite: 10, gun: 4);
            // The target trip is one day later on the same boat and product, saved directly rather
            // than through Hazirla.
            long hedefSeferId = app.Kaydet("sefer", new Kayit
            {
                ["tarih"] = G(5), ["urun_id"] = urun, ["tekne_id"] = tekne, ["durum"] = "satista",
            });
            // A 10 % channel whose bookings are paid on board.
            long kanal = app.Kaydet("satis_kanali", new Kayit
            {
                ["unvan"] = "Test otel resepsiyonu", ["tur"] = "otel", ["komisyon_tipi"] = "yuzde",
                ["komisyon_orani"] = 10, ["tahsilat_modeli"] = "teknede_tahsil",
                ["havuzdan_satabilir"] = 1, ["aktif"] = 1,
            });

            // 4 adults give gross 4 × 30 = 120 €, so commission is 10 % = 12 €.
            long kesinRez = Rez(app, iptalEdilecek, kanal, 4);
            // Office booking for 3 adults (90 € gross). The cash movement below records a 30 €
            // prepayment against it.
            long pesinRez = Rez(app, iptalEdilecek, null, 3);
            // Peşin ödenmiş rezervasyon: kasaya ödeme kaydı.
            app.Kaydet("kasa_hareket", new Kayit
            {
                ["kasa"] = "nakit_eur", ["tur"] = "rezervasyon_tahsilat", ["tutar"] = 30, ["rezervasyon_id"] = pesinRez,
            });
            // The target trip already has 4 seats sold before the move.
            Rez(app, hedefSeferId, null, 4);

            var sonuc = Pt.HavaIptali(app, iptalEdilecek, hedefSeferId);
            // Pt.HavaIptali decides which bookings move and which are cancelled. The checks below
            // expect the channel booking to move and the prepaid office booking to be cancelled.
            app.Dogrula(sonuc.Ertelenen == 1 && sonuc.IptalSayi == 1,
                $"Bir rezervasyon ertelenmeli, biri iptal edilmeli; bulunan ertelenen {sonuc.Ertelenen}, iptal {sonuc.IptalSayi}");

            var kesinSonra = app.Bul("rezervasyon", kesinRez)!;
            // A moved booking points to the target trip, remembers the cancelled trip in
            // onceki_sefer_id and stays confirmed.
            app.Dogrula(kesinSonra.Tam("sefer_id") == hedefSeferId && kesinSonra.Tam("onceki_sefer_id") == iptalEdilecek &&
                        kesinSonra.Metin("durum") == "kesin",
                "Ertelenen rezervasyon hedef sefere taşınmalı ve kesin kalmalı.");
            // Moving the booking leaves its commission unchanged: 120 × 10 % = 12.
            app.Dogrula(kesinSonra.Ondalik("komisyon_tutari") == 12m,
                "Ertelenen rezervasyonun komisyonu korunmalı (120 × %10 = 12).");

            var pesinSonra = app.Bul("rezervasyon", pesinRez)!;
            // The cancelled booking gets status iptal_hava, its commission drops to 0, and its
            // refund equals the 30 € it had paid.
            app.Dogrula(pesinSonra.Metin("durum") == "iptal_hava" && pesinSonra.Ondalik("komisyon_tutari") == 0m &&
                        pesinSonra.Ondalik("iade_tutari") == 30m,
                "İptal edilen rezervasyon iptal_hava olmalı, komisyon 0, iade 30 €; bulunan " +
                pesinSonra.Metin("durum") + " / " + pesinSonra.Metin("komisyon_tutari") + " / " + pesinSonra.Metin("iade_tutari"));

            // İptal seferin satılan koltuk sayısını 0'a çeker, hedef sefere 4 koltuk ekler.
            var iptalSefer = app.Bul("sefer", iptalEdilecek)!;
            // The cancelled trip gets status iptal_hava and its sold count is recalculated to 0.
            app.Dogrula(iptalSefer.Metin("durum") == "iptal_hava" && iptalSefer.Tam("satilan_pax") == 0,
                "İptal edilen seferde satılan koltuk 0 olmalı.");
            // The target trip had 4 seats sold and receives the 4 moved seats: 4 + 4 = 8.
            app.Dogrula(app.Bul("sefer", hedefSeferId)!.Tam("satilan_pax") == 8, "Hedef seferde satılan 8 olmalı.");

            // The message is built from the cancelled booking and trip. The test only checks that
            // it contains the word "iptal".
            var mesaj = Pt.IptalMesaji(app, pesinSonra, iptalSefer);
            app.Dogrula(mesaj.Contains("iptal", StringComparison.Ordinal), "İptal mesajı üretilmeli.");
        });

        // ------------------------------------------------------- charter
        d.Test("Charter: gün bazlı fiyat, çakışma ve depozito iadesi", app =>
        {
            // Gulet created directly, without Hazirla, so it has no day-tour product or trip.
            long tekne = app.Kaydet("tekne", new Kayit
            {
                ["ad"] = "Test guleti", ["tur"] = "gulet", ["yolcu_kapasitesi"] = 12,
                ["kabin_sayisi"] = 6, ["asgari_murettebat"] = 2, ["aktif"] = 1,
            });
            // İki fiyat dönemi: haftalık fiyattan gecelik 900 ve 1.200.
            app.Kaydet("fiyat_donemi", new Kayit
            {
                ["donem_adi"] = "Test dönemi 1", ["tekne_id"] = tekne, ["baslangic"] = G(100),
                ["bitis"] = G(105), ["doviz"] = "eur", ["gunluk_kiralama"] = 1000,
                ["haftalik_kiralama"] = 6300, ["min_gun"] = 3,
            });
            // Per-night rates come from the weekly price: 6,300 / 7 = 900 in period 1 and 8,400 /
            // 7 = 1,200 in period 2. Period 1 runs from day 100 to 105 and period 2 from day 106
            // to 130.
            app.Kaydet("fiyat_donemi", new Kayit
            {
                ["donem_adi"] = "Test dönemi 2", ["tekne_id"] = tekne, ["baslangic"] = G(106),
                ["bitis"] = G(130), ["doviz"] = "eur", ["gunluk_kiralama"] = 1500,
                ["haftalik_kiralama"] = 8400, ["min_gun"] = 3,
            });

            // 103 → 110 = 7 gece: 3 gece dönem 1'e kadar, 4 gece dönem 2'den.
            long charter = app.Kaydet("charter", new Kayit
            {
                ["tekne_id"] = tekne, ["tur"] = "murettebatli", ["kiraci_ad"] = "Test Kiracı",
                ["baslangic"] = G(103), ["bitis"] = G(110), ["misafir_sayisi"] = 6, ["doviz"] = "eur",
                ["broker_komisyon_orani"] = 10, ["depozito"] = 500, ["depozito_kesinti"] = 50,
                ["durum"] = "kesin",
            });
            // The stored charter carries the computed fields, so it is read back rather than taken
            // from the input record.
            var c = app.Bul("charter", charter)!;
            // The nights are days 103 to 109. Nights 103, 104 and 105 fall in period 1 (3 × 900 =
            // 2,700) and nights 106 to 109 in period 2 (4 × 1,200 = 4,800), for a total of 7,500.
            app.Dogrula(c.Tam("gun_sayisi") == 7 && c.Ondalik("kiralama_bedeli") == 7500m,
                "7 gece: 3 × 900 + 4 × 1.200 = 7.500 olmalı; bulunan " + c.Tam("gun_sayisi") + " gün / " + c.Metin("kiralama_bedeli"));
            // The broker takes 10 % of 7,500 = 750, and the advance payment is half of 7,500 =
            // 3,750.
            app.Dogrula(c.Ondalik("broker_komisyonu") == 750m && c.Ondalik("on_odeme_tutari") == 3750m,
                "Broker komisyonu 750, ön ödeme (%50) 3.750 olmalı.");
            // The balance is due 30 days before boarding: 103 − 30 = day 73.
            app.Dogrula(c.Metin("bakiye_vade") == G(73), "Bakiye vadesi binişten 30 gün önce olmalı.");

            // Çakışan kiralama reddedilir.
            app.Dogrula(Reddedildi(() => app.Kaydet("charter", new Kayit
            {
                ["tekne_id"] = tekne, ["kiraci_ad"] = "Çakışan Kiracı", ["baslangic"] = G(108),
                ["bitis"] = G(112), ["doviz"] = "eur", ["durum"] = "kesin",
            })), "Aynı teknede çakışan charter reddedilmeli.");

            // 112 → 115 = 3 gece: günlük bedel 3 × 1.500 = 4.500.
            long ikinci = app.Kaydet("charter", new Kayit
            {
                ["tekne_id"] = tekne, ["kiraci_ad"] = "Kısa Kiracı", ["baslangic"] = G(112),
                ["bitis"] = G(115), ["doviz"] = "eur", ["durum"] = "opsiyon",
            });
            // The 3-night charter (days 112 to 114, all in period 2) is priced at the daily rate,
            // 3 × 1,500 = 4,500, not at the weekly per-night 1,200. It starts on day 112, after
            // the first charter ended on day 110.
            app.Dogrula(app.Bul("charter", ikinci)!.Ondalik("kiralama_bedeli") == 4500m,
                "3 gece günlük bedelden (3 × 1.500) hesaplanmalı.");

            // Charterda tekneye günlük sefer açılamaz.
            long urun = app.Kaydet("urun", new Kayit
            {
                ["ad"] = "Test turu charter", ["kategori"] = "gunluk_tur", ["tekne_id"] = tekne,
                ["kalkis_saati"] = "10:00", ["doviz"] = "eur", ["yetiskin_fiyat"] = 30, ["aktif"] = 1,
            });
            // Day 104 lies inside the 103–110 charter, so saving a day trip for that boat must
            // fail.
            app.Dogrula(Reddedildi(() => app.Kaydet("sefer", new Kayit
            {
                ["tarih"] = G(104), ["urun_id"] = urun, ["tekne_id"] = tekne, ["durum"] = "satista",
            })), "Charterdaki tekneye günlük sefer açılamamalı.");

            // Charter hesabına içecek yazılınca depozitodan kesilir.
            long icecek = app.Kaydet("urun", new Kayit
            {
                ["ad"] = "Test içeceği", ["kategori"] = "icecek", ["doviz"] = "eur",
                ["yetiskin_fiyat"] = 20, ["aktif"] = 1,
            });
            // The fourth argument is the list of line items. Two drinks at 20 make 40, charged to
            // the charter account rather than taken as cash.
            app.Kaydet("ekstra_satis", new Kayit
            {
                ["tarih_saat"] = Tr.Simdi(), ["charter_id"] = charter, ["odeme_sekli"] = "charter_hesabina",
            }, null, new List<Kayit>
            {
                new() { ["urun_id"] = icecek, ["adet"] = 2, ["birim_fiyat"] = 20 },
            });
            c = app.Bul("charter", charter)!;
            // The deposit refund is the deposit minus the deduction minus the bar bill: 500 − 50 −
            // 40 = 410.
            app.Dogrula(c.Ondalik("bar_hesabi") == 40m && c.Ondalik("depozito_iade") == 410m,
                "Depozito iadesi 500 − 50 − 40 (bar) = 410 olmalı; bulunan " + c.Metin("depozito_iade"));
        });

        // ------------------------------------------------------- MRZ ve manifesto
        d.Test("MRZ ayrıştırma (pasaport TD3, kimlik TD1) ve manifesto", app =>
        {
            // ICAO 9303 örnek pasaportu.
            string mrz = "P<UTOERIKSSON<<ANNA<MARIA".PadRight(44, '<') + "\n" +
                         "L898902C36UTO7408122F1204159ZE184226B<<<<<10";
            // TD3 passport format is two lines of 44 characters, so the first line is padded with
            // '<' to full width before the newline.
            var sonuc = Pt.MrzCoz(mrz);
            app.Dogrula(sonuc.Gecerli && sonuc.Bicim == "TD3", "ICAO örnek pasaport MRZ doğrulanmalı: " + string.Join(" ", sonuc.Hatalar));
            app.Dogrula(sonuc.Soyad == "ERIKSSON" && sonuc.Ad == "ANNA MARIA" && sonuc.BelgeNo == "L898902C3" && sonuc.Uyruk == "UTO",
                "Ad, soyad, belge no ve uyruk doğru okunmalı.");
            // Birth and expiry dates come back as yyyy-MM-dd. Sex F maps to "k", and the leading P
            // maps to belge_turu "pasaport".
            app.Dogrula(sonuc.DogumTarihi == "1974-08-12" && sonuc.Gecerlilik == "2012-04-15" && sonuc.Cinsiyet == "k" && sonuc.BelgeTuru == "pasaport",
                "Tarihler, cinsiyet ve belge türü doğru okunmalı.");

            // Bozulmuş bir alan kontrol hanesi tutmadığı için reddedilir.
            var bozuk = Pt.MrzCoz(mrz.Replace("7408122F", "7408132F"));
            // Changing one digit of the birth date leaves its check digit unchanged, so the two no
            // longer match and the result must be invalid.
            app.Dogrula(!bozuk.Gecerli, "Kontrol hanesi tutmayan MRZ reddedilmeli.");

            // ICAO 9303 örnek kimlik kartı (TD1).
            var kimlik = Pt.MrzCoz("I<UTOD231458907<<<<<<<<<<<<<<<\n7408122F1204159UTO<<<<<<<<<<<6\n" + "ERIKSSON<<ANNA<MARIA".PadRight(30, '<'));
            // TD1 identity card format is three lines of 30 characters. The name line is padded to
            // 30 with '<'.
            app.Dogrula(kimlik.Gecerli && kimlik.Bicim == "TD1" && kimlik.BelgeNo == "D23145890",
                "ICAO örnek kimlik kartı (TD1) doğrulanmalı: " + string.Join(" ", kimlik.Hatalar));

            // Manifesto: iki yolcu check-in yapar, engel üretilmez.
            var (_, _, sefer) = Hazirla(app, kapasite: 2, gun: 2);
            // Two adults on a trip with exactly 2 seats, so the two checked-in passengers fill it.
            long rez = Rez(app, sefer, null, 2);
            foreach (var (ad, soyad) in new[] { ("ANNA", "ERIKSSON"), ("LARS", "ERIKSSON") })
            {
                // Both passengers share one document number. The expectation below is that this
                // creates no manifest block.
                app.Kaydet("yolcu", new Kayit
                {
                    ["rezervasyon_id"] = rez, ["ad"] = ad, ["soyad"] = soyad, ["uyruk"] = "SWE",
                    ["belge_turu"] = "pasaport", ["belge_no"] = "L898902C3", ["dogum_tarihi"] = "1974-08-12",
                    ["checkin"] = 1,
                });
            }
            // Saving passengers with checkin = 1 is expected to move the booking itself to status
            // check_in.
            app.Dogrula(app.Bul("rezervasyon", rez)!.Metin("durum") == "check_in",
                "Yolcu check-in yapınca rezervasyon check-in olmalı.");

            var liste = Pt.Manifesto(app, app.Bul("sefer", sefer)!);
            // Two checked-in passengers against capacity 2 give no Engel.
            app.Dogrula(liste.Yolcular.Count == 2 && liste.Engel is null, "Manifestoda 2 yolcu olmalı, engel olmamalı.");

            // Check-in yapan yolcu kapasiteyi aşarsa manifesto engellenir.
            app.Kaydet("yolcu", new Kayit
            {
                ["rezervasyon_id"] = rez, ["ad"] = "Fazla", ["soyad"] = "Yolcu", ["uyruk"] = "SWE",
                ["belge_turu"] = "pasaport", ["belge_no"] = "X1", ["dogum_tarihi"] = "1990-01-01", ["checkin"] = 1,
            });
            // A third checked-in passenger on the same booking makes 3 aboard against capacity 2,
            // so Manifesto must report an Engel.
            liste = Pt.Manifesto(app, app.Bul("sefer", sefer)!);
            app.Dogrula(liste.Engel is not null, "Check-in yapan yolcu kapasiteyi aşınca manifesto engellenmeli.");
        });

        // ------------------------------------------------------- no-show ve yevmiye
        d.Test("Sefer tamamlanınca no-show, yevmiye ve motor saati", app =>
        {
            // Captain paid a day rate of 3,000 TRY. The expense checks below expect exactly this
            // amount once.
            long kaptan = app.Kaydet("personel", new Kayit
            {
                ["ad_soyad"] = "Test Kaptanı", ["gorev"] = "kaptan", ["ucret_tipi"] = "yevmiye",
                ["yevmiye"] = 3000, ["doviz"] = "try", ["aktif"] = 1,
            });
            // The trip is dated yesterday, with the captain added through the ek record.
            var (tekne, _, sefer) = Hazirla(app, kapasite: 20, gun: -1,
                new Kayit { ["kaptan_id"] = kaptan });
            // This booking is already checked in and must keep that status when the trip is
            // completed.
            long gelen = Rez(app, sefer, null, 2, durum: "check_in");
            // Confirmed booking for 1 adult with no check-in. It is the one expected to become
            // no_show.
            long gelmeyen = Rez(app, sefer, null, 1);

            // Seferi tamamla: motor saati yazıldı, ücretli rezervasyon no-show olur.
            app.Kaydet("sefer", new Kayit
            {
                ["durum"] = "tamamlandi", ["motor_saati_bas"] = 100, ["motor_saati_bit"] = 106.5m,
            }, sefer);
            // Completion turns only the confirmed, not-checked-in booking into no_show.
            app.Dogrula(app.Bul("rezervasyon", gelmeyen)!.Metin("durum") == "no_show" &&
                        app.Bul("rezervasyon", gelen)!.Metin("durum") == "check_in",
                "Check-in yapmayan kesin rezervasyon no-show olmalı.");
            // The no-show keeps its gross charge of 1 × 30 = 30.
            app.Dogrula(app.Bul("rezervasyon", gelmeyen)!.Ondalik("brut_tutar") == 30m, "No-show ücretli ayarında brüt tutar korunmalı.");

            // Yevmiye gideri kaptan için bir kez yazılır; yeniden kaydetmek ikinci kez yazmaz.
            var yevmiye = new Kosul { ["tur"] = "yevmiye", ["personel_id"] = kaptan, ["sefer_id"] = sefer };
            // The filter covers type, staff member and trip, so Say counts only this trip's
            // day-rate expense for this captain.
            app.Dogrula(app.Say("gider", yevmiye) == 1 && app.Topla("gider", "tutar", yevmiye) == 3000m,
                "Kaptan için 3.000 TL yevmiye gideri bir kez yazılmalı.");
            app.Kaydet("sefer", new Kayit { ["not"] = "Dönüş notu" }, sefer);
            // Saving the completed trip again, here with only a note, must not add a second
            // day-rate expense.
            app.Dogrula(app.Say("gider", yevmiye) == 1, "Sefer yeniden kaydedilince yevmiye ikinci kez yazılmamalı.");

            // Tekne motor saati sefer dönüş değerinden güncellenir.
            app.Dogrula(app.Bul("tekne", tekne)!.Ondalik("motor_saati") == 106.5m, "Tekne motor saati sefer dönüş değeriyle güncellenmeli.");
        });

        // ------------------------------------------------------- opsiyon süresi ve KVKK
        d.Test("Opsiyon süresi dolunca koltuk serbest kalır ve KVKK anonimleştirme", app =>
        {
            // Ten-seat trip three days ahead, used for the option expiry check.
            var (_, _, sefer) = Hazirla(app, kapasite: 10, gun: 3);
            // Opsiyon bitişi bir saat önce geçmiş: temizlik koltuğu serbest bırakmalı.
            long rez = app.Kaydet("rezervasyon", new Kayit
            {
                ["sefer_id"] = sefer, ["lider_yolcu"] = "Opsiyon Yolcu", ["yetiskin"] = 4,
                ["cocuk"] = 0, ["bebek"] = 0, ["durum"] = "opsiyon",
                ["opsiyon_bitis"] = Saat.Simdi.AddHours(-1).ToString("yyyy-MM-dd HH:mm:00", Inv),
            }, secenek: KaydetSecenek.SessizSecenek);
            // An option booking counts toward sold seats while it is open: 4 adults give
            // satilan_pax 4.
            app.Dogrula(app.Bul("sefer", sefer)!.Tam("satilan_pax") == 4, "Opsiyonlu rezervasyon koltuk tutmalı.");

            // OpsiyonTemizle returns how many options it cancelled. The test only requires at
            // least one and checks this booking's status directly.
            int temizlenen = Pt.OpsiyonTemizle(app);
            app.Dogrula(temizlenen >= 1 && app.Bul("rezervasyon", rez)!.Metin("durum") == "iptal",
                "Süresi dolan opsiyon iptal edilmeli.");
            // Cancelling the option releases its 4 seats, bringing sold seats back to 0.
            app.Dogrula(app.Bul("sefer", sefer)!.Tam("satilan_pax") == 0, "İptal edilen opsiyonun koltuğu serbest kalmalı.");

            // Saklama süresi geçen kayıtlar anonimleştirilir: kimlik verisi silinir, finans izi kalır.
            var (_, _, seferEski) = Hazirla(app, kapasite: 10, gun: -400);
            // The trip took place 400 days ago. The test expects this to be past the retention
            // period that KvkkAnonimlestir applies.
            long rezEski = Rez(app, seferEski, null, 1, durum: "check_in");
            long yolcu = app.Kaydet("yolcu", new Kayit
            {
                ["rezervasyon_id"] = rezEski, ["ad"] = "Eski", ["soyad"] = "Yolcu", ["uyruk"] = "GBR",
                ["belge_turu"] = "pasaport", ["belge_no"] = "P1234567", ["dogum_tarihi"] = "1980-05-05",
                ["telefon"] = "05321234567", ["checkin"] = 1,
            });

            // After anonymisation, the flag is set, the document number and birth date are empty,
            // and nationality is kept.
            Pt.KvkkAnonimlestir(app);
            var anon = app.Bul("yolcu", yolcu)!;
            app.Dogrula(anon.Bool("anonimlestirildi") && Cevir.Bos(anon["belge_no"]) && Cevir.Bos(anon["dogum_tarihi"]) && anon.Metin("uyruk") == "GBR",
                "Saklama süresi dolan yolcunun kimlik verisi silinmeli, uyruk kalmalı.");

            // Maske: belge numarası baş ve sonu açık, ortası yıldız.
            app.Dogrula(Pt.Maske("U12345678") == "U12****78", "Belge numarası maskelenmeli.");
        });

        // ------------------------------------------------------- acente portalı
        d.Test("Acente portalı: kendi kanalı, kendi kayıtları ve iptal saat sınırı", app =>
        {
            // The current user is saved here and restored in finally, so later tests run under the
            // original session.
            var onceki = app.Kimlik.Kullanici;
            long acenteKullanici = app.KullaniciOlustur("Test Acente", "test.acente@demo.local",
                "Demo1234", "acente");
            // This channel belongs to the new agency user through portal_kullanici. It collects
            // its own payments and may sell from the pool.
            long kanal = app.Kaydet("satis_kanali", new Kayit
            {
                ["unvan"] = "Test portal acentesi", ["tur"] = "acente", ["komisyon_tipi"] = "yuzde",
                ["komisyon_orani"] = 10, ["tahsilat_modeli"] = "kanal_tahsil", ["havuzdan_satabilir"] = 1,
                ["portal_kullanici"] = acenteKullanici, ["aktif"] = 1,
            });

            // Departure is set five hours ahead (on the next day when that passes midnight), which is
            // inside the 24-hour limit for cancelling from the portal.
            var kalkis = Saat.Simdi.AddHours(5);
            // gun: 0 is overridden by the tarih taken from kalkis. kalkis_saati keeps only the
            // hour, so departure can be up to 59 minutes earlier than five hours ahead, which is
            // still under 24 hours.
            var (_, _, sefer) = Hazirla(app, kapasite: 20, gun: 0,
                new Kayit { ["tarih"] = kalkis.ToString("yyyy-MM-dd", Inv), ["kalkis_saati"] = kalkis.ToString("HH:00", Inv) });

            long baska = app.Kaydet("satis_kanali", new Kayit
            {
                ["unvan"] = "Başka kanal", ["tur"] = "otel", ["komisyon_tipi"] = "yok",
                ["tahsilat_modeli"] = "teknede_tahsil", ["aktif"] = 1,
            });
            // This booking is made before switching users, so it belongs to the other channel. The
            // agency must neither see nor change it.
            long baskaRez = Rez(app, sefer, baska, 1);

            // Everything inside the try runs as the agency user. Bookings and permission checks go
            // through that session.
            app.Kimlik.OturumAc(acenteKullanici);
            try
            {
                // Acente başka bir kanal seçse de rezervasyon kendi kanalına yazılır.
                long acenteRez = Rez(app, sefer, baska, 2);
                // The agency passes the other channel's id, yet the saved booking must carry the
                // agency's own channel.
                app.Dogrula(app.Bul("rezervasyon", acenteRez)!.Tam("satis_kanali_id") == kanal,
                    "Acentenin rezervasyonu kendi kanalına yazılmalı.");
                // ErisimVar must allow the agency's own booking and deny the booking made by the
                // other channel.
                app.Dogrula(app.Motor.ErisimVar("rezervasyon", acenteRez) && !app.Motor.ErisimVar("rezervasyon", baskaRez),
                    "Acente yalnız kendi kanalının rezervasyonlarını görmeli.");

                // Kalkışa 24 saatten az kala portalda iptal edilemez.
                app.Dogrula(Reddedildi(() => app.Kaydet("rezervasyon", new Kayit { ["durum"] = "iptal" }, acenteRez)),
                    "Kalkışa 24 saatten az kala acente portaldan iptal edememeli.");
                // Başkasının rezervasyonunu değiştiremez.
                app.Dogrula(Reddedildi(() => app.Kaydet("rezervasyon", new Kayit { ["yetiskin"] = 3 }, baskaRez)),
                    "Acente başka kanalın rezervasyonunu değiştirememeli.");
            }
            finally
            {
                // Runs even if a check throws, so a failed assertion cannot leave the agency
                // session open.
                app.Kimlik.OturumAc(onceki);
            }
        });

        // ------------------------------------------------------- tekne ve personel belgeleri
        d.Test("Tekne belgeleri, mavi kart, tekne silme ve personel belgesi uyarısı", app =>
        {
            // Boat with one trip two days ahead. The trip both blocks deletion of the boat and
            // carries the manifest warning below.
            var (tekne, _, sefer) = Hazirla(app, kapasite: 10, gun: 2);
            // Seaworthiness expired yesterday, and the blue card was last emptied today.
            app.Kaydet("tekne", new Kayit { ["denize_elverislilik_bitis"] = G(-1), ["mavi_kart_son_bosaltma"] = G(0) }, tekne);
            var t = app.Bul("tekne", tekne)!;
            // One expired document gives "1 belge süresi dolmuş". The next blue card emptying is
            // 15 days after the last one, so G(0) + 15 = G(15).
            app.Dogrula(t.Metin("belge_durumu") == "1 belge süresi dolmuş" && t.Metin("mavi_kart_sonraki") == G(15),
                "Belge durumu ve mavi kart sonraki tarihi; bulunan " + t.Metin("belge_durumu") + " / " + t.Metin("mavi_kart_sonraki"));
            // An expiry 10 days away, together with clearing the last emptying date, sets up the
            // "approaching" case and the empty next date.
            app.Kaydet("tekne", new Kayit { ["denize_elverislilik_bitis"] = G(10), ["mavi_kart_son_bosaltma"] = null }, tekne);
            t = app.Bul("tekne", tekne)!;
            // The expected result shows that expiry within 30 days counts as approaching and that
            // the next emptying date is cleared along with the last one.
            app.Dogrula(t.Metin("belge_durumu") == "1 belge yaklaşıyor" && Cevir.Bos(t["mavi_kart_sonraki"]),
                "30 gün içinde biten belge yaklaşıyor olmalı, boşaltma silinince sonraki tarih de silinmeli.");

            // A boat that has a trip must not be deletable.
            app.Dogrula(Reddedildi(() => app.Sil("tekne", tekne)), "Seferi olan tekne silinememeli.");
            long bosTekne = app.Kaydet("tekne", new Kayit { ["ad"] = "Seferi olmayan tekne", ["yolcu_kapasitesi"] = 5 });
            // A boat with no trips is deleted, and Bul then returns null.
            app.Sil("tekne", bosTekne);
            app.Dogrula(app.Bul("tekne", bosTekne) is null, "Seferi olmayan tekne silinebilmeli.");

            // The captain's health report expired three days ago.
            long kaptan = app.Kaydet("personel", new Kayit { ["ad_soyad"] = "Raporu Eski Kaptan", ["gorev"] = "kaptan", ["saglik_raporu_bitis"] = G(-3) });
            app.Kaydet("sefer", new Kayit { ["kaptan_id"] = kaptan }, sefer);
            // Assigning the captain to the trip makes Manifesto list an expiry warning that starts
            // with the captain's name.
            var uyarilar = Pt.Manifesto(app, app.Bul("sefer", sefer)!).Uyarilar;
            app.Dogrula(uyarilar.Exists(u => u.StartsWith("Raporu Eski Kaptan: sağlık raporu süresi dolmuş", StringComparison.Ordinal)),
                "Süresi dolmuş personel belgesi manifesto uyarısında görünmeli: " + string.Join(" | ", uyarilar));
        });

        // ------------------------------------------------------- dönem ve kontenjan kuralları
        d.Test("Fiyat dönemi ve kanal kontenjanı tarih ve hedef kuralları", app =>
        {
            // Only the product and boat ids are needed, as targets for price periods.
            var (tekne, urun, _) = Hazirla(app, kapasite: 10, gun: 1);
            // An end date five days before the start date must be refused.
            app.Dogrula(Reddedildi(() => app.Kaydet("fiyat_donemi", new Kayit
            {
                ["donem_adi"] = "Ters dönem", ["urun_id"] = urun, ["baslangic"] = G(10), ["bitis"] = G(5),
            })), "Bitişi başlangıçtan önce olan fiyat dönemi reddedilmeli.");
            // A period tied to neither a product nor a boat must be refused.
            app.Dogrula(Reddedildi(() => app.Kaydet("fiyat_donemi", new Kayit
            {
                ["donem_adi"] = "Hedefsiz dönem", ["baslangic"] = G(5), ["bitis"] = G(10),
            })), "Ürüne ya da tekneye bağlanmayan fiyat dönemi reddedilmeli.");
            // A boat-only period with a valid date order is accepted, so one target is enough.
            app.Kaydet("fiyat_donemi", new Kayit { ["donem_adi"] = "Tekne dönemi", ["tekne_id"] = tekne, ["baslangic"] = G(5), ["bitis"] = G(10) });

            long kanal = app.Kaydet("satis_kanali", new Kayit { ["unvan"] = "Test kontenjan kanalı", ["tur"] = "otel" });
            // The allotment rules also check the date order: an end before the start is refused.
            app.Dogrula(Reddedildi(() => app.Kaydet("kanal_kontenjan", new Kayit
            {
                ["satis_kanali_id"] = kanal, ["baslangic_tarihi"] = G(10), ["bitis_tarihi"] = G(5), ["gunluk_koltuk"] = 4,
            })), "Bitişi başlangıçtan önce olan kontenjan reddedilmeli.");
        });

        // ------------------------------------------------------- silme kuralları
        d.Test("Silme: kanal, sefer, rezervasyon, charter, bar fişi ve bozdurma", app =>
        {
            // The channel sells from the pool, so its booking succeeds without an allotment.
            var (tekne, _, sefer) = Hazirla(app, kapasite: 10, gun: 6);
            long kanal = app.Kaydet("satis_kanali", new Kayit { ["unvan"] = "Test silinecek kanal", ["tur"] = "otel", ["havuzdan_satabilir"] = 1 });
            long rez = Rez(app, sefer, kanal, 2);
            // A channel with a booking cannot be deleted, and neither can the trip the booking is
            // on.
            app.Dogrula(Reddedildi(() => app.Sil("satis_kanali", kanal)), "Rezervasyonu olan kanal silinememeli.");
            app.Dogrula(Reddedildi(() => app.Sil("sefer", sefer)), "Rezervasyonu olan sefer silinememeli.");

            long bosKanal = app.Kaydet("satis_kanali", new Kayit { ["unvan"] = "Test boş kanal", ["tur"] = "otel" });
            // Allotment with no dates, only to show that deleting the channel removes it as well.
            app.Kaydet("kanal_kontenjan", new Kayit { ["satis_kanali_id"] = bosKanal, ["gunluk_koltuk"] = 2 });
            app.Sil("satis_kanali", bosKanal);
            // The allotment count for the deleted channel id must drop to zero.
            app.Dogrula(app.Say("kanal_kontenjan", new Kosul { ["satis_kanali_id"] = bosKanal }) == 0, "Silinen kanalın kontenjanları da silinmeli.");

            // Yolculu, ödemesiz rezervasyon silinir; sefer sayıları yeniden hesaplanır.
            app.Kaydet("yolcu", new Kayit { ["rezervasyon_id"] = rez, ["ad"] = "Silinecek", ["soyad"] = "Yolcu" });
            // Deleting an unpaid booking removes its passengers and recalculates the trip's sold
            // seats, from 2 to 0.
            app.Sil("rezervasyon", rez);
            app.Dogrula(app.Say("yolcu", new Kosul { ["rezervasyon_id"] = rez }) == 0 && app.Bul("sefer", sefer)!.Tam("satilan_pax") == 0,
                "Silinen rezervasyonun yolcuları silinmeli, seferin satılan koltuğu 0 olmalı.");
            long odenmis = Rez(app, sefer, null, 1);
            // Once a 30 € payment refers to the booking, deleting that booking must fail.
            app.Kaydet("kasa_hareket", new Kayit { ["kasa"] = "nakit_eur", ["tur"] = "rezervasyon_tahsilat", ["tutar"] = 30, ["rezervasyon_id"] = odenmis });
            app.Dogrula(Reddedildi(() => app.Sil("rezervasyon", odenmis)), "Tahsilatı olan rezervasyon silinememeli.");

            // fiyat_elle = 1 with kiralama_bedeli gives a manual price, so no price period is
            // needed for days 150–152.
            long charter = app.Kaydet("charter", new Kayit
            {
                ["tekne_id"] = tekne, ["kiraci_ad"] = "Silinemez Kiracı", ["baslangic"] = G(150), ["bitis"] = G(152),
                ["fiyat_elle"] = 1, ["kiralama_bedeli"] = 1000, ["doviz"] = "eur",
            });
            app.Kaydet("kasa_hareket", new Kayit { ["kasa"] = "banka_eur", ["tur"] = "charter_tahsilat", ["tutar"] = 500, ["charter_id"] = charter });
            // A charter with a recorded payment cannot be deleted.
            app.Dogrula(Reddedildi(() => app.Sil("charter", charter)), "Tahsilatı olan charter silinememeli.");

            // A cash receipt writes one cash movement linked by ekstra_satis_id. Deleting the
            // receipt must also delete that movement.
            long fis = app.Kaydet("ekstra_satis", new Kayit { ["sefer_id"] = sefer, ["odeme_sekli"] = "nakit", ["doviz"] = "try" }, null,
                new List<Kayit> { new() { ["adet"] = 1, ["birim_fiyat"] = 100 } });
            app.Dogrula(app.Say("kasa_hareket", new Kosul { ["ekstra_satis_id"] = fis }) == 1, "Nakit fiş kasa hareketi yazmalı.");
            app.Sil("ekstra_satis", fis);
            app.Dogrula(app.Say("kasa_hareket", new Kosul { ["ekstra_satis_id"] = fis }) == 0, "Silinen fişin kasa hareketi de silinmeli.");

            // Exchange of 10 € at 40. Idler holds the two movement ids.
            var bozdurma = Pt.Bozdur(app, "nakit_eur", "nakit_try", 10m, 40m);
            app.Sil("kasa_hareket", bozdurma.Idler[0]);
            // Deleting one leg must also remove the other, so no movement with that bagli_islem_no
            // remains.
            app.Dogrula(app.Say("kasa_hareket", new Kosul { ["bagli_islem_no"] = bozdurma.No }) == 0, "Bozdurmanın bir bacağı silinince diğeri de silinmeli.");
        });

        // ------------------------------------------------------- voucher mesajı ve yolcu bilgileri
        d.Test("Voucher mesajı (TR/EN) ve yolcu bilgisi düzeltme, yolcu tipi", app =>
        {
            var (_, urun, sefer) = Hazirla(app, kapasite: 10, gun: 3);
            // Sets the product's English name and the age limits: under 10 counts as a child and
            // under 3 as an infant.
            app.Kaydet("urun", new Kayit { ["ad_en"] = "Test tour EN", ["cocuk_yas_ust"] = 10, ["bebek_yas_ust"] = 3 }, urun);
            long rez = Rez(app, sefer, null, 2, 1);
            var r = app.Bul("rezervasyon", rez)!;
            // 2 adults + 1 child give "Kişi: 3" in the Turkish message. The message also includes
            // the booking's rez_no.
            var tr = Pt.VoucherMesaj(app, r);
            app.Dogrula(tr.Contains(r.Metin("rez_no") + " numaralı rezervasyonunuz onaylandı", StringComparison.Ordinal) && tr.Contains("Kişi: 3", StringComparison.Ordinal),
                "Türkçe voucher mesajı: " + tr);
            // Switching the booking language to en makes VoucherMesaj write English and use the
            // product's ad_en.
            app.Kaydet("rezervasyon", new Kayit { ["dil"] = "en" }, rez);
            var en = Pt.VoucherMesaj(app, app.Bul("rezervasyon", rez)!);
            app.Dogrula(en.Contains("Your booking " + r.Metin("rez_no") + " is confirmed", StringComparison.Ordinal) && en.Contains("Test tour EN", StringComparison.Ordinal),
                "İngilizce voucher mesajı ürünün İngilizce adıyla yazılmalı: " + en);

            // The birth date is set to (yas × 12 + 6) months before the trip date G(3). Each
            // passenger is then yas and a half years old on the trip day; 30 gives 30.5 years.
            long Yolcu(string ad, string uyruk, int yas) => app.Kaydet("yolcu", new Kayit
            {
                ["rezervasyon_id"] = rez, ["ad"] = ad, ["soyad"] = " soyad ", ["uyruk"] = uyruk, ["belge_no"] = "u 123 45",
                ["dogum_tarihi"] = Tr.TarihEkle(G(3), -yas * 12 - 6, "month"),
            });
            var turk = app.Bul("yolcu", Yolcu("şule", "tur", 30))!;
            var yabanci = app.Bul("yolcu", Yolcu("ismail", "g.b.r.", 5))!;
            var bebek = app.Bul("yolcu", Yolcu("Ada", "DEU", 1))!;
            // The Turkish passenger's name is uppercased Turkish-style ("şule" becomes "ŞULE").
            // The surname is trimmed and uppercased, and "u 123 45" becomes "U12345" with spaces
            // removed.
            app.Dogrula(turk.Metin("ad") == "ŞULE" && turk.Metin("soyad") == "SOYAD" && turk.Metin("uyruk") == "TUR" && turk.Metin("belge_no") == "U12345",
                "Türk yolcu adı Türkçe büyük harfe, belge no boşluksuz büyük harfe çevrilmeli: " + turk.Metin("ad") + " " + turk.Metin("belge_no"));
            // With a non-Turkish nationality, "ismail" uppercases to a plain "ISMAIL", and
            // "g.b.r." is reduced to the three letters "GBR".
            app.Dogrula(yabanci.Metin("ad") == "ISMAIL" && yabanci.Metin("uyruk") == "GBR", "Yabancı yolcu adı İngilizce büyük harfe, uyruk üç harfe çevrilmeli.");
            // At the trip date, 30.5 years is an adult, 5.5 is a child (under 10) and 1.5 is an
            // infant (under 3).
            app.Dogrula(turk.Metin("yolcu_tipi") == "yetiskin" && yabanci.Metin("yolcu_tipi") == "cocuk" && bebek.Metin("yolcu_tipi") == "bebek",
                "Yolcu tipi ürünün yaş sınırlarından (çocuk < 10, bebek < 3) belirlenmeli.");
        });

        // ------------------------------------------------------- ekstra satış, gider, kasa hareketi
        d.Test("Ekstra satış kasası, yakıt gideri ve kasa hareketi yönü", app =>
        {
            var (_, _, sefer) = Hazirla(app, kapasite: 10, gun: 0);
            // The same item list (2 × 20 = 40) is reused for three receipts.
            var kalem = new List<Kayit> { new() { ["adet"] = 2, ["birim_fiyat"] = 20 } };
            long nakit = app.Kaydet("ekstra_satis", new Kayit { ["sefer_id"] = sefer, ["odeme_sekli"] = "nakit", ["doviz"] = "eur" }, null, kalem);
            var h = app.Listele("kasa_hareket", new Kosul { ["ekstra_satis_id"] = nakit })[0];
            // A euro cash sale goes to the nakit_eur box as 40, with no conversion.
            app.Dogrula(h.Metin("kasa") == "nakit_eur" && h.Ondalik("tutar") == 40m, "Euro nakit satış Euro kasasına 40 yazmalı.");
            long kart = app.Kaydet("ekstra_satis", new Kayit { ["sefer_id"] = sefer, ["odeme_sekli"] = "kart", ["doviz"] = "eur" }, null, kalem);
            h = app.Listele("kasa_hareket", new Kosul { ["ekstra_satis_id"] = kart })[0];
            // A euro card sale goes to the TL POS box, converted at the current eur rate and
            // rounded to 2 decimals.
            app.Dogrula(h.Metin("kasa") == "pos" && h.Ondalik("tutar") == Pt.Yuvarla(40m * Pt.Kur(app, "eur"), 2),
                "Euro kart satışı POS (TL) kasasına kurla çevrilip yazılmalı; bulunan " + h.Metin("kasa") + " " + h.Metin("tutar"));
            long elle = app.Kaydet("ekstra_satis", new Kayit { ["sefer_id"] = sefer, ["odeme_sekli"] = "kart", ["doviz"] = "eur", ["kur"] = 41.25m }, null, kalem);
            // With a manual rate on the receipt, the conversion uses it: 40 × 41.25 = 1,650.
            app.Dogrula(app.Listele("kasa_hareket", new Kosul { ["ekstra_satis_id"] = elle })[0].Ondalik("tutar") == 1650m,
                "Elle girilen kur kasaya çevrimde kullanılmalı.");
            long charter = app.Kaydet("charter", new Kayit
            {
                ["tekne_id"] = app.Bul("sefer", sefer)!.Tam("tekne_id"), ["kiraci_ad"] = "Hesap Kiracı", ["baslangic"] = G(200), ["bitis"] = G(201),
                ["fiyat_elle"] = 1, ["kiralama_bedeli"] = 800, ["doviz"] = "eur",
            });
            // Changing the card receipt to charter account payment must remove its POS movement.
            app.Kaydet("ekstra_satis", new Kayit { ["odeme_sekli"] = "charter_hesabina", ["charter_id"] = charter }, kart);
            app.Dogrula(app.Say("kasa_hareket", new Kosul { ["ekstra_satis_id"] = kart }) == 0, "Charter hesabına çevrilen satışın kasa hareketi silinmeli.");

            // Fuel expense with no amount: 100 litres × 45.5 = 4,550. The boat is filled in from
            // the trip.
            long yakit = app.Kaydet("gider", new Kayit { ["tarih"] = G(0), ["tur"] = "yakit", ["sefer_id"] = sefer, ["litre"] = 100, ["birim_fiyat"] = 45.5m });
            var g = app.Bul("gider", yakit)!;
            app.Dogrula(g.Ondalik("tutar") == 4550m && g.Tam("tekne_id") == app.Bul("sefer", sefer)!.Tam("tekne_id"),
                "Yakıt gideri litre × birim fiyattan 4.550 olmalı ve seferin teknesine yazılmalı.");
            // An expense with neither an amount nor litres and unit price must be refused.
            app.Dogrula(Reddedildi(() => app.Kaydet("gider", new Kayit { ["tarih"] = G(0), ["tur"] = "bakim" })), "Tutarı olmayan gider reddedilmeli.");

            // A gider_odeme entered with yon = giris is stored as an outflow. A TL cash box forces
            // the rate to 1, although 30 was given.
            long odeme = app.Kaydet("kasa_hareket", new Kayit { ["kasa"] = "nakit_try", ["tur"] = "gider_odeme", ["yon"] = "giris", ["tutar"] = 75, ["kur"] = 30 });
            var o = app.Bul("kasa_hareket", odeme)!;
            app.Dogrula(o.Metin("yon") == "cikis" && o.Ondalik("cikis") == 75m && o.Ondalik("giris") == 0m && o.Ondalik("kur") == 1m,
                "Gider ödemesi çıkış yönünde yazılmalı ve TL kasada kur 1 olmalı.");
        });

        // ------------------------------------------------------- toplu sefer üretimi
        d.Test("Sefer planı mevcut ve charter günlerini ayırır, yalnız yeni günleri üretir", app =>
        {
            // The fixture trip falls on day 31. The plan below covers days 30–34.
            var (tekne, urun, _) = Hazirla(app, kapasite: 10, gun: 31);
            // The charter runs from day 33 to day 34. The expected plan treats only day 33 as
            // taken.
            app.Kaydet("charter", new Kayit
            {
                ["tekne_id"] = tekne, ["kiraci_ad"] = "Plan Kiracı", ["baslangic"] = G(33), ["bitis"] = G(34),
                ["fiyat_elle"] = 1, ["kiralama_bedeli"] = 900, ["doviz"] = "eur",
            });
            // The empty weekday array means no weekday filter. The expected statuses are: day 30
            // new, 31 existing trip, 32 new, 33 charter, 34 new.
            var plan = Pt.SeferPlani(app, urun, tekne, G(30), G(34), Array.Empty<string>(), "");
            app.Dogrula(string.Join(",", plan.ConvertAll(p => p.Durum)) == "yeni,mevcut,yeni,charter,yeni",
                "Plan günleri yeni, mevcut, yeni, charter, yeni olmalı; bulunan " + string.Join(",", plan.ConvertAll(p => p.Durum)));
            // Only the "yeni" days are created: 3 new trips plus the existing one gives 4 on the
            // boat.
            int uretilen = Pt.SeferUret(app, plan, new Kayit { ["urun_id"] = urun, ["tekne_id"] = tekne, ["durum"] = "satista" });
            app.Dogrula(uretilen == 3 && app.Say("sefer", new Kosul { ["tekne_id"] = tekne }) == 4,
                "Yalnız 3 yeni gün için sefer üretilmeli.");
            // Over days 30–36, a filter holding only day 35's weekday code leaves that single
            // date.
            var gunluk = Pt.SeferPlani(app, urun, tekne, G(30), G(36), new[] { Pt.GunKodu(G(35)) }, "");
            app.Dogrula(gunluk.Count == 1 && gunluk[0].Tarih == G(35), "Gün seçimi yalnız o haftanın gününü planlamalı.");
        });

        // ------------------------------------------------------- rapor rakamları
        d.Test("Tekne kârlılığı ve dönemlik kanal özeti", app =>
        {
            // The trip was two days ago, so it falls in the G(-3)..G(-1) report period.
            var (tekne, _, sefer) = Hazirla(app, kapasite: 10, gun: -2);
            long kanal = app.Kaydet("satis_kanali", new Kayit
            {
                ["unvan"] = "Test rapor kanalı", ["tur"] = "otel", ["komisyon_tipi"] = "yuzde", ["komisyon_orani"] = 10,
                ["tahsilat_modeli"] = "teknede_tahsil", ["havuzdan_satabilir"] = 1,
            });
            // 2 adults through the 10 % channel: ticket 60 €, commission 6 €, both reported in TL
            // at the current rate.
            Rez(app, sefer, kanal, 2);
            app.Kaydet("gider", new Kayit { ["tarih"] = G(-2), ["tur"] = "bakim", ["tekne_id"] = tekne, ["tutar"] = 100, ["doviz"] = "try" });
            decimal kur = Pt.Kur(app, "eur");
            var k = Pt.TekneKarlilik(app, G(-3), G(-1)).Find(x => x.Ad == app.GorunumAdi("tekne", tekne))!;
            // The profitability row is found by the boat's display name. Net is ticket minus
            // commission minus the 100 TL maintenance expense.
            app.Dogrula(k.Pax == 2 && k.Bilet == Pt.Yuvarla(60m * kur, 2) && k.Komisyon == Pt.Yuvarla(6m * kur, 2) && k.GiderTuru("bakim") == 100m
                        && k.Net == k.Bilet - k.Komisyon - 100m,
                "Kârlılık: 2 kişi, bilet 60 €, komisyon 6 €, bakım 100 TL; bulunan net " + k.Net.ToString(Inv));
            var donem = Pt.KanalOzet(app, kanal, G(-3), G(-1));
            var disari = Pt.KanalOzet(app, kanal, G(0), G(5));
            // Commission on an on-board-paid booking is money the business owes the channel, so
            // the period balance is the negative commission. A later period shows none.
            app.Dogrula(donem.TeknedeKomisyon == Pt.Yuvarla(6m * kur, 2) && donem.Bakiye == -donem.TeknedeKomisyon && disari.TeknedeKomisyon == 0m,
                "Dönem özeti yalnız dönemdeki teknede tahsilli komisyonu (işletmenin borcu) göstermeli.");
        });

        // ------------------------------------------------------- transfer listesi ve charter yevmiyesi
        d.Test("Transfer listesi gruplar ve charter bitince yevmiye bir kez yazılır", app =>
        {
            var (tekne, _, sefer) = Hazirla(app, kapasite: 20, gun: 2);
            // Local helper for 2-adult bookings with optional pickup point, pickup time and hotel.
            long Transfer(string lider, string? nokta, string? saat, string? otel) => app.Kaydet("rezervasyon", new Kayit
            {
                ["sefer_id"] = sefer, ["lider_yolcu"] = lider, ["yetiskin"] = 2, ["pickup_noktasi"] = nokta, ["pickup_saati"] = saat, ["otel"] = otel,
            });
            Transfer("Birinci", "Otel A", "08:30", null);
            Transfer("İkinci", null, "08:10", "Otel B");
            Transfer("Üçüncü", "Otel A", "08:20", null);
            Transfer("Dördüncü", null, null, null);
            var gruplar = Pt.PickupListesi(app, app.Bul("sefer", sefer)!);
            // Groups are sorted by time. İkinci has no pickup point, so its hotel "Otel B" is
            // used. The two Otel A bookings merge at their earliest time, 08:20, with 4 pax. The
            // booking with no place goes to "İskelede buluşma" with the sort time 99:99, so it
            // comes last.
            app.Dogrula(string.Join(",", gruplar.ConvertAll(g => g.Nokta + " " + g.Saat + " " + g.Pax)) == "Otel B 08:10 2,Otel A 08:20 4,İskelede buluşma 99:99 2",
                "Gruplar saat sırasıyla ve en erken saatle olmalı; bulunan " + string.Join(",", gruplar.ConvertAll(g => g.Nokta + " " + g.Saat + " " + g.Pax)));
            var metin = Pt.PickupMetin(app, app.Bul("sefer", sefer)!);
            // Within the Otel A group, bookings are listed by their own times: Üçüncü (08:20)
            // before Birinci (08:30).
            app.Dogrula(metin.Contains("\n08:20 Otel A (4 kişi)\n - Üçüncü 2 kişi\n - Birinci 2 kişi", StringComparison.Ordinal) && metin.Contains("\nİskelede buluşma (2 kişi)", StringComparison.Ordinal),
                "Transfer metni noktaları ve rezervasyonları yazmalı: " + metin);

            long kaptan = app.Kaydet("personel", new Kayit { ["ad_soyad"] = "Charter Kaptanı", ["gorev"] = "kaptan", ["ucret_tipi"] = "yevmiye", ["yevmiye"] = 2000 });
            long charter = app.Kaydet("charter", new Kayit
            {
                ["tekne_id"] = tekne, ["kiraci_ad"] = "Yevmiye Kiracı", ["baslangic"] = G(60), ["bitis"] = G(63), ["kaptan_id"] = kaptan,
                ["fiyat_elle"] = 1, ["kiralama_bedeli"] = 3000, ["doviz"] = "eur", ["durum"] = "kesin",
            });
            // Completing the charter writes the captain's day-rate expense. The second save, with
            // only a note, must not write it again.
            app.Kaydet("charter", new Kayit { ["durum"] = "tamamlandi" }, charter);
            app.Kaydet("charter", new Kayit { ["not"] = "Kapanış" }, charter);
            var kosul = new Kosul { ["tur"] = "yevmiye", ["personel_id"] = kaptan, ["charter_id"] = charter };
            // The charter runs from day 60 to day 63, which is 3 days × 2,000 = 6,000, counted
            // once.
            app.Dogrula(app.Say("gider", kosul) == 1 && app.Topla("gider", "tutar", kosul) == 6000m,
                "Charter bitince kaptana 3 gün × 2.000 = 6.000 yevmiye bir kez yazılmalı.");
        });

        // ------------------------------------------------------- TCMB kuru
        d.Test("TCMB kuru ayardaki adresten çekilir ve ayarlara yazılır", app =>
        {
            using var sunucu = new HttpListener();
            int port = 0;
            // Tries up to 20 random ports from 20000 to 59999 and keeps the first where Start
            // succeeds. A busy port throws HttpListenerException, and the loop moves on.
            for (var deneme = 0; deneme < 20 && !sunucu.IsListening; deneme++)
            {
                port = Random.Shared.Next(20000, 60000);
                sunucu.Prefixes.Clear();
                sunucu.Prefixes.Add($"http://127.0.0.1:{port}/");
                try { sunucu.Start(); } catch (HttpListenerException) { }
            }
            // Serves exactly one request in the background, answering with fixed rate XML for four
            // currencies.
            var yanit = System.Threading.Tasks.Task.Run(() =>
            {
                var istek = sunucu.GetContext();
                var xml = "<Tarih_Date><Currency CurrencyCode=\"USD\"><ForexBuying>41.2345</ForexBuying></Currency>"
                          + "<Currency CurrencyCode=\"EUR\"><ForexBuying>48.1000</ForexBuying></Currency>"
                          + "<Currency CurrencyCode=\"GBP\"><ForexBuying>55.5</ForexBuying></Currency>"
                          + "<Currency CurrencyCode=\"JPY\"><ForexBuying>0.28</ForexBuying></Currency></Tarih_Date>";
                var govde = System.Text.Encoding.UTF8.GetBytes(xml);
                istek.Response.OutputStream.Write(govde);
                istek.Response.Close();
            });
            // Current eur/usd/gbp rates are saved here so the finally block can write them back
            // after the test overwrites them.
            var onceki = new[] { "eur", "usd", "gbp" }.ToDictionary(k => k, k => app.Ayar("sektor_kur_" + k));
            // Points the rate source at the local listener, so TcmbCek reads the XML above.
            app.AyarYaz("sektor_tcmb_adres", $"http://127.0.0.1:{port}/kurlar/today.xml");
            try
            {
                var kurlar = Pt.TcmbCek(app);
                // Waits up to 5 seconds for the background response to finish before checking the
                // stored rates.
                yanit.Wait(TimeSpan.FromSeconds(5));
                // Only three rates count: JPY is in the XML but is not among the currencies
                // expected in kurlar. The rate date must become today.
                app.Dogrula(kurlar.Count == 3 && Pt.Kur(app, "eur") == 48.1m && Pt.Kur(app, "usd") == 41.2345m && Pt.Kur(app, "gbp") == 55.5m
                            && app.Ayar("sektor_kur_tarihi") == Tr.Bugun(), "EUR/USD/GBP kurları ve kur tarihi ayarlara yazılmalı.");
            }
            finally
            {
                // Only settings that had a value are restored. A rate that was null before is left
                // as this test wrote it.
                foreach (var (k, v) in onceki) if (v is not null) app.AyarYaz("sektor_kur_" + k, v);
            }
        });

        // ------------------------------------------------------- belgeler
        d.Test("Belgeler: voucher, manifesto, transfer listesi, charter sözleşmesi, gün sonu ve Excel", app =>
        {
            var (tekne, _, sefer) = Hazirla(app, kapasite: 10, gun: 1);
            // The angle brackets in the lead name test HTML escaping. The language en makes the
            // voucher English.
            long rez = app.Kaydet("rezervasyon", new Kayit
            {
                ["sefer_id"] = sefer, ["lider_yolcu"] = "Belge <Yolcu>", ["yetiskin"] = 2, ["pickup_noktasi"] = "Lobi", ["pickup_saati"] = "08:45", ["dil"] = "en",
            });
            app.Kaydet("yolcu", new Kayit
            {
                ["rezervasyon_id"] = rez, ["ad"] = "Anna", ["soyad"] = "Eriksson", ["uyruk"] = "SWE", ["belge_turu"] = "pasaport",
                ["belge_no"] = "L898902C3", ["dogum_tarihi"] = "1974-08-12", ["checkin"] = 1,
            });
            var r = app.Bul("rezervasyon", rez)!;
            var s = app.Bul("sefer", sefer)!;
            // Gezgin.Yazdir renders the named document for a record to a file. Its path is read
            // back as text.
            string Oku(string tablo, long id, string belge) => File.ReadAllText(Gezgin.Yazdir(tablo, id, belge));

            var voucher = Oku("rezervasyon", rez, "voucher");
            // The voucher must show the name escaped as &lt;Yolcu&gt; and the English label "Lead
            // guest". The price is 2 × 30 = 60 € formatted by Pt.Para.
            app.Dogrula(voucher.Contains(r.Metin("rez_no")) && voucher.Contains("Lead guest") && voucher.Contains("Belge &lt;Yolcu&gt;")
                        && voucher.Contains(app.GorunumAdi("tekne", tekne)) && voucher.Contains("08:45") && voucher.Contains(Pt.Para(60, "eur")),
                "Voucher rezervasyonun bilgilerini İngilizce göstermeli.");
            var manifesto = Oku("sefer", sefer, "manifesto");
            // No captain was assigned to this trip, so the manifest carries the warning "Sefere
            // kaptan atanmamış".
            app.Dogrula(manifesto.Contains("ERIKSSON") && manifesto.Contains("L898902C3") && manifesto.Contains(s.Metin("sefer_no"))
                        && manifesto.Contains("Sefere kaptan atanmamış"), "Manifesto yolcuları, seferi ve uyarıları göstermeli.");
            var pickup = Oku("sefer", sefer, "pickup");
            // One booking with one pickup point gives the summary "1 nokta · 2 kişi".
            app.Dogrula(pickup.Contains("Lobi") && pickup.Contains(r.Metin("rez_no")) && pickup.Contains("1 nokta · 2 kişi"), "Transfer listesi noktayı ve rezervasyonu göstermeli.");

            long charter = app.Kaydet("charter", new Kayit
            {
                ["tekne_id"] = tekne, ["kiraci_ad"] = "Sözleşme Kiracısı", ["baslangic"] = G(90), ["bitis"] = G(97), ["dil"] = "tr",
                ["fiyat_elle"] = 1, ["kiralama_bedeli"] = 7000, ["ek_hizmetler"] = 500, ["doviz"] = "eur", ["durum"] = "kesin",
            });
            var c = app.Bul("charter", charter)!;
            // The contract total is rent plus extra services: 7,000 + 500 = 7,500 €.
            var sozlesme = Oku("charter", charter, "charter-sozlesme");
            app.Dogrula(sozlesme.Contains(c.Metin("sozlesme_no")) && sozlesme.Contains("Sözleşme Kiracısı") && sozlesme.Contains(Pt.Para(7500, "eur"))
                        && sozlesme.Contains(Tr.TarihBicim(G(90))) && sozlesme.Contains("Kiraya veren"), "Charter sözleşmesi tarafları, süreyi, toplamı ve imzaları göstermeli.");

            // The end-of-day report file from DisaAktar.Pdf is read as text and searched for its
            // heading, the euro cash box name and numeric-column markup.
            var gunSonu = File.ReadAllText(DisaAktar.Pdf(app, KasaSayfasi.Rapor(app, Tr.Bugun()), "Test gün sonu"));
            app.Dogrula(gunSonu.Contains("Gün sonu kasa raporu") && gunSonu.Contains("Nakit Euro") && gunSonu.Contains("class=\"sayi\""),
                "Gün sonu raporu kasaları sayı sütunlarıyla göstermeli.");

            // One header row and one data row. ClosedXML then reads the file back: header in row
            // 1, data in row 2.
            var xlsx = DisaAktar.Tablo(app, "test-tablo", "Test", new[] { "Ad", "Tutar" }, new List<IReadOnlyList<object?>> { new object?[] { "Bir", 12.5m } });
            using var kitap = new ClosedXML.Excel.XLWorkbook(xlsx);
            var sayfa = kitap.Worksheet(1);
            app.Dogrula(sayfa.Cell(1, 1).GetString() == "Ad" && sayfa.Cell(2, 1).GetString() == "Bir" && sayfa.Cell(2, 2).GetValue<decimal>() == 12.5m,
                "Excel dosyası başlıkları ve satırları içermeli.");
        });
    }

    /// <summary>
    /// Invariant culture is used for formatting dates, times and amounts in messages, regardless of
    /// the machine's locale.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
}
