/*
 * Builds the WPF pieces shared by the screens: a wrapped button row, a runner that turns errors
 * into notifications, and detail sections for Kayit records (boat documents, channel balance,
 * sefer, reservation, charter), plus two dashboard tables. Each detail method reads fields and
 * derived summaries, lays out stat cards in a two-column grid, and adds tables or warnings when
 * the data calls for them. It then collects buttons gated by role or permission and wraps them
 * through Dugmeler inside a titled Ui.Bolum section. Form buttons call KayitIslemleri.Duyur for
 * the parent record only after the form returns a value.
 */
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;
using static GalvaTro.Pt;

namespace GalvaTro;

/// <summary>
/// Ekranlarda ortak kullanılan küçük form enstrümanları ve detay bölümleri.
/// </summary>
public static class PtArayuz
{
    /// <summary>Düşük vurgulu "(alan henüz yok ...)" tipi uyarı satırı.</summary>
    public static TextBlock Not(string metin) => Ui.Ipucu(metin);

    /// <summary>Detay/form bölümünün altında yardımcı düğmeler: sarılır, aralarında boşluk bırakılır.</summary>
    public static WrapPanel Dugmeler(IEnumerable<UIElement> dugmeler)
    {
        WrapPanel panel = new();
        foreach (UIElement dugme in dugmeler)
        {
            // Only FrameworkElement items get the right and bottom 8 margin, which spaces them out
            // once the panel wraps; any other UIElement is added with no gap.
            if (dugme is FrameworkElement fe)
            {
                fe.Margin = new Thickness(0, 0, 8, 8);
            }
            panel.Children.Add(dugme);
        }
        return panel;
    }

    /// <summary>
    /// Voucher/WhatsApp düğmesi: tıklandığında <paramref name="adres"/> bağlantısını açar.
    /// </summary>
    public static Button WhatsApp(string etiket, string? adres, string tur = "basari") => Ui.Buton(
        etiket,
        tur,
        "whatsapp",
        () => Ileti.Baglanti(adres),
        null);

    /// <summary>Tablo satırları ve detaylarda: üstte ad, altta silik ek bilgi.</summary>
    public static StackPanel IkiSatir(string ust, string alt, bool kalin = false) => Ui.IkiSatir(ust, alt, kalin, null);

    /// <summary>
    /// İşlemi çalıştırır: doğrulama ve iş kuralı hatası bildirim olarak gösterilir ve false döner.
    /// </summary>
    public static bool Dene(Uygulama app, Action islem)
    {
        // Only DogrulamaHatasi and Hata are caught and reported; any other exception type
        // propagates to the caller uncaught.
        try
        {
            islem();
            return true;
        }
        catch (DogrulamaHatasi ex)
        {
            // All validation messages are joined with single spaces, so messages "A" and "B" show
            // as "Kaydedilemedi: A B".
            app.Bildir("hata", "Kaydedilemedi: " + string.Join(" ", ex.Hatalar.Values));
        }
        catch (Hata ex)
        {
            app.Bildir("hata", ex.Message);
        }
        return false;
    }

    /// <summary>Sicil ekranında teknenin belge durumu tablosu.</summary>
    public static UIElement TekneBelgeleri(Kayit t)
    {
        List<Belge> belgeler = Pt.TekneBelgeListesi(t);
        // With no documents the section keeps the same title but shows an empty-state message
        // instead of a table.
        if (belgeler.Count == 0)
        {
            return Ui.Bolum("Belge durumu", Ui.Bos("Belge tarihi girilmemiş.", "belge"));
        }

        // Each row shows the date through Tr.TarihBicim, appends " gün" to Kalan, and builds a
        // badge from the BelgeDurumlari entry keyed by the document's Durum.
        TabloGorunumu tablo = Ui.Tablo(
            [
                new TabloSutunu("Belge", Genislik: "2*"),
                new TabloSutunu("Bitiş", Genislik: "Auto"),
                new TabloSutunu("Kalan", Genislik: "Auto", Saga: true),
                new TabloSutunu("Durum", Genislik: "Auto"),
            ],
            belgeler.Select(b => new object?[] { b.Ad, Tr.TarihBicim(b.Tarih), b.Kalan + " gün", Ui.Rozet(Pt.BelgeDurumlari[b.Durum].Ad, Pt.BelgeDurumlari[b.Durum].Sinif) }).ToList());

        return Ui.Bolum("Belge durumu", tablo);
    }

