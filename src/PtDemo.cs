/*
 * Loads a full set of sample operating data for a boat-tour business into an application instance:
 * settings and users, boats, crew, products, price periods, sales channels with seat quotas,
 * trips, reservations with passengers, expenses, extra sales, charters and cash movements. Most
 * records go through the local Ekle and Guncelle helpers, which call app.Kaydet. The ids they
 * return are kept in locals and passed into later records as foreign keys, so the sections must
 * run in the order shown. Fields the loader never sets itself, such as brut_tutar, tahsil_eden,
 * rez_no and charter totals, are read back with app.Bul and used to size cash movements. Every
 * date is an offset from Saat.Bugun, so the data is always relative to the day it is loaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CY.Veri;

namespace GalvaTro;

/// <summary>
/// Örnek işletme verisini yükler: filo, personel, ürünler, satış kanalları, seferler,
/// rezervasyonlar, charter'lar, giderler ve kasa hareketleri.
/// </summary>
public static class PtDemo
{
    /// <summary>
    /// Invariant culture is used for every date and time string built here, so stored values such
    /// as "yyyy-MM-dd" never depend on the culture of the running thread.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Returns the calendar date fark days from Saat.Bugun as a yyyy-MM-dd string. Negative values
    /// give past dates and 0 gives today. Nearly every date field below is built with it.
    /// </summary>
    private static string G(int fark) => Saat.Bugun.AddDays(fark).ToString("yyyy-MM-dd", Inv);

    /// <summary>
    /// Builds all sample data in one pass. The local functions declared at the end read locals
    /// declared earlier (crew ids, channel ids, name pools, uyruklar, eur). C# requires those
    /// locals to be definitely assigned wherever such a function is called, so a helper cannot be
    /// called before the values it captures exist.
    /// </summary>
    public static void Yukle(Uygulama app)
    {
        // Merges two records where the first one wins. A key already in hedef is kept, and only the
        // keys it lacks are copied from kaynak. A trip's own fields therefore can never be
        // overwritten by the crew template. hedef is changed in place and returned.
        Kayit Birlestir(Kayit hedef, Kayit kaynak)
        {
            foreach (var alan in kaynak) { if (!hedef.ContainsKey(alan.Key)) hedef[alan.Key] = alan.Value; }
            return hedef;
        }

        // Runs before any other Demo call, and every later Demo.Sayi, Sec, Olasilik, Telefon, Vkn,
        // Tckn and Iban call comes after it.
        Demo.Tohum(42);
        // eur is the multiplier applied whenever a EUR amount is booked into the pos or nakit_try
        // account. This happens in TeknedeTahsilat and in the card payment of the cYilmaz charter.
        var eur = Pt.Kur(app, "eur");

        // İşletme ayarları ve ana kullanıcılar
        app.AyarYaz("firma_adi", "Mavi Pruva Deniz Turizm Ltd. Şti.");
        // Company settings are written with app.AyarYaz, not Ekle, so they do not go through
        // app.Kaydet.
        app.AyarYaz("firma_adres", "Karagözler Mah. Fevzi Çakmak Cad. No: 41, Fethiye / Muğla");
        app.AyarYaz("firma_telefon", "02526140041");
        app.AyarYaz("firma_eposta", "rezervasyon@demo.local");
        app.AyarYaz("sektor_kur_tarihi", Tr.Bugun());
        // Three of the returned user ids are kept. kKaptan and kSatis are later stored as
        // kullanici_id on crew records, and kAcenteKullanici as portal_kullanici on a sales
        // channel. The other two user ids are discarded.
        app.KullaniciOlustur("Selin Aksoy", "operasyon@demo.local", "Demo1234", "operasyon");
        var kSatis = app.KullaniciOlustur("Burak Aslan", "satis@demo.local", "Demo1234", "satis");
        var kKaptan = app.KullaniciOlustur("Ali Rıza Kaya", "kaptan@demo.local", "Demo1234", "kaptan");
        app.KullaniciOlustur("Nurcan Erdem", "muhasebe@demo.local", "Demo1234", "muhasebe");
        var kAcenteKullanici = app.KullaniciOlustur("Okan Tuna (Likya Seyahat)", "acente@demo.local", "Demo1234", "acente");

        // Filo
        long tKaptanAli = Ekle("tekne", new Kayit
        {
            ["ad"] = "Kaptan Ali 3", ["tur"] = "gunluk_tur", ["bayrak"] = "Türk",
            ["bagli_liman"] = "Fethiye", ["ruhsat_no"] = "FTH-1287",
            ["tonilato"] = 68.4m, ["uzunluk_m"] = 26.5m, ["yolcu_kapasitesi"] = 120,
            ["kabin_sayisi"] = 0, ["asgari_murettebat"] = 3, ["motor_saati"] = 4150,
            ["yakit_tuketim_lt_saat"] = 28, ["varsayilan_iskele"] = "Fethiye Belediye İskelesi",
            ["denize_elverislilik_bitis"] = G(210), ["turizm_belgesi_bitis"] = G(400),
            ["tekne_sigortasi_bitis"] = G(140), ["yolcu_sigortasi_bitis"] = G(22),
            ["can_sali_bitis"] = G(95), ["yangin_tupu_bitis"] = G(12),
            ["mavi_kart_son_bosaltma"] = G(-13), ["aktif"] = 1,
            ["not"] = "İki katlı ahşap tur teknesi; üst güverte güneşlenme alanı, 4 WC."
        });
        // This boat has no kabin_sayisi key at all, while the first boat stores 0. can_sali_bitis
        // is G(-6), a date already in the past relative to Saat.Bugun.
        long tYildizGulu = Ekle("tekne", new Kayit
        {
            ["ad"] = "Yıldız Gülü", ["tur"] = "gunluk_tur", ["bayrak"] = "Türk",
            ["bagli_liman"] = "Fethiye", ["ruhsat_no"] = "FTH-0944",
            ["tonilato"] = 42.0m, ["uzunluk_m"] = 21.0m, ["yolcu_kapasitesi"] = 80,
            ["asgari_murettebat"] = 2, ["motor_saati"] = 6320,
            ["yakit_tuketim_lt_saat"] = 22, ["varsayilan_iskele"] = "Ölüdeniz Belcekız İskelesi",
            ["denize_elverislilik_bitis"] = G(45), ["turizm_belgesi_bitis"] = G(260),
            ["tekne_sigortasi_bitis"] = G(175), ["yolcu_sigortasi_bitis"] = G(175),
            ["can_sali_bitis"] = G(-6), ["yangin_tupu_bitis"] = G(120),
            ["mavi_kart_son_bosaltma"] = G(-5), ["aktif"] = 1
        });
        // The only gulet. It is later the target of the day and week charter price periods and of
        // three charters. Its turizm_belgesi_bitis falls 52 days ahead.
        long tDenizYildizi = Ekle("tekne", new Kayit
        {
            ["ad"] = "Deniz Yıldızı", ["tur"] = "gulet", ["bayrak"] = "Türk",
            ["bagli_liman"] = "Göcek", ["ruhsat_no"] = "GCK-0412",
            ["tonilato"] = 112.0m, ["uzunluk_m"] = 30.0m, ["yolcu_kapasitesi"] = 12,
            ["kabin_sayisi"] = 6, ["asgari_murettebat"] = 3, ["motor_saati"] = 9870,
            ["yakit_tuketim_lt_saat"] = 35, ["varsayilan_iskele"] = "Göcek Belediye Marina",
            ["denize_elverislilik_bitis"] = G(300), ["turizm_belgesi_bitis"] = G(52),
            ["tekne_sigortasi_bitis"] = G(230), ["yolcu_sigortasi_bitis"] = G(230),
            ["can_sali_bitis"] = G(150), ["yangin_tupu_bitis"] = G(150),
            ["mavi_kart_son_bosaltma"] = G(-9), ["aktif"] = 1,
            ["not"] = "6 kabin (2 master, 3 çift kişilik, 1 twin), klima, jeneratör, deniz oyuncakları."
        });
        // Both insurance end dates fall 28 days ahead. The boat carries the private whole-boat
        // product and two charters.
        long tMaviRuzgar = Ekle("tekne", new Kayit
        {
            ["ad"] = "Mavi Rüzgar", ["tur"] = "motoryat", ["bayrak"] = "Türk",
            ["bagli_liman"] = "Fethiye", ["ruhsat_no"] = "FTH-2210",
            ["tonilato"] = 38.5m, ["uzunluk_m"] = 18.2m, ["yolcu_kapasitesi"] = 10,
            ["kabin_sayisi"] = 3, ["asgari_murettebat"] = 2, ["motor_saati"] = 2140,
            ["yakit_tuketim_lt_saat"] = 60, ["varsayilan_iskele"] = "Fethiye Marina",
            ["denize_elverislilik_bitis"] = G(190), ["turizm_belgesi_bitis"] = G(190),
            ["tekne_sigortasi_bitis"] = G(28), ["yolcu_sigortasi_bitis"] = G(28),
            ["can_sali_bitis"] = G(80), ["yangin_tupu_bitis"] = G(80),
            ["mavi_kart_son_bosaltma"] = G(-2), ["aktif"] = 1
        });

        // Personel
        long pAli = Personel("Ali Rıza Kaya", "kaptan",
            new Kayit { ["yevmiye"] = 3000, ["kullanici_id"] = kKaptan });
        // Personel merges ekAlanlar over its defaults, so only the fields given here differ from
        // the generated seafarer values.
        long pHuseyin = Personel("Hüseyin Demirtaş", "kaptan", new Kayit { ["yevmiye"] = 2800 });
        // The yeterlik_derecesi passed here replaces the role-based default that Personel would
        // otherwise assign to a kaptan.
        long pMurat = Personel("Murat Özsoy", "kaptan",
            new Kayit { ["yevmiye"] = 3500, ["yeterlik_derecesi"] = "Yat kaptanı (500 GT)" });
        // saglik_raporu_bitis set to G(12) overrides the random 90 to 600 day value that Personel
        // gives every seafarer role.
        long pEmre = Personel("Emre Çelik", "makinist",
            new Kayit { ["yevmiye"] = 2200, ["saglik_raporu_bitis"] = G(12) });
        // gemiadami_cuzdan_bitis is G(-3), a date already past, and replaces the randomly
        // generated future date.
        long pSerkan = Personel("Serkan Aydın", "tayfa",
            new Kayit { ["yevmiye"] = 1800, ["gemiadami_cuzdan_bitis"] = G(-3) });
        long pCem = Personel("Cem Yıldırım", "tayfa", new Kayit { ["yevmiye"] = 1800 });
        long pFatma = Personel("Fatma Şahin", "asci", new Kayit { ["yevmiye"] = 2200 });
        long pDerya = Personel("Derya Koç", "hostes", new Kayit { ["yevmiye"] = 1500 });
        // satis_pr is not a seafarer role, so no seafarer document fields are generated.
        // ucret_tipi "prim" replaces the default "yevmiye".
        long pBurak = Personel("Burak Aslan", "satis_pr",
            new Kayit { ["ucret_tipi"] = "prim", ["prim_orani"] = 10, ["kullanici_id"] = kSatis });
        long pKemal = Personel("Kemal Arslan", "satis_pr",
            new Kayit { ["ucret_tipi"] = "prim", ["prim_orani"] = 8 });
        // The returned id is discarded because no later record refers to this person. The same
        // holds for the next line.
        Personel("Yusuf Tekin", "sofor", new Kayit { ["ucret_tipi"] = "aylik", ["aylik_ucret"] = 32000 });
        Personel("Elif Karaca", "ofis", new Kayit { ["ucret_tipi"] = "aylik", ["aylik_ucret"] = 38000 });

        // Ürünler
        long urun12Ada = Ekle("urun", new Kayit
        {
            ["ad"] = "12 Adalar Tekne Turu", ["ad_en"] = "12 Islands Boat Trip",
            ["kategori"] = "gunluk_tur", ["tekne_id"] = tKaptanAli,
            ["kalkis_saati"] = "10:30", ["donus_saati"] = "17:30",
            ["iskele"] = "Fethiye Belediye İskelesi",
            ["rota"] = "Yassıca Adaları – Akvaryum Koyu – Kızılada – Tersane Adası – Göbün Koyu (5 yüzme molası)",
            ["yemek_dahil"] = 1, ["doviz"] = "eur", ["yetiskin_fiyat"] = 35, ["cocuk_fiyat"] = 18,
            ["bebek_fiyat"] = 0, ["cocuk_yas_ust"] = 12, ["bebek_yas_ust"] = 3, ["aktif"] = 1
        });
        // This and the next product reuse tYildizGulu and tKaptanAli; the trip loops later attach
        // each product to the same boat named here.
        long urunOludeniz = Ekle("urun", new Kayit
        {
            ["ad"] = "Ölüdeniz – Kelebekler Vadisi Turu", ["ad_en"] = "Oludeniz & Butterfly Valley Boat Trip",
            ["kategori"] = "gunluk_tur", ["tekne_id"] = tYildizGulu,
            ["kalkis_saati"] = "10:00", ["donus_saati"] = "17:00",
            ["iskele"] = "Ölüdeniz Belcekız İskelesi",
            ["rota"] = "Mavi Mağara – Kelebekler Vadisi – Soğuk Su Koyu – Deve Plajı – St. Nicholas Adası",
            ["yemek_dahil"] = 1, ["doviz"] = "eur", ["yetiskin_fiyat"] = 40, ["cocuk_fiyat"] = 20,
            ["bebek_fiyat"] = 0, ["cocuk_yas_ust"] = 12, ["bebek_yas_ust"] = 3, ["aktif"] = 1
        });
        // Unlike the two day tours, this product sets no yemek_dahil and no child or infant age
        // limits.
        long urunGunBatimi = Ekle("urun", new Kayit
        {
            ["ad"] = "Gün Batımı Turu", ["ad_en"] = "Sunset Cruise",
            ["kategori"] = "gun_batimi", ["tekne_id"] = tYildizGulu,
            ["kalkis_saati"] = "18:00", ["donus_saati"] = "20:30",
            ["iskele"] = "Fethiye Belediye İskelesi",
            ["rota"] = "Fethiye Körfezi – Şövalye Adası – Kızılada feneri",
            ["doviz"] = "eur", ["yetiskin_fiyat"] = 30, ["cocuk_fiyat"] = 15,
            ["bebek_fiyat"] = 0, ["aktif"] = 1
        });
        // The private whole-boat product's id is not kept. Its yetiskin_fiyat of 1300 is the
        // whole-boat price, with cocuk_fiyat 0.
        Ekle("urun", new Kayit
        {
            ["ad"] = "Özel Tekne Turu (tüm tekne, günlük)", ["ad_en"] = "Private Boat Trip (whole boat)",
            ["kategori"] = "ozel_tur", ["tekne_id"] = tMaviRuzgar,
            ["kalkis_saati"] = "10:00", ["donus_saati"] = "18:00", ["iskele"] = "Fethiye Marina",
            ["doviz"] = "eur", ["yetiskin_fiyat"] = 1300, ["cocuk_fiyat"] = 0, ["aktif"] = 1
        });

        // Maps each on-board sale product's Turkish name to its new id. Later extra-sale lines
        // look products up by these exact strings, so renaming an entry in the tuple list without
        // changing those lookups throws KeyNotFoundException.
        var urunId = new Dictionary<string, long>();
        // Each tuple carries its own currency. Drinks, food and photos are priced in try, the dive
        // and transfer in eur.
        foreach (var (ad, adEn, kategori, fiyat, doviz) in new[]
                 {
                     ("Su (0,5 L)", "Water", "icecek", 30m, "try"),
                     ("Meşrubat", "Soft drink", "icecek", 90m, "try"),
                     ("Bira (50 cl)", "Beer", "icecek", 180m, "try"),
                     ("Kokteyl", "Cocktail", "icecek", 350m, "try"),
                     ("Izgara balık tabağı", "Grilled fish plate", "yemek", 650m, "try"),
                     ("Fotoğraf paketi (dijital)", "Photo package", "fotograf", 900m, "try"),
                     ("Tüplü dalış denemesi", "Try dive", "aktivite", 45m, "eur"),
                     ("Otel transferi (gidiş-dönüş)", "Hotel transfer (return)", "transfer", 10m, "eur")
                 })
        {
            // Only name, category, currency and an adult price are stored for these items. The
            // adult price field serves as the unit price.
            urunId[ad] = Ekle("urun", new Kayit
            {
                ["ad"] = ad, ["ad_en"] = adEn, ["kategori"] = kategori,
                ["doviz"] = doviz, ["yetiskin_fiyat"] = fiyat, ["aktif"] = 1
            });
        }

        // Fiyat dönemleri
        Ekle("fiyat_donemi", new Kayit
        {
            ["donem_adi"] = "Yüksek sezon (yaz)", ["urun_id"] = urun12Ada,
            ["baslangic"] = G(-150), ["bitis"] = G(-61), ["doviz"] = "eur",
            ["yetiskin_fiyat"] = 40, ["cocuk_fiyat"] = 20, ["bebek_fiyat"] = 0
        });
        // The summer period ends at G(-61) and this one starts at G(-60), so the two periods for
        // the same product touch without overlapping. Any date from 150 days ago to 25 days ahead
        // falls in exactly one of them.
        Ekle("fiyat_donemi", new Kayit
        {
            ["donem_adi"] = "Sonbahar sezonu", ["urun_id"] = urun12Ada,
            ["baslangic"] = G(-60), ["bitis"] = G(25), ["doviz"] = "eur",
            ["yetiskin_fiyat"] = 30, ["cocuk_fiyat"] = 15, ["bebek_fiyat"] = 0
        });
        // Only the autumn period is defined for this product. Dates outside G(-60) to G(25) have
        // no period.
        Ekle("fiyat_donemi", new Kayit
        {
            ["donem_adi"] = "Sonbahar sezonu", ["urun_id"] = urunOludeniz,
            ["baslangic"] = G(-60), ["bitis"] = G(25), ["doviz"] = "eur",
            ["yetiskin_fiyat"] = 35, ["cocuk_fiyat"] = 18, ["bebek_fiyat"] = 0
        });
        // Boat periods key on tekne_id instead of urun_id and carry day and week hire rates with a
        // minimum number of days, not per-person prices.
        Ekle("fiyat_donemi", new Kayit
        {
            ["donem_adi"] = "Sonbahar sezonu", ["tekne_id"] = tDenizYildizi,
            ["baslangic"] = G(-60), ["bitis"] = G(20), ["doviz"] = "eur",
            ["gunluk_kiralama"] = 1600, ["haftalik_kiralama"] = 9800, ["min_gun"] = 3
        });
        // Starts at G(21), the day after the previous period for the same boat ends at G(20). Day
        // 20 is priced at 1600 a day and day 21 at 1200.
        Ekle("fiyat_donemi", new Kayit
        {
            ["donem_adi"] = "Kış ve erken bahar", ["tekne_id"] = tDenizYildizi,
            ["baslangic"] = G(21), ["bitis"] = G(200), ["doviz"] = "eur",
            ["gunluk_kiralama"] = 1200, ["haftalik_kiralama"] = 7000, ["min_gun"] = 3
        });
        // A single period for this boat with min_gun 1, which allows one-day hire; the gulet
        // requires at least three days.
        Ekle("fiyat_donemi", new Kayit
        {
            ["donem_adi"] = "Sonbahar sezonu", ["tekne_id"] = tMaviRuzgar,
            ["baslangic"] = G(-60), ["bitis"] = G(60), ["doviz"] = "eur",
            ["gunluk_kiralama"] = 1300, ["haftalik_kiralama"] = 8400, ["min_gun"] = 1
        });

        // Satış kanalları
        long kOtel = Ekle("satis_kanali", new Kayit
        {
            ["unvan"] = "Çalış Mavi Otel Resepsiyonu", ["tur"] = "otel", ["yetkili"] = "Gizem Yalçın",
            ["telefon"] = Demo.Telefon(), ["eposta"] = "resepsiyon.calis@demo.local",
            ["vkn_tckn"] = Demo.Vkn(), ["komisyon_tipi"] = "yuzde", ["komisyon_orani"] = 15,
            ["tahsilat_modeli"] = "teknede_tahsil", ["havuzdan_satabilir"] = 1,
            ["mutabakat_periyodu"] = "iki_haftalik", ["aktif"] = 1
        });
        // Uses the net_fiyat commission type, so it stores net adult and child prices instead of a
        // percentage. It collects the money itself (kanal_tahsil) and is linked to the portal user
        // created above.
        long kAcente = Ekle("satis_kanali", new Kayit
        {
            ["unvan"] = "Likya Seyahat Acentesi", ["tur"] = "acente", ["yetkili"] = "Okan Tuna",
            ["telefon"] = Demo.Telefon(), ["eposta"] = "operasyon.likya@demo.local",
            ["vkn_tckn"] = Demo.Vkn(), ["iban"] = Demo.Iban(), ["komisyon_tipi"] = "net_fiyat",
            ["net_yetiskin_fiyat"] = 24, ["net_cocuk_fiyat"] = 12,
            ["tahsilat_modeli"] = "kanal_tahsil", ["havuzdan_satabilir"] = 1,
            ["mutabakat_periyodu"] = "aylik", ["portal_kullanici"] = kAcenteKullanici, ["aktif"] = 1
        });
        // Commission is a fixed amount per person (kisi_basi). Reservations from this channel get
        // a seller id and lose their pickup fields in Rezervasyon.
        long kSokak = Ekle("satis_kanali", new Kayit
        {
            ["unvan"] = "İskele Satış Standı (PR)", ["tur"] = "sokak", ["yetkili"] = "Burak Aslan",
            ["telefon"] = Demo.Telefon(), ["komisyon_tipi"] = "kisi_basi", ["kisi_basi_komisyon"] = 5,
            ["tahsilat_modeli"] = "teknede_tahsil", ["havuzdan_satabilir"] = 1,
            ["mutabakat_periyodu"] = "haftalik", ["aktif"] = 1
        });
        // A percentage channel that collects payment itself. Rezervasyon gives its bookings a
        // voucher number with the TP- prefix.
        long kPazar = Ekle("satis_kanali", new Kayit
        {
            ["unvan"] = "TurPazarı Online", ["tur"] = "pazar_yeri", ["yetkili"] = "Partner destek",
            ["telefon"] = Demo.Telefon(), ["eposta"] = "partner.turpazari@demo.local",
            ["vkn_tckn"] = Demo.Vkn(), ["komisyon_tipi"] = "yuzde", ["komisyon_orani"] = 20,
            ["tahsilat_modeli"] = "kanal_tahsil", ["havuzdan_satabilir"] = 1,
            ["mutabakat_periyodu"] = "aylik", ["aktif"] = 1
        });
        // The only channel with havuzdan_satabilir set to 0. It sells no day-tour seats in this
        // data and appears only on charters.
        long kBroker = Ekle("satis_kanali", new Kayit
        {
            ["unvan"] = "Aegean Blue Yacht Brokers", ["tur"] = "broker", ["yetkili"] = "Claire Hughes",
            ["telefon"] = Demo.Telefon(), ["eposta"] = "charter.aegeanblue@demo.local",
            ["komisyon_tipi"] = "yuzde", ["komisyon_orani"] = 15,
            ["tahsilat_modeli"] = "kanal_tahsil", ["havuzdan_satabilir"] = 0,
            ["mutabakat_periyodu"] = "sezon_sonu", ["aktif"] = 1
        });

        // Kanal kontenjanları
        Ekle("kanal_kontenjan", new Kayit
        {
            ["satis_kanali_id"] = kOtel, ["urun_id"] = urun12Ada,
            ["baslangic_tarihi"] = G(-45), ["bitis_tarihi"] = G(12), ["gunluk_koltuk"] = 10,
            ["release_saat"] = 24, ["aktif"] = 1, ["not"] = "Sezon sonu anlaşması"
        });
        // Quotas are per channel and product over a date window. Release hours differ per channel:
        // 24 for the hotel, 48 here and 12 for the marketplace.
        Ekle("kanal_kontenjan", new Kayit
        {
            ["satis_kanali_id"] = kAcente, ["urun_id"] = urun12Ada,
            ["baslangic_tarihi"] = G(-45), ["bitis_tarihi"] = G(40), ["gunluk_koltuk"] = 20,
            ["release_saat"] = 48, ["aktif"] = 1
        });
        // The same channel holds a second, smaller quota on the other day-tour product over the
        // identical window.
        Ekle("kanal_kontenjan", new Kayit
        {
            ["satis_kanali_id"] = kAcente, ["urun_id"] = urunOludeniz,
            ["baslangic_tarihi"] = G(-45), ["bitis_tarihi"] = G(40), ["gunluk_koltuk"] = 12,
            ["release_saat"] = 48, ["aktif"] = 1
        });
        // The only quota limited to named weekdays through the gunler array. Its window ends at
        // G(5), the earliest quota end among these entries.
        Ekle("kanal_kontenjan", new Kayit
        {
            ["satis_kanali_id"] = kPazar, ["urun_id"] = urun12Ada,
            ["baslangic_tarihi"] = G(-30), ["bitis_tarihi"] = G(5), ["gunluk_koltuk"] = 15,
            ["release_saat"] = 12, ["gunler"] = new[] { "pzt", "car", "cum", "cmt" },
            ["aktif"] = 1, ["not"] = "Online kanal; release 12 saat"
        });

        // Seferler
        var seferler = new List<DemoSefer>();
        // Seventeen 12-island trips, from six days ahead back to 27 days ago. The trips on days
        // -3, -1 and 0 later get passenger lists and bar sales.
        foreach (int gun in new[] { 6, 5, 4, 3, 2, 1, 0, -1, -3, -6, -9, -12, -15, -18, -21, -24, -27 })
        {
            // Birlestir keeps the trip's own keys and adds the crew ids from EkipA. EkipA builds a
            // new Kayit on every call and Birlestir only changes the trip record, so no crew
            // template is shared between trips. Each DemoSefer keeps the new id, the day offset
            // and the loop tag.
            seferler.Add(new DemoSefer(Ekle("sefer", Birlestir(new Kayit
            {
                ["tarih"] = G(gun), ["urun_id"] = urun12Ada,
                ["tekne_id"] = tKaptanAli, ["durum"] = "satista"
            }, EkipA())), gun, "A"));
        }
        // The day offsets of this loop and the sunset loop never coincide, so the shared boat
        // never carries two trips on the same date in this data.
        foreach (int gun in new[] { 5, 2, 0, -2, -6, -13, -20 })
        {
            // Trips of both this loop and the next get the two-person crew from EkipB.
            seferler.Add(new DemoSefer(Ekle("sefer", Birlestir(new Kayit
            {
                ["tarih"] = G(gun), ["urun_id"] = urunOludeniz,
                ["tekne_id"] = tYildizGulu, ["durum"] = "satista"
            }, EkipB())), gun, "B"));
        }
        // The sunset trips alone set kapasite, 60, on the trip record itself.
        foreach (int gun in new[] { 3, 1, -4, -8 })
        {
            seferler.Add(new DemoSefer(Ekle("sefer", Birlestir(new Kayit
            {
                ["tarih"] = G(gun), ["urun_id"] = urunGunBatimi,
                ["tekne_id"] = tYildizGulu, ["durum"] = "satista", ["kapasite"] = 60
            }, EkipB())), gun, "C"));
        }
        // Orders trips oldest first, and by lower Id when dates tie. The reservation loop and the
        // engine-hour loop both walk this order. The engine-hour chaining depends on it: each
        // boat's counter must advance in date order.
        seferler = seferler.OrderBy(s => s.Gun).ThenBy(s => s.Id).ToList();

        // İsim havuzu ve pickup/otel kombinasyonları
        var isimler = new (string Ad, string Uyruk)[]
        {
            ("James Wilson", "GBR"), ("Sarah Thompson", "GBR"), ("Emma Clarke", "GBR"),
            ("Oliver Bennett", "GBR"), ("Thomas Müller", "DEU"), ("Anna Schmidt", "DEU"),
            ("Lukas Becker", "DEU"), ("Sanne Visser", "NLD"), ("Jan Kowalski", "POL"),
            ("Olga Petrova", "RUS"), ("Dmitri Ivanov", "RUS"), ("Oksana Kovalenko", "UKR"),
            ("Ahmet Yılmaz", "TUR"), ("Zeynep Kaya", "TUR"), ("Mehmet Demir", "TUR"),
            ("Elif Şahin", "TUR"), ("Sophie Martin", "FRA"), ("Liam Murphy", "IRL")
        };
        // The last entry is all null. When Rezervasyon picks it, the booking has no hotel, room
        // number or pickup, unless the channel rules below set them.
        var noktalar = new (string? Otel, string? Pickup, string? Saat)[]
        {
            ("Hisarönü Bahçe Otel", "Hisarönü dolmuş durağı", "09:15"),
            ("Ölüdeniz Lagün Suites", "Ölüdeniz otogar", "09:00"),
            ("Fethiye Liman Otel", "Fethiye Liman Otel önü", "10:00"),
            ("Kayaköy Taş Evler", "Kayaköy girişi", "09:20"),
            ("Çalış Plaj Pansiyon", "Çalış Mavi Otel önü", "09:40"), (null, null, null),
        };
        // Reservation id to lead passenger nationality. Rezervasyon fills it and Yolcular reads
        // it, falling back to "TUR" for ids not present.
        var uyruklar = new Dictionary<long, string>();
        // Indexed by (trip Id + reservation index) modulo 8. A null entry means the booking has no
        // sales channel. For example, trip Id 10 gives index 2 (kSokak) for its first booking and
        // index 3 (kPazar) for its second.
        var kanallar = new long?[]
        {
            kOtel, kAcente, kSokak, kPazar, null, kAcente, kSokak, null
        };

        // Kasa açılış bakiyeleri
        foreach (var (hesap, miktar) in new[]
                 {
                     ("nakit_try", 75000m),
                     ("nakit_eur", 1500m), ("banka_try", 180000m), ("banka_eur", 4000m)
                 })
        {
            // Each of the four accounts gets one incoming movement dated 60 days ago at 09:00:00,
            // before every other dated cash movement in this loader.
            Ekle("kasa_hareket", new Kayit
                {
                    ["tarih_saat"] = G(-60) + " 09:00:00", ["kasa"] = hesap,
                    ["tur"] = "diger", ["yon"] = "giris",
                    ["tutar"] = miktar, ["aciklama"] = "Kasa devri (sezon ortası açılış bakiyesi)"
                });
        }

        // Rezervasyonlar
        var rezUcret = new Dictionary<long, List<Kayit>>();
        // Every trip gets at least one reservation, so rezUcret has an entry for every trip id.
        // The passenger loop below relies on this when it indexes rezUcret directly.
        foreach (var s in seferler)
        {
            // Reservations per trip: a 12-island trip gets 6 today, 3 in the past and 2 in the
            // future. Every Ölüdeniz trip gets 2 and every sunset trip gets 1. For example, the
            // trip at day -3 gets indexes k = 0, 1 and 2.
            int adet = s.Tur == "A"
            ? s.Gun == 0 ? 6 : s.Gun < 0 ? 3 : 2
            : s.Tur == "B" ? 2 : 1;
            for (int k = 0; k < adet; k++)
            {
                // The cast to int happens after the modulo, so the index always stays within 0 to
                // 7.
                var kanal = kanallar[(int)((s.Id + k) % kanallar.Length)];
                // Past trips become check_in, except that the third booking (k == 2) of a
                // 12-island trip may stay kesin. Today the fifth booking (k == 4, only possible
                // for 12-island trips with 6 bookings) is opsiyon. On future trips the second
                // booking may be opsiyon. Because && short-circuits, Olasilik is called only when
                // its left-hand conditions hold.
                string durum = s.Gun < 0
                    ? s.Tur == "A" && k == 2 && Demo.Olasilik(40)
                    ? "kesin" : "check_in"
                    : s.Gun == 0
                    ? k == 4 ? "opsiyon" : "kesin"
                    : k == 1 && Demo.Olasilik(50)
                    ? "opsiyon" : "kesin";
                // Option bookings get an expiry 20 hours after Saat.Simdi, with the seconds
                // written as 00. Every other booking passes null, so Rezervasyon adds no extra
                // fields.
                Kayit? ek = durum == "opsiyon"
                    ? new Kayit
                    {
                        ["opsiyon_bitis"] = Saat.Simdi.AddHours(20).ToString(
                            "yyyy-MM-dd HH:mm:00", Inv)
                    }
                    : null;
                // All reservation creation goes through Rezervasyon, which also records the lead
                // passenger's nationality in uyruklar.
                var id = Rezervasyon(s.Id, durum, kanal, ek);
                // The stored record is reloaded because tahsil_eden, brut_tutar and rez_no are
                // never set by this loader. They exist only on the record returned by app.Bul.
                var r = app.Bul("rezervasyon", id);
                // Lists keep creation order, so position k in rezUcret matches the k used in this
                // loop. The passenger loop depends on this.
                if (!rezUcret.TryGetValue(s.Id, out var rezler))
                {
                    rezUcret[s.Id] = rezler = new List<Kayit>();
                }
                rezler.Add(r);
                // Teknede tahsil edilenlere kasa hareketi
                var sefer = app.Bul("sefer", s.Id);
                // A checked-in booking collected on board is paid in full at departure time. When
                // the trip has no kalkis_saati, 10:00 is used, giving a time such as "<tarih>
                // 10:00:00".
                if (r.Metin("tahsil_eden") == "tekne" && durum == "check_in")
                {
                    TeknedeTahsilat(r, sefer.Metin("tarih") + " " +
                    (sefer.MetinVeyaNull("kalkis_saati") ?? "10:00") + ":00",
                    null);
                }
                else if (r.Metin("tahsil_eden") == "tekne" && s.Gun >= 0 && k == 0)
                {
                    // For today's or future trips, only the first booking (k == 0) collected on
                    // board gets a half deposit dated one day before Saat.Simdi. For example, a
                    // brut_tutar of 105 gives 52.50 after Pt.Yuvarla to two places.
                    TeknedeTahsilat(r, Saat.Simdi.AddDays(-1).ToString(
                    "yyyy-MM-dd HH:mm:ss", Inv),
                    Pt.Yuvarla(r.Ondalik("brut_tutar") / 2, 2));
                }
            }
        }
        // First throws if no 12-island trip exists at day 3. The offset list above includes 3, so
        // exactly one match exists.
        var opsiyon = seferler.First(s => s.Tur == "A" && s.Gun == 3);
        // The expiry is two hours before Saat.Simdi, so this option is already past its deadline.
        // Its ekAlanlar override the random lead passenger name. The booking is not added to
        // rezUcret, so it gets no passengers and no cash movement.
        Rezervasyon(opsiyon.Id, "opsiyon", null,
            new Kayit
            {
                ["opsiyon_bitis"] = Saat.Simdi.AddHours(-2).ToString("yyyy-MM-dd HH:mm:00", Inv),
                ["lider_yolcu"] = "Marta Novak",
                ["not"] = "Telefonla opsiyon; dönüş yapmadı"
            });

        // Yolcu listeleri: ilk yolcu lider yolcudur, diğerlerine uyruğa göre ad seçilir
        var adlar = new Dictionary<string, string[]>
        {
            ["GBR"] = new[]
            { "Emily", "Jack", "Mia", "Harry" }, ["DEU"] = new[]
            { "Lena", "Max", "Jonas", "Mia" }, ["NLD"] = new[]
            { "Daan", "Lotte" }, ["POL"] = new[] { "Zofia", "Piotr" },
            ["RUS"] = new[] { "Ivan", "Anastasia" }, ["UKR"] = new[] { "Taras", "Iryna" },
            ["TUR"] = new[] { "Ayşe", "Can", "Deniz", "Ece", "Kerem" }, ["FRA"] = new[]
            { "Léa", "Hugo" }, ["IRL"] = new[] { "Aoife", "Sean" }
        };
        // Passenger lists are built only for 12-island trips on days -3, -1 and 0.
        foreach (var s in seferler)
        {
            // is not (-3 or -1 or 0) is a pattern test: every other day offset, and every non-A
            // trip, is skipped.
            if (s.Tur != "A" || s.Gun is not (-3 or -1 or 0)) { continue; }
            // Indexing directly is valid because the reservation loop created a list for every
            // trip.
            var liste = rezUcret[s.Id];
            for (int k = 0; k < liste.Count; k++)
            {
                var r = liste[k];
                // For a past trip, only check_in bookings get passengers, all checked in; a kesin
                // booking at k == 2 gets none. Today only the first three bookings get passengers:
                // k 0 and 1 checked in, k 2 not yet.
                if (s.Gun < 0 && r.Metin("durum") == "check_in") { Yolcular(r, true); }
                else if (s.Gun == 0 && k < 3) { Yolcular(r, k < 2); }
            }
        }

        // Geçmiş seferlerin kapanışı, motor saatleri ve yakıt giderleri
        var motor = new Dictionary<long, decimal>
            { [tKaptanAli] = 4150m, [tYildizGulu] = 6320m };

        // Starts from each boat's motor_saati and adds each past trip's running time in date
        // order. Only the two day-tour boats are keys, which covers every boat used by the trip
        // loops. A trip on any other boat would throw KeyNotFoundException at the lookup.
        foreach (var s in seferler)
        {
            // Today's and future trips are left in their stored status, with no engine hours or
            // fuel expense.
            if (s.Gun >= 0) { continue; }
            // The trip is reloaded to get its boat id and the kalkis_saati stored on the record.
            var sefer = app.Bul("sefer", s.Id);
            long tekneId = sefer.Tam("tekne_id");
            // Sunset trips run 2.5 hours and the other tours 6.5 hours. For example, the 12-island
            // boat's first past trip (day -27) goes from 4150 to 4156.5, and the next from 4156.5
            // to 4163.
            var sure = s.Tur == "C" ? 2.5m : 6.5m;
            // Marks the trip completed. The port notice time joins the trip date with the
            // kalkis_saati text cut by Tr.AltMetin(…, 0, 5), followed by ":00".
            Guncelle("sefer", new Kayit
            {
                ["durum"] = "tamamlandi",
                ["motor_saati_bas"] = motor[tekneId],
                ["motor_saati_bit"] = motor[tekneId] + sure,
                ["liman_bildirimi"] = 1,
                ["liman_bildirim_zamani"] = sefer.Metin("tarih") + " "
                    + Tr.AltMetin(sefer.Metin("kalkis_saati"), 0, 5) + ":00"
            }, s.Id);
            // Advancing the counter after the update makes each next trip of the same boat start
            // where this one ended.
            motor[tekneId] += sure;
            // Fuel litres depend on the trip tag: 165–200 for 12-island trips, 130–160 for
            // Ölüdeniz trips and 50–65 for sunset trips.
            long lit = s.Tur == "A" ? Demo.Sayi(165, 200) : s.Tur == "B"
                ? Demo.Sayi(130, 160) : Demo.Sayi(50, 65);
            // One paid fuel expense in try per past trip at a fixed unit price of 51.40, dated
            // with the trip's own stored tarih.
            Ekle("gider", new Kayit
            {
                ["tarih"] = sefer["tarih"], ["tur"] = "yakit", ["sefer_id"] = s.Id,
                ["litre"] = lit, ["birim_fiyat"] = 51.40m, ["doviz"] = "try",
                ["tedarikci"] = "Marina akaryakıt", ["odendi"] = 1
            });
        }
        // Yesterday's 12-island trip gets a second, unpaid fuel expense of 60 litres on top of the
        // one added in the loop above.
        long dun = seferler.First(s => s.Tur == "A" && s.Gun == -1).Id;
        Ekle("gider", new Kayit
        {
            ["tarih"] = G(-1), ["tur"] = "yakit", ["sefer_id"] = dun,
            ["litre"] = 60, ["birim_fiyat"] = 51.40m, ["doviz"] = "try",
            ["tedarikci"] = "Marina akaryakıt", ["odendi"] = 0,
            ["aciklama"] = "Ek yakıt alımı (dönüşte rüzgâr)"
        });

        // Diğer giderler
        var giderler = new Kayit[]
        {
            new() { ["tarih"] = G(-20), ["tur"] = "bakim", ["tekne_id"] = tKaptanAli,
                ["tutar"] = 18500, ["tedarikci"] = "Fethiye Tekne Servis", ["odendi"] = 1,
                ["aciklama"] = "Motor bakımı, yağ ve filtre değişimi" },
            new() { ["tarih"] = G(-35), ["tur"] = "bakim", ["tekne_id"] = tYildizGulu,
                ["tutar"] = 9800, ["tedarikci"] = "Fethiye Tekne Servis", ["odendi"] = 1,
                ["aciklama"] = "Pervane ve şaft kontrolü" },
            new() { ["tarih"] = G(-50), ["tur"] = "sigorta", ["tekne_id"] = tYildizGulu,
                ["tutar"] = 24000, ["tedarikci"] = "Sigorta acentesi", ["odendi"] = 1,
                ["aciklama"] = "Yolcu ferdi kaza sigortası yenileme" },
            new() { ["tarih"] = G(-25), ["tur"] = "yemek", ["tekne_id"] = tKaptanAli,
                ["tutar"] = 14500, ["tedarikci"] = "Toptan gıda", ["odendi"] = 1,
                ["aciklama"] = "Öğle yemeği malzemesi (tavuk, makarna, salata)" },
            new() { ["tarih"] = G(-11), ["tur"] = "yemek", ["tekne_id"] = tKaptanAli,
                ["tutar"] = 13200, ["tedarikci"] = "Toptan gıda", ["odendi"] = 1 },
            new() { ["tarih"] = G(-4), ["tur"] = "yemek", ["tekne_id"] = tYildizGulu,
                ["tutar"] = 8900, ["tedarikci"] = "Toptan gıda", ["odendi"] = 0 },
            new() { ["tarih"] = G(-16), ["tur"] = "icecek", ["tekne_id"] = tKaptanAli,
                ["tutar"] = 11200, ["tedarikci"] = "Toptan içecek", ["odendi"] = 1,
                ["aciklama"] = "Bar stoğu" },
            new() { ["tarih"] = G(-30), ["tur"] = "liman_marina", ["tekne_id"] = tDenizYildizi,
                ["tutar"] = 650, ["doviz"] = "eur", ["tedarikci"] = "Göcek Belediye Marina", ["odendi"] = 1,
                ["aciklama"] = "Aylık bağlama ücreti" },
            new() { ["tarih"] = G(-2), ["tur"] = "liman_marina", ["tekne_id"] = tMaviRuzgar,
                ["tutar"] = 420, ["doviz"] = "eur", ["tedarikci"] = "Fethiye Marina", ["odendi"] = 0,
                ["aciklama"] = "Aylık bağlama ücreti" },
            new() { ["tarih"] = G(-40), ["tur"] = "belge_harc", ["tekne_id"] = tKaptanAli,
                ["tutar"] = 3200, ["tedarikci"] = "Liman Başkanlığı", ["odendi"] = 1,
                ["aciklama"] = "Denize elverişlilik harcı" },
            new() { ["tarih"] = G(-27), ["tur"] = "temizlik", ["tekne_id"] = tDenizYildizi,
                ["tutar"] = 2500, ["tedarikci"] = "Göcek yat temizlik", ["odendi"] = 1,
                ["aciklama"] = "Charter sonrası temizlik ve çamaşır" },
            new() { ["tarih"] = G(-14), ["tur"] = "reklam", ["tutar"] = 6000,
                ["tedarikci"] = "Sosyal medya reklamı", ["odendi"] = 1 }
        };
        // The array entries are changed in place before insertion: any entry without doviz becomes
        // try. Only the two marina fees carry eur.
        foreach (var d in giderler)
        {
            if (!d.ContainsKey("doviz")) { d["doviz"] = "try"; }
            Ekle("gider", d);
        }

        // Günlük turlarda ekstra satışlar
        foreach (var s in seferler)
        {
            // Two sales per trip for five past-or-today 12-island trips (days -9, -6, -3, -1 and
            // 0), ten sales in all.
            if (s.Tur != "A" || s.Gun is not(-9 or -6 or -3 or -1 or 0)) { continue; }
            // The sale timestamps reuse the trip's stored date, so the sales fall on the trip day.
            string tarih = app.Bul("sefer", s.Id).Metin("tarih");
            // The first tuple is the cash sale and the second the card sale. Each has its own crew
            // seller id.
            foreach ((int sira, string odeme, long satan) in new[]
                     { (0, "nakit", pDerya), (1, "kart", pCem) })
            {
                // Default lines are water and beer, at unit prices equal to their list prices (30
                // and 180 try). The second sale replaces this list entirely.
                var kalemler = new List<Kayit>
                {
                    new()
                    {
                        ["urun_id"] = urunId["Su (0,5 L)"], ["adet"] = Demo.Sayi(8, 20), ["birim_fiyat"] = 30
                    },
                    new()
                    {
                        ["urun_id"] = urunId["Bira (50 cl)"], ["adet"] = Demo.Sayi(4, 12),
                        ["birim_fiyat"] = 180
                    }
                }; if (sira == 1)
                {
                    // The card sale instead sells photo packages and cocktails at their list
                    // prices of 900 and 350 try.
                    kalemler = new List<Kayit>
                    {
                        new()
                        {
                            ["urun_id"] = urunId["Fotoğraf paketi (dijital)"],
                            ["adet"] = Demo.Sayi(2, 5), ["birim_fiyat"] = 900
                        },
                        new()
                        {
                            ["urun_id"] = urunId["Kokteyl"],
                            ["adet"] = Demo.Sayi(2, 6), ["birim_fiyat"] = 350
                        }
                    };
                }
                // Each sale is stored with its line items through the kalem argument of Ekle. The
                // cash sale is stamped 13:10:00 and the card sale 15:30:00. odeme_sekli resolves
                // to nakit for the first and kart for the second.
                Ekle("ekstra_satis", new Kayit
                    {
                        ["tarih_saat"] = tarih + (sira == 1 ? " 15:30:00" : " 13:10:00"),
                        ["sefer_id"] = s.Id, ["satan_id"] = satan,
                        ["odeme_sekli"] = sira == 1 ? "kart" : odeme,
                        ["doviz"] = "try"
                    }, kalemler);
            }
        }

        // Charter'lar
        long cThompson = Ekle("charter",
            new Kayit
            {
                ["tekne_id"] = tDenizYildizi, ["tur"] = "murettebatli",
                ["satis_kanali_id"] = kBroker,
                ["kiraci_ad"] = "Mark Thompson (Thompson ailesi)", ["kiraci_uyruk"] = "GBR",
                ["kiraci_belge_no"] = "533401872",
                ["kiraci_telefon"] = Demo.Telefon(), ["kiraci_eposta"] = "mark.thompson@demo.local",
                ["baslangic"] = G(-35), ["bitis"] = G(-28),
                ["binis_limani"] = "Göcek", ["donus_limani"] = "Göcek", ["misafir_sayisi"] = 8,
                ["rota"] = "Göcek – Bedri Rahmi Koyu – Tersane Adası – Kızılkuyruk – Gemiler Adası – Ölüdeniz – Göcek",
                ["pansiyon"] = "tam", ["dil"] = "en",
                ["kaptan_id"] = pMurat,
                ["tayfa1_id"] = pFatma,
                ["tayfa2_id"] = pSerkan, ["doviz"] = "eur",
                ["ek_hizmetler"] = 600, ["broker_komisyon_orani"] = 15,
                ["depozito"] = 1000, ["depozito_kesinti"] = 150,
                ["durum"] = "devam_ediyor", ["not"] = "Kesinti: kırılan güverte şezlongu."
            });
        // A direct charter with no satis_kanali_id. It runs from three days ago to four days
        // ahead, with an advance provisioning amount (apa_tutari) and the part already spent.
        long cMuller = Ekle("charter",
            new Kayit
            {
                ["tekne_id"] = tDenizYildizi, ["tur"] = "murettebatli",
                ["kiraci_ad"] = "Thomas Müller (Familie Müller)", ["kiraci_uyruk"] = "DEU",
                ["kiraci_belge_no"] = "C01X00T47",
                ["kiraci_telefon"] = Demo.Telefon(), ["kiraci_eposta"] = "mueller.familie@demo.local",
                ["baslangic"] = G(-3), ["bitis"] = G(4),
                ["binis_limani"] = "Göcek", ["donus_limani"] = "Fethiye", ["misafir_sayisi"] = 6,
                ["rota"] = "Göcek – Sarsala – Boynuz Bükü – Kapıdağ – Gemiler – Kalkan – Fethiye",
                ["pansiyon"] = "apa", ["dil"] = "en",
                ["kaptan_id"] = pMurat,
                ["tayfa1_id"] = pFatma,
                ["tayfa2_id"] = pSerkan,
                ["doviz"] = "eur", ["depozito"] = 1000, ["apa_tutari"] = 2000, ["apa_harcanan"] = 1240,
                ["durum"] = "devam_ediyor"
            });
        // A future charter through the broker channel with no crew ids. Only a partial advance
        // payment is booked for it below.
        long cKowalski = Ekle("charter",
            new Kayit
            {
                ["tekne_id"] = tDenizYildizi, ["tur"] = "murettebatli",
                ["satis_kanali_id"] = kBroker,
                ["kiraci_ad"] = "Jan Kowalski (Kowalski Group)", ["kiraci_uyruk"] = "POL",
                ["kiraci_telefon"] = Demo.Telefon(), ["kiraci_eposta"] = "jan.kowalski@demo.local",
                ["baslangic"] = G(15), ["bitis"] = G(22), ["binis_limani"] = "Göcek",
                ["donus_limani"] = "Göcek", ["misafir_sayisi"] = 10, ["pansiyon"] = "tam",
                ["dil"] = "en", ["doviz"] = "eur", ["broker_komisyon_orani"] = 15,
                ["depozito"] = 1000, ["durum"] = "kesin"
            });
        // A one-day private charter (baslangic equals bitis) still in opsiyon, with its deadline
        // the day before the charter. The id is not kept.
        Ekle("charter", new Kayit
            {
                ["tekne_id"] = tMaviRuzgar, ["tur"] = "gunluk_ozel",
                ["kiraci_ad"] = "Ayşe Korkmaz (doğum günü)", ["kiraci_uyruk"] = "TUR",
                ["kiraci_telefon"] = Demo.Telefon(), ["baslangic"] = G(2), ["bitis"] = G(2),
                ["binis_limani"] = "Fethiye Marina", ["misafir_sayisi"] = 8, ["pansiyon"] = "yarim",
                ["dil"] = "tr", ["doviz"] = "eur", ["ek_hizmetler"] = 250,
                ["durum"] = "opsiyon", ["opsiyon_bitis"] = G(1),
                ["not"] = "Pasta, süsleme ve DJ ek hizmetlere dahil."
            });
        // A quote-stage charter (teklif) with no cash movements. The id is not kept.
        Ekle("charter", new Kayit
            {
                ["tekne_id"] = tMaviRuzgar, ["tur"] = "murettebatli",
                ["kiraci_ad"] = "Erik Lindqvist", ["kiraci_uyruk"] = "SWE",
                ["kiraci_eposta"] = "erik.lindqvist@demo.local", ["baslangic"] = G(40),
                ["bitis"] = G(47), ["binis_limani"] = "Fethiye Marina",
                ["donus_limani"] = "Göcek", ["misafir_sayisi"] = 6, ["pansiyon"] = "kahvalti",
                ["dil"] = "en", ["doviz"] = "eur", ["durum"] = "teklif"
            });
        // A past two-day charter stored as devam_ediyor and switched to tamamlandi further down.
        // Below it is paid entirely by card.
        long cYilmaz = Ekle("charter",
            new Kayit
            {
                ["tekne_id"] = tMaviRuzgar, ["tur"] = "murettebatli",
                ["kiraci_ad"] = "Hakan Yılmaz (Yılmaz ailesi)", ["kiraci_uyruk"] = "TUR",
                ["kiraci_telefon"] = Demo.Telefon(),
                ["baslangic"] = G(-12), ["bitis"] = G(-10),
                ["binis_limani"] = "Fethiye Marina",
                ["donus_limani"] = "Fethiye Marina", ["misafir_sayisi"] = 5, ["pansiyon"] = "tam",
                ["dil"] = "tr", ["kaptan_id"] = pMurat, ["tayfa1_id"] = pFatma,
                ["doviz"] = "eur", ["durum"] = "devam_ediyor"
            });
        // Each bar-tab sale date falls inside its charter's dates: -33 and -30 lie within -35 to
        // -28, and -2 and -1 within -3 to 4. These sales are charged to the charter account, not
        // paid on the spot.
        foreach ((long cid, int gun) in new[] { (cThompson, -33), (cThompson, -30), (cMuller, -2), (cMuller, -1) })
        {
            Ekle("ekstra_satis",
                new Kayit
                {
                    ["tarih_saat"] = G(gun) + " 21:30:00",
                    ["charter_id"] = cid,
                    ["satan_id"] = pFatma,
                    ["odeme_sekli"] = "charter_hesabina"
                },
                new[]
                {
                    new Kayit
                    {
                        // The product ids come from the on-board sales map. The unit prices on
                        // these lines are given explicitly and differ from the try list prices.
                        ["urun_id"] = urunId["Bira (50 cl)"],
                        ["adet"] = Demo.Sayi(6, 14), ["birim_fiyat"] = 4
                    },
                    new Kayit
                    {
                        ["urun_id"] = urunId["Kokteyl"],
                        ["adet"] = Demo.Sayi(2, 6), ["birim_fiyat"] = 8
                    }
                });
        }
        // Six passengers on the direct charter. dog is a day offset: -16790 days is about 46 years
        // back, and a further 0–300 days are subtracted at random. Every passenger is marked
        // checked in and read by MRZ.
        foreach (var (ad, soyad, cins, dog) in new[]
                 {
                     ("THOMAS", "MÜLLER", "e", -16790), ("KATRIN", "MÜLLER", "k", -16060), ("LEA", "MÜLLER", "k", -5110),
                     ("JONAS", "MÜLLER", "e", -4015), ("PETER", "BRAUN", "e", -17885), ("SABINE", "BRAUN", "k", -17155)
                 })
        {
            // Each passenger is stored with a random eight-digit document number behind a leading
            // C, and a document validity 400 to 3000 days ahead.
            Ekle("yolcu", new Kayit
            {
                ["charter_id"] = cMuller, ["ad"] = ad, ["soyad"] = soyad, ["cinsiyet"] = cins,
                ["uyruk"] = "DEU", ["belge_turu"] = "pasaport", ["belge_no"] = "C" + Demo.Sayi(10000000, 99999999),
                ["dogum_tarihi"] = G(dog - (int)Demo.Sayi(0, 300)),
                ["belge_gecerlilik"] = G((int)Demo.Sayi(400, 3000)), ["checkin"] = 1,
                ["kvkk_onay"] = 1, ["mrz_ile_okundu"] = 1
            });
        }
        // The status changes only after this charter's bar-tab sales are stored. The cash section
        // below reads the charter afterwards.
        Guncelle("charter", new Kayit { ["durum"] = "tamamlandi" }, cThompson);
        // The charter flagged devam_ediyor above is closed here. Its cash movement is booked
        // below.
        Guncelle("charter", new Kayit { ["durum"] = "tamamlandi" }, cYilmaz);

        // Kasa hareketleri
        var cr1 = app.Bul("charter", cThompson);
        // on_odeme_tutari, toplam, broker_komisyonu and depozito_iade are never set by this
        // loader, so they come from the stored charter loaded just above.
        Kasa(G(-95) + " 11:00:00", "banka_eur", "charter_tahsilat", cr1.Ondalik("on_odeme_tutari"),
            new Kayit { ["charter_id"] = cThompson, ["aciklama"] = "Ön ödeme (broker üzerinden)" });
        // The balance is the stored total minus the stored advance, rounded to two places by
        // Pt.Yuvarla.
        Kasa(G(-40) + " 11:00:00", "banka_eur", "charter_tahsilat",
            Pt.Yuvarla(cr1.Ondalik("toplam") - cr1.Ondalik("on_odeme_tutari"), 2),
            new Kayit { ["charter_id"] = cThompson, ["aciklama"] = "Bakiye" });
        // The 1000 received matches the depozito value stored on this charter.
        Kasa(G(-35) + " 14:00:00", "nakit_eur", "depozito_alis", 1000m,
            new Kayit { ["charter_id"] = cThompson, ["aciklama"] = "Hasar depozitosu" });
        // The refund amount is read through a fresh app.Bul, not from cr1. It is dated the
        // charter's last day, G(-28).
        Kasa(G(-28) + " 10:30:00", "nakit_eur", "depozito_iade",
            app.Bul("charter", cThompson).Ondalik("depozito_iade"),
            new Kayit
            {
                ["charter_id"] = cThompson,
                ["aciklama"] = "Depozito iadesi (kesinti ve bar hesabı düşüldü)"
            });
        // Pays out the broker commission stored on the charter from the EUR bank account.
        Kasa(G(-26) + " 12:00:00", "banka_eur", "komisyon_odeme", cr1.Ondalik("broker_komisyonu"),
            new Kayit { ["charter_id"] = cThompson, ["aciklama"] = "Broker komisyonu – Aegean Blue" });
        var cr2 = app.Bul("charter", cMuller);
        // The advance for the direct charter is dated 60 days ago. The balance follows two days
        // before the charter starts.
        Kasa(G(-60) + " 10:00:00", "banka_eur", "charter_tahsilat", cr2.Ondalik("on_odeme_tutari"),
            new Kayit { ["charter_id"] = cMuller, ["aciklama"] = "Ön ödeme" });
        Kasa(G(-5) + " 16:00:00", "banka_eur", "charter_tahsilat",
            Pt.Yuvarla(cr2.Ondalik("toplam") - cr2.Ondalik("on_odeme_tutari"), 2),
            new Kayit { ["charter_id"] = cMuller, ["aciklama"] = "Bakiye" });
        // This charter's deposit is taken on its first day. No refund is booked because its end
        // date, G(4), is still ahead.
        Kasa(G(-3) + " 12:30:00", "nakit_eur", "depozito_alis", 1000m,
            new Kayit { ["charter_id"] = cMuller, ["aciklama"] = "Hasar depozitosu" });
        // A fixed partial advance of 3000 for the future broker charter, not derived from its
        // stored total.
        Kasa(G(-2) + " 09:00:00", "banka_eur", "charter_tahsilat", 3000m,
            new Kayit { ["charter_id"] = cKowalski, ["aciklama"] = "Ön ödeme (kısmi)" });
        var cr3 = app.Bul("charter", cYilmaz);
        // A card payment is booked into the pos account, so the EUR total is multiplied by eur and
        // rounded to two places, the same conversion TeknedeTahsilat applies.
        Kasa(G(-14) + " 15:00:00", "pos", "charter_tahsilat",
            Pt.Yuvarla(cr3.Ondalik("toplam") * eur, 2),
            new Kayit { ["charter_id"] = cYilmaz, ["aciklama"] = "Kredi kartı – tamamı peşin" });
        // Channel settlements are linked to the channel with satis_kanali_id, not to a
        // reservation.
        Kasa(G(-14) + " 11:00:00", "banka_eur", "kanal_tahsilat", 520m,
            new Kayit
            {
                ["satis_kanali_id"] = kAcente,
                ["aciklama"] = "Likya Seyahat – 1. dönem ödemesi"
            });
        Kasa(G(-4) + " 11:00:00", "banka_eur", "kanal_tahsilat", 310m,
            new Kayit { ["satis_kanali_id"] = kPazar, ["aciklama"] = "TurPazarı aylık hakediş" });
        // Commission paid out in cash to the hotel channel. The next movement does the same for
        // the street stand.
        Kasa(G(-7) + " 18:30:00", "nakit_eur", "komisyon_odeme", 90m,
            new Kayit
            {
                ["satis_kanali_id"] = kOtel,
                ["aciklama"] = "Çalış Mavi Otel resepsiyon komisyonu"
            });
        Kasa(G(-7) + " 18:45:00", "nakit_eur", "komisyon_odeme", 40m,
            new Kayit { ["satis_kanali_id"] = kSokak, ["aciklama"] = "Stant kişi başı komisyonu" });
        // Staff payments are linked with personel_id: a commission advance to the salesperson and
        // day wages to the captain.
        Kasa(G(-10) + " 19:00:00", "nakit_try", "personel_odeme", 4500m,
            new Kayit { ["personel_id"] = pBurak, ["aciklama"] = "Satış primi avansı" });
        Kasa(G(-5) + " 19:00:00", "nakit_try", "personel_odeme", 18000m,
            new Kayit { ["personel_id"] = pAli, ["aciklama"] = "Yevmiye ödemesi (6 sefer)" });
        // Same amount and date as the paid maintenance expense at G(-20), booked here as a TRY
        // cash payment.
        Kasa(G(-20) + " 17:00:00", "nakit_try", "gider_odeme", 18500m,
            new Kayit { ["aciklama"] = "Motor bakımı – Fethiye Tekne Servis" });
        // A refund of 30 from the EUR cash account, with no reservation id attached.
        Kasa(G(-1) + " 20:00:00", "nakit_eur", "iade", 30m,
            new Kayit { ["aciklama"] = "Deniz tutması nedeniyle yarım bırakılan tur iadesi" });
        // Moves 800 from EUR cash to TRY cash at a rate of 48.65. At that rate 800 corresponds to
        // 38,920 try.
        Pt.Bozdur(app, "nakit_eur", "nakit_try", 800m, 48.65m, "Fethiye döviz bürosu");
        // The cash summary for yesterday, taken after every movement above, supplies the balances
        // passed into the day-end close.
        var kasaOzeti = Pt.KasaOzet(app, G(-1));
        // Closes yesterday with counted amounts. EUR cash is declared 5 below its summary balance
        // and TRY cash equal to it, so only the EUR account shows a difference, which the note
        // explains.
        Pt.GunSonu(
            app, G(-1),
            new Dictionary<string, object?>
            {
                ["nakit_eur"] = Pt.KasaOzetBul(
                    kasaOzeti, "nakit_eur").Bakiye - 5,
                ["nakit_try"] = Pt.KasaOzetBul(
                    kasaOzeti, "nakit_try").Bakiye
            },
            "Bozuk para / yuvarlama farkı");

        // Inserts a new record: a null id passed to app.Kaydet means insert. The optional kalem
        // rows are stored with the record. Returns the new id.
        long Ekle(string tablo, Kayit veri, IEnumerable<Kayit>? kalem = null)
        {
            return app.Kaydet(
                tablo, veri, null, kalem,
                KaydetSecenek.SessizSecenek);
        }

        // Passes the existing id and no line items, so only the fields in veri are written to that
        // record.
        void Guncelle(string tablo, Kayit veri, long kayitId)
        {
            app.Kaydet(
                tablo, veri, kayitId, null,
                KaydetSecenek.SessizSecenek);
        }

        // Builds a staff record with generated contact, identity and start-date fields. The daily
        // wage type and try currency are defaults.
        long Personel(string adSoyad, string gorev, Kayit? ekAlanlar = null)
        {
            // Six roles count as seafarers and get seafarer book, competency and health report
            // fields. The sales, driver and office roles do not.
            var gemiadami = gorev == "kaptan" ||
                gorev == "ikinci_kaptan" ||
                gorev == "makinist" ||
                gorev == "tayfa" ||
                gorev == "asci" ||
                gorev == "hostes";
            // ise_baslama is 200 to 2600 days in the past.
            var kayit = new Kayit
            {
                ["ad_soyad"] = adSoyad,
                ["gorev"] = gorev,
                ["telefon"] = Demo.Telefon(),
                ["tckn"] = Demo.Tckn(),
                ["iban"] = Demo.Iban(),
                ["ucret_tipi"] = "yevmiye",
                ["doviz"] = "try",
                ["ise_baslama"] = G(-(int)Demo.Sayi(200, 2600)),
                ["aktif"] = 1
            };
            // The seafarer end dates are always in the future here: 300–1500, 300–1200 and 90–600
            // days ahead. A caller wanting a past or near date passes it in ekAlanlar.
            if (gemiadami)
            {
                kayit["gemiadami_cuzdan_no"] =
                    $"FTH-{Demo.Sayi(100000, 999999)}";
                kayit["gemiadami_cuzdan_bitis"] =
                    G((int)Demo.Sayi(300, 1500));
                kayit["yeterlik_bitis"] =
                    G((int)Demo.Sayi(300, 1200));
                kayit["saglik_raporu_bitis"] =
                    G((int)Demo.Sayi(90, 600));
                // kaptan and ikinci_kaptan get the captain grade, makinist the engine grade, and
                // every other seafarer role the deckhand grade.
                kayit["yeterlik_derecesi"] = gorev == "kaptan" ||
                    gorev == "ikinci_kaptan"
                    ? "Kaptan (149 GT)" :
                    gorev == "makinist" ? "Motorcu" : "Gemici";
            }
            // Unlike Birlestir, caller fields overwrite existing keys. For example, "prim"
            // replaces "yevmiye" for the salesperson, and G(-3) replaces the random seafarer book
            // end date.
            if (ekAlanlar != null)
            {
                foreach (var alan in ekAlanlar) { kayit[alan.Key] = alan.Value; }
            }
            return Ekle("personel", kayit);
        }

        // Captain plus three crew for 12-island trips. A new Kayit is returned on every call.
        Kayit EkipA() => new()
        {
            ["kaptan_id"] = pAli,
            ["tayfa1_id"] = pEmre,
            ["tayfa2_id"] = pCem,
            ["tayfa3_id"] = pDerya
        };

        // Captain plus one crew member, shared by Ölüdeniz and sunset trips.
        Kayit EkipB() => new()
            { ["kaptan_id"] = pHuseyin, ["tayfa1_id"] = pSerkan };

        // Creates one reservation with a random lead passenger and pickup. It then applies
        // channel-specific rules and finally the caller's extra fields, which override everything
        // else. It stores the chosen nationality in uyruklar for Yolcular.
        long Rezervasyon(long seferId, string durum, long? kanal, Kayit? ekAlanlar = null)
        {
            // The nationality is taken from the pool entry even when ekAlanlar later replaces
            // lider_yolcu.
            var (ad, uyruk) = Demo.Sec(isimler);
            var (otel, pickup, pickupSaat) = Demo.Sec(noktalar);
            // Party size: 1 to 4 adults; 1 or 2 children when Olasilik(30) holds, otherwise 0; one
            // infant when Olasilik(8) holds. oda_no is generated only when a hotel was picked.
            var kayit = new Kayit
            {
                ["sefer_id"] = seferId,
                ["lider_yolcu"] = ad,
                ["telefon"] = Demo.Telefon(),
                ["dil"] = uyruk == "TUR" ? "tr" : "en",
                ["satis_kanali_id"] = kanal,
                ["otel"] = otel,
                ["oda_no"] = otel == null
                ? null : Demo.Sayi(101, 420).ToString(Inv),
                ["pickup_noktasi"] = pickup,
                ["pickup_saati"] = pickupSaat,
                ["yetiskin"] = Demo.Sayi(1, 4),
                ["cocuk"] = Demo.Olasilik(30)
                ? Demo.Sayi(1, 2) : 0,
                ["bebek"] = Demo.Olasilik(8) ? 1 : 0,
                ["durum"] = durum,
            };
            // Comparing long? with long is false when kanal is null, so channel-less bookings skip
            // every branch. Hotel-channel bookings always point to the hotel's own pickup,
            // whatever noktalar produced.
            if (kanal == kOtel)
            {
                kayit["otel"] = "Çalış Mavi Otel";
                kayit["pickup_noktasi"] = "Çalış Mavi Otel önü";
                kayit["pickup_saati"] = "09:40";
            }
            else if (kanal == kAcente || kanal == kPazar)
            {
                // Agency and marketplace bookings get a voucher number of a prefix plus a
                // five-digit number, LKY- or TP-.
                kayit["kanal_voucher_no"] = (kanal == kAcente ? "LKY-" : "TP-")
                    + Demo.Sayi(10000, 99999);
            }
            else if (kanal == kSokak)
            {
                // The seller is picked from a three-element array that lists pBurak twice,
                // weighting it two to one over pKemal. Street-stand bookings keep their hotel but
                // have no pickup.
                kayit["satici_id"] = Demo.Sec(new[]
                    { pBurak, pBurak, pKemal });
                kayit["pickup_noktasi"] = null;
                kayit["pickup_saati"] = null;
            }
            if (ekAlanlar != null)
            {
                // Applied last, so fields such as the lapsed option's lider_yolcu and
                // opsiyon_bitis replace the generated values.
                foreach (var alan in ekAlanlar) { kayit[alan.Key] = alan.Value; }
            }
            var rezId = Ekle("rezervasyon", kayit);
            // Keyed by the new reservation id. Yolcular later uses it to pick passenger first
            // names and document types.
            uyruklar[rezId] = uyruk;
            return rezId;
        }

        // Books a reservation collected on board. With no verilenTutar, the full stored brut_tutar
        // is used.
        void TeknedeTahsilat(Kayit rez, string zaman, decimal? verilenTutar = null)
        {
            decimal tutar = verilenTutar != null
            ? verilenTutar.Value
            : rez.Ondalik("brut_tutar");
            // Zero or negative amounts produce no cash movement, for example a booking whose
            // stored brut_tutar is 0.
            if (tutar <= 0) { return; }
            // Three of the five entries are nakit_eur, so EUR cash is the most frequent account.
            var kasa = Demo.Sec(new[] { "nakit_eur", "nakit_eur",
                "nakit_eur", "pos", "nakit_try" });
            // Amounts going to pos or nakit_try are converted with eur and rounded to two places.
            // For example, with eur = 50 a 35 EUR payment is stored as 1750.00. nakit_eur keeps
            // the EUR amount unchanged.
            Ekle(
                "kasa_hareket",
                new Kayit
                {
                    ["tarih_saat"] = zaman,
                    ["kasa"] = kasa,
                    ["tur"] = "rezervasyon_tahsilat",
                    ["tutar"] = kasa == "pos" || kasa == "nakit_try"
                    ? Pt.Yuvarla(tutar * eur, 2) : tutar,
                    ["rezervasyon_id"] = rez.Id,
                    ["aciklama"] = "Teknede tahsilat " + rez.Metin("rez_no")
                });
        }

        // Creates one passenger record per person counted on the reservation. The first is the
        // lead passenger and the rest get generated first names.
        void Yolcular(Kayit rez, bool checkin)
        {
            // Reservations created outside Rezervasyon have no entry and are treated as TUR.
            string uyruk = uyruklar.TryGetValue(rez.Id, out var bilinen) ? bilinen : "TUR";
            // The last space-separated word of lider_yolcu becomes the shared surname and the rest
            // the lead's first name. A one-word name yields an empty first name.
            var parcalar = rez.Metin("lider_yolcu").Split(' ').ToList();
            string soyad = parcalar[parcalar.Count - 1];
            parcalar.RemoveAt(parcalar.Count - 1);
            // Passenger types are laid out as adults, then children, then infants, so index 0 is
            // always an adult whenever yetiskin is at least 1.
            var tipler = Enumerable.Repeat("yetiskin", (int)rez.Tam("yetiskin"))
                .Concat(Enumerable.Repeat("cocuk", (int)rez.Tam("cocuk")))
                .Concat(Enumerable.Repeat("bebek", (int)rez.Tam("bebek")))
                .ToList();
            for (int i = 0; i < tipler.Count; i++)
            {
                string tip = tipler[i];
                // Companions draw first names from their nationality's pool. Any nationality
                // missing from adlar falls back to the GBR pool.
                string yolcuAd = i == 0
                    ? string.Join(" ", parcalar)
                    : Demo.Sec(adlar.TryGetValue(uyruk, out var havuz) ? havuz : adlar["GBR"]);
                // Birth dates by type: adults 6935–24820 days back (about 19 to 68 years),
                // children 1460–4015 days (about 4 to 11 years), infants 200–700 days.
                string dogum = G(-(int)(tip == "yetiskin" ? Demo.Sayi(6935, 24820)
                    : tip == "cocuk" ? Demo.Sayi(1460, 4015) : Demo.Sayi(200, 700)));
                // TUR passengers get a national ID document and a tckn, and are marked as not read
                // by MRZ. Everyone else gets a passport with a letter prefix and an eight-digit
                // number.
                bool yerli = uyruk == "TUR";
                // Every passenger is stored with kvkk_onay set to 1. checkin follows the flag
                // passed by the caller.
                Ekle("yolcu", new Kayit
                {
                    ["rezervasyon_id"] = rez.Id,
                    ["ad"] = yolcuAd,
                    ["soyad"] = soyad,
                    ["cinsiyet"] = Demo.Sec(new[] { "e", "k" }),
                    ["uyruk"] = uyruk,
                    ["belge_turu"] = yerli ? "tc_kimlik" : "pasaport",
                    ["belge_no"] = yerli
                        ? "A" + Demo.Sayi(10, 99) + "Z" + Demo.Sayi(10000, 99999)
                        : Demo.Sec(new[] { "C", "F", "L", "P", "X" }) + Demo.Sayi(10000000, 99999999),
                    ["tckn"] = yerli ? Demo.Tckn() : null,
                    ["dogum_tarihi"] = dogum,
                    ["belge_gecerlilik"] = G((int)Demo.Sayi(200, 3000)),
                    ["checkin"] = checkin ? 1 : 0,
                    ["kvkk_onay"] = 1,
                    ["mrz_ile_okundu"] = !yerli ? 1 : 0
                });
            }
        }

        // Builds a cash movement from the four base fields. Entries in ekAlanlar are copied over
        // afterwards and can replace any of them.
        void Kasa(string zaman, string kasa, string tur, decimal tutar, Kayit? ekAlanlar = null)
        {
            var hareket = new Kayit
            {
                ["tarih_saat"] = zaman, ["kasa"] = kasa, ["tur"] = tur, ["tutar"] = tutar
            };
            if (ekAlanlar != null)
            {
                foreach (var alan in ekAlanlar) { hareket[alan.Key] = alan.Value; }
            }
            Ekle("kasa_hareket", hareket);
        }
    }
    /// <summary>
    /// One per created trip. Id is the stored trip id, Gun is the day offset passed to G, and Tur
    /// is the loop tag: A for 12-island, B for Ölüdeniz and C for sunset trips.
    /// </summary>
    private sealed record DemoSefer(long Id, int Gun, string Tur);
}
