/*
 * Builds three report pages: channel reconciliation, boat profitability and seller commission.
 * Each page starts with a shared period bar that writes the chosen dates into the page context's
 * parameters and reloads the page. Mutabakat shows either one summary row per channel or, for a
 * single channel, per-currency totals and a reservation list. Both the screen view and the PDF get
 * that single-channel data from MutabakatVerisi, and the PDF action queries it again at click
 * time. Karlilik splits each boat's expenses into fuel, labour and other. Prim runs its own SQL
 * per staff member against reservations and cash movements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Veri;
using CY.Arayuz;
using CY.Belge;

namespace GalvaTro;

/// <summary>GalvaTro raporları: kanal mutabakatı, tekne kârlılığı, satıcı primi.</summary>
public static class PtRaporlar
{
    /// <summary>
    /// Dates are written as yyyy-MM-dd and IDs as digits, whatever the user's culture is.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>Dönem seçim çubuğu: iki tarih alanı + düğme. Gönderilen
    /// fonksiyon ek parametreleri (seçim vb.) doldurur, ardından sayfa yeniden yüklenir.</summary>
    private static UIElement DonemCubugu(SayfaBaglami b, string bas, string bit, string dugme,
        string simge, Action<Dictionary<string, string>>? ekParametre = null, params UIElement[] ekler)
    {
        // Tr.TarihCoz parses the incoming period strings so the fields open prefilled with the
        // current period.
        var basTarih = Ui.Tarih("Dönem başı", Tr.TarihCoz(bas));
        var bitTarih = Ui.Tarih("Dönem sonu", Tr.TarihCoz(bit));
        basTarih.Width = 170; bitTarih.Width = 170;
        var goster = Ui.Buton(dugme, "ikincil", simge, () =>
        {
            // A cleared date field stores null in the parameters rather than an empty string.
            b.Parametreler["bas"] = basTarih.Deger?.ToString("yyyy-MM-dd", Inv);
            b.Parametreler["bit"] = bitTarih.Deger?.ToString("yyyy-MM-dd", Inv);
            // The callback runs after the dates are written, so it can add its own keys (Mutabakat
            // adds "kanal") before Yenile rebuilds the page from Parametreler.
            ekParametre?.Invoke(b.Parametreler);
            b.Yenile();
        });
        goster.VerticalAlignment = VerticalAlignment.Bottom;
        var y = Ui.Yatay(10, basTarih, bitTarih);
        // Extra controls, such as the channel picker, sit between the date fields and the button,
        // so the button always comes last.
        foreach (var e in ekler) y.Children.Add(e);
        y.Children.Add(goster);
        return Ui.Kart(y);
    }

    // ───── Kanal mutabakatı ──────────────────────────────────────────────────────────
    /// <summary>Dökme mutabakat: net bakiye = (kanal tahsilli brüt − kanal tahsilli komisyon)
    /// − teknede tahsilli komisyon − dönemde kanalın ödediği + işletmenin ödediği komisyon.</summary>
    public static object Mutabakat(Uygulama app, SayfaBaglami b)
    {
        // Tr.AyBasi(null) is passed to Pt.TarihAralik as the default period start.
        var (bas, bit) = Pt.TarihAralik(b, Tr.AyBasi(null));
        bool acenteMi = Pt.Rol(app) == "acente";
        // Users with the agency role only see their own channels, while every other role gets an
        // empty condition and so sees all channels.
        var kapsam = acenteMi ? Pt.AcenteKanallari(app) : null;
        var kanallar = app.Listele("satis_kanali",
            kapsam == null ? new Kosul() : new Kosul { ["id"] = kapsam }, "unvan ASC");

        string secHam = Pt.Metin(b.Al("kanal"));
        // A missing or non-numeric "kanal" parameter becomes 0, which selects the all-channels
        // summary.
        long sec = Cevir.SayisalMi(secHam) ? Cevir.Tam(secHam) : 0;
        // An id that is not among the visible channels, such as another agency's channel, falls
        // back to 0 instead of showing that channel.
        if (sec != 0 && kanallar.All(k => k.Id != sec)) sec = 0; // sızdırılmış seçim yok sayılır
        // An agency with at least one channel is forced onto its first channel, so it never
        // reaches the summary branch.
        if (acenteMi && sec == 0 && kanallar.Count > 0) sec = kanallar[0].Id; // acente özet görmez: ilk kanal

        // For agencies the empty-choice text is null, so the picker offers no "all channels"
        // entry.
        var kanalSec = Ui.Secim("Kanal", kanallar.Select(k => new SecimOgesi(k.Id.ToString(Inv), k.Metin("unvan"))),
            sec != 0 ? sec.ToString(Inv) : null, acenteMi ? null : "Tüm kanallar (özet)");
        kanalSec.Width = 280;
        // The picker's value is copied into "kanal" only when the button is pressed, so changing
        // the picker alone does not reload the page.
        var cubuk = DonemCubugu(b, bas, bit, "Göster", "filtre",
            p => p["kanal"] = kanalSec.SeciliDeger, kanalSec);

        if (kanallar.Count == 0)
            return Ui.Dikey(16, cubuk, Ui.Kart(Ui.Bos("Görüntülenecek satış kanalı yok.", "kullanicilar")));

        if (sec == 0)
        {
            // Tüm kanallar özeti — her kanal bir satır; kanal adına tıklayınca ekstre.
            var satirlarOzet = new List<object[]>();
            foreach (var k in kanallar)
            {
                // Each channel needs two KanalOzet calls: one for the period and one with null
                // bounds for the all-time balance. Ten channels therefore cost twenty calls.
                var donemOzet = Pt.KanalOzet(app, k.Id, bas, bit);
                var genelOzet = Pt.KanalOzet(app, k.Id, null, null);
                long kid = k.Id;
                satirlarOzet.Add(new object[]
                {
                    Ui.Baglanti(k.Metin("unvan"), () => Gezgin.Rapor("kanal-mutabakat", new { kanal = kid, bas, bit })),
                    app.Goster("satis_kanali", "komisyon_tipi", k["komisyon_tipi"]),
                    Tr.ParaBicim(donemOzet.KanalTahsilliNet, "₺"), Tr.ParaBicim(donemOzet.TeknedeKomisyon, "₺"),
                    Tr.ParaBicim(donemOzet.KanalOdedi - donemOzet.KomisyonOdendi, "₺"), Ui.Kalin(Tr.ParaBicim(donemOzet.Bakiye, "₺")),
                    Tr.ParaBicim(genelOzet.Bakiye, "₺"),
                });
            }
            var tOzet = Ui.Tablo(new[]
            {
                new TabloSutunu("Kanal", false, "2*"), new TabloSutunu("Komisyon"),
                new TabloSutunu("Kanal tahsilli net", true), new TabloSutunu("Teknede tahsilli komisyon", true),
                new TabloSutunu("Dönemde ödenen (net)", true), new TabloSutunu("Dönem bakiyesi", true), new TabloSutunu("Genel bakiye", true),
            }, satirlarOzet);
            return new SayfaIcerigi(Ui.Dikey(16, cubuk,
                Ui.Kart(tOzet, "Kanal bakiyeleri (TL)"),
                Ui.Ipucu("Pozitif bakiye: kanal işletmeye borçlu; negatif: işletme kanala borçlu. Dönem rezervasyonları sefer tarihine göre (kesin, check-in ve no-show).")))
            {
                AltBaslik = $"{Tr.TarihBicim(bas)} – {Tr.TarihBicim(bit)}",
            };
        }

        // First cannot fail here, because sec is nonzero and the check above kept it only when it
        // matched a listed channel.
        var kanal = kanallar.First(k => k.Id == sec);
        var v = MutabakatVerisi(app, kanal, bas, bit);
        var ozet = v.Ozet;
        // The badge follows the sign of the period balance. A positive balance means the channel
        // owes the business, a negative one means the business owes the channel, and exactly zero
        // is shown as closed.
        var rozet = ozet.Bakiye > 0 ? Ui.Rozet("Kanal işletmeye borçlu", "yesil", true)
            : ozet.Bakiye < 0 ? Ui.Rozet("İşletme kanala borçlu", "kirmizi", true)
            : Ui.Rozet("Kapalı", "gri", true);

        var liste = Ui.TanimListesi(
            ("Kanal", kanal.Metin("unvan")),
            ("Komisyon modeli", $"{app.Goster("satis_kanali", "komisyon_tipi", kanal["komisyon_tipi"])} · {app.Goster("satis_kanali", "tahsilat_modeli", kanal["tahsilat_modeli"])}"),
            ("Dönem", $"{Tr.TarihBicim(bas)} – {Tr.TarihBicim(bit)}"),
            ("Dönemde kanalın ödediği", Tr.ParaBicim(ozet.KanalOdedi, "₺")),
            ("Dönemde ödenen komisyon", Tr.ParaBicim(ozet.KomisyonOdendi, "₺")),
            ("Dönem net bakiyesi (TL)", Ui.Yatay(8, Ui.Kalin(Tr.ParaBicim(ozet.Bakiye, "₺")), rozet)),
            ("Genel bakiye (TL)", Tr.ParaBicim(v.GenelBakiye, "₺")));
        var icerik = Ui.Dikey(16, cubuk, Ui.Kart(liste, "Mutabakat ekstresi"));
        // The currency table is built from reservations, so a period with no reservations skips it
        // entirely.
        if (v.Dovizler.Count > 0)
        {
            // These amounts stay in each reservation currency and are not converted to TL. Fark is
            // Kanal minus Tekne: 900 EUR net collected by the channel and 150 EUR of commission
            // collected on board gives 750 EUR.
            var satirlarD = v.Dovizler.Select(t => new object[]
            {
                t.Doviz.ToUpperInvariant(), t.Pax, t.NoShow,
                Pt.Para(t.Brut, t.Doviz), Pt.Para(t.Kom, t.Doviz), Pt.Para(t.Kanal, t.Doviz),
                Pt.Para(t.Tekne, t.Doviz), Ui.Kalin(Pt.Para(t.Kanal - t.Tekne, t.Doviz)),
            }).ToList();
            icerik.Children.Add(Ui.Kart(Ui.Tablo(new[]
            {
                new TabloSutunu("Döviz"), new TabloSutunu("Pax", true), new TabloSutunu("No-show", true),
                new TabloSutunu("Brüt", true, "*"), new TabloSutunu("Komisyon", true, "*"),
                new TabloSutunu("Kanal borcu (kanal tahsilli net)", true, "*"), new TabloSutunu("İşletme borcu (teknede tahsilli komisyon)", true, "*"),
                new TabloSutunu("Fark", true, "*"),
            }, satirlarD), "Döviz bazında özet"));
        }
        var satirlarR = v.Rezler.Select(r => new object[]
        {
            Tr.TarihBicim(r["tarih"]), r.Metin("rez_no"), r.Metin("kanal_voucher_no"), r.Metin("lider_yolcu"),
            r.Tam("pax"), Ui.SecimRozeti(app, "rezervasyon", "durum", r["durum"]),
            Pt.Para(r["brut_tutar"], r.Metin("doviz")), Pt.Para(r["komisyon_tutari"], r.Metin("doviz")),
            r.Metin("tahsil_eden") == "kanal" ? Ui.Rozet("Kanal tahsil etti", "mavi", true) : Ui.Rozet("Teknede tahsil", "turuncu", true),
        }).ToList();
        // Row i opens v.Rezler[i], which works because satirlarR is projected from v.Rezler in the
        // same order.
        var tablo = Ui.Tablo(new[]
        {
            new TabloSutunu("Sefer tarihi"), new TabloSutunu("Rezervasyon"), new TabloSutunu("Kanal voucher"),
            new TabloSutunu("Lider yolcu", false, "2*"), new TabloSutunu("Pax", true), new TabloSutunu("Durum"),
            new TabloSutunu("Brüt", true), new TabloSutunu("Komisyon", true), new TabloSutunu("Tahsilat"),
        }, satirlarR, siraSec: i => Gezgin.Ac("rezervasyon", v.Rezler[i].Id), bosYazi: "Bu dönemde kanalın rezervasyonu yok.");
        icerik.Children.Add(Ui.Kart(tablo, "Dönem rezervasyonları"));
        icerik.Children.Add(Ui.Ipucu("Net bakiye = (kanal tahsilli brüt − komisyon) − teknede tahsilli komisyon − dönemde kanalın ödediği + işletmenin ödediği komisyon."));

        // The PDF handler calls MutabakatBelgesi, which queries the data again when clicked. The
        // document can therefore differ from the screen if records changed in between.
        return new SayfaIcerigi(icerik)
        {
            AltBaslik = $"{kanal.Metin("unvan")} · {Tr.TarihBicim(bas)} – {Tr.TarihBicim(bit)}",
            Aksiyonlar = { Ui.Buton("PDF", "hayalet", "pdf", () =>
                DisaAktar.Pdf(app, MutabakatBelgesi(app, kanal, bas, bit), $"Mutabakat - {kanal.Metin("unvan")} - {bas} {bit}")) },
        };
    }

    /// <summary>
    /// Accumulates one currency's totals. Kanal holds brut minus commission for reservations the
    /// channel collected, and Tekne holds only the commission for reservations collected on board.
    /// </summary>
    private sealed class DovizToplami(string doviz)
    {
        public string Doviz { get; } = doviz;
        public decimal Brut { get; set; }
        public decimal Kom { get; set; }
        public decimal Kanal { get; set; }
        public decimal Tekne { get; set; }
        public long Pax { get; set; }
        public long NoShow { get; set; }
    }

    private static MutabakatVerileri MutabakatVerisi(Uygulama app, Kayit kanal, string bas, string bit)
    {
        // Takes this channel's reservations whose status is in Pt.Gelir and whose trip date lies
        // inclusively between bas and bit, ordered by date and then id.
        var rezler = app.Listele("rezervasyon", new Kosul
        {
            ["satis_kanali_id"] = kanal.Id, ["durum"] = Pt.Gelir, ["tarih >="] = bas, ["tarih <="] = bit,
        }, "tarih ASC, id ASC");
        var dovizler = new List<DovizToplami>();
        foreach (var r in rezler)
        {
            string doviz = r.Metin("doviz");
            // A linear search keeps currencies in order of first appearance, and with the date
            // sort that means the currency of the earliest trip comes first.
            var t = dovizler.FirstOrDefault(x => x.Doviz == doviz);
            if (t == null) { t = new DovizToplami(doviz); dovizler.Add(t); }
            t.Brut += r.Ondalik("brut_tutar");
            t.Kom += r.Ondalik("komisyon_tutari");
            t.Pax += r.Tam("pax");
            // No-show pax are also counted in Pax, so NoShow is a subset of Pax and not an
            // addition to it.
            if (r.Metin("durum") == "no_show") t.NoShow += r.Tam("pax");
            // Any tahsil_eden other than "kanal", including an empty value, counts as collected on
            // board. A reservation with brut 100 and commission 20 adds 80 to Kanal if the channel
            // collected it, otherwise 20 to Tekne.
            if (r.Metin("tahsil_eden") == "kanal") t.Kanal += r.Ondalik("brut_tutar") - r.Ondalik("komisyon_tutari");
            else t.Tekne += r.Ondalik("komisyon_tutari");
        }
        // The TL balances come from Pt.KanalOzet and not from the currency totals above, so the
        // two tables are computed independently.
        var donemOzet = Pt.KanalOzet(app, kanal.Id, bas, bit);
        var genelBak = Pt.KanalOzet(app, kanal.Id, null, null).Bakiye;
        return new MutabakatVerileri(rezler, dovizler, donemOzet, genelBak);
    }

    private sealed record MutabakatVerileri(List<Kayit> Rezler, List<DovizToplami> Dovizler, Pt.KanalOzeti Ozet, decimal GenelBakiye);

    private static BelgeYazici MutabakatBelgesi(Uygulama app, Kayit kanal, string bas, string bit)
    {
        var v = MutabakatVerisi(app, kanal, bas, bit);
        var ozet = v.Ozet;
        var b = BelgeServisi.Yazici(app, "Kanal mutabakat ekstresi", kanal.Metin("unvan"), null, DateTime.Today, true);
        b.TanimTablosu(new[]
        {
            ("Kanal", BelgeBicim.Kacis(kanal.Metin("unvan"))),
            ("Komisyon modeli", $"{app.Goster("satis_kanali", "komisyon_tipi", kanal["komisyon_tipi"])} · {app.Goster("satis_kanali", "tahsilat_modeli", kanal["tahsilat_modeli"])}"),
            ("Dönem", $"{Tr.TarihBicim(bas)} – {Tr.TarihBicim(bit)}"),
            ("Dönemde kanalın ödediği", Tr.ParaBicim(ozet.KanalOdedi, "₺")),
            ("Dönemde ödenen komisyon", Tr.ParaBicim(ozet.KomisyonOdendi, "₺")),
            ("Dönem net bakiyesi (TL)", "**" + Tr.ParaBicim(ozet.Bakiye, "₺") + "** " + (ozet.Bakiye > 0 ? "(kanal işletmeye borçlu)" : ozet.Bakiye < 0 ? "(işletme kanala borçlu)" : "(kapalı)")),
            ("Genel bakiye (TL)", Tr.ParaBicim(v.GenelBakiye, "₺")),
        }, sagda: 2);
        if (v.Dovizler.Count > 0)
        {
            b.Bolum("Döviz bazında özet");
            var satirlarD = v.Dovizler.Select(t => new[]
            {
                t.Doviz.ToUpperInvariant(), t.Pax.ToString(Inv), t.NoShow.ToString(Inv),
                Pt.Para(t.Brut, t.Doviz), Pt.Para(t.Kom, t.Doviz), Pt.Para(t.Kanal, t.Doviz), Pt.Para(t.Tekne, t.Doviz),
                "**" + Pt.Para(t.Kanal - t.Tekne, t.Doviz) + "**",
            }).ToList();
            b.Tablo(new[] { "Döviz", "Pax", "No-show", "Brüt", "Komisyon", "Kanal borcu", "İşletme borcu", "Fark" },
                satirlarD, sayiSutunlar: new[] { 1, 2, 3, 4, 5, 6, 7 });
        }
        b.Bolum("Dönem rezervasyonları");
        if (v.Rezler.Count == 0)
            b.Not("Bu dönemde kanalın rezervasyonu yok.");
        else
        {
            var satirlarR = v.Rezler.Select(r => new[]
            {
                Tr.TarihBicim(r["tarih"]), r.Metin("rez_no"), r.Metin("kanal_voucher_no"),
                BelgeBicim.Kacis(r.Metin("lider_yolcu")), r.Tam("pax").ToString(Inv),
                app.Goster("rezervasyon", "durum", r["durum"]), Pt.Para(r["brut_tutar"], r.Metin("doviz")),
                Pt.Para(r["komisyon_tutari"], r.Metin("doviz")), r.Metin("tahsil_eden") == "kanal" ? "Kanal tahsil etti" : "Teknede tahsil",
            }).ToList();
            b.Tablo(new[] { "Sefer tarihi", "Rezervasyon", "Kanal voucher", "Lider yolcu", "Pax", "Durum", "Brüt", "Komisyon", "Tahsilat" },
                satirlarR, sayiSutunlar: new[] { 4, 6, 7 });
        }
        b.Not("Net bakiye = (kanal tahsilli brüt − komisyon) − teknede tahsilli komisyon − dönemde kanalın ödediği + işletmenin ödediği komisyon.");
        // When the firma_adi setting returns null, the business signature falls back to
        // "GalvaTro".
        b.Imzalar(new Imza("İşletme", app.Ayar("firma_adi") ?? "GalvaTro"),
            new Imza("Kanal (mutabıkız)", kanal.Metin("unvan")));
        return b;
    }

    // ───── Tekne kârlılığı ───────────────────────────────────────────────────────────
    public static object Karlilik(Uygulama app, SayfaBaglami b)
    {
        // The format string keeps only the current year and the literal "-01-01", so the default
        // period starts on 1 January.
        var (bas, bit) = Pt.TarihAralik(b, Saat.Bugun.ToString("yyyy-01-01", Inv));
        var cubuk = DonemCubugu(b, bas, bit, "Hesapla", "hesap", null);

        var tekneler = Pt.TekneKarlilik(app, bas, bit);
        // Every EUR figure on this page divides a TL amount by this current rate, not by the rate
        // on the transaction day.
        var kurEur = Pt.Kur(app, "eur");
        // Running totals for the footer row.
        decimal toplamBilet = 0, toplamEkstra = 0, toplamEmek = 0, toplamDiger = 0, toplamNet = 0, toplamYakit = 0, toplamKomisyon = 0, toplamCharter = 0;
        var satirlar = new List<object[]>();
        var disa = new List<IReadOnlyList<object>>();
        foreach (var k in tekneler)
        {
            decimal yakit = k.GiderTuru("yakit");
            decimal emek = k.GiderTuru("yevmiye") + k.GiderTuru("prim");
            // Other expense is the remainder of the total. For example, Gider 10,000 with fuel
            // 4,000, wages 2,500 and bonuses 500 gives labour 3,000 and other 3,000.
            decimal diger = k.Gider - yakit - emek;
            toplamBilet += k.Bilet; toplamKomisyon += k.Komisyon; toplamCharter += k.CharterGelir; toplamEkstra += k.Ekstra; toplamNet += k.Net;
            toplamYakit += yakit; toplamEmek += emek; toplamDiger += diger;
            // Cost per pax divides total expense, not income, by passenger count. Zero pax shows a
            // dash instead of dividing.
            var paxBasi = k.Pax > 0 ? Tr.ParaBicim(k.Gider / k.Pax, "₺") : "—";
            // Profit per job divides by trips plus charters; a boat with neither shows a dash.
            var isBasi = k.Sefer + k.Charter > 0 ? Tr.ParaBicim(k.Net / Math.Max(1, k.Sefer + k.Charter), "₺") : "—";
            satirlar.Add(new object[]
            {
                k.Ad, $"{k.Sefer} / {k.Charter}", k.Pax, Tr.ParaBicim(k.Bilet, "₺"), Tr.ParaBicim(k.Komisyon, "₺"),
                Tr.ParaBicim(k.CharterGelir, "₺"), Tr.ParaBicim(k.Ekstra, "₺"),
                Tr.ParaBicim(yakit, "₺"), Tr.ParaBicim(emek, "₺"), Tr.ParaBicim(diger, "₺"),
                Ui.IkiSatir(Tr.ParaBicim(k.Net, "₺"), Pt.Para(k.Net / kurEur, "eur"), true), paxBasi, isBasi,
            });
            // The export row keeps raw numbers rather than formatted strings, splits trips and
            // charters into separate columns, and rounds EUR to two decimals.
            disa.Add(new object[]
            {
                k.Ad, k.Sefer, k.Charter, k.Pax, k.Bilet, k.Komisyon,
                k.CharterGelir, k.Ekstra, yakit, emek, diger, k.Net, Pt.Yuvarla(k.Net / kurEur, 2),
            });
        }

        // The footer must keep the table's 13 cells. Pax and the two per-unit columns are left
        // blank because their sums or averages would be misleading.
        object[] toplam =
        {
            Ui.Kalin("Toplam"), string.Empty, string.Empty,
            Tr.ParaBicim(toplamBilet, "₺"), Tr.ParaBicim(toplamKomisyon, "₺"), Tr.ParaBicim(toplamCharter, "₺"), Tr.ParaBicim(toplamEkstra, "₺"),
            Tr.ParaBicim(toplamYakit, "₺"), Tr.ParaBicim(toplamEmek, "₺"), Tr.ParaBicim(toplamDiger, "₺"),
            Ui.IkiSatir(Tr.ParaBicim(toplamNet, "₺"), Pt.Para(toplamNet / kurEur, "eur"), true), string.Empty, string.Empty,
        };
        var tablo = Ui.Tablo(new[]
        {
            new TabloSutunu("Tekne", false, "1.4*", 120), new TabloSutunu("Sefer / charter"), new TabloSutunu("Pax", true),
            new TabloSutunu("Bilet brüt", true), new TabloSutunu("Komisyon", true),
            new TabloSutunu("Charter net", true), new TabloSutunu("Ekstra", true),
            new TabloSutunu("Yakıt", true), new TabloSutunu("Yevmiye / prim", true), new TabloSutunu("Diğer gider", true),
            new TabloSutunu("Net kâr", true), new TabloSutunu("Pax başı maliyet", true), new TabloSutunu("İş başı kâr", true),
        }, satirlar, toplam);
        // The hint prints the EUR rate with up to four decimals so the user can see which rate
        // produced the EUR column.
        var icerik = Ui.Dikey(16, cubuk,
            Ui.Kart(tablo, "Tekne kârlılığı (TL)"),
            Ui.Ipucu($"Tutarlar işlem günündeki kurla TL karşılığıdır; EUR karşılığı güncel kurla ({Tr.SayiKisa(kurEur, 4)}) gösterilir. Bilet geliri = kesin, check-in ve no-show rezervasyonların brütü; charter net = toplam − broker komisyonu (başlangıcı dönemde olan kesin/tamamlanan sözleşmeler)."));

        return new SayfaIcerigi(icerik)
        {
            AltBaslik = $"{Tr.TarihBicim(bas)} – {Tr.TarihBicim(bit)}",
            Aksiyonlar = { Ui.Buton("Excel'e aktar", "hayalet", "excel", () => DisaAktar.Tablo(app, $"tekne-karlilik-{bas}-{bit}",
                "Tekne kârlılığı", new[] { "Tekne", "Sefer", "Charter", "Pax", "Bilet brüt (TL)", "Komisyon (TL)", "Charter net (TL)", "Ekstra (TL)", "Yakıt (TL)", "Yevmiye / prim (TL)", "Diğer gider (TL)", "Net kâr (TL)", "Net kâr (EUR)" }, disa)) },
        };
    }

    // ───── Prim ──────────────────────────────────────────────────────────────────────
    public static object Prim(Uygulama app, SayfaBaglami b)
    {
        var (bas, bit) = Pt.TarihAralik(b, Tr.AyBasi(null));
        var cubuk = DonemCubugu(b, bas, bit, "Göster", "filtre", null);

        // By default only personnel paid by commission are listed.
        var kosul = new Kosul { ["ucret_tipi"] = "prim" };
        // The sales role replaces the filter with just its own personnel id, so it sees only its
        // own row whatever its pay type.
        if (Pt.Rol(app) == "satis") kosul = new Kosul { ["id"] = new[] { Pt.PersonelId(app) } };

        var satirlar = new List<object[]>();
        var disa = new List<IReadOnlyList<object>>();
        foreach (var p in app.Listele("personel", kosul, "ad_soyad ASC"))
        {
            // Only kesin and check_in reservations are counted, so no-shows and cancellations earn
            // no commission. COALESCE turns an empty result into 0 and ?? covers a missing row.
            var a = app.Db.Satir(
                "SELECT COUNT(*) AS adet, COALESCE(SUM(`pax`),0) AS pax, COALESCE(SUM(`brut_tl`),0) AS brut FROM `rezervasyon` " +
                "WHERE `satici_id` = ? AND `durum` IN ('kesin','check_in') AND `tarih` >= ? AND `tarih` <= ?", p.Id, bas, bit) ?? new Kayit();
            // prim_orani is a percentage: a brut of 50,000 at 2.5 gives 1,250.00, rounded to two
            // decimals.
            decimal primTl = Pt.Yuvarla(a.Ondalik("brut") * p.Ondalik("prim_orani") / 100m, 2);
            // tarih_saat holds a timestamp, so the day bounds are widened to 00:00:00 and 23:59:59
            // to include payments made at any time on the first and last day.
            decimal odenen = app.Db.DegerOndalik(
                "SELECT COALESCE(SUM(`tl_karsiligi`),0) FROM `kasa_hareket` WHERE `personel_id` = ? AND `tur` = 'personel_odeme' AND `tarih_saat` >= ? AND `tarih_saat` <= ?",
                p.Id, bas + " 00:00:00", bit + " 23:59:59");
            satirlar.Add(new object[]
            {
                p.Metin("ad_soyad"), a.Tam("adet"), a.Tam("pax"), Tr.ParaBicim(a.Ondalik("brut"), "₺"),
                "%" + Tr.SayiKisa(p["prim_orani"], 4), Ui.Kalin(Tr.ParaBicim(primTl, "₺")),
                Tr.ParaBicim(odenen, "₺"), Tr.ParaBicim(primTl - odenen, "₺"),
            });
            // Kalan is earned minus paid and turns negative when more was paid than earned in the
            // period.
            disa.Add(new object[] { p.Metin("ad_soyad"), a.Tam("adet"), a.Tam("pax"), a.Ondalik("brut"), p.Ondalik("prim_orani"), primTl, odenen, primTl - odenen });
        }

        var tablo = Ui.Tablo(new[]
        {
            new TabloSutunu("Satış personeli", false, "2*"), new TabloSutunu("Rezervasyon", true), new TabloSutunu("Pax", true),
            new TabloSutunu("Brüt satış (TL)", true), new TabloSutunu("Prim oranı", true),
            new TabloSutunu("Hak edilen prim", true), new TabloSutunu("Ödenen", true), new TabloSutunu("Kalan", true),
        }, satirlar, bosYazi: "Primli satış personeli yok.");
        // With no rows the table is swapped for an empty-state message.
        var icerik = Ui.Dikey(16, cubuk,
            Ui.Kart(satirlar.Count > 0 ? tablo : Ui.Bos("Primli satış personeli yok.", "kullanici"), "Satıcı (PR) primleri"),
            Ui.Ipucu("Prim = kesin ve check-in rezervasyonların brüt TL karşılığı × prim oranı; no-show ve iptaller dahil edilmez. Ödemeler kasa hareketlerinde \"Personel ödemesi\" türüyle izlenir."));

        var sayfa = new SayfaIcerigi(icerik) { AltBaslik = $"{Tr.TarihBicim(bas)} – {Tr.TarihBicim(bit)}" };
        // The Excel button appears only when there is at least one row to export.
        if (disa.Count > 0)
            sayfa.Aksiyonlar.Add(Ui.Buton("Excel'e aktar", "hayalet", "excel", () => DisaAktar.Tablo(app, $"satici-prim-{bas}-{bit}",
                "Satıcı primleri", new[] { "Satış personeli", "Rezervasyon", "Pax", "Brüt satış (TL)", "Prim oranı (%)", "Hak edilen prim (TL)", "Ödenen (TL)", "Kalan (TL)" }, disa)));
        return sayfa;
    }
}