    /// <summary>Kanal hesabı: bakiye özeti ve mutabakat ekstresi.</summary>
    public static UIElement KanalDetay(Uygulama app, Kayit k)
    {
        KanalOzeti ozet = Pt.KanalOzet(app, k.Id);

        // The balance sign picks both colour and caption: 150 gives green "Kanal işletmeye
        // borçlu", -150 gives red "İşletme kanala borçlu", and exactly 0 gives gray "Kapalı".
        UIElement[] istatistikler =
        [
            Ui.Istatistik("Bakiye (TL)", Tr.ParaBicim(ozet.Bakiye), "terazi", ozet.Bakiye > 0 ? "yesil" : ozet.Bakiye < 0 ? "kirmizi" : "gri", ozet.Bakiye > 0 ? "Kanal işletmeye borçlu" : ozet.Bakiye < 0 ? "İşletme kanala borçlu" : "Kapalı"),
            Ui.Istatistik("Kanalın tahsil ettiği (net)", Tr.ParaBicim(ozet.KanalTahsilliNet), "gelen", "mavi"),
            Ui.Istatistik("Teknede tahsilli komisyon", Tr.ParaBicim(ozet.TeknedeKomisyon), "yuzde", "turuncu"),
            Ui.Istatistik("Ödemeler (kanal / işletme)", Tr.ParaBicim(ozet.KanalOdedi) + " / " + Tr.ParaBicim(ozet.KomisyonOdendi), "cuzdan", "mor"),
        ];

        Yigin icerik = Ui.Dikey(10, Ui.Izgara(istatistikler, bolme: 2));

        // The statement button is added only when RolIzinli accepts one of "muhasebe" or "acente";
        // otherwise the section holds just the stat grid.
        if (app.Kimlik.RolIzinli("muhasebe", "acente"))
        {
            // Copying the id into a local lets the click handler capture a plain long rather than
            // the record.
            long id = k.Id;
            icerik.Children.Add(Ui.Buton("Mutabakat ekstresi", "ikincil", "belge", () => Gezgin.Rapor("kanal-mutabakat", new { kanal = id })));
        }

        return Ui.Bolum("Kanal bakiyesi", icerik);
    }

