/*
 * Validates and prices charter contracts for one boat. CharterOnce runs before a charter is saved:
 * it checks the dates, uses CharterAralik and CharterCakisma to refuse overlaps with other live
 * charters, and rejects overlapping day-trip sefer rows. Unless fiyat_elle is set, it fills the
 * fee from CharterFiyat, then defaults the currency, rate and payment due dates. CharterSonra
 * books crew day wages once the status first becomes tamamlandi. CharterKasa nets the cash
 * movements linked to a charter in the charter's own currency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CY.Veri;

namespace GalvaTro;

public static partial class Pt
{
    /// <summary>
    /// Tutar is the rounded fee and Eksik lists night dates with no priced period. MinGun is the
    /// largest min_gun among the matched periods, and Doviz is the currency of the first priced
    /// night.
    /// </summary>
    public sealed record CharterFiyati(decimal Tutar, List<string> Eksik, long MinGun, string? Doviz);

    public static (string Bas, string Bit) CharterAralik(Kayit c)
    {
        var bas = Gun(c["baslangic"]);
        var bit = Gun(c["bitis"]);
        // Gun cuts both ends to their first ten characters, and they are compared as ordinal text.
        // When bitis is not strictly after baslangic, the end is taken from TarihEkle(bas, 1)
        // instead.
        return (bas, string.CompareOrdinal(bit, bas) > 0 ? bit : Tr.TarihEkle(bas, 1)!);
    }

    public static string? CharterCakisma(Uygulama app, long tekneId, string bas, string bit, long? haricId)
    {
        // The SQL already drops contracts starting on or after bit. Only the statuses opsiyon,
        // kesin and devam_ediyor block the boat.
        var sozlesmeler = app.Db.Satirlar("SELECT `id`, `sozlesme_no`, `baslangic`, `bitis` FROM `charter` WHERE `tekne_id` = ? AND `durum` IN ('opsiyon','kesin','devam_ediyor') AND `baslangic` < ?", tekneId, bit);
        foreach (var s in sozlesmeler)
        {
            // haricId skips the contract being edited, so re-saving a charter does not clash with
            // itself; null or zero skips nothing.
            if (haricId is > 0 && s.Id == haricId) continue;
            var (sBas, sBit) = CharterAralik(s);
            // This is an overlap test on half-open ranges: [bas, bit) and [sBas, sBit) overlap
            // when bas < sBit and bit > sBas. A charter that ends on the day a new one starts does
            // not clash, because bas equals sBit. The first clash found is returned as its number
            // and dates.
            if (string.CompareOrdinal(bas, sBit) < 0 && string.CompareOrdinal(bit, sBas) > 0)
                return s.Metin("sozlesme_no") + " (" + Tr.TarihBicim(sBas) + " – " + Tr.TarihBicim(sBit) + ")";
        }
        return null;
    }

    public static CharterFiyati CharterFiyat(Uygulama app, long tekneId, string bas, long gun)
    {
        var haftalik = gun >= 7;
        // Keeps periods that start no later than TarihEkle(bas, gun - 1) and end on or after bas.
        // Ordering by baslangic then id lets the loop below end on the latest-starting period for
        // each night.
        var donemler = app.Db.Satirlar(
            "SELECT * FROM `fiyat_donemi` WHERE `tekne_id` = ? AND `baslangic` <= ? AND `bitis` >= ? ORDER BY `baslangic` ASC, `id` ASC",
            tekneId, Tr.TarihEkle(bas, (int)gun - 1), bas);
        decimal tutar = 0;
        var eksik = new List<string>();
        long minGun = 0;
        string? doviz = null;
        for (var g = 0; g < gun; g++)
        {
            var gunTarih = Tr.TarihEkle(bas, g)!;
            Kayit? eslesen = null; // Gece başına son eşleşme, sıra: baslangic ASC, id ASC
            // Periods with neither a daily nor a weekly price are ignored here, so they never
            // count as a match.
            foreach (var d in donemler)
                if (string.CompareOrdinal(d.Metin("baslangic"), gunTarih) <= 0 && string.CompareOrdinal(d.Metin("bitis"), gunTarih) >= 0
                    && (d.Ondalik("gunluk_kiralama") > 0 || d.Ondalik("haftalik_kiralama") > 0)) eslesen = d;
            if (eslesen is null) { eksik.Add(gunTarih); continue; }
            // With 10 nights in a period priced weekly 7000 and daily 1200, each night adds 1000,
            // giving 10000. With 5 nights, the daily 1200 is used, giving 6000. On a short stay, a
            // period with only a weekly price matches but adds zero.
            tutar += haftalik && eslesen.Ondalik("haftalik_kiralama") > 0 ? eslesen.Ondalik("haftalik_kiralama") / 7m : eslesen.Ondalik("gunluk_kiralama");
            minGun = Math.Max(minGun, eslesen.Tam("min_gun"));
            doviz ??= eslesen.MetinVeyaNull("doviz");
        }
        return new CharterFiyati(Yuvarla(tutar, 2), eksik, minGun, doviz);
    }

    public static Kayit CharterOnce(Kayit c, Kayit? eski, Uygulama app)
    {
        if (c["baslangic"].Bos() || c["bitis"].Bos()) throw new Hata("Başlangıç ve bitiş tarihini girin.");
        if (string.CompareOrdinal(c.Metin("bitis"), c.Metin("baslangic")) < 0) throw new Hata("Bitiş tarihi başlangıçtan önce olamaz.");
        // The day count is at least one, so a same-day charter is stored as one day.
        var gun = Math.Max(1, Tr.GunFarki(c["baslangic"], c["bitis"]));
        c["gun_sayisi"] = gun;
        var (bas, bit) = CharterAralik(c);
        var durum = c.MetinVeyaNull("durum") ?? "opsiyon";
        // Clashes are only checked for live statuses, so a cancelled or finished charter can be
        // saved over busy dates.
        if (new[] { "opsiyon", "kesin", "devam_ediyor" }.Contains(durum))
        {
            var cakisma = CharterCakisma(app, c.Tam("tekne_id"), bas, bit, eski?.Id);
            if (cakisma is not null) throw new Hata("Tekne bu tarihlerde başka bir charter sözleşmesinde: " + cakisma + ".");
            // Any non-cancelled day trip in [bas, bit) also blocks the boat. At most three are
            // fetched, which is enough for the message.
            var seferler = app.Listele("sefer", new Kosul { ["tekne_id"] = c.Tam("tekne_id"), ["tarih >="] = bas, ["tarih <"] = bit, ["durum not in"] = SeferIptal }, "tarih ASC", 3);
            if (seferler.Count > 0)
                throw new Hata("Tekne bu tarihlerde günlük tur seferinde: " + string.Join(", ", seferler.Select(s => Tr.TarihBicim(s["tarih"]) + " " + s.Metin("kalkis_saati"))) + ".");
        }
        if (c["fiyat_elle"].Bos())
        {
            var f = CharterFiyat(app, c.Tam("tekne_id"), bas, gun);
            // A positive computed fee overwrites kiralama_bedeli even if one was typed, and
            // unpriced nights only raise a warning. A zero fee fails only when no fee was entered
            // by hand.
            if (f.Tutar > 0)
            {
                c["kiralama_bedeli"] = f.Tutar;
                if (c["doviz"].Bos() && f.Doviz is not null) c["doviz"] = f.Doviz;
                if (f.Eksik.Count > 0) app.Bildir("uyari", f.Eksik.Count + " gün için fiyat dönemi bulunamadı; bu günler kiralama bedeline eklenmedi.");
            }
            else if (c["kiralama_bedeli"].Bos())
                throw new Hata("Bu tarihler için teknenin fiyat dönemi yok: fiyat dönemi tanımlayın ya da \"Bedeli elle gir\" seçip kiralama bedelini yazın.");
            if (f.MinGun > gun) app.Bildir("uyari", $"Fiyat döneminin asgari kiralama süresi {f.MinGun} gün; sözleşme {gun} gün.");
        }
        if (c["doviz"].Bos()) c["doviz"] = "eur";
        // The rate is refreshed for new records, empty rates and currency changes. Otherwise an
        // edit keeps the stored rate.
        if (eski is null || c["kur"].Bos() || eski.MetinVeyaNull("doviz") != c.Metin("doviz")) c["kur"] = Kur(app, c.Metin("doviz"));
        if (c["on_odeme_orani"].NullVeyaBos()) c["on_odeme_orani"] = app.SektorAyarOndalik("on_odeme_orani", 50m);
        var bugun = Tr.Bugun();
        if (c["on_odeme_vade"].Bos())
        {
            var o = Tr.TarihEkle(bugun, 7)!;
            // The deposit is due at TarihEkle(bugun, 7), or at the start date if that comes first.
            c["on_odeme_vade"] = string.CompareOrdinal(o, bas) < 0 ? o : bas;
        }
        if (c["bakiye_vade"].Bos())
        {
            var bv = Tr.TarihEkle(bas, -(int)app.SektorAyarTam("bakiye_gun", 30))!;
            // On a new charter that has not started, a balance due date (bakiye_gun days before
            // start, default 30) on or before the deposit due date switches the charter to 100%
            // prepayment with a single due date.
            if (eski is null && string.CompareOrdinal(bv, c.Metin("on_odeme_vade")) <= 0 && string.CompareOrdinal(bas, bugun) >= 0)
            {
                c["on_odeme_orani"] = 100;
                bv = c.Metin("on_odeme_vade");
            }
            c["bakiye_vade"] = bv;
        }
        return c;
    }

    /// <summary>Charter tamamlanınca ekip için yevmiye.</summary>
    public static void CharterSonra(Kayit c, Kayit? eski, Uygulama app)
    {
        if (c.Metin("durum") != "tamamlandi") return;
        // This stops duplicate wages when an already completed charter is saved again. gun_sayisi
        // is passed as the day multiplier.
        if (eski?.MetinVeyaNull("durum") == "tamamlandi") return;
        YevmiyeOlustur(app, [c.Tam("kaptan_id"), c.Tam("tayfa1_id"), c.Tam("tayfa2_id")], Gun(c["bitis"]), c.Tam("tekne_id"), null, c.Id, c.Tam("gun_sayisi"));
    }

    /// <summary>Charter kasa (charter para birimi + kayıtlı kur).</summary>
    public static decimal CharterKasa(Uygulama app, Kayit c, string[] turler)
    {
        if (c.Id == 0) return 0;
        var kur = c.Ondalik("kur");
        // A zero stored rate is treated as 1 so the division below never fails.
        if (kur == 0) kur = 1m;
        decimal net = 0;
        foreach (var h in app.Db.Satirlar("SELECT `yon`, `tutar`, `doviz`, `tl_karsiligi` FROM `kasa_hareket` WHERE `charter_id` = ? AND `tur` IN (" + In(turler.Length) + ")", P(c.Id, turler)))
        {
            // Movements in the charter's currency count at face value. Others are converted from
            // tl_karsiligi by dividing by the charter rate: 3400 at kur 34 gives 100. Outgoing
            // movements subtract.
            var v = h.Metin("doviz") == c.Metin("doviz") ? h.Ondalik("tutar") : h.Ondalik("tl_karsiligi") / kur;
            net += h.Metin("yon") == "cikis" ? -v : v;
        }
        return Yuvarla(net, 2);
    }
}
