/*
 * Previews and applies a weather cancellation for one trip, then shows its outcome. Ciz resolves
 * the trip and chooses one of several screens: the selection list from SeferSecimi, a warning for
 * finished trips, the result screen from Sonuc once the status reads iptal_hava, or a preview with
 * the apply form. The selection buttons and the apply button both refresh the page context, so
 * control always comes back through Ciz with the trip parameter set. Refund amounts are kept as
 * one running total per currency by Ekle and turned into text by IadeMetni.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CY.Arayuz;
using CY.Veri;

namespace GalvaTro;

/// <summary>
/// Hava iptali — bir sefer hava muhalefeti nedeniyle iptal edilir; aktif rezervasyonlar seçilen
/// sefere ertelenir ya da iptal edilir (Pt.HavaIptali). Erteleme seçilirse hedef seferde kapasite ve
/// kanal kontenjanı yeniden denetlenir, yetmeyenler iptal edilir; iptalde komisyon sıfırlanır, iade
/// tutarı tahsil edilen tutardır.
///
/// Sonuç ekranında etkilenen yolcular, iade toplamı ve kanal özetleri WhatsApp mesajlarıyla listelenir.
/// </summary>
public static class HavaIptaliSayfasi
{
    /// <summary>
    /// Invariant culture keeps counts and ids free of locale formatting, so the id string stored in
    /// each target option can be parsed back with Cevir.Tam.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // The "sefer" parameter wins only when it is numeric; otherwise the page context id is
        // used if the context entity is a trip. For example, a parameter "x1" with context sefer
        // 42 gives 42, and no parameter with a different entity gives 0.
        var secim = Pt.Metin(b.Al("sefer", null));
        var seferId = Cevir.SayisalMi(secim) ? Cevir.Tam(secim) : 0L;
        if (seferId == 0 && b.Varlik == "sefer") seferId = b.Id ?? 0;
        var sefer = seferId != 0 ? app.Bul("sefer", seferId) : null;
        // An id of 0 or an id that matches no record leads to the selection screen rather than an
        // error.
        if (sefer == null) return SeferSecimi(app, b);
        var seferAd = Pt.SeferAdi(app, sefer);
        // This check comes before the finished-status check, so a trip already cancelled for
        // weather always shows its result screen instead of the warning.
        if (sefer.Metin("durum") == "iptal_hava") return Sonuc(app, sefer, seferAd);
        if (sefer.Metin("durum") is "tamamlandi" or "iptal_diger")
        {
            // The id is copied into a local so the button lambda does not hold the whole record.
            var sid = sefer.Id;
            return Ui.Kart(Ui.Bos("Bu sefer tamamlanmış ya da iptal edilmiş; hava iptali yapılamaz.", "uyari",
                Ui.Buton("Sefere dön", "ikincil", "geri", () => Gezgin.Ac("sefer", sid))));
        }

        // Only reservations in an active state on this trip are counted, shown and passed to the
        // preview totals.
        var rezler = app.Listele("rezervasyon", new Kosul { ["sefer_id"] = sefer.Id, ["durum"] = Pt.Aktif });
        var iade = new List<(string doviz, decimal tutar)>();
        // Only positive collected amounts are summed, per currency. For example, TRY 500, TRY 300
        // and EUR 40 give two entries, TRY 800 and EUR 40.
        foreach (var r in rezler.Where(r => r.Ondalik("tahsil_edilen") > 0))
            Ekle(iade, r.Metin("doviz"), r.Ondalik("tahsil_edilen"));

        // Olası hedefler: bugünden itibaren, kapalı olmayan seferler (bu sefer hariç)
        var hedefler = new List<SecimOgesi>();
        // Candidate targets are trips from today on, excluding this trip and any closed status,
        // sorted by date and departure time and capped at 60.
        foreach (var aday in app.Listele("sefer", new Kosul
        {
            ["tarih >="] = Tr.Bugun(), ["id !="] = sefer.Id, ["durum not in"] = Pt.SeferKapali
        }, orderBy: "tarih ASC, kalkis_saati ASC", limit: 60))
        {
            var d = Pt.SeferDurum(app, aday, null);
            // The option value is the trip id as an invariant string, and the label adds the pool
            // figure from SeferDurum.
            hedefler.Add(new SecimOgesi(aday.Id.ToString(Inv),
                Pt.SeferAdi(app, aday) + $" (havuz {d.Havuz})"));
        }

        var icerik = Ui.Dikey(16,
            Ui.Izgara(
                Ui.Istatistik("Aktif rezervasyon", rezler.Count.ToString(Inv), "fis", "mavi"),
                Ui.Istatistik("Yolcu", rezler.Sum(r => r.Tam("pax")).ToString(Inv), "kullanicilar", "turuncu"),
                Ui.Istatistik("İade edilecek (tahsil edilen)", IadeMetni(iade), "cuzdan", "kirmizi")));

        // With no active reservations an empty-state card is shown instead of the table, and the
        // apply form below still works.
        icerik.Children.Add(Ui.Kart(rezler.Count == 0
            ? Ui.Bos("Seferde aktif rezervasyon yok; yalnızca sefer iptal edilir.", "fis")
            : Ui.Tablo(new[]
            {
                new TabloSutunu("Rezervasyon", false), new TabloSutunu("Lider yolcu", false, "2*"),
                new TabloSutunu("Pax", true), new TabloSutunu("Kanal", false, "1.5*"),
                new TabloSutunu("Durum", false), new TabloSutunu("Brüt", true),
                new TabloSutunu("Tahsil edilen", true), new TabloSutunu("Komisyon", true)
            },
                rezler.Select(r => new object[]
                {
                    r.Metin("rez_no"), r.Metin("lider_yolcu"), r.Tam("pax"),
                    KanalAdi(app, r), Ui.SecimRozeti(app, "rezervasyon", "durum", r["durum"]),
                    Pt.Para(r["brut_tutar"], r.Metin("doviz")), Pt.Para(r["tahsil_edilen"], r.Metin("doviz")),
                    Pt.Para(r["komisyon_tutari"], r.Metin("doviz"))
                }).ToList(),
                siraSec: i => Gezgin.Ac("rezervasyon", rezler[i].Id)),
            "Etkilenecek rezervasyonlar"));

        // Yalnız sefer yazma izni olan operasyon rolü uygular
        if (app.Kimlik.Izin("sefer", "yaz")
            && app.Kimlik.RolIzinli("operasyon"))
        {
            // Leaving this empty means no postponement: every reservation is cancelled and
            // refunded.
            var hedef = Ui.Secim("Ertelenecek sefer", hedefler, emptyText: "Erteleme yok — tümünü iptal et ve iade et");
            var onay = new System.Windows.Controls.CheckBox
            {
                Content = new System.Windows.Controls.TextBlock
                {
                    Text = "Sefer hava muhalefeti nedeniyle iptal edilecek; rezervasyonlar ertelenecek ya da iptal edilecek. Onaylıyorum.",
                    TextWrapping = TextWrapping.Wrap
                },
                Margin = new Thickness(0, 4, 0, 4)
            };
            var sid = sefer.Id;
            var uygula = Ui.Buton("Hava iptalini uygula", "tehlike", "uyari", () =>
            {
                // Dene wraps the action, and the announcements below run only when it returns
                // true.
                if (PtArayuz.Dene(app, () =>
                {
                    // The confirmation check sits inside Dene, so a missing tick surfaces as a
                    // Hata message and not as an unhandled exception.
                    if (onay.IsChecked != true)
                        throw new Hata("İptal için onay kutusunu işaretleyin.");

                    // A selected value of 0 (no selection) becomes null, which tells HavaIptali to
                    // cancel rather than postpone.
                    var hedefId = Cevir.Tam(hedef.SeciliDeger);
                    // HavaIptali returns how many reservations it postponed and how many it
                    // cancelled, and the success message reports both counts.
                    var (ertelenen, iptal) = Pt.HavaIptali(app, sid, hedefId == 0 ? null : hedefId);
                    app.Bildir("basari", $"Sefer hava muhalefeti nedeniyle iptal edildi: "
                        + $"{ertelenen} rezervasyon ertelendi, {iptal} rezervasyon iptal edildi. "
                        + "Aşağıdan yolculara ve kanallara mesaj gönderin.");
                }))
                {
                    KayitIslemleri.Duyur("sefer", sid);
                    // The reservation announcement uses id 0, not a specific record.
                    KayitIslemleri.Duyur("rezervasyon", 0);
                }
                // The refresh runs even when Dene fails, so the page is redrawn either way.
                b.Yenile();
            });
            icerik.Children.Add(Ui.Kart(Ui.Dikey(12,
                Ui.Form((hedef, AlanGenisligi.Yari), (onay, AlanGenisligi.Yari)),
                Ui.Yatay(8, uygula),
                PtArayuz.Not("Erteleme seçilirse her rezervasyon için hedef seferde kapasite ve kanal kontenjanı "
                    + "yeniden denetlenir; koltuğu yetmeyenler iptal edilir. İptal edilen rezervasyonlarda komisyon "
                    + "sıfırlanır, iade tutarı tahsil edilen tutardır (kanalın tahsil ettiği tutar kanal bakiyesinden düşer).")),
                "Hava iptali"));
        }

        return new SayfaIcerigi(icerik) { AltBaslik = seferAd };
    }

    /// <summary>
    /// Lists trips dated from today through seven days ahead whose status is not in SeferBitmis,
    /// which is a different exclusion set from the SeferKapali set used for targets.
    /// </summary>
    private static UIElement SeferSecimi(Uygulama app, SayfaBaglami b)
    {
        var bugun = Tr.Bugun();
        var yaklasan = app.Listele("sefer", new Kosul
        {
            ["tarih >="] = bugun, ["tarih <="] = Tr.TarihEkle(bugun, 7),
            ["durum not in"] = Pt.SeferBitmis
        }, orderBy: "tarih ASC, kalkis_saati ASC");

        UIElement secenekler = yaklasan.Count == 0
            ? Ui.Bos("Önümüzdeki 7 günde iptal edilebilecek sefer yok.", "gemi")
            : Ui.Tablo(new[]
            {
                new TabloSutunu("Kalkış"), new TabloSutunu("Tur", false, "2*"),
                new TabloSutunu("Tekne", false, "1.3*"), new TabloSutunu("Satılan", true),
                new TabloSutunu("Durum", false), new TabloSutunu("")
            },
                yaklasan.Select(s =>
                {
                    // Each row captures its own id, so every button refers to its own trip.
                    var sid = s.Id;
                    return new object[]
                    {
                        Tr.TarihBicim(s["tarih"]) + " " + s.Metin("kalkis_saati"),
                        app.GorunumAdi("urun", s.Tam("urun_id")), app.GorunumAdi("tekne", s.Tam("tekne_id")),
                        s.Tam("satilan_pax"), Ui.SecimRozeti(app, "sefer", "durum", s["durum"]),
                        Ui.Buton("Seç", "tehlike", "uyari", () => b.Parametre("sefer", sid).Yenile())
                    };
                }).ToList());

        var icerik = Ui.Dikey(16, Ui.Kart(secenekler, "İptal edilecek seferi seçin"));

        // Son 14 günde hava nedeniyle iptal edilen seferlerin sonuçlarına hızlı erişim
        var sonIptal = app.Listele("sefer", new Kosul
        {
            ["durum"] = "iptal_hava",
            ["tarih >="] = Tr.TarihEkle(bugun, -14)
        }, orderBy: "tarih DESC", limit: 10);
        // The recent-cancellations card covers the last 14 days, up to 10 trips, and appears only
        // when at least one exists.
        if (sonIptal.Count > 0)
            icerik.Children.Add(Ui.Kart(Ui.Tablo(new[]
            {
                new TabloSutunu("Kalkış"), new TabloSutunu("Tur", false, "2*"),
                new TabloSutunu("Tekne", false, "1.3*"), new TabloSutunu("")
            },
                sonIptal.Select(s =>
                {
                    var sid = s.Id;
                    return new object[]
                    {
                        Tr.TarihBicim(s["tarih"]) + " " + s.Metin("kalkis_saati"),
                        app.GorunumAdi("urun", s.Tam("urun_id")), app.GorunumAdi("tekne", s.Tam("tekne_id")),
                        Ui.Buton("Mesajlar ve iadeler", "ikincil", "mesaj", () => b.Parametre("sefer", sid).Yenile())
                    };
                }).ToList()), "Son hava iptalleri (14 gün)"));

        return icerik;
    }

    /// <summary>
    /// Builds the result from the reservations still attached to this trip with status iptal_hava,
    /// plus those whose previous-trip field points here.
    /// </summary>
    private static SayfaIcerigi Sonuc(Uygulama app, Kayit sefer, string baslik)
    {
        var iptaller = app.Listele("rezervasyon", new Kosul { ["sefer_id"] = sefer.Id, ["durum"] = "iptal_hava" });
        // Ertelenen rezervasyonlar artık yeni seferdedir; onceki_sefer_id ile bulunurlar
        var etkilenen = iptaller.Concat(app.Listele("rezervasyon", new Kosul { ["onceki_sefer_id"] = sefer.Id })).ToList();
        var iade = new List<(string, decimal)>();
        var kanalGruplari = new List<(long, List<Kayit>)>();
        var tablo = new List<object[]>();
        foreach (var r in etkilenen)
        {
            // A reservation whose current trip differs from this one counts as postponed.
            // Postponed rows never add to the refund total and show a dash in the refund column.
            var ertelendi = r.Tam("sefer_id") != sefer.Id;
            if (!ertelendi && r.Ondalik("iade_tutari") > 0)
                Ekle(iade, r.Metin("doviz"), r.Ondalik("iade_tutari"));

            // Reservations with no channel id (0) are left out of every channel group, so they
            // appear only in the passenger table.
            var kid = r.Tam("satis_kanali_id");
            if (kid > 0)
            {
                var grup = kanalGruplari.FirstOrDefault(x => x.Item1 == kid);
                // FirstOrDefault on a tuple list returns a default tuple whose list is null when
                // no group matches, and that null is the signal to start a new group.
                if (grup.Item2 == null) kanalGruplari.Add((kid, new List<Kayit> { r }));
                else grup.Item2.Add(r);
            }

            // A null link from Pt.Wa is shown as the "telefon yok" text instead of a WhatsApp
            // button.
            var yolcuMesaji = Pt.Wa(r.Metin("telefon"), Pt.IptalMesaji(app, r, sefer));
            tablo.Add(new object[]
            {
                r.Metin("rez_no"), r.Metin("lider_yolcu"), r.Tam("pax"), KanalAdi(app, r),
                ertelendi ? Ui.Rozet("Ertelendi → " + Pt.SeferAdi(app, app.Bul("sefer", r.Tam("sefer_id"))), "mavi", true)
                    : Ui.Rozet("İptal", "kirmizi", true),
                ertelendi ? "—" : Pt.Para(r["iade_tutari"], r.Metin("doviz")),
                yolcuMesaji == null ? Ui.Yazi("telefon yok", true) : PtArayuz.WhatsApp("WhatsApp", yolcuMesaji)
            });
        }

        var icerik = Ui.Dikey(16,
            Ui.Izgara(
                Ui.Istatistik("Etkilenen rezervasyon", etkilenen.Count.ToString(Inv), "fis", "kirmizi"),
                Ui.Istatistik("Ertelenen", etkilenen.Count(r => r.Tam("sefer_id") != sefer.Id).ToString(Inv),
                    "takvim", "mavi"),
                Ui.Istatistik("İade edilecek", IadeMetni(iade), "cuzdan", "turuncu",
                    "Muhasebe \"İade\" hareketiyle öder")));

        icerik.Children.Add(Ui.Kart(tablo.Count == 0
            ? Ui.Bos("Bu seferde etkilenen rezervasyon yok.", "fis")
            : Ui.Tablo(new[]
            {
                new TabloSutunu("Rezervasyon"), new TabloSutunu("Lider yolcu", false, "1.5*"),
                new TabloSutunu("Pax", true), new TabloSutunu("Kanal", false, "1.2*"),
                new TabloSutunu("Sonuç", false, "2*"), new TabloSutunu("İade", true),
                new TabloSutunu("Yolcuya mesaj")
            }, tablo, siraSec: i => Gezgin.Ac("rezervasyon", etkilenen[i].Id)), "Yolcular"));

        var kanalTablo = new List<object[]>();
        foreach (var (kid, kanalRezleri) in kanalGruplari)
        {
            // A channel id that no longer resolves to a record is skipped, so the channel table
            // can have fewer rows than there are groups.
            var kanal = app.Bul("satis_kanali", kid);
            if (kanal == null) continue;
            var mesaj = Pt.Wa(kanal.Metin("telefon"), Pt.KanalIptalMesaji(app, kanal, sefer, kanalRezleri));
            kanalTablo.Add(new object[]
            {
                kanal.Metin("unvan"), app.Goster("satis_kanali", "tur", kanal["tur"]), kanalRezleri.Count,
                kanalRezleri.Sum(r => r.Tam("pax")),
                mesaj == null ? Ui.Yazi("telefon yok", true) : PtArayuz.WhatsApp("WhatsApp", mesaj)
            });
        }
        // The channel card appears only when at least one channel produced a row.
        if (kanalTablo.Count > 0)
            icerik.Children.Add(Ui.Kart(Ui.Tablo(new[]
            {
                new TabloSutunu("Kanal", false, "2*"), new TabloSutunu("Tür"),
                new TabloSutunu("Rezervasyon", true), new TabloSutunu("Pax", true),
                new TabloSutunu("Kanala mesaj")
            }, kanalTablo), "Otel ve acentelere bildirim"));

        return new SayfaIcerigi(icerik, "Hava iptali sonucu") { AltBaslik = baslik };
    }

    private static string KanalAdi(Uygulama app, Kayit r)
        => (r.Tam("satis_kanali_id") != 0 ? app.GorunumAdi("satis_kanali", r.Tam("satis_kanali_id")) : "") is { Length: > 0 } a ? a : "Ofis";

    private static void Ekle(List<(string, decimal)> liste, string doviz, decimal tutar)
    {
        // Adds to the matching currency entry or appends a new one, so the order of entries
        // follows the order each currency is first seen.
        var i = liste.FindIndex(x => x.Item1 == doviz);
        if (i < 0) liste.Add((doviz, tutar)); else liste[i] = (doviz, liste[i].Item2 + tutar);
    }

    private static string IadeMetni(List<(string doviz, decimal tutar)> iade)
        => iade.Count == 0 ? "—" : string.Join(" + ", iade.Select(x => Pt.Para(x.tutar, x.doviz)));
}