    /// <summary>Sefer detayı: doluluk, kanal kontenjanları ve sefer işlemleri.</summary>
    public static UIElement SeferDetay(Uygulama app, Kayit s)
    {
        SeferDurumu durum = Pt.SeferDurum(app, s, null);

        // Check-in is read straight from the record's checkin_pax, while the other three cards
        // come from SeferDurum. The pool card gets its blocked-seat note only when Bloke is above
        // zero.
        UIElement[] istatistikler =
        [
            Ui.Istatistik("Kapasite", durum.Kapasite.ToString(Bicim.Kultur), "gemi", "mavi"),
            Ui.Istatistik("Satılan", durum.Satilan.ToString(Bicim.Kultur), "kullanicilar", "turuncu"),
            Ui.Istatistik("Check-in", s.Tam("checkin_pax").ToString(Bicim.Kultur), "onay", "yesil"),
            Ui.Istatistik("Genel havuz", durum.Havuz.ToString(Bicim.Kultur), "kutu", "mor", durum.Bloke > 0 ? durum.Bloke + " koltuk kanallarda bloke" : null),
        ];

        Yigin icerik = Ui.Dikey(10, Ui.Izgara(istatistikler, bolme: 2));

        // The quota table is added only when there are quotas, and each row's Serbest flag picks
        // between the "Havuza döndü" and "Bloke" badges.
        if (durum.Kontenjan.Count > 0)
        {
            icerik.Children.Add(Ui.UstBaslik("Kanal kontenjanları"));
            icerik.Children.Add(Ui.Tablo(
                [
                    new TabloSutunu("Kanal", Genislik: "2*"),
                    new TabloSutunu("Pay", Genislik: "Auto", Saga: true),
                    new TabloSutunu("Satılan", Genislik: "Auto", Saga: true),
                    new TabloSutunu("Kalan", Genislik: "Auto", Saga: true),
                    new TabloSutunu("Release", Genislik: "Auto"),
                    new TabloSutunu("Durum", Genislik: "Auto"),
                ],
                durum.Kontenjan.Select(k => new object?[]
                {
                    app.GorunumAdi("satis_kanali", k.KanalId),
                    k.Gunluk,
                    k.Satilan,
                    k.Kalan,
                    Tr.TarihSaatBicim(k.Release),
                    k.Serbest ? Ui.Rozet("Havuza döndü", "gri") : Ui.Rozet("Bloke", "mavi"),
                }).ToList(),
                yigin: true));
        }

        if (app.Kimlik.RolIzinli("muhasebe"))
        {
            // The number of IN placeholders comes from Pt.Gelir.Length, and the parameters are the
            // sefer id followed by the Gelir statuses. COALESCE turns a sefer with no matching
            // rows into 0 rather than null.
            decimal brut = app.Db.DegerOndalik("SELECT COALESCE(SUM(`brut_tl` - `komisyon_tl`),0) FROM `rezervasyon` WHERE `sefer_id` = ? AND `durum` IN (" + Pt.In(Pt.Gelir.Length) + ")", Pt.P([s.Id, Pt.Gelir]));
            decimal ekstra = app.Db.DegerOndalik("SELECT COALESCE(SUM(`tl_karsiligi`),0) FROM `ekstra_satis` WHERE `sefer_id` = ?", s.Id);
            decimal gider = app.Db.DegerOndalik("SELECT COALESCE(SUM(`tl_karsiligi`),0) FROM `gider` WHERE `sefer_id` = ?", s.Id);

            // The total is net ticket income plus extras minus expenses, for example 10,000 +
            // 1,500 − 4,000 = 7,500.
            TextBlock kar = Ui.ZenginYazi("Sefer kârlılığı (TL): net bilet geliri " + Tr.ParaBicim(brut) + " + ekstra " + Tr.ParaBicim(ekstra) + " − gider " + Tr.ParaBicim(gider) + " = ", (Tr.ParaBicim(brut + ekstra - gider), true));
            // A resource reference rather than a fixed brush means the text picks up a new
            // MutedBrush whenever that resource changes.
            kar.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            icerik.Children.Add(kar);
        }

        List<UIElement> dugmeler = [];
        long id = s.Id;
        if (app.Kimlik.RolIzinli("operasyon", "kaptan"))
        {
            dugmeler.Add(Ui.Buton("Check-in ve manifesto", "ana", "onay", () => Gezgin.Sayfa("checkin", new { sefer = id })));
        }
        // The weather-cancel button is hidden once the sefer's durum is in Pt.SeferBitmis, even
        // for operasyon users.
        if (app.Kimlik.RolIzinli("operasyon") && !Pt.SeferBitmis.Contains(s.Metin("durum")))
        {
            dugmeler.Add(Ui.Buton("Hava iptali / erteleme", "tehlike", "uyari", () => Gezgin.Sayfa("hava-iptali", new { sefer = id })));
        }
        // This button is always added, so the button row below is never empty here.
        dugmeler.Add(Ui.Buton("Rezervasyonlar", "ikincil", "liste", () => Gezgin.Liste("rezervasyon", new { sefer_id = id })));

        // The pickup message is built once and reused for every driver row returned by the query.
        string pickupMesaj = Pt.PickupMetin(app, s);
        foreach (Kayit sofor in app.Listele("personel", new Kosul { ["gorev"] = "sofor", ["aktif"] = 1 }, "ad_soyad ASC", 3))
        {
            // An empty pickup message skips every driver, so no transfer buttons appear even
            // though the personnel query still runs.
            if (pickupMesaj.Length == 0)
            {
                continue;
            }
            string? adres = Pt.Wa(sofor.Metin("telefon"), pickupMesaj);
            // A driver gets a button only when Pt.Wa returns an address for their phone and the
            // message.
            if (adres is not null)
            {
                dugmeler.Add(WhatsApp("Transfer listesi → " + sofor.Metin("ad_soyad"), adres, "hayalet"));
            }
        }

        icerik.Children.Add(Dugmeler(dugmeler));
        return Ui.Bolum("Doluluk ve işlemler", icerik);
    }

