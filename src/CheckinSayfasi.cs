/*
 * Builds the check-in page for a boat trip. With no usable trip chosen, it lists trips from
 * yesterday to tomorrow, limited to assigned ones for captains, and adds a data anonymisation card
 * for administrators. With a trip chosen, it shows counts, manifest warnings, action buttons, MRZ
 * and manual passenger forms, and a table of reservations with their passengers. Every write on
 * the trip screen runs inside the local islem wrapper, which calls PtArayuz.Dene, announces the
 * changed record types and reloads through the page context b, so the screen is rebuilt from fresh
 * queries after each action. The chosen trip and reservation are kept in the page parameters
 * "sefer" and "rez", so they carry over across those reloads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using CY.Arayuz;
using CY.Veri;
using Ui = CY.Arayuz.Ui;

namespace GalvaTro;

/// <summary>
/// Check-in + manifesto + MRZ: sefer seçilir, manifesto yazdırılır,
/// kimlik MRZ ile okutulup yolcu eklenir.
///
/// KVKK notu: burada kişisel verinin TAMAMI girilir (kimlik no, pasaport no, doğum tarihi,
/// telefon); kartta gösterilirken maske uygulanır. Saklama süresi dolan yolcuların kimlik
/// verisini yönetici anonimleştirebilir.
/// </summary>
public static class CheckinSayfasi
{
    /// <summary>
    /// Formats ids and the departure time without locale-specific separators; ids written to the
    /// "rez" parameter must match the SecimOgesi values compared when restoring the selected
    /// reservation.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Resolves the trip id, applies the captain restriction, and returns either the selection list
    /// or the trip screen.
    /// </summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        string gelen = Pt.Metin(b.Al("sefer"));
        // A missing or non-numeric "sefer" parameter gives 0, which means no trip is chosen.
        long sid = Cevir.SayisalMi(gelen) ? Cevir.Tam(gelen) : 0;
        // When the page is opened on a trip record instead of with a parameter, that record's id
        // is used; a numeric parameter takes precedence.
        if (sid == 0 && b.Varlik == "sefer") sid = b.Id ?? 0;

        var rol = Pt.Rol(app);
        var kaptan = rol == "kaptan";
        // Kaptan yalnızca atandığı seferleri görür; diğer rollerde kısıt yoktur.
        var izinli = kaptan ? Pt.KaptanSeferleri(app) : null;
        var sefer = sid != 0 ? app.Bul("sefer", sid) : null;
        UIElement uyari = null;
        // izinli is null for every role except captain, so only captains are checked. A captain
        // asking for an unassigned trip gets the selection list with a warning at its top, not the
        // trip screen.
        if (sefer != null && izinli != null && !izinli.Contains(sefer.Id))
        {
            sefer = null;
            uyari = Ui.Uyari("Bu sefere atanmadınız; yalnızca kendi seferlerinizde check-in yapabilirsiniz.", "uyari");
        }
        // The two screens return different types (UIElement and SayfaIcerigi), hence the object
        // return type.
        return sefer == null ? SeferSecimi(app, b, izinli, kaptan, uyari) : SeferEkrani(app, b, sefer);
    }

    // ---------------------------------------------------------------- sefer seçimi

    private static UIElement SeferSecimi(Uygulama app, SayfaBaglami b, List<long> izinli, bool kaptan, UIElement uyari)
    {
        // The window is inclusive at both ends: if today is the 10th, trips dated the 9th, 10th
        // and 11th are listed, except those whose status is in Pt.SeferIptal.
        var kosul = new Kosul
        {
            ["tarih >="] = Tr.TarihEkle(Tr.Bugun(), -1, "day"),
            ["tarih <="] = Tr.TarihEkle(Tr.Bugun(), 1, "day"),
            ["durum not in"] = Pt.SeferIptal,
        };
        // For captains the same query is narrowed to the assigned trip ids.
        if (izinli != null) kosul["id"] = izinli;
        // Sorting by date and then departure time gives one chronological list across the three
        // days.
        var seferler = app.Listele("sefer", kosul, "tarih ASC, kalkis_saati ASC");
        // Each row's Check-in button sets the "sefer" parameter and reloads, so the next call to
        // Ciz opens the trip screen for that row.
        UIElement liste = seferler.Count == 0
            ? Ui.Bos("Dün, bugün ve yarın için " + (kaptan ? "size atanmış " : "") + "sefer yok.", "gemi")
            : Ui.Tablo(new[]
                {
                    new TabloSutunu("Kalkış"), new TabloSutunu("Tur", false, "2*"),
                    new TabloSutunu("Tekne", false, "1.3*"), new TabloSutunu("Satılan / check-in"),
                    new TabloSutunu("Durum"), new TabloSutunu(""),
                },
                seferler.Select(s => (object[])
                [
                    Tr.TarihBicim(s["tarih"]) + " " + s.Metin("kalkis_saati"),
                    app.GorunumAdi("urun", s.Tam("urun_id")),
                    app.GorunumAdi("tekne", s.Tam("tekne_id")),
                    s.Tam("satilan_pax") + " / " + s.Tam("checkin_pax"),
                    Ui.SecimRozeti(app, "sefer", "durum", s["durum"]),
                    Ui.Buton("Check-in", "ana", "onay", () =>
                        b.Parametre("sefer", s.Id).Yenile()),
                ]).ToList());
        // The captain warning, when present, is placed above the trip card.
        var icerik = Ui.Dikey(16, uyari, Ui.Kart(liste, "Sefer seçin"));
        // The anonymisation card is built only for administrators and is appended below the trip
        // list.
        if (app.Kimlik.Yonetici)
        {
            var dugme = Ui.Buton("Süresi dolanları anonimleştir", "ikincil", "kalkan", () =>
            {
                // Declining the confirmation returns without touching any record.
                if (!Ileti.Sor("Saklama süresi dolan yolcuların kimlik verisi kalıcı olarak silinecek. Devam edilsin mi?",
                        "KVKK anonimleştirme", "Anonimleştir", "Vazgeç")) return;
                // The returned count is reported to the user. Announcing "yolcu" then lets other
                // views that show passenger data pick up the change before this page reloads.
                int say = Pt.KvkkAnonimlestir(app);
                app.Bildir("basari", $"{say} yolcunun kimlik verisi anonimleştirildi.");
                KayitIslemleri.Duyur("yolcu");
                b.Yenile();
            });
            // The retention period shown comes from the sector setting kvkk_saklama_gun, with 365
            // days as the default when it is not set.
            var ic = Ui.Dikey(10, Ui.Yazi("Saklama süresi (" + app.SektorAyarTam("kvkk_saklama_gun", 365) +
                " gün) dolan yolcuların belge no, TCKN, doğum tarihi ve telefonunu siler; uyruk ve yolcu tipi istatistik için kalır.", false, 13, false, true),
                Ui.Yatay(8, dugme));
            icerik.Children.Add(Ui.Kart(ic, "KVKK"));
        }
        return icerik;
    }

    // ---------------------------------------------------------------- seçilmiş sefer

    private static object SeferEkrani(Uygulama app, SayfaBaglami b, Kayit sefer)
    {
        // Tekne, manifestonun kendi okumasından (Pt.Manifesto) alınır; yeniden çekilmez.
        long sid = sefer.Id;
        // The manifest is read once here and drives the boat name, the passenger and crew counts,
        // the warnings, the blocking message Engel and which buttons appear. The button handlers
        // read it again at click time, because the page may be stale by then.
        var man = Pt.Manifesto(app, sefer);
        var tekne = man.Tekne;
        // The departure moment is used both for the no-show threshold and for the page subtitle.
        var kalkis = Pt.Kalkis(sefer);
        // No-show becomes possible noshow_dakika minutes after departure, 30 by default. For
        // example, with departure at 09:00 the button can appear from 09:30. The check runs while
        // the page is built, so the button only shows after a render past that time.
        var noshowSure = kalkis.AddMinutes(app.SektorAyarTam("noshow_dakika", 30));

        // Sefere bağlı rezervasyonlar pick-up sırasıyla, ardından seferin tüm yolcuları tek
        // sorguyla okunur; aşağıdaki döngüler satır başına sorgu atmaz, bellekten bakar.
        var kesinler = app.Listele("rezervasyon",
            new Kosul { ["sefer_id"] = sid, ["durum"] = new[] { "opsiyon", "kesin", "check_in", "no_show" } },
            "pickup_saati ASC, otel ASC, id ASC");
        // kesinler keeps all four statuses for the table. rezler keeps only those whose status is
        // in Pt.Aktif and feeds the reservation pickers and their passenger counts.
        var rezler = kesinler.Where(r => Pt.Aktif.Contains(r.Metin("durum"))).ToList();
        // Passengers are grouped by reservation id, and each group keeps the id order of the
        // query.
        var yolcuGrup = app.Listele("yolcu", new Kosul { ["sefer_id"] = sid }, "id ASC")
            .GroupBy(y => y.Tam("rezervasyon_id")).ToDictionary(g => g.Key, g => g.ToList());
        // A reservation without passengers gets a new empty list, so callers can count and loop
        // without a null check.
        List<Kayit> YolcularOf(long rid) => yolcuGrup.TryGetValue(rid, out var list) ? list : [];

        // İşlem başarılıysa ilgili kayıtlar duyurulur; sayfa her durumda yenilenir.
        void islem(Action fn, string varlik = "yolcu")
        {
            // Actions that change only the trip or reservations pass null for varlik, which skips
            // the passenger announcement. The reservation type and this trip are announced on
            // every success.
            if (PtArayuz.Dene(app, fn))
            {
                if (varlik != null) KayitIslemleri.Duyur(varlik);
                // Yolcu işlemi rezervasyon durumunu da değiştirebilir.
                KayitIslemleri.Duyur("rezervasyon");
                KayitIslemleri.Duyur("sefer", sid);
            }
            b.Yenile();
        }
        // Rezervasyonu yeniden okur; başka sefere aitse yok sayılır.
        Kayit RezBul(long rid)
        {
            // The reservation is read from the store at click time, not from the kesinler
            // snapshot. An id of 0 means the picker held no usable value.
            var r = rid != 0 ? app.Bul("rezervasyon", rid) : null;
            // A reservation that now belongs to another trip is treated as missing, so callers
            // raise their "select a reservation" or "not found" error instead of writing to it.
            return r == null || r.Tam("sefer_id") != sid ? null : r;
        }

        // ---- başlık ve uyarılar
        var ust = Ui.Dikey(10, Ui.DengeliIzgara([
            Ui.Istatistik("Kapasite", sefer.Tam("kapasite").ToString(Inv), "gemi", "mavi"),
            Ui.Istatistik("Satılan", sefer.Tam("satilan_pax").ToString(Inv), "kullanicilar", "turuncu"),
            Ui.Istatistik("Check-in (rezervasyon)", sefer.Tam("checkin_pax").ToString(Inv), "onay", "yesil"),
            Ui.Istatistik("Manifestodaki yolcu", man.Yolcular.Count.ToString(Inv), "liste", "mor", man.Ekip.Count + " mürettebat"),
        ], 4));
        // Manifest warnings are shown in warning style. A blocking Engel message is shown as an
        // error, and it also hides the port-report button and stops the Excel export.
        foreach (var m in man.Uyarilar) ust.Children.Add(Ui.Uyari(m, "uyari"));
        if (man.Engel != null) ust.Children.Add(Ui.Uyari(man.Engel, "hata"));
        // Once the trip is marked as reported, the report time is shown and the report button is
        // no longer offered.
        if (sefer.Bool("liman_bildirimi"))
            ust.Children.Add(Ui.Uyari("Liste Liman Başkanlığına verildi: " +
                Tr.TarihSaatBicim(sefer["liman_bildirim_zamani"]), "basari"));

        var dugmeler = new List<UIElement> { Ui.Buton("Manifesto yazdır", "ana", "yazdir",
            () => Gezgin.Yazdir("sefer", sid, "manifesto")) };
        dugmeler.Add(Ui.Buton("Excel", "ikincil", "excel", () =>
        {
            // Both the trip and the manifest are read fresh. If a block has appeared since the
            // page was built, only the error is shown and no file is produced.
            var v = Pt.Manifesto(app, app.Bul("sefer", sid));
            if (v.Engel != null) app.Bildir("hata", v.Engel);
            else ManifestoExcel(app, app.Bul("sefer", sid), v);
        }));
        // The report button needs all three conditions: not yet reported, no block, and at least
        // one passenger on the manifest.
        if (!sefer.Bool("liman_bildirimi") && man.Engel == null && man.Yolcular.Count > 0)
            dugmeler.Add(Ui.Buton("Liste verildi, sefer yolda", "basari", "gonder", () => islem(() =>
            {
                var guncel = app.Bul("sefer", sid);
                var v = Pt.Manifesto(app, guncel);
                // Throwing inside islem aborts before the save, so a block that appears after the
                // page was built still stops the report.
                if (v.Engel != null) throw new Hata(v.Engel);
                // The status changes to "yolda" only from satista, planli or satisa_kapali; any
                // other status is written back unchanged.
                app.Kaydet("sefer", new Kayit
                {
                    ["liman_bildirimi"] = 1,
                    ["liman_bildirim_zamani"] = Tr.Simdi(),
                    ["durum"] = guncel.Metin("durum") is "satista" or "planli" or "satisa_kapali" ? "yolda" : guncel.Metin("durum"),
                }, sid, null, KaydetSecenek.SessizSecenek);
                app.Bildir("basari", "Liman Başkanlığına yolcu listesi verildi olarak işaretlendi; sefer \"Yolda\".");
            }, varlik: null)));
        // Besides the time check, at least one reservation in the loaded snapshot must still be
        // "kesin".
        if (Saat.Simdi >= noshowSure && kesinler.Any(r => r.Metin("durum") == "kesin"))
            dugmeler.Add(Ui.Buton("Gelmeyenleri no-show yap", "tehlike", "kapat", () =>
            {
                if (!Ileti.Sor("Check-in yapmayan kesin rezervasyonlar no-show olarak işaretlenecek. Devam edilsin mi?",
                        "No-show", "No-show yap", "Vazgeç")) return;
                islem(() =>
                {
                    int say = 0;
                    // The "kesin" reservations are queried again at click time, so reservations
                    // checked in since the page was built are left alone. Each is saved on its
                    // own, and the count is the number saved.
                    foreach (var r in app.Listele("rezervasyon",
                                 new Kosul { ["sefer_id"] = sid, ["durum"] = "kesin" }))
                    {
                        app.Kaydet("rezervasyon", new Kayit { ["durum"] = "no_show" }, r.Id, null, KaydetSecenek.SessizSecenek);
                        say++;
                    }
                    app.Bildir("basari", $"{say} rezervasyon no-show olarak işaretlendi.");
                }, varlik: null);
            }));
        ust.Children.Add(PtArayuz.Dugmeler(dugmeler));

        // ---- MRZ + elle ekleme
        var icerik = Ui.Dikey(16, Ui.Kart(ust, Pt.SeferAdi(app, sefer) + " · " + sefer.Metin("iskele")));
        // Each option label shows the reservation number, the lead passenger and the entered
        // passengers out of pax, for example "(2/4)".
        var rezSecenek = rezler.Select(r => new SecimOgesi(r.Id.ToString(Inv),
            r.Metin("rez_no") + " · " + r.Metin("lider_yolcu") +
            " (" + YolcularOf(r.Id).Count + "/" + r.Tam("pax") + ")")).ToList();
        // Önceki seçim listede varsa korunur; yoksa ilk rezervasyon seçilir.
        if (rezSecenek.Count > 0)
        {
            string seciliMetin = Pt.Metin(b.Al("rez"));
            // Example: if "rez" is "42" but reservation 42 is no longer active, the picker falls
            // back to the first active reservation.
            string seciliRez = rezSecenek.Any(x => x.Deger == seciliMetin) ? seciliMetin : rezSecenek[0].Deger;
            // The two forms appear only when there is an active reservation. If reservations exist
            // but none is active, neither the forms nor the empty message are shown.
            icerik.Children.Add(Ui.Izgara([
                Ui.Kart(MrzFormu(app, b, sefer, rezSecenek, seciliRez, islem, RezBul), "Kimlik / pasaport okut"),
                Ui.Kart(ElleForm(app, b, rezSecenek, seciliRez, islem, RezBul), "Elle yolcu ekle"),
            ], 2));
        }
        else if (kesinler.Count == 0)
            icerik.Children.Add(Ui.Kart(Ui.Bos("Bu seferde rezervasyon yok.", "fis")));

        // ---- rezervasyon + yolcu ağacı (yolcu olmadan check-in yapılabilir; uyarılır)
        var satirlar = new List<object[]>();
        // Each reservation adds one row, followed by one indented row per passenger, all in the
        // same seven-column table, in pick-up order.
        foreach (var r in kesinler)
        {
            var yolcular = YolcularOf(r.Id);
            var rid = r.Id;
            string rezNo = r.Metin("rez_no");
            var durum = r.Metin("durum");
            // kesin and opsiyon reservations get Check-in and No-show. A check_in reservation with
            // waiting passengers gets "check in the rest". Any other reservation gets an empty
            // action cell.
            UIElement eylemHucre = durum is "kesin" or "opsiyon"
                ? Ui.Yatay(6, Ui.Buton("Check-in", "basari", "onay", () => islem(() => RezCheckin(app, RezBul(rid)))),
                    Ui.Buton("No-show", "hayalet", "kapat", () => islem(() =>
                    {
                        // RezBul both confirms that the reservation still exists on this trip and
                        // supplies its current number for the message.
                        var taze = RezBul(rid) ?? throw new Hata("Rezervasyon bulunamadı.");
                        // The count of checked-in passengers is taken from the store at click
                        // time; any checked-in passenger blocks the no-show.
                        if (app.Say("yolcu", new Kosul { ["rezervasyon_id"] = rid, ["checkin"] = 1 }) > 0)
                            throw new Hata("Check-in yapmış yolcusu olan rezervasyon no-show yapılamaz.");
                        app.Kaydet("rezervasyon", new Kayit { ["durum"] = "no_show" }, rid, null, KaydetSecenek.SessizSecenek);
                        app.Bildir("basari", taze.Metin("rez_no") + " no-show olarak işaretlendi; koltuk serbest kaldı.");
                    }, varlik: null)))
                : durum == "check_in" && yolcular.Any(y => !y.Bool("checkin"))
                    ? Ui.Buton("Kalanları check-in", "basari", "onay", () => islem(() => RezCheckin(app, RezBul(rid))))
                    : null;
            // The amount to collect on board is formatted in the reservation's own currency.
            string tahsilat = Pt.Para(r["teknede_tahsil"], r.Metin("doviz"));
            var durumHucre = Ui.Yatay(6, Ui.Yazi(yolcular.Count + " / " + r.Tam("pax"), false, 13, false, false));
            // The badge appears when the passenger count differs from pax in either direction, for
            // example 3 passengers against a pax of 4.
            if (yolcular.Count != r.Tam("pax")) durumHucre.Children.Add(Ui.Rozet("eksik/fazla", "sari"));
            // The pick-up cell prefers pickup_noktasi over the hotel. Trim removes the leading
            // space when no pick-up time is set.
            satirlar.Add
            ([
                Ui.Kalin((r.Metin("pickup_saati") + " " + (r.MetinVeyaNull("pickup_noktasi") ?? r.Metin("otel"))).Trim()),
                Ui.IkiSatir(rezNo + " " + r.Metin("lider_yolcu"),
                    Cevir.Bos(r["telefon"]) ? null : Tr.TelefonBicim(r.Metin("telefon"))),
                KanalAdi(app, r),
                durumHucre,
                tahsilat,
                Ui.SecimRozeti(app, "rezervasyon", "durum", r["durum"]),
                eylemHucre,
            ]);
            foreach (var y in yolcular)
            {
                bool checkinDurum = y.Bool("checkin");
                var tip = y["yolcu_tipi"];
                // The identity line shows nationality plus the masked document number, falling
                // back to the TCKN when belge_no is null. Anonymised passengers show "anonim", and
                // passengers read by scanner get a " · MRZ" suffix.
                var kimlik = y.Metin("uyruk") + " · " + (y.Bool("anonimlestirildi") ? "anonim" : Pt.Maske(y.MetinVeyaNull("belge_no") ?? y.Metin("tckn"))) +
                    (y.Bool("mrz_ile_okundu") ? " · MRZ" : "");
                UIElement yolcuCell = Ui.IkiSatir("↳ " + y.Metin("soyad") + " " + y.Metin("ad"), kimlik);
                ((FrameworkElement)yolcuCell).Margin = new Thickness(14, 0, 0, 0);
                // Passenger rows leave the pick-up, passenger-count and collection cells empty.
                // The status cell shows part of the check-in time or a waiting badge.
                satirlar.Add([
                    "", yolcuCell, app.Goster("yolcu", "yolcu_tipi", tip), "", "",
                    checkinDurum ? Ui.Rozet("Check-in " + Tr.AltMetin(y.Metin("checkin_zamani"), 11, 5), "yesil")
                        : Ui.Rozet("Bekliyor", "gri"),
                    Ui.Buton(checkinDurum ? "Geri al" : "Check-in", checkinDurum ? "hayalet" : "basari",
                        checkinDurum ? "geri" : "onay",
                        () => islem(() =>
                        {
                            // The toggle flips the stored value, not the one on screen, so a stale
                            // row still acts on the current state. A passenger moved to another
                            // trip is reported as not found.
                            var taze = app.Bul("yolcu", y.Id) ?? throw new Hata("Yolcu bulunamadı.");
                            if (taze.Tam("sefer_id") != sid) throw new Hata("Yolcu bulunamadı.");
                            app.Kaydet("yolcu", new Kayit { ["checkin"] = taze.Bool("checkin") ? 0 : 1 }, y.Id, null, KaydetSecenek.SessizSecenek);
                        })),
                ]);
            }
        }
        // The table card is added only when at least one row exists.
        if (satirlar.Count > 0)
            icerik.Children.Add(Ui.Kart(Ui.Tablo(new[]
            {
                new TabloSutunu("Pick-up", false, "1.2*", 110),
                new TabloSutunu("Rezervasyon", false, "2*", 170),
                new TabloSutunu("Kanal", false, "1.2*", 100),
                new TabloSutunu("Yolcu"),
                new TabloSutunu("Teknede tahsil", true),
                new TabloSutunu("Durum"), new TabloSutunu(""),
            }, satirlar), "Rezervasyonlar (pick-up sırasıyla)"));

        // The subtitle is the boat name, or empty when the manifest has no boat, followed by the
        // departure time in dd.MM.yyyy HH:mm format.
        return new SayfaIcerigi(icerik, null)
        {
            AltBaslik = (tekne?.Metin("ad") ?? "") + " · kalkış " +
                kalkis.ToString("dd.MM.yyyy HH:mm", Inv),
        };
    }

    /// <summary>Rezervasyonun check-in yapmamış tüm yolcularını tek dokunuşla check-in yapar.</summary>
    private static void RezCheckin(Uygulama app, Kayit rez)
    {
        // A null from RezBul, meaning the reservation is gone or on another trip, becomes a Hata
        // that islem handles.
        if (rez == null) throw new Hata("Rezervasyon bulunamadı.");
        // Only passengers still at checkin 0 are updated, and the success message counts exactly
        // those.
        var yolcular = app.Listele("yolcu", new Kosul { ["rezervasyon_id"] = rez.Id, ["checkin"] = 0 });
        foreach (var y in yolcular) app.Kaydet("yolcu", new Kayit { ["checkin"] = 1 }, y.Id, null, KaydetSecenek.SessizSecenek);
        // The count covers all passengers of the reservation. Only when there are none is the
        // reservation status itself written here, together with a warning that the manifest still
        // needs passengers.
        if (app.Say("yolcu", new Kosul { ["rezervasyon_id"] = rez.Id }) == 0)
        {
            app.Kaydet("rezervasyon", new Kayit { ["durum"] = "check_in" }, rez.Id, null, KaydetSecenek.SessizSecenek);
            app.Bildir("uyari", rez.Metin("rez_no") + " yolcu bilgisi girilmeden check-in yapıldı; manifesto için yolcuları ekleyin.");
        }
        else app.Bildir("basari", rez.Metin("rez_no") + " check-in yapıldı (" + yolcular.Count + " yolcu).");
    }

    /// <summary>
    /// Saves a new passenger and then counts the reservation's passengers, the new one included.
    /// Example: with pax 2 and 2 passengers already entered, the count becomes 3, and the message
    /// switches to a warning about exceeding pax.
    /// </summary>
    private static void YolcuEkle(Uygulama app, Kayit rez, Kayit veri)
    {
        app.Kaydet("yolcu", veri, null, null, KaydetSecenek.SessizSecenek);
        int sayi = app.Say("yolcu", new Kosul { ["rezervasyon_id"] = rez.Id });
        bool fazla = sayi > rez.Tam("pax");
        app.Bildir(fazla ? "uyari" : "basari",
            veri.Metin("soyad") + " " + veri.Metin("ad") + " eklendi (" +
            rez.Metin("rez_no") + ": " + sayi + " / " + rez.Tam("pax") + " yolcu)." +
            (fazla ? " Yolcu sayısı rezervasyon pax'ını aştı; rezervasyonu güncelleyin." : ""));
    }

    // ---------------------------------------------------------------- MRZ & elle form

    private static UIElement MrzFormu(Uygulama app, SayfaBaglami b, Kayit sefer, List<SecimOgesi> rezSecenek, string seciliRez,
        Action<Action, string> islem, Func<long, Kayit> rezBul)
    {
        // The picker starts on the reservation chosen by SeferEkrani.
        var rez = Ui.Secim("Rezervasyon", rezSecenek, seciliRez);
        var mrz = Ui.UzunMetin("MRZ (okuyucu bu alana yazar)", null, "P<TUR…");
        // Okuyucu satırları "P<TURABC…" biçiminde, < karakteriyle yazar; sabit genişlikli
        // font, operatör ilk okumada kaçırdı mı diye satır satır sayısını gözle doğrulamasını kolaylaştırır.
        mrz.Kutu.FontFamily = new FontFamily("Consolas");
        mrz.Kutu.MinHeight = 74;
        // Typed input is upper-cased; the auto-submit check below also upper-cases what it reads.
        mrz.Kutu.CharacterCasing = CharacterCasing.Upper;
        var checkin = Ui.OnayKutusu("Hemen check-in yap", true);
        var kvkk = Ui.OnayKutusu("KVKK aydınlatma metni okundu / açık rıza alındı");
        // This lets a recognised MRZ with failing check digits through; an MRZ whose format is not
        // recognised is never accepted.
        var hatali = Ui.OnayKutusu("Kontrol hanesi hatasını onaylıyorum");
        // The trip date is kept as a string and compared with the document expiry below.
        var tarih = Pt.Gun(sefer["tarih"]);
        // Bir yolcu genelde tek okumada gelir; kendiliğinden gönderim bu formun ömründe bir kez denenir.
        var gonderildi = false;
        // The same submit action is used by the auto-submit and the button, and both pass "yolcu"
        // so passenger lists are announced.
        Action formuGonder = () => islem(() =>
        {
            var r = rezBul(Cevir.Tam(rez.SeciliDeger)) ?? throw new Hata("Yolcunun ekleneceği rezervasyonu seçin.");
            // The reservation is stored before the MRZ is parsed, so even a failed read keeps the
            // same reservation selected after the reload.
            b.Parametreler["rez"] = r.Id.ToString(Inv); // sonraki okuma aynı rezervasyonun formuna gelsin
            var m = Pt.MrzCoz(mrz.Deger);
            // The hint about re-scanning or ticking the confirmation is added only when the format
            // was recognised.
            if (m.Bicim == null || (!m.Gecerli && !hatali.Deger))
                throw new Hata("MRZ doğrulanamadı: " + string.Join(" ", m.Hatalar) +
                    (m.Bicim != null ? " Belgeyi yeniden okutun ya da \"Kontrol hanesi hatasını onaylıyorum\" işaretleyip tekrar gönderin." : ""));
            // An expired document only produces a warning; the passenger is still added.
            if (m.Gecerlilik != null && string.CompareOrdinal(m.Gecerlilik, tarih) < 0)
                app.Bildir("uyari", "Belgenin geçerlilik süresi dolmuş (" + Tr.TarihBicim(m.Gecerlilik) + ").");
            // Scanned fields are stored as parsed and marked mrz_ile_okundu = 1, with the check-in
            // and consent boxes applied.
            YolcuEkle(app, r, new Kayit
            {
                ["ad"] = m.Ad, ["soyad"] = m.Soyad, ["uyruk"] = m.Uyruk,
                ["belge_turu"] = m.BelgeTuru, ["belge_no"] = m.BelgeNo, ["tckn"] = m.Tckn,
                ["dogum_tarihi"] = m.DogumTarihi, ["belge_gecerlilik"] = m.Gecerlilik,
                ["cinsiyet"] = m.Cinsiyet, ["mrz_ile_okundu"] = 1,
                ["rezervasyon_id"] = r.Id, ["checkin"] = checkin.Deger ? 1 : 0,
                ["kvkk_onay"] = kvkk.Deger ? 1 : 0,
            });
        }, "yolcu");
        // Tam okuma tespiti: temizlenmiş satırlar pasaport (2 × 44) ya da kimlik kartı (3 × 30)
        // uzunluğuna ulaşınca form kendiliğinden gönderilir.
        mrz.Kutu.TextChanged += (_, _) =>
        {
            // After one auto-submit, later edits in this form instance are ignored. The reload
            // done by islem builds a new form, which resets the flag.
            if (gonderildi) return;
            // Büyük harfe çevrilir, yalnız MRZ alfabesi bırakılır.
            var satirlar = mrz.Kutu.Text.ToUpperInvariant().Split('\n')
                .Select(x => Regex.Replace(x, @"[^A-Z0-9<]", "")).Where(x => x.Length > 0).ToList();
            // Line lengths are summed after cleaning. A passport gives 2 × 44 = 88 and an identity
            // card gives 3 × 30 = 90, so two lines must total 88, and three or more lines must
            // total 90.
            int toplam = satirlar.Sum(x => x.Length);
            if ((satirlar.Count == 2 && toplam == 88) || (satirlar.Count >= 3 && toplam == 90))
            {
                // The flag is set before dispatching, so further TextChanged events from the same
                // read cannot queue a second submit.
                gonderildi = true;
                // Gönderim, TextChanged bittikten sonra Dispatcher üzerinden yapılır.
                mrz.Dispatcher.BeginInvoke(formuGonder);
            }
        };
        // Açılışta MRZ alanına odaklanılır; okuyucunun ilk karakteri doğru alana düşsün.
        mrz.Loaded += (_, _) => mrz.Kutu.Focus();
        return Ui.Dikey(12, Ui.Form(
                (rez, AlanGenisligi.Geniş), (mrz, AlanGenisligi.Geniş)),
            Ui.Dikey(6, checkin, kvkk, hatali),
            Ui.Yatay(8, Ui.Buton("Okut ve ekle", "ana", "onay", formuGonder)),
            PtArayuz.Not("Pasaport (TD3, 2 × 44) ve TC kimlik kartı arka yüzü (TD1, 3 × 30) desteklenir. " +
                "Belge no, doğum tarihi, geçerlilik ve genel kontrol haneleri doğrulanır; okuma tamamlanınca form kendiliğinden gönderilir."));
    }

    /// <summary>
    /// Manual entry uses the same reservation check, parameter handling and YolcuEkle path as the
    /// MRZ form, with typed fields and mrz_ile_okundu = 0.
    /// </summary>
    private static UIElement ElleForm(Uygulama app, SayfaBaglami b, List<SecimOgesi> rezSecenek, string seciliRez,
        Action<Action, string> islem, Func<long, Kayit> rezBul)
    {
        var rez = Ui.Secim("Rezervasyon", rezSecenek, seciliRez);
        var ad = Ui.Metin("Ad", null, null, true);
        var soyad = Ui.Metin("Soyad", null, null, true);
        var cinsiyet = Ui.Secim("Cinsiyet", [new("e", "Erkek"), new("k", "Kadın")], null, "Seçiniz…");
        var uyruk = Ui.Metin("Uyruk (TUR, GBR…)", null, null, false, null, null, 3);
        var belgeTuru = Ui.Secim("Belge türü", [new("pasaport", "Pasaport"), new("tc_kimlik", "TC kimlik kartı"), new("diger", "Diğer")], "pasaport");
        var belgeNo = Ui.Metin("Belge no / TCKN", null, null, false);
        var dogum = Ui.Tarih("Doğum tarihi");
        var checkin = Ui.OnayKutusu("Check-in", true);
        var kvkk = Ui.OnayKutusu("KVKK onayı");
        var ekle = Ui.Buton("Yolcuyu ekle", "ikincil", "ekle", () => islem(() =>
        {
            var r = rezBul(Cevir.Tam(rez.SeciliDeger)) ?? throw new Hata("Yolcunun ekleneceği rezervasyonu seçin.");
            b.Parametreler["rez"] = r.Id.ToString(Inv);
            // An empty document type becomes "pasaport", an empty gender becomes null, and a
            // missing birth date stays null.
            var veri = new Kayit
            {
                ["ad"] = ad.Deger.Trim(), ["soyad"] = soyad.Deger.Trim(), ["uyruk"] = uyruk.Deger.Trim(),
                ["belge_turu"] = string.IsNullOrEmpty(belgeTuru.SeciliDeger) ? "pasaport" : belgeTuru.SeciliDeger,
                ["belge_no"] = belgeNo.Deger.Trim(),
                ["dogum_tarihi"] = dogum.Deger?.ToString("yyyy-MM-dd", Inv),
                ["cinsiyet"] = string.IsNullOrEmpty(cinsiyet.SeciliDeger) ? null : cinsiyet.SeciliDeger,
                ["mrz_ile_okundu"] = 0,
            };
            // The TCKN is filled only for a TC identity card whose number is exactly 11 digits;
            // otherwise tckn is not set.
            if (veri.Metin("belge_turu") == "tc_kimlik" && Regex.IsMatch(veri.Metin("belge_no"), @"^\d{11}$"))
                veri["tckn"] = veri["belge_no"];
            veri["rezervasyon_id"] = r.Id;
            veri["checkin"] = checkin.Deger ? 1 : 0;
            veri["kvkk_onay"] = kvkk.Deger ? 1 : 0;
            // The check-in and consent flags are added last, after the TCKN rule, just before
            // saving.
            YolcuEkle(app, r, veri);
        }, "yolcu"));
        return Ui.Dikey(12, Ui.Form((rez, AlanGenisligi.Geniş),
            (ad, AlanGenisligi.Standart), (soyad, AlanGenisligi.Standart), (cinsiyet, AlanGenisligi.Standart),
            (uyruk, AlanGenisligi.Standart), (belgeTuru, AlanGenisligi.Standart), (belgeNo, AlanGenisligi.Standart), (dogum, AlanGenisligi.Standart),
            (Ui.Dikey(6, checkin, kvkk), AlanGenisligi.Orta)), Ui.Yatay(8, ekle));
    }

    // ---------------------------------------------------------------- manifesto Excel'i

    private static void ManifestoExcel(Uygulama app, Kayit sefer, Pt.ManifestoVerisi man)
    {
        // Builds the spreadsheet rows in order: a header block with boat and trip details, a blank
        // row, the passenger section, another blank row, then the crew section.
        var tekne = man.Tekne;
        var satirlar = new List<IReadOnlyList<object>>
        {
            new object[] { "YOLCU VE MÜRETTEBAT LİSTESİ" },
            new object[] { "Tekne", tekne?.Metin("ad"), "Bayrak", tekne?.Metin("bayrak"), "Bağlama kütüğü", tekne?.Metin("ruhsat_no") },
            new object[] { "Sefer", sefer.Metin("sefer_no"), "Tarih", Tr.TarihBicim(sefer["tarih"]), "Kalkış", sefer.Metin("kalkis_saati"), "İskele", sefer.Metin("iskele") },
            Array.Empty<object>(),
            new object[] { "YOLCULAR" },
            new object[] { "Sıra", "Soyad", "Ad", "Cinsiyet", "Doğum tarihi", "Uyruk", "Belge türü", "Belge no / TCKN" },
        };
        // The sequence numbers start at 1 in each section, which is why s is reset before the crew
        // rows.
        int s = 0;
        foreach (var y in man.Yolcular)
            satirlar.Add(new object[]
            {
                ++s, y.Metin("soyad"), y.Metin("ad"),
                y.Metin("cinsiyet") == "e" ? "E" : y.Metin("cinsiyet") == "k" ? "K" : "",
                Tr.TarihBicim(y["dogum_tarihi"]), y.Metin("uyruk"),
                app.Goster("yolcu", "belge_turu", y["belge_turu"]),
                // TC kimlik belgesinde TCKN, yoksa belge no yazılır.
                y.Metin("belge_turu") == "tc_kimlik" ? y.MetinVeyaNull("tckn") ?? y.Metin("belge_no") : y.Metin("belge_no"),
            });
        satirlar.Add(Array.Empty<object>());
        satirlar.Add(new object[] { "MÜRETTEBAT" });
        satirlar.Add(new object[] { "Sıra", "Görev", "Ad soyad", "TCKN", "Gemiadamı cüzdan no", "Yeterlik" });
        // Crew rows show the role through app.Goster and the seafarer's book and qualification
        // fields from the crew records.
        s = 0;
        foreach (var e in man.Ekip) satirlar.Add(new object[] { ++s, app.Goster("personel", "gorev", e["gorev"]),
            e.Metin("ad_soyad"), e.Metin("tckn"), e.Metin("gemiadami_cuzdan_no"), e.Metin("yeterlik_derecesi") });
        // Her satır sekiz sütuna tamamlanır.
        DisaAktar.Tablo(app, "manifesto-" + sefer.Metin("sefer_no"),
            "Manifesto", new[] { "Liman Başkanlığı", "", "", "", "", "", "", "" },
            satirlar.Select(x => Enumerable.Range(0, 8)
                .Select(k => k < x.Count ? x[k] : null).ToArray()));
    }

    private static string KanalAdi(Uygulama app, Kayit r)
    {
        // A reservation with no channel id, or a channel whose display name is empty, is shown as
        // "Ofis".
        string ad = r.Tam("satis_kanali_id") != 0 ? app.GorunumAdi("satis_kanali", r.Tam("satis_kanali_id")) : "";
        return ad.Length > 0 ? ad : "Ofis";
    }
}
