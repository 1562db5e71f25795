/*
 * Reporting and bulk-planning helpers: form date ranges, a channel's running balance, per-boat
 * profitability, generating many sefer rows from a plan, and the end-of-day cash count. SeferPlani
 * marks each candidate date as yeni, mevcut or charter, and SeferUret only creates the yeni ones.
 * GunSonu compares counted cash with KasaOzet closing balances and books the differences as
 * movements. It stores the result as a JSON setting, which GunSonuOku reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using CY.Veri;

namespace GalvaTro;

public static partial class Pt
{
    /// <summary>Formdaki bas/bit tarihleri; boşsa varsayılan başlangıç ve bugün, ters girilmişse yer değiştirir.</summary>
    public static (string Bas, string Bit) TarihAralik(SayfaBaglami b, string varsayilanBas)
    {
        // An empty or unparseable bas falls back to varsayilanBas, and bit falls back to today. A
        // reversed pair is swapped, not rejected.
        var bas = Tr.TarihCoz(Metin(b.Al("bas"))) is { } bb ? bb.ToString("yyyy-MM-dd", Inv) : varsayilanBas;
        var bit = Tr.TarihCoz(Metin(b.Al("bit"))) is { } be ? be.ToString("yyyy-MM-dd", Inv) : Tr.Bugun();
        return string.CompareOrdinal(bit, bas) >= 0 ? (bas, bit) : (bit, bas);
    }

    /// <summary>Kanal portalı özet — bakiye = kanalın gerçek paradan net hakkı.</summary>
    public sealed record KanalOzeti(decimal KanalTahsilliNet, decimal TeknedeKomisyon, decimal KanalOdedi, decimal KomisyonOdendi, decimal Bakiye);

    public static KanalOzeti KanalOzet(Uygulama app, long kanalId, string? bas = null, string? bit = null)
    {
        var rezD = string.Empty;
        var kasaD = string.Empty;
        var rezP = Array.Empty<object?>();
        var kasaP = Array.Empty<object?>();
        // The date filter applies only when both bounds are given. Reservations filter on tarih,
        // and cash movements on tarih_saat across whole days.
        if (!string.IsNullOrEmpty(bas) && !string.IsNullOrEmpty(bit))
        {
            rezD = " AND `tarih` >= ? AND `tarih` <= ?";
            rezP = [bas, bit];
            kasaD = " AND `tarih_saat` >= ? AND `tarih_saat` <= ?";
            kasaP = [bas + " 00:00:00", bit + " 23:59:59"];
        }
        var gelirIn = In(Gelir.Length);
        // Gross minus commission on bookings the channel itself collected.
        var kanalTahsilliNet = app.Db.DegerOndalik("SELECT COALESCE(SUM(`brut_tl` - `komisyon_tl`),0) FROM `rezervasyon` WHERE `satis_kanali_id` = ? AND `tahsil_eden` = 'kanal' AND `durum` IN (" + gelirIn + ")" + rezD, P(kanalId, Gelir, rezP));
        // Commission on bookings collected by anyone other than the channel.
        var teknedeKomisyon = app.Db.DegerOndalik("SELECT COALESCE(SUM(`komisyon_tl`),0) FROM `rezervasyon` WHERE `satis_kanali_id` = ? AND `tahsil_eden` <> 'kanal' AND `durum` IN (" + gelirIn + ")" + rezD, P(kanalId, Gelir, rezP));
        var kanalOdedi = app.Db.DegerOndalik("SELECT COALESCE(SUM(`tl_karsiligi`),0) FROM `kasa_hareket` WHERE `satis_kanali_id` = ? AND `tur` = 'kanal_tahsilat' AND `yon` = 'giris'" + kasaD, P(kanalId, kasaP));
        var komOdendi = app.Db.DegerOndalik("SELECT COALESCE(SUM(`tl_karsiligi`),0) FROM `kasa_hareket` WHERE `satis_kanali_id` = ? AND `tur` = 'komisyon_odeme' AND `yon` = 'cikis'" + kasaD, P(kanalId, kasaP));
        // Bakiye is collected net − commission on other bookings − paid in by channel + commission
        // paid out. 1000 − 200 − 700 + 0 gives 100.
        return new KanalOzeti(
            Yuvarla(kanalTahsilliNet, 2), Yuvarla(teknedeKomisyon, 2), Yuvarla(kanalOdedi, 2), Yuvarla(komOdendi, 2),
            Yuvarla(kanalTahsilliNet - teknedeKomisyon - kanalOdedi + komOdendi, 2));
    }

    public sealed record TekneKarliligi(string Ad, long Sefer, long Pax, long Charter, decimal Bilet, decimal Komisyon, decimal CharterGelir, decimal Ekstra, Dictionary<string, decimal> Giderler, decimal Gider, decimal Net)
    {
        /// <summary>
        /// Types with no expense rows return 0.
        /// </summary>
        public decimal GiderTuru(string tur) => Giderler.TryGetValue(tur, out var t) ? t : 0m;
    }

    /// <summary>Teknelerin karlılığı; tümü hareket gününde.</summary>
    public static List<TekneKarliligi> TekneKarlilik(Uygulama app, string bas, string bit)
    {
        var sonuc = new List<TekneKarliligi>();
        var gelirIn = In(Gelir.Length);
        // Every boat is listed, even with no activity in the range.
        foreach (var t in app.Listele("tekne", new Kosul(), "ad ASC"))
        {
            var id = t.Id;
            // Ticket revenue uses reservations in Gelir statuses by reservation date, linked to
            // the boat through their sefer.
            var rez = app.Db.Satir("SELECT COALESCE(SUM(r.`brut_tl`),0) AS brut, COALESCE(SUM(r.`komisyon_tl`),0) AS kom, COALESCE(SUM(r.`pax`),0) AS pax FROM `rezervasyon` r JOIN `sefer` s ON s.`id` = r.`sefer_id` WHERE s.`tekne_id` = ? AND r.`durum` IN (" + gelirIn + ") AND r.`tarih` >= ? AND r.`tarih` <= ?", P(id, Gelir, bas, bit)) ?? new Kayit();
            // Only completed trips are counted.
            var sefer = app.Db.DegerTam("SELECT COUNT(*) FROM `sefer` WHERE `tekne_id` = ? AND `durum` = 'tamamlandi' AND `tarih` >= ? AND `tarih` <= ?", id, bas, bit);
            // Charter totals are converted with each contract's stored kur. The end bound gets
            // 23:59:59 so a date-time baslangic on the last day still counts.
            var charter = app.Db.Satir("SELECT COALESCE(SUM(`toplam` * `kur`),0) AS gelir, COALESCE(SUM(`broker_komisyonu` * `kur`),0) AS broker, COUNT(*) AS adet FROM `charter` WHERE `tekne_id` = ? AND `durum` IN ('kesin','devam_ediyor','tamamlandi') AND `baslangic` >= ? AND `baslangic` <= ?", id, bas, bit + " 23:59:59") ?? new Kayit();
            // An extra sale belongs to the boat through either its sefer or its charter.
            var ekstra = app.Db.DegerOndalik("SELECT COALESCE(SUM(e.`tl_karsiligi`),0) FROM `ekstra_satis` e LEFT JOIN `sefer` s ON s.`id` = e.`sefer_id` LEFT JOIN `charter` c ON c.`id` = e.`charter_id` WHERE (s.`tekne_id` = ? OR c.`tekne_id` = ?) AND e.`tarih_saat` >= ? AND e.`tarih_saat` <= ?", id, id, bas + " 00:00:00", bit + " 23:59:59");
            var gider = new Dictionary<string, decimal>();
            foreach (var h in app.Db.Satirlar("SELECT `tur`, COALESCE(SUM(`tl_karsiligi`),0) AS t FROM `gider` WHERE `tekne_id` = ? AND `tarih` >= ? AND `tarih` <= ? GROUP BY `tur`", id, bas, bit))
                gider[h.Metin("tur")] = h.Ondalik("t");
            var giderToplam = gider.Values.Sum();
            // Net is ticket gross − commission + charter − broker + extras; expenses are
            // subtracted when the row is built.
            var net = rez.Ondalik("brut") - rez.Ondalik("kom") + charter.Ondalik("gelir") - charter.Ondalik("broker") + ekstra;
            sonuc.Add(new TekneKarliligi(t.Metin("ad"), sefer, rez.Tam("pax"), charter.Tam("adet"),
                rez.Ondalik("brut"), rez.Ondalik("kom"), charter.Ondalik("gelir") - charter.Ondalik("broker"), ekstra,
                gider, giderToplam, Yuvarla(net - giderToplam, 2)));
        }
        return sonuc;
    }

    public sealed record PlanGunu(string Tarih, string Durum, string Not);

    /// <summary>Tarih aralığındaki yeni sefer günleri; çakışan gün atlanır.</summary>
    public static List<PlanGunu> SeferPlani(Uygulama app, long urunId, long tekneId, string bas, string bit, IReadOnlyCollection<string> gunler, string saat)
    {
        var plan = new List<PlanGunu>();
        // Missing product or boat, or a reversed range, gives an empty plan.
        if (urunId == 0 || tekneId == 0 || string.CompareOrdinal(bit, bas) < 0) return plan;
        var gun = Math.Min(Tr.GunFarki(bas, bit), 186); // en çok ~6 ay
        // The loop is inclusive, so at most 187 dates are examined.
        for (var i = 0; i <= gun; i++)
        {
            var tarih = Tr.TarihEkle(bas, i)!;
            // The weekday filter uses GunKodu codes, and an empty set accepts every day.
            if (gunler.Count > 0 && !gunler.Contains(GunKodu(tarih))) continue;
            var sql = "SELECT `sefer_no` FROM `sefer` WHERE `urun_id` = ? AND `tekne_id` = ? AND `tarih` = ? AND `durum` NOT IN (?, ?)";
            var b = new List<object?> { urunId, tekneId, tarih, "iptal_hava", "iptal_diger" };
            // When a departure time is given, only a trip at that time counts as existing, so two
            // trips a day at different times can be planned.
            if (saat.Length > 0) { sql += " AND `kalkis_saati` = ?"; b.Add(saat); }
            var varMi = app.Db.DegerMetin(sql + " LIMIT 1", b.ToArray());
            // The charter check only runs when no trip exists. A day blocked by both shows as
            // mevcut.
            var cakisma = varMi is null ? CharterCakisma(app, tekneId, tarih, Tr.TarihEkle(tarih, 1)!, null) : null;
            plan.Add(new PlanGunu(tarih, varMi is not null ? "mevcut" : cakisma is not null ? "charter" : "yeni", varMi is not null ? "Zaten var: " + varMi : cakisma is not null ? "Charter: " + cakisma : string.Empty));
        }
        return plan;
    }

    /// <summary>Plandaki yeni günler için tek işlemde sefer oluşturur.</summary>
    public static int SeferUret(Uygulama app, IEnumerable<PlanGunu> plan, Kayit ortak)
    {
        var uretilen = 0;
        app.Db.Islem(() =>
        {
            foreach (var g in plan)
            {
                if (g.Durum != "yeni") continue;
                var satir = new Kayit { ["tarih"] = g.Tarih };
                // ortak is copied after tarih, so a tarih key in ortak would replace the plan
                // date.
                foreach (var (k, v) in ortak) satir[k] = v;
                app.Kaydet("sefer", satir);
                uretilen++;
            }
        });
        return uretilen;
    }

    // ---------- Gün sonu kasa sayımı ----------

    public sealed record GunSonuKaydi(string Zaman, string Kullanici, Dictionary<string, decimal> Fark);

    public static GunSonuKaydi? GunSonuOku(Uygulama app, string gun)
    {
        // Stored under pt_gunsonu_ plus the day. Missing or malformed JSON gives null.
        var j = app.Ayar("pt_gunsonu_" + gun, string.Empty);
        if (string.IsNullOrWhiteSpace(j)) return null;
        try
        {
            using var doc = JsonDocument.Parse(j);
            var fark = new Dictionary<string, decimal>();
            // Non-number fark values go through Cevir.Ondalik.
            if (doc.RootElement.TryGetProperty("fark", out var f) && f.ValueKind == JsonValueKind.Object)
                foreach (var p in f.EnumerateObject()) fark[p.Name] = p.Value.ValueKind == JsonValueKind.Number ? p.Value.GetDecimal() : Cevir.Ondalik(p.Value.ToString());
            return new GunSonuKaydi(
                doc.RootElement.TryGetProperty("zaman", out var z) ? z.GetString() ?? string.Empty : string.Empty,
                doc.RootElement.TryGetProperty("kullanici", out var k) ? k.GetString() ?? string.Empty : string.Empty, fark);
        }
        catch (JsonException) { return null; }
    }

    /// <summary>Sayılan ile beklenen bakiye arasındaki fark kadar sayım farkı hareketi yazar, sayımı saklar.</summary>
    public static Dictionary<string, decimal> GunSonu(Uygulama app, string gun, IReadOnlyDictionary<string, object?> sayilan, string aciklama)
    {
        var ozet = KasaOzet(app, gun);
        var fark = new Dictionary<string, decimal>();
        foreach (var (kasa, v) in sayilan)
        {
            // Decimal input is formatted invariantly; other input has commas turned into dots, so
            // 12,50 reads as 12.50. Unknown tills and empty or unparseable amounts are skipped.
            var ham = v is decimal md ? md.ToString(Inv) : Metin(v!).Replace(',', '.');
            if (!Kasalar.ContainsKey(kasa) || ham.Length == 0 || !decimal.TryParse(ham, System.Globalization.NumberStyles.Number, Inv, out var sayim)) continue;
            // The difference is counted minus expected closing: 480 counted against 500 gives −20.
            fark[kasa] = Yuvarla(sayim - KasaOzetBul(ozet, kasa).Bakiye, 2);
        }
        if (fark.Count == 0) throw new Hata("Sayılan tutarı en az bir kasa için girin.");
        // Only differences of at least 0.01 in size are booked and stored, and only then is an
        // explanation required.
        var farkli = fark.Where(f => Math.Abs(f.Value) >= 0.01m).ToDictionary(f => f.Key, f => f.Value);
        if (farkli.Count > 0 && aciklama.Trim().Length == 0)
            throw new Hata("Sayım farkı olan kasalar var (" + string.Join(", ", farkli.Keys.Select(k => Kasalar[k])) + "); fark için açıklama yazın.");
        app.Db.Islem(() =>
        {
            // Movements are dated 23:59:00 on the counted day. A surplus is giris and a shortage
            // is cikis, with the absolute amount: −20 becomes a 20 cikis.
            foreach (var (kasa, f) in farkli)
                app.Kaydet("kasa_hareket", new Kayit { ["tarih_saat"] = gun + " 23:59:00", ["kasa"] = kasa, ["tur"] = "sayim_farki", ["yon"] = f > 0 ? "giris" : "cikis", ["tutar"] = Math.Abs(f), ["aciklama"] = "Gün sonu sayım farkı: " + aciklama.Trim() });
            // The relaxed encoder keeps non-ASCII letters in the user name unescaped in the stored
            // JSON.
            var j = JsonSerializer.Serialize(new Dictionary<string, object?> { ["zaman"] = Saat.Simdi.ToString("yyyy-MM-dd HH:mm", Inv), ["kullanici"] = app.Kimlik.KullaniciAdSoyad, ["fark"] = farkli }, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
            app.AyarYaz("pt_gunsonu_" + gun, j);
        });
        // Returns every parsed difference, including zero ones that were not stored.
        return fark;
    }
}