    /// <summary>Rezervasyon detayı: tutarlar, erteleme/iade uyarıları, voucher/tahsilat/check-in düğmeleri.</summary>
    public static UIElement RezDetay(Uygulama app, Kayit r)
    {
        // The sefer may be missing; the seat hint and the check-in button are skipped when it is
        // null.
        Kayit? sefer = app.Bul("sefer", r.Tam("sefer_id"));
        string dv = r.Metin("doviz");
        decimal teknede = r.Ondalik("teknede_tahsil");

        // The third card's title depends on whether tahsil_eden is "kanal", and it turns orange
        // only when the amount to collect on board is positive.
        UIElement[] istatistikler =
        [
            Ui.Istatistik("Brüt tutar", Pt.Para(r["brut_tutar"], dv), "para", "mavi", r.Tam("pax") + " kişi"),
            Ui.Istatistik("Tahsil edilen", Pt.Para(r["tahsil_edilen"], dv), "cuzdan", "yesil"),
            Ui.Istatistik(r.Metin("tahsil_eden") == "kanal" ? "Kanal tahsil eder" : "Teknede tahsil edilecek", Pt.Para(teknede, dv), "hesap", teknede > 0 ? "turuncu" : "gri"),
            Ui.Istatistik("Kanal komisyonu", Pt.Para(r["komisyon_tutari"], dv), "yuzde", "mor"),
        ];

        Yigin icerik = Ui.Dikey(10, Ui.Izgara(istatistikler, bolme: 2));

        if (sefer is not null)
        {
            // Remaining seats are clamped at zero, so capacity 40 with 43 sold shows 0 rather than
            // -3.
            icerik.Children.Add(Ui.Ipucu("Sefer: " + Pt.SeferAdi(app, sefer) + " · kalan koltuk " + Math.Max(0, sefer.Tam("kapasite") - sefer.Tam("satilan_pax"))));
        }
        // The postponement notice appears only when onceki_sefer_id is not empty according to
        // Cevir.Bos. The earlier sefer is then looked up by that id for its name.
        if (!Cevir.Bos(r["onceki_sefer_id"]))
        {
            icerik.Children.Add(Ui.Uyari("Bu rezervasyon hava muhalefeti nedeniyle " + Pt.SeferAdi(app, app.Bul("sefer", r.Tam("onceki_sefer_id"))) + " seferinden ertelendi.", "bilgi"));
        }
        // The refund warning needs both a status in Pt.Iptal and a refund amount above zero.
        if (Pt.Iptal.Contains(r.Metin("durum")) && r.Ondalik("iade_tutari") > 0)
        {
            icerik.Children.Add(Ui.Uyari("İade edilecek tutar: " + Pt.Para(r["iade_tutari"], dv) + ". İade ödemesi Kasa › Kasa hareketleri ekranından \"İade\" olarak işlenir.", "uyari"));
        }

        List<UIElement> dugmeler = [];
        long id = r.Id;

        // The voucher message is built before the status check, but the button appears only with a
        // non-null address and a status in Pt.Aktif.
        string? voucher = Pt.Wa(r.Metin("telefon"), Pt.VoucherMesaj(app, r));
        if (voucher is not null && Pt.Aktif.Contains(r.Metin("durum")))
        {
            dugmeler.Add(WhatsApp("Voucher'ı WhatsApp ile gönder", voucher));
        }

        // Collection needs write permission on kasa_hareket, a status in Pt.Gelir and a positive
        // on-board amount. The form is prefilled with that amount and a cash box named from the
        // currency, so "eur" gives "nakit_eur".
        if (app.Kimlik.Izin("kasa_hareket", "yaz") && Pt.Gelir.Contains(r.Metin("durum")) && teknede > 0)
        {
            dugmeler.Add(Ui.Buton("Tahsilat gir", "ikincil", "cuzdan", () =>
            {
                // Duyur runs only when YeniKayit returns a value; a form closed without one
                // announces nothing.
                if (Gezgin.YeniKayit("kasa_hareket", new { rezervasyon_id = id, tur = "rezervasyon_tahsilat", kasa = "nakit_" + dv, tutar = teknede }).HasValue)
                {
                    KayitIslemleri.Duyur("rezervasyon", id);
                }
            }));
        }
        if (sefer is not null && app.Kimlik.RolIzinli("operasyon", "kaptan"))
        {
            long sid = sefer.Id;
            dugmeler.Add(Ui.Buton("Check-in ekranı", "ikincil", "onay", () => Gezgin.Sayfa("checkin", new { sefer = sid })));
        }

        // When the user may use none of the actions, the section ends without an empty button row.
        if (dugmeler.Count > 0)
        {
            icerik.Children.Add(Dugmeler(dugmeler));
        }

        return Ui.Bolum("Özet", icerik);
    }

