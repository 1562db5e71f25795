/*
 * Provides before/after hooks for extra sales, expenses and cash movements, together with daily
 * till reports, currency exchange between tills and the central bank rate fetch. The *Once methods
 * fill in defaults and rates and reject bad input before a record is stored. EkstraSonra keeps one
 * kasa_hareket per cash or card extra sale. KasaOnce fills the giris and cikis columns, and
 * KasaOzet and Bozdur read balances from exactly those columns. TcmbCek stores the fetched rates
 * as sektor_kur_ settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using CY.Veri;

namespace GalvaTro;

public static partial class Pt
{
    // ---------- Ekstra / bar ----------

    public static Kayit EkstraOnce(Kayit e, Kayit? eski, Uygulama app)
    {
        // An extra charged to a charter account takes the charter's currency and needs an existing
        // charter.
        if (e.Metin("odeme_sekli") == "charter_hesabina")
        {
            var c = e["charter_id"].Bos() ? null : app.Bul("charter", e.Tam("charter_id"));
            if (c is null) throw new Hata("Charter hesabına yazmak için charter sözleşmesini seçin.");
            e["doviz"] = c["doviz"];
        }
        if (e["doviz"].Bos()) e["doviz"] = "try";
        // The rate is refilled when it is empty or when an edit changes the currency.
        if (e["kur"].Bos() || (eski is not null && eski.Metin("doviz") != e.Metin("doviz"))) e["kur"] = Kur(app, e.Metin("doviz"));
        return e;
    }

    public static void EkstraSonra(Kayit e, Kayit? eski, Uygulama app)
    {
        // The first existing movement for this sale is reused, so saving the sale again updates it
        // instead of adding a second one.
        var hareketId = app.Db.DegerTam("SELECT `id` FROM `kasa_hareket` WHERE `ekstra_satis_id` = ? ORDER BY `id` LIMIT 1", e.Id);
        // Only cash or card sales with a positive total post to a till. Any other payment form, or
        // a zero total, deletes earlier movements for the sale.
        if (e.Metin("odeme_sekli") is "nakit" or "kart" && e.Ondalik("toplam") > 0)
        {
            // Card sales go to pos. Cash goes to nakit_ plus the sale currency, falling back to
            // nakit_try when no such till exists.
            var kasa = e.Metin("odeme_sekli") == "kart" ? "pos" : "nakit_" + e.Metin("doviz");
            if (!Kasalar.ContainsKey(kasa)) kasa = "nakit_try";
            // When the till currency differs from the sale currency, the total times kur is
            // posted. A 20 eur sale into pos (try) at kur 35 posts 700.
            var tutar = KasaDoviz[kasa] == e.Metin("doviz") ? e.Ondalik("toplam") : Yuvarla(e.Ondalik("toplam") * e.Ondalik("kur"), 2);
            app.Kaydet("kasa_hareket", new Kayit
            {
                ["tarih_saat"] = e["tarih_saat"], ["kasa"] = kasa, ["yon"] = "giris", ["tur"] = "ekstra_satis", ["tutar"] = tutar,
                ["sefer_id"] = e["sefer_id"], ["charter_id"] = e["charter_id"], ["personel_id"] = e["satan_id"], ["ekstra_satis_id"] = e.Id,
                ["aciklama"] = "Ekstra / bar fişi " + e.Metin("fis_no")
            }, hareketId == 0 ? null : hareketId);
        }
        else if (hareketId != 0)
            app.Db.Sorgu("DELETE FROM `kasa_hareket` WHERE `ekstra_satis_id` = ?", e.Id);
    }

    // ---------- Gider ----------

    public static Kayit GiderOnce(Kayit g, Kayit? eski, Uygulama app)
    {
        // The boat is inherited from the sefer first, then from the charter, and only while
        // tekne_id is empty.
        if (!g["sefer_id"].Bos() && g["tekne_id"].Bos()) g["tekne_id"] = app.Bul("sefer", g.Tam("sefer_id"))?["tekne_id"];
        if (!g["charter_id"].Bos() && g["tekne_id"].Bos()) g["tekne_id"] = app.Bul("charter", g.Tam("charter_id"))?["tekne_id"];
        // For fuel with litres and unit price, the amount is always recomputed, overriding a typed
        // one: 120 L at 45.5 gives 5460.
        if (g.Metin("tur") == "yakit" && g.Ondalik("litre") > 0 && g.Ondalik("birim_fiyat") > 0) g["tutar"] = Yuvarla(g.Ondalik("litre") * g.Ondalik("birim_fiyat"), 2);
        if (g.Ondalik("tutar") <= 0) throw new Hata("Gider tutarını girin (yakıtta litre ve birim fiyattan da hesaplanır).");
        if (g["doviz"].Bos()) g["doviz"] = "try";
        if (g["kur"].Bos() || (eski is not null && eski.Metin("doviz") != g.Metin("doviz"))) g["kur"] = Kur(app, g.Metin("doviz"));
        return g;
    }

    // ---------- Kasa ----------

    public static Kayit KasaOnce(Kayit h, Kayit? eski, Uygulama app)
    {
        var kasa = h.MetinVeyaNull("kasa") ?? "nakit_try";
        // The currency follows the till, not the input; an unknown till gives try.
        h["doviz"] = KasaDoviz.TryGetValue(kasa, out var d) ? d : "try";
        var tur = h.Metin("tur");
        // Known types force the direction. Other types, such as doviz_bozdurma or sayim_farki,
        // keep the yon they were given.
        if (GirisTurleri.Contains(tur)) h["yon"] = "giris";
        else if (CikisTurleri.Contains(tur)) h["yon"] = "cikis";
        // TL rows always use rate 1. Other rates are refreshed when empty or when an edit changes
        // the till.
        if (h.Metin("doviz") == "try") h["kur"] = 1;
        else if (h["kur"].Bos() || (eski is not null && eski.Metin("kasa") != kasa)) h["kur"] = Kur(app, h.Metin("doviz"));
        var tutar = Yuvarla(h.Ondalik("tutar"), 2);
        if (tutar <= 0) throw new Hata("Tutar sıfırdan büyük olmalı.");
        var yon = h.MetinVeyaNull("yon") ?? "giris";
        // Only one of giris and cikis is non-zero, and balance queries sum these columns. A yon
        // that is neither giris nor cikis leaves both at zero.
        h["giris"] = yon == "giris" ? tutar : 0;
        h["cikis"] = yon == "cikis" ? tutar : 0;
        // A movement linked to a reservation inherits that reservation's sefer when none is given.
        if (!h["rezervasyon_id"].Bos() && h["sefer_id"].Bos())
        {
            var r = app.Bul("rezervasyon", h.Tam("rezervasyon_id"));
            h["sefer_id"] = r?["sefer_id"];
        }
        return h;
    }

    public sealed record KasaOzeti(string Kasa, string Ad, string Doviz, decimal Acilis, decimal Giris, decimal Cikis, decimal Bakiye);

    /// <summary>Kasa başına açılış, gün içi giriş/çıkış ve gün sonu bakiyesi.</summary>
    public static List<KasaOzeti> KasaOzet(Uygulama app, string gun)
    {
        // The day bounds are text and are compared with tarih_saat as strings.
        var bas = gun + " 00:00:00";
        var bit = gun + " 23:59:59";
        var sonuc = new List<KasaOzeti>();
        foreach (var (kod, ad) in KasaListesi)
        {
            var doviz = KasaDoviz[kod];
            // The opening balance is everything strictly before the day's first second. COALESCE
            // makes a till with no history start at 0.
            var acilis = app.Db.DegerOndalik("SELECT COALESCE(SUM(`giris`) - SUM(`cikis`),0) FROM `kasa_hareket` WHERE `kasa` = ? AND `tarih_saat` < ?", kod, bas);
            var g = app.Db.Satir("SELECT COALESCE(SUM(`giris`),0) AS g, COALESCE(SUM(`cikis`),0) AS c FROM `kasa_hareket` WHERE `kasa` = ? AND `tarih_saat` >= ? AND `tarih_saat` <= ?", kod, bas, bit);
            var giris = g?.Ondalik("g") ?? 0;
            var cikis = g?.Ondalik("c") ?? 0;
            // The closing balance is opening plus in minus out: 500 + 300 − 120 gives 680. Every
            // till in KasaListesi gets a row, even with no movements.
            sonuc.Add(new KasaOzeti(kod, ad, doviz, Yuvarla(acilis, 2), giris, cikis, Yuvarla(acilis + giris - cikis, 2)));
        }
        return sonuc;
    }

    /// <summary>
    /// First throws when the code is not in the list. Because KasaOzet returns every KasaListesi
    /// till, any key of Kasalar is found.
    /// </summary>
    public static KasaOzeti KasaOzetBul(List<KasaOzeti> ozet, string kasa) => ozet.First(o => o.Kasa == kasa);

    // ---------- Bozdurma ----------

    public sealed record BozdurmaSonucu(string No, decimal HedefTutar, decimal KurFarkiTl, List<long> Idler);

    /// <summary>İki kasa arasında döviz bozdurma; bağlı iki hareket ve TL kur farkı.</summary>
    public static BozdurmaSonucu Bozdur(Uygulama app, string kaynak, string hedef, decimal tutar, decimal kur, string aciklama = "")
    {
        if (!Kasalar.ContainsKey(kaynak) || !Kasalar.ContainsKey(hedef) || KasaDoviz[kaynak] == KasaDoviz[hedef])
            throw new Hata("Bozdurma için farklı dövizli iki kasa seçin.");
        if (tutar <= 0 || kur <= 0) throw new Hata("Tutar ve uygulanan kur sıfırdan büyük olmalı.");
        var bakiye = app.Db.DegerOndalik("SELECT COALESCE(SUM(`giris`) - SUM(`cikis`),0) FROM `kasa_hareket` WHERE `kasa` = ?", kaynak);
        // A shortfall of up to 0.009 is tolerated to absorb rounding differences.
        if (tutar - bakiye > 0.009m) throw new Hata(Kasalar[kaynak] + " kasasında yeterli bakiye yok (bakiye " + Para(bakiye, KasaDoviz[kaynak]) + ").");
        // 100 eur at an applied kur of 35 into nakit_try gives 3500.
        var hedefTutar = Yuvarla(tutar * kur, 2);
        // The number links the two movements. A suffix already in use is drawn again, so bozdurmas in
        // the same second stay apart.
        string no;
        do no = "BZ-" + Saat.Simdi.ToString("yyMMdd-HHmmss", Inv) + "-" + Random.Shared.Next(10, 100).ToString(Inv);
        while (app.Say("kasa_hareket", new Kosul { ["bagli_islem_no"] = no }) > 0);
        var zaman = Tr.Simdi();
        var ids = new List<long>();
        // Both movements are written inside one Islem call with the same time, type and linking
        // number. Their explicit yon is kept, because doviz_bozdurma is in neither type list.
        app.Db.Islem(() =>
        {
            var aciklamaTam = ("Döviz bozdurma " + KasaDoviz[kaynak].ToUpperInvariant() + "→" + KasaDoviz[hedef].ToUpperInvariant() + " kur " + Tr.SayiKisa(kur, 4) + " " + aciklama).Trim();
            ids.Add(app.Kaydet("kasa_hareket", new Kayit { ["tarih_saat"] = zaman, ["kasa"] = kaynak, ["yon"] = "cikis", ["tur"] = "doviz_bozdurma", ["tutar"] = tutar, ["bagli_islem_no"] = no, ["aciklama"] = aciklamaTam }));
            ids.Add(app.Kaydet("kasa_hareket", new Kayit { ["tarih_saat"] = zaman, ["kasa"] = hedef, ["yon"] = "giris", ["tur"] = "doviz_bozdurma", ["tutar"] = hedefTutar, ["bagli_islem_no"] = no, ["aciklama"] = aciklamaTam }));
        });
        // The exchange difference compares the TL value of the amount received with the amount
        // paid out, at the stored setting rates. 3500 TL in against 100 eur out at a stored 34.5
        // gives 3500 − 3450 = 50.
        var kurFarki = Yuvarla(hedefTutar * Kur(app, KasaDoviz[hedef]) - tutar * Kur(app, KasaDoviz[kaynak]), 2);
        return new BozdurmaSonucu(no, hedefTutar, kurFarki, ids);
    }

    // ---------- TCMB kur otomatiği ----------

    /// <summary>TCMB gün kuru XML'i; EUR/USD/GBP çeker, ayarlara işler (kur_tarihi = bugün).</summary>
    public static Dictionary<string, decimal> TcmbCek(Uygulama app)
    {
        string xml;
        try
        {
            // Any network error, or the 6-second timeout, becomes the same Hata as a parse error
            // below.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(6) };
            http.DefaultRequestHeaders.UserAgent.ParseAdd("GalvaTro");
            xml = http.GetStringAsync(app.SektorAyarMetin("tcmb_adres", "https://www.tcmb.gov.tr/kurlar/today.xml")).GetAwaiter().GetResult();
        }
        catch (Exception)
        {
            throw new Hata("TCMB kur servisine ulaşılamadı (internet bağlantısını kontrol edin). Kurları elle girebilirsiniz.");
        }
        XDocument belge;
        try { belge = XDocument.Parse(xml); }
        catch (Exception) { throw new Hata("TCMB kur servisine ulaşılamadı (internet bağlantısını kontrol edin). Kurları elle girebilirsiniz."); }
        var kurlar = new Dictionary<string, decimal>();
        // Only EUR, USD and GBP with a positive ForexBuying that parses in invariant format are
        // kept. Each rate is written to settings as soon as it is read.
        foreach (var c in belge.Descendants("Currency"))
        {
            var kod = ((string?)c.Attribute("CurrencyCode") ?? string.Empty).ToLowerInvariant();
            if (kod is not ("eur" or "usd" or "gbp")) continue;
            if (!decimal.TryParse((string?)c.Element("ForexBuying"), System.Globalization.NumberStyles.Number, Inv, out var alis) || alis <= 0) continue;
            kurlar[kod] = alis;
            app.AyarYaz("sektor_kur_" + kod, alis.ToString(Inv));
        }
        if (kurlar.Count == 0) throw new Hata("TCMB yanıtında EUR/USD/GBP kuru bulunamadı.");
        // The rate date is only written when at least one rate was stored.
        app.AyarYaz("sektor_kur_tarihi", Tr.Bugun());
        return kurlar;
    }
}
