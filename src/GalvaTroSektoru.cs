/*
 * Configures the boat tour, gulet and yacht charter sector: its branding, login texts and all
 * per-table behaviour. Davranislar wires each table to virtual fields, save and delete hooks,
 * role-based list filters, row colours and detail panels, most of which call into Pt and PtArayuz.
 * It also registers dashboards, reports, pages, printable documents, demo data and tests.
 * EkranSenaryolari then queries the loaded data and yields screen scenarios only for records that
 * actually exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CY.Arayuz;
using CY.Veri;

namespace GalvaTro;

/// <summary>Günlük tekne turu, gulet ve yat kiralama (charter) işletmesi.</summary>
public sealed class GalvaTroSektoru : ArayuzSektoru
{
    /// <summary>Marka, açılış ekranı ve demo firma.</summary>
    public override Marka Marka { get; } = new()
    {
        Ad = "GalvaTro",
        AsciiAd = "GalvaTro",
        UrunKodu = "PRV",
        Sektor = "Günlük Tekne Turu, Gulet ve Yat Kiralama",
        Slogan = "Sefer, koltuk, kanal kontenjanı, manifesto ve charter tek yerde",
        Renk = "#1d4e89",
        Ikon = "gemi",
        Surum = "1.0.0",
        GirisMaddeleri =
        [
            "gemi|Toplu sefer üretimi, günlük doluluk ve telefondan hızlı koltuk satışı",
            "kullanicilar|Release saatli kanal kontenjanı, üç komisyon modeli ve mutabakat",
            "onay|MRZ ile pasaport / kimlik okutma, check-in ve Liman Başkanlığı manifestosu",
            "capa|Gulet ve yat charter: gün bazlı fiyat, ödeme planı, depozito ve APA",
            "cuzdan|Döviz bazında kasalar, TCMB kuru, bozdurma ve gün sonu sayımı",
        ]
    };

    /// <summary>
    /// Login-screen headline and the label, placeholder and demo name used for the company field.
    /// </summary>
    public override string GirisBasligi => "Sefer, koltuk, kanal kontenjanı, manifesto ve charter tek ekranda.";
    public override string FirmaEtiketi => "Firma";
    public override string FirmaOrnegi => "Örn. Mavi Pruva Deniz Turizm Ltd. Şti.";
    public override string DemoFirmaAdi => "Mavi Pruva Deniz Turizm Ltd. Şti.";

    /// <summary>Davranışlar, panolar, raporlar ve ekranlar.</summary>
    public override void Davranislar(Davranis d)
    {
        // ---------- Tekneler ----------------------------------------------
        // Belge durumu sanal.
        d.Sanal("tekne", "belge_durumu", (k, app) => Pt.TekneBelgeDurumu(k));
        // Mavi kart sonraki bakım: son boşaltma + ayardaki gün sayısı.
        d.KaydetOnce("tekne", (t, eski, app, kalemler) =>
        {
            // When the last emptying date is blank, the next date is set to null rather than kept,
            // so clearing the date also clears the reminder.
            t["mavi_kart_sonraki"] = !t["mavi_kart_son_bosaltma"].Bos()
                ? Tr.TarihEkle(t["mavi_kart_son_bosaltma"], (int)app.SektorAyarTam("mavi_kart_gun", 15), "day")
                : null;
            return t;
        });
        d.SilOnce("tekne", (t, app) =>
        {
            // A boat referenced by any trip or charter cannot be deleted, because those rows would
            // be left pointing at nothing; the message tells the user to clear the active flag
            // instead.
            if (app.Say("sefer", new Kosul { ["tekne_id"] = t.Id }) > 0
                || app.Say("charter", new Kosul { ["tekne_id"] = t.Id }) > 0)
                throw new Hata("Seferi ya da charter sözleşmesi olan tekne silinemez; \"Aktif\" işaretini kaldırın.");
        });
        d.DetayEk("tekne", (k, app) => PtArayuz.TekneBelgeleri(k));
        // The expired-document check comes first, so a boat with an expired document shows red
        // even when inactive. The ordinal match on "dolmuş" needs that exact lower-case spelling
        // in the status text.
        d.SatirRengi("tekne", (k, _) =>
            k.Metin("belge_durumu").Contains("dolmuş", StringComparison.Ordinal)
                ? "kirmizi"
                : k.Bool("aktif") ? null : "gri");

        // ---------- Personel -----------------------------------------------
        d.Sanal("personel", "belge_durumu", (k, app) => Pt.PersonelBelgeSorun(k) != null ? "Süresi dolmuş" : "");
        d.SatirRengi("personel", (k, _) =>
            k.Metin("belge_durumu").Length > 0 ? "kirmizi" : k.Bool("aktif") ? null : "gri");

        // ---------- Fiyat dönemleri ----------------------------------------
        d.KaydetOnce("fiyat_donemi", (f, eski, app, kalemler) =>
        {
            // Dates are compared as ordinal strings, which matches date order only for text such
            // as zero-padded year-month-day; if either end is blank the check is skipped, so
            // open-ended periods are allowed.
            if (!f["bitis"].Bos() && !f["baslangic"].Bos() && string.CompareOrdinal(f.Metin("bitis"), f.Metin("baslangic")) < 0)
                throw new Hata("Dönem bitişi başlangıçtan önce olamaz.");
            // At least one link is required; a period may carry both a product and a boat.
            if (f["urun_id"].Bos() && f["tekne_id"].Bos())
                throw new Hata("Dönem bir ürüne (koltuk fiyatı) ya da bir tekneye (kiralama bedeli) bağlanmalı.");
            return f;
        });

        // ---------- Satış kanalları ----------------------------------------
        d.Sanal("satis_kanali", "bakiye_tl", (k, app) => Pt.KanalOzet(app, k.Id).Bakiye);
        // Users with the agency role see only their own channels; every other role gets null, so
        // no condition is added here.
        d.ListeKosul("satis_kanali", app =>
            Pt.Rol(app) == "acente" ? new Kosul { ["id"] = Pt.AcenteKanallari(app) } : null);
        d.DetayEk("satis_kanali", (k, app) => PtArayuz.KanalDetay(app, k));
        d.SilOnce("satis_kanali", (k, app) =>
        {
            // Reservations block deletion; otherwise the channel's quota rows are removed first so
            // none refer to the deleted channel.
            if (app.Say("rezervasyon", new Kosul { ["satis_kanali_id"] = k.Id }) > 0)
                throw new Hata("Rezervasyonu olan kanal silinemez; \"Aktif\" işaretini kaldırın.");
            app.Db.Sorgu("DELETE FROM `kanal_kontenjan` WHERE `satis_kanali_id` = ?", k.Id);
        });
        d.SatirRengi("satis_kanali", (k, _) => k.Bool("aktif") ? null : "gri");

        d.ListeKosul("kanal_kontenjan", app =>
            Pt.Rol(app) == "acente" ? new Kosul { ["satis_kanali_id"] = Pt.AcenteKanallari(app) } : null);
        d.KaydetOnce("kanal_kontenjan", (k, eski, app, kalemler) =>
        {
            if (!k["bitis_tarihi"].Bos() && !k["baslangic_tarihi"].Bos()
                && string.CompareOrdinal(k.Metin("bitis_tarihi"), k.Metin("baslangic_tarihi")) < 0)
                throw new Hata("Bitiş tarihi başlangıçtan önce olamaz.");
            return k;
        });
        d.SatirRengi("kanal_kontenjan", (k, _) => k.Bool("aktif") ? null : "gri");

        // ---------- Seferler ------------------------------------------------
        d.Sanal("sefer", "kalan_koltuk", (k, app) => Math.Max(0L, k.Tam("kapasite") - k.Tam("satilan_pax")));
        d.ListeKosul("sefer", app =>
            Pt.Rol(app) == "kaptan" ? new Kosul { ["id"] = Pt.KaptanSeferleri(app) } : null);
        d.KaydetOnce("sefer", (s, eski, app, kalemler) => Pt.SeferOnce(s, eski, app));
        d.KaydetSonra("sefer", (s, eski, app, kalemler) => Pt.SeferSonra(s, eski, app));
        d.SilOnce("sefer", (s, app) =>
        {
            if (app.Say("rezervasyon", new Kosul { ["sefer_id"] = s.Id }) > 0)
                throw new Hata("Rezervasyonu olan sefer silinemez; iptal edin.");
        });
        d.DetayEk("sefer", (s, app) => PtArayuz.SeferDetay(app, s));
        // Action 1 is offered only while the trip's status is not one of the finished statuses.
        d.IslemKosulu("sefer", 1, (k, app) => !Pt.SeferBitmis.Contains(k.Metin("durum")));
        // Checks run in order: cancelled is red, then completed is grey, then full is green. For
        // example, 12 sold out of 12 seats is green, while 11 of 12 gets no colour.
        d.SatirRengi("sefer", (k, _) =>
            Pt.SeferIptal.Contains(k.Metin("durum")) ? "kirmizi"
            : k.Metin("durum") == "tamamlandi" ? "gri"
            : k.Tam("satilan_pax") >= k.Tam("kapasite") ? "yesil" : null);

        // ---------- Rezervasyonlar -----------------------------------------
        d.Sanal("rezervasyon", "tahsil_edilen", (k, app) => Pt.RezTahsil(app, k));
        d.Sanal("rezervasyon", "teknede_tahsil", (k, _) => Pt.TeknedeTahsil(k));
        // Agencies are limited to their channels, sales staff to reservations where they are the
        // seller, and captains to their own trips; other roles have no filter.
        d.ListeKosul("rezervasyon", app => Pt.Rol(app) switch
        {
            "acente" => new Kosul { ["satis_kanali_id"] = Pt.AcenteKanallari(app) },
            "satis" => new Kosul { ["satici_id"] = Pt.PersonelId(app) },
            "kaptan" => new Kosul { ["sefer_id"] = Pt.KaptanSeferleri(app) },
            _ => null,
        });
        d.FormOnce("rezervasyon", (r, app, id) =>
        {
            // An id above zero means an existing record, so only new forms are prefilled.
            if (id is > 0) return;
            if (Pt.Rol(app) == "satis")
            {
                var pid = Pt.PersonelId(app);
                // The seller is set only when the staff id is positive, so an unlinked user leaves
                // the field empty.
                if (pid > 0) r["satici_id"] = pid;
            }
            if (Pt.Rol(app) == "acente")
            {
                var mine = Pt.AcenteKanallari(app);
                // An agency with several channels gets the first one as the default; it can still
                // be changed on the form.
                if (mine != null && mine.Count > 0) r["satis_kanali_id"] = mine[0];
            }
            // Fiyatı seferden öner; elle ezebilir.
            if (!r["sefer_id"].Bos() && r["yetiskin_fiyat"].Bos())
            {
                var sefer = app.Bul("sefer", r.Tam("sefer_id"));
                if (sefer != null)
                    foreach (var alan in new[] { "yetiskin_fiyat", "cocuk_fiyat", "bebek_fiyat", "doviz" })
                        r[alan] = sefer[alan];
            }
        });
        d.KaydetOnce("rezervasyon", (r, eski, app, kalemler) => Pt.RezOnce(r, eski, app));
        d.KaydetSonra("rezervasyon", (r, eski, app, kalemler) => Pt.RezSonra(r, eski, app));
        d.SilOnce("rezervasyon", (r, app) =>
        {
            // Collected payments block deletion; otherwise the passengers are deleted directly so
            // no manifest rows are left behind.
            if (app.Say("kasa_hareket", new Kosul { ["rezervasyon_id"] = r.Id }) > 0)
                throw new Hata("Tahsilatı olan rezervasyon silinemez; durumunu \"İptal\" yapın.");
            app.Db.Sorgu("DELETE FROM `yolcu` WHERE `rezervasyon_id` = ?", r.Id);
        });
        // After a deletion the trip is recalculated from its id so that its sold count drops.
        d.SilSonra("rezervasyon", (r, app) => Pt.SeferYenile(app, r.Tam("sefer_id")));
        d.DetayEk("rezervasyon", (r, app) => PtArayuz.RezDetay(app, r));
        d.SatirRengi("rezervasyon", (k, _) =>
            Pt.Iptal.Contains(k.Metin("durum")) ? "gri"
            : k.Metin("durum") == "no_show" ? "sari"
            : k.Metin("durum") == "check_in" ? "yesil" : null);

        // ---------- Yolcular (manifesto) -----------------------------------
        d.Sanal("yolcu", "kimlik_ozet", (k, _) =>
            k.Bool("anonimlestirildi") ? "Anonimleştirildi"
                : ((k.Metin("belge_turu") == "tc_kimlik" ? "TC " : "")
                   + Pt.Maske(k.MetinVeyaNull("belge_no") ?? k.Metin("tckn"))).Trim());
        d.ListeKosul("yolcu", app =>
            Pt.Rol(app) == "kaptan" ? new Kosul { ["sefer_id"] = Pt.KaptanSeferleri(app) } : null);
        d.KaydetOnce("yolcu", (y, eski, app, kalemler) => Pt.YolcuOnce(y, eski, app));
        // Saving and deleting a passenger both resync its reservation, so counts stay equal to the
        // passenger rows.
        d.KaydetSonra("yolcu", (y, eski, app, kalemler) => Pt.YolcuRezEsitle(app, y.Tam("rezervasyon_id")));
        d.SilSonra("yolcu", (y, app) => Pt.YolcuRezEsitle(app, y.Tam("rezervasyon_id")));
        d.SatirRengi("yolcu", (k, _) => k.Bool("checkin") ? "yesil" : null);

        // ---------- Charter -------------------------------------------------
        d.Sanal("charter", "tahsil_edilen", (k, app) =>
            Pt.CharterKasa(app, k, new[] { "charter_tahsilat", "iade" }));
        // The remaining amount is the total minus the collected amount, rounded to two places; for
        // example, 1000 − 400 gives 600.
        d.Sanal("charter", "kalan", (k, _) => Pt.Yuvarla(k.Ondalik("toplam") - k.Ondalik("tahsil_edilen"), 2));
        d.Sanal("charter", "depozito_alinan", (k, app) => Pt.CharterKasa(app, k, new[] { "depozito_alis" }));
        // An unsaved charter (id 0) returns 0 without querying. Only extras charged to the charter
        // account are added to the bar bill.
        d.Sanal("charter", "bar_hesabi", (k, app) => k.Id == 0 ? 0m : app.Db.DegerOndalik(
            "SELECT COALESCE(SUM(`toplam`),0) FROM `ekstra_satis` WHERE `charter_id` = ? AND `odeme_sekli` = 'charter_hesabina'", k.Id));
        // Deposit refund is the deposit minus deductions minus the bar bill, for example 500 − 50
        // − 120 = 330. There is no clamp, so a bar bill larger than the deposit gives a negative
        // value.
        d.Sanal("charter", "depozito_iade", (k, app) =>
            Pt.Yuvarla(k.Ondalik("depozito") - k.Ondalik("depozito_kesinti") - k.Ondalik("bar_hesabi"), 2));
        d.KaydetOnce("charter", (c, eski, app, kalemler) => Pt.CharterOnce(c, eski, app));
        d.KaydetSonra("charter", (c, eski, app, kalemler) => Pt.CharterSonra(c, eski, app));
        d.SilOnce("charter", (c, app) =>
        {
            if (app.Say("kasa_hareket", new Kosul { ["charter_id"] = c.Id }) > 0)
                throw new Hata("Tahsilatı olan charter sözleşmesi silinemez; durumunu \"İptal\" yapın.");
        });
        d.DetayEk("charter", (c, app) => PtArayuz.CharterDetay(app, c));
        d.SatirRengi("charter", (k, _) =>
        {
            if (k.Metin("durum") == "iptal") return "gri";
            // A row is red when the charter is an option or confirmed, money is still owed and the
            // balance due date falls before today; cancelled charters are grey before this check
            // runs.
            return k.Metin("durum") is "opsiyon" or "kesin"
                   && k.Ondalik("kalan") > 0 && !k["bakiye_vade"].Bos()
                   && string.CompareOrdinal(k.Metin("bakiye_vade"), Tr.Bugun()) < 0
                ? "kirmizi" : null;
        });

        // ---------- Ekstra satış / kasa -------------------------------------
        d.KaydetOnce("ekstra_satis", (e, eski, app, kalemler) => Pt.EkstraOnce(e, eski, app));
        d.KaydetSonra("ekstra_satis", (e, eski, app, kalemler) => Pt.EkstraSonra(e, eski, app));
        // Deleting an extra sale removes the cash movements tied to it.
        d.SilOnce("ekstra_satis", (e, app) => app.Db.Sorgu("DELETE FROM `kasa_hareket` WHERE `ekstra_satis_id` = ?", e.Id));
        d.KaydetOnce("kasa_hareket", (h, eski, app, kalemler) => Pt.KasaOnce(h, eski, app));
        d.SilOnce("kasa_hareket", (h, app) =>
        {
            // A currency exchange is stored as linked rows sharing bagli_islem_no, so deleting one
            // leg removes the others. The row itself is excluded from that query.
            if (h.Metin("tur") == "doviz_bozdurma" && !h["bagli_islem_no"].Bos())
                app.Db.Sorgu("DELETE FROM `kasa_hareket` WHERE `bagli_islem_no` = ? AND `id` <> ?", h.Metin("bagli_islem_no"), h.Id);
        });
        // Outgoing movements are highlighted yellow; incoming ones have no colour.
        d.SatirRengi("kasa_hareket", (k, _) => k.Metin("yon") == "cikis" ? "sari" : null);

        // ---------- Giderler ------------------------------------------------
        d.KaydetOnce("gider", (g, eski, app, kalemler) => Pt.GiderOnce(g, eski, app));
        // Unpaid expenses stay yellow until marked paid.
        d.SatirRengi("gider", (k, _) => k.Bool("odendi") ? null : "sari");

        // ---------- Pano ----------------------------------------------------
        d.PanoOzel(6, PtArayuz.PanoSeferler);
        d.PanoOzel(7, PtArayuz.PanoKasa);

        // ---------- Raporlar -------------------------------------------------
        d.Rapor("kanal-mutabakat", PtRaporlar.Mutabakat);
        d.Rapor("tekne-karlilik", PtRaporlar.Karlilik);
        d.Rapor("satici-prim", PtRaporlar.Prim);

        // ---------- Sayfalar -------------------------------------------------
        d.Sayfa("doluluk", DolulukSayfasi.Ciz);
        d.Sayfa("sefer-uret", SeferUretSayfasi.Ciz);
        d.Sayfa("hava-iptali", HavaIptaliSayfasi.Ciz);
        d.Sayfa("checkin", CheckinSayfasi.Ciz);
        d.Sayfa("kasa", KasaSayfasi.Ciz);

        // ---------- Belgeler -------------------------------------------------
        d.BelgeYaz("voucher", PtBelgeler.Voucher);
        d.BelgeYaz("manifesto", PtBelgeler.Manifesto);
        d.BelgeYaz("pickup", PtBelgeler.Pickup);
        d.BelgeYaz("charter-sozlesme", PtBelgeler.CharterSozlesme);

        // ---------- Demo + senaryolar ---------------------------------------
        d.Demo(PtDemo.Yukle);
        // The test scenarios are registered on the same behaviour object as everything above.
        PtTestler.Kaydet(d);
    }

    /// <summary>Uçtan uca: veri oluştuktan sonraki ekranlar.</summary>
    public override IEnumerable<EkranSenaryosu> EkranSenaryolari(Uygulama app)
    {
        // Takes today's non-cancelled trip with the most passengers sold; the check-in and
        // weather-cancellation previews both use it.
        var bugunku = app.Listele("sefer", new Kosul { ["tarih"] = Tr.Bugun(), ["durum not in"] = Pt.SeferIptal },
            "satilan_pax DESC", 1).FirstOrDefault();
        if (bugunku != null)
        {
            yield return new EkranSenaryosu("sayfa-checkin-sefer", "s:checkin", new { sefer = bugunku.Id });
            yield return new EkranSenaryosu("sayfa-hava-iptali-onizleme", "s:hava-iptali", new { sefer = bugunku.Id });
        }

        // The most recent completed trip, used to show check-in in its finished state.
        var tamam = app.Listele("sefer", new Kosul { ["durum"] = "tamamlandi" }, "tarih DESC", 1).FirstOrDefault();
        if (tamam != null)
            yield return new EkranSenaryosu("sayfa-checkin-tamamlanan", "s:checkin", new { sefer = tamam.Id });

        // Always yielded, because the occupancy page needs only a date, here tomorrow.
        yield return new EkranSenaryosu("sayfa-doluluk-yarin", "s:doluluk",
            new { tarih = Tr.TarihEkle(Tr.Bugun(), 1, "day") });
        // Uses the sunset product with the lowest id and previews trips from 7 to 27 days ahead on
        // Tuesdays, Thursdays and Saturdays, on the product's own boat.
        var gunBatimi = app.Listele("urun", new Kosul { ["kategori"] = "gun_batimi" }, "id ASC", 1).FirstOrDefault();
        if (gunBatimi != null)
            yield return new EkranSenaryosu("sayfa-sefer-uret-onizleme", "s:sefer-uret",
                new { urun = gunBatimi.Id, tekne = gunBatimi.Tam("tekne_id"),
                      bas = Tr.TarihEkle(Tr.Bugun(), 7, "day"),
                      bit = Tr.TarihEkle(Tr.Bugun(), 27, "day"), gunler = "sal,per,cmt" });
        yield return new EkranSenaryosu("sayfa-kasa-dun", "s:kasa",
            new { gun = Tr.TarihEkle(Tr.Bugun(), -1, "day") });
        // Picks the channel with the most reservations; a result of 0 is treated as no channel,
        // and the report covers the last 30 days through the next 7.
        var enCalisan = app.Db.DegerTam(
            "SELECT `satis_kanali_id` FROM `rezervasyon` WHERE `satis_kanali_id` IS NOT NULL GROUP BY `satis_kanali_id` ORDER BY COUNT(*) DESC LIMIT 1");
        if (enCalisan != 0)
            yield return new EkranSenaryosu("rapor-kanal-mutabakat-kanal", "r:kanal-mutabakat",
                new { kanal = enCalisan, bas = Tr.TarihEkle(Tr.Bugun(), -30, "day"),
                      bit = Tr.TarihEkle(Tr.Bugun(), 7, "day") });
    }
}