    /// <summary>Charter detayı: ödeme planı, broker komisyonu, depozito/APA özeti.</summary>
    public static UIElement CharterDetay(Uygulama app, Kayit c)
    {
        string dv = c.Metin("doviz");
        decimal kalan = c.Ondalik("kalan");

        UIElement[] istatistikler =
        [
            Ui.Istatistik("Sözleşme toplamı", Pt.Para(c["toplam"], dv), "para", "mavi", c.Tam("gun_sayisi") + " gün · kiralama " + Pt.Para(c["kiralama_bedeli"], dv)),
            Ui.Istatistik("Tahsil edilen", Pt.Para(c["tahsil_edilen"], dv), "cuzdan", "yesil"),
            Ui.Istatistik("Kalan", Pt.Para(kalan, dv), "hesap", kalan > 0 ? "kirmizi" : "gri"),
            Ui.Istatistik("Bar hesabı", Pt.Para(c["bar_hesabi"], dv), "kahve", "turuncu", "Charter hesabına yazılan ekstralar"),
        ];
        // The APA sign picks the note: positive gives "Misafire iade", negative gives "Ek
        // tahsilat", and zero leaves the cell empty.
        decimal apa = c.Ondalik("apa_bakiye");
        // The balance row is worked out here as toplam minus on_odeme_tutari, for example 10,000 −
        // 3,000 = 7,000. The deposit refund row is read as stored, and its label only describes
        // the formula.
        TabloGorunumu tablo = Ui.Tablo(
            [
                new TabloSutunu("Kalem", Genislik: "2*"),
                new TabloSutunu("Tutar", Genislik: "Auto", Saga: true),
                new TabloSutunu("Vade", Genislik: "Auto"),
            ],
            [
                ["Ön ödeme (%" + Tr.SayiKisa(c["on_odeme_orani"], 4) + ")", Pt.Para(c["on_odeme_tutari"], dv), Tr.TarihBicim(c["on_odeme_vade"])],
                ["Bakiye", Pt.Para(c.Ondalik("toplam") - c.Ondalik("on_odeme_tutari"), dv), Tr.TarihBicim(c["bakiye_vade"])],
                ["Broker komisyonu", Pt.Para(c["broker_komisyonu"], dv), string.Empty],
                ["Depozito (alınan " + Pt.Para(c["depozito_alinan"], dv) + ")", Pt.Para(c["depozito"], dv), "Kesinti: " + Pt.Para(c["depozito_kesinti"], dv)],
                [Ui.Kalin("Depozito iadesi (depozito − kesinti − bar)"), Ui.Kalin(Pt.Para(c["depozito_iade"], dv)), string.Empty],
                ["APA bakiyesi (avans − harcanan)", Pt.Para(apa, dv), apa > 0 ? "Misafire iade" : apa < 0 ? "Ek tahsilat" : string.Empty],
            ]);

        Yigin icerik = Ui.Dikey(10, Ui.Izgara(istatistikler, bolme: 2), Ui.UstBaslik("Ödeme planı, depozito ve APA"), tablo);

        List<UIElement> dugmeler = [];
        long id = c.Id;
        if (app.Kimlik.Izin("kasa_hareket", "yaz") && kalan > 0)
        {
            dugmeler.Add(Ui.Buton("Tahsilat gir", "ikincil", "cuzdan", () =>
            {
                // The prefilled cash box is banka_eur only for currency "eur"; every other
                // currency maps to banka_try. The prefilled amount is the whole remaining kalan.
                if (Gezgin.YeniKayit("kasa_hareket", new { charter_id = id, tur = "charter_tahsilat", kasa = dv == "eur" ? "banka_eur" : "banka_try", tutar = kalan }).HasValue)
                {
                    KayitIslemleri.Duyur("charter", id);
                }
            }));
        }
        if (app.Kimlik.Izin("ekstra_satis", "yaz"))
        {
            dugmeler.Add(Ui.Buton("Bar / ekstra fişi", "hayalet", "kahve", () =>
            {
                // The extra-sale form is prefilled to charge the charter account, and a saved fiş
                // re-announces the charter.
                if (Gezgin.YeniKayit("ekstra_satis", new { charter_id = id, odeme_sekli = "charter_hesabina" }).HasValue)
                {
                    KayitIslemleri.Duyur("charter", id);
                }
            }));
        }
        if (dugmeler.Count > 0)
        {
            icerik.Children.Add(Dugmeler(dugmeler));
        }

        return Ui.Bolum("Charter özeti", icerik);
    }

    /// <summary>Panel: bugünün seferleri tablosu.</summary>
    public static object PanoSeferler(Uygulama app)
    {
        // The rows are sefer records whose tarih equals Tr.Bugun(), ordered by kalkis_saati.
        List<Kayit> seferler = app.Listele("sefer", new Kosul { ["tarih"] = Tr.Bugun() }, "kalkis_saati ASC");
        if (seferler.Count == 0)
        {
            // With no rows, an empty state offers a shortcut to the daily occupancy page instead
            // of a table.
            return Ui.Bos("Bugün sefer yok.", "gemi", Ui.Buton("Günlük doluluk", "ikincil", "gemi", () => Gezgin.Sayfa("doluluk")));
        }

        // The rows are projected in the same order as seferler, so the row index passed to siraSec
        // picks the matching sefer.
        return Ui.Tablo(
            [
                new TabloSutunu("Saat", Genislik: "Auto"),
                new TabloSutunu("Tur", Genislik: "2*"),
                new TabloSutunu("Tekne", Genislik: "1.2*"),
                new TabloSutunu("Kap. / satılan / check-in", Genislik: "Auto"),
                new TabloSutunu("Kalan", Genislik: "Auto"),
                new TabloSutunu("Durum", Genislik: "Auto"),
            ],
            seferler.Select(s =>
            {
                long kapasite = s.Tam("kapasite");
                // Remaining seats are clamped at zero, as in RezDetay.
                long kalan = Math.Max(0, kapasite - s.Tam("satilan_pax"));
                // Occupancy is sold divided by capacity times 100, so 30 of 40 gives 75. A zero
                // capacity yields 0 instead of dividing by zero.
                long doluluk = kapasite > 0 ? (long)Pt.Yuvarla(s.Tam("satilan_pax") / (decimal)kapasite * 100, 0) : 0;
                long id = s.Id;
                return new object?[]
                {
                    s.Metin("kalkis_saati"),
                    Ui.Baglanti(app.GorunumAdi("urun", s.Tam("urun_id")), () => Gezgin.Ac("sefer", id)),
                    app.GorunumAdi("tekne", s.Tam("tekne_id")),
                    kapasite + " / " + s.Tam("satilan_pax") + " / " + s.Tam("checkin_pax"),
                    Ui.Yatay(6, Ui.Kalin(kalan.ToString(Bicim.Kultur)), Ui.Yazi("%" + doluluk, true, 11.5)),
                    Ui.SecimRozeti(app, "sefer", "durum", s["durum"]),
                };
            }).ToList(),
            yigin: true,
            siraSec: i => Gezgin.Ac("sefer", seferler[i].Id));
    }

    /// <summary>Panel: bugün hareketli ya da bakiyeli kasaların tablosu.</summary>
    public static object PanoKasa(Uygulama app)
    {
        // A cash box is kept if any of its balance, inflow or outflow is non-zero. The net column
        // is inflow minus outflow, for example 500 − 200 = 300.
        List<object?[]> satirlar = [.. Pt.KasaOzet(app, Tr.Bugun()).Where(k => k.Bakiye != 0 || k.Giris != 0 || k.Cikis != 0).Select(k => new object?[] { k.Ad, Ui.Kalin(Pt.Para(k.Bakiye, k.Doviz)), Pt.Para(k.Giris - k.Cikis, k.Doviz) })];
        if (satirlar.Count == 0)
        {
            return Ui.Bos("Kasa hareketi yok.", "cuzdan");
        }

        // Every row opens the same kasa page, whichever cash box is clicked.
        return Ui.Tablo(
            [
                new TabloSutunu("Kasa", Genislik: "2*"),
                new TabloSutunu("Bakiye", Genislik: "Auto", Saga: true),
                new TabloSutunu("Bugün net", Genislik: "Auto", Saga: true),
            ],
            satirlar,
            siraSec: _ => Gezgin.Sayfa("kasa"));
    }
}
