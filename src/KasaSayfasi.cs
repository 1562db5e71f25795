// ============================================================================
// Kasa defteri sayfası: seçilen günün kasa özeti, günün hareketleri,
// döviz kurları, DÖVİZ BOZDURMA ve GÜN SONU sayımı.
// Döviz bozdurma: kaynak kasadan çıkış + hedef kasaya giriş, aynı BAĞLI İŞLEM
// numarasıyla iki hareket; kur farkı TCMB kuruna göre TL karşılığı.
// Gün sonu: sistem bakiyesine göre kasa sayımı; sayım farkları işlenir.
// ============================================================================
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace GalvaTro;

public static class KasaSayfasi
{
    /// <summary>
    /// Used wherever text must not depend on the user's locale: the yyyy-MM-dd day key and the
    /// rates written to settings, so a stored rate always uses '.' as its decimal separator.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>
    /// Loads the day's register summary, the saved count and the day's movements, then adds cards
    /// in a fixed order: the day bar, the end-of-day count, the rate and exchange cards (only with
    /// write permission) and the movement list.
    /// </summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // A parseable "gun" parameter is normalized to yyyy-MM-dd; a missing or unparseable one
        // falls back to Tr.Bugun(). The same string builds the time range below, so it must stay
        // in this form.
        var gun = Tr.TarihCoz(Pt.Metin(b.Al("gun"))) is { } g ? g.ToString("yyyy-MM-dd", Inv) : Tr.Bugun();
        var ozet = Pt.KasaOzet(app, gun);
        var sayim = Pt.GunSonuOku(app, gun);
        // Covers the day from 00:00:00 to 23:59:59. Rows are ordered by time, then id, so rows in
        // the same second keep a stable order. At most 300 rows come back. Rapor repeats this
        // exact query, so change both together.
        var hareketler = app.Listele("kasa_hareket", new Kosul
        {
            ["tarih_saat >="] = gun + " 00:00:00",
            ["tarih_saat <="] = gun + " 23:59:59",
        }, "tarih_saat ASC, id ASC", 300);
        // Write permission controls the count inputs, the save button, the rate and exchange
        // cards, and the new-movement button.
        var yaz = app.Kimlik.Izin("kasa_hareket", "yaz");

        var icerik = Ui.Dikey(16, GunCubugu(b, gun));

        // Runs an action through PtArayuz.Dene. The kasa_hareket change is announced only when
        // Dene returns true. The page is redrawn either way, so typed inputs are lost after a
        // failed action too.
        void Isle(Action islem)
        {
            if (PtArayuz.Dene(app, islem))
            {
                KayitIslemleri.Duyur("kasa_hareket", 0);
            }
            b.Yenile();
        }

        // ---- Gün sonu sayımı tablosu (tüm kasalar, tek sayı sütunu + fark) ----

        var sayilan = new Dictionary<string, SayiAlani>();
        var sayimSatirlari = new List<object[]>();
        foreach (var o in ozet)
        {
            // One unlabelled input per register starts empty, and its difference cell starts as a
            // dash.
            var girdi = Ui.Sayi(null, null, decimalDigit: 2);
            girdi.Width = 130;
            var fark = Ui.Yazi("—", muted: true, boyut: 13);
            fark.HorizontalAlignment = HorizontalAlignment.Right;
            // Copied per iteration so each handler compares against its own register's system
            // balance.
            var bakiye = o.Bakiye;
            girdi.Degisti += delegate
            {
                if (girdi.Deger is null) { fark.Text = "—"; fark.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "MutedBrush"); return; }
                // Example: with a system balance of 1250.00, a count of 1260.00 shows "+10.00" in
                // DangerBrush, 1250.00 shows 0 in OkBrush, and 1200.00 shows the negative amount
                // with no "+" added.
                var farkTutari = Pt.Yuvarla(girdi.Deger.Value - bakiye);
                fark.Text = (farkTutari > 0 ? "+" : "") + Tr.SayiBicim(farkTutari);
                fark.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, farkTutari == 0 ? "OkBrush" : "DangerBrush");
            };
            // Keyed by register code; the save button reads counts back from here.
            sayilan[o.Kasa] = girdi;
            // Without write permission the inputs are still created, but the count and difference
            // cells are null and stay blank.
            sayimSatirlari.Add(new object[] { o.Ad, Pt.Para(o.Acilis, o.Doviz), Pt.Para(o.Giris, o.Doviz), Pt.Para(o.Cikis, o.Doviz), Ui.Kalin(Pt.Para(o.Bakiye, o.Doviz)), yaz ? girdi : null, yaz ? fark : null });
        }
        var sayimTablosu = Ui.Tablo(new List<TabloSutunu>
        {
            new("Kasa", false, "1.6*", 150), new("Açılış", true), new("Giriş", true), new("Çıkış", true),
            new("Sistem bakiyesi", true), new("Sayılan", true), new("Fark", true),
        }, sayimSatirlari, bosYazi: "Kayıt bulunamadı.");
        var aciklama = Ui.Metin("Fark açıklaması (fark varsa zorunlu)");

        var sayimIcerik = Ui.Dikey(12);
        // A non-null record means this day was already counted. The banner uses warning style when
        // that record holds any difference.
        if (sayim is not null)
        {
            var farkYok = sayim.Fark.Count == 0;
            sayimIcerik.Children.Add(Ui.Uyari("Bu günün sayımı yapıldı: " + sayim.Zaman + " · " + sayim.Kullanici + (farkYok ? " · fark yok." : " · sayım farkı işlendi."), farkYok ? "basari" : "uyari"));
        }
        sayimIcerik.Children.Add(sayimTablosu);
        if (yaz)
        {
            sayimIcerik.Children.Add(Ui.Form((aciklama, AlanGenisligi.Tam)));
            sayimIcerik.Children.Add(Ui.Yatay(8, Ui.Buton("Gün sonunu kaydet", "ana", "onay", delegate
            {
                Isle(delegate
                {
                    // Only registers with an entered value are sent. An empty input is left out
                    // rather than treated as a count of zero.
                    var sayimlar = sayilan.Where(x => x.Value.Deger is not null).ToDictionary(x => x.Key, x => (object?)x.Value.Deger);
                    // Differences smaller than 0.01 in absolute value are dropped. For example,
                    // 0.004 is treated as no difference when choosing the message.
                    var farklar = Pt.GunSonu(app, gun, sayimlar, aciklama.Deger).Where(x => Math.Abs(x.Value) >= 0.01m).ToList();
                    // Each difference is named by register and formatted in that register's own
                    // currency through Pt.Kasalar and Pt.KasaDoviz.
                    app.Bildir(farklar.Count > 0 ? "uyari" : "basari", farklar.Count > 0 ? "Gün sonu kaydedildi; sayım farkları işlendi: " + string.Join(", ", farklar.Select(x => Pt.Kasalar[x.Key] + " " + Pt.Para(x.Value, Pt.KasaDoviz[x.Key]))) : "Gün sonu sayımı tuttu; fark yok.");
                });
            })));
        }
        // Printing needs no write permission. It exports Rapor for the same day, so the PDF
        // reflects the stored data, not the unsaved inputs.
        icerik.Children.Add(Ui.Kart(sayimIcerik, "Gün sonu sayımı · " + Tr.TarihUzun(gun), Ui.Buton("Yazdır", "hayalet", "yazdir", delegate { DisaAktar.Pdf(app, Rapor(app, gun), "Gün sonu kasa raporu - " + gun); })));

        // ---- Döviz kurları ve döviz bozdurma (yazma yetkisi gerekir) ----

        if (yaz)
        {
            var kurlar = new Dictionary<string, SayiAlani>();
            // The lowercase code is both the key for Pt.Kur and the suffix of the "sektor_kur_"
            // setting written on save.
            foreach (var (dvKodu, dvAd) in new[] { ("eur", "EUR"), ("usd", "USD"), ("gbp", "GBP") })
            {
                var alan = Ui.Sayi(dvAd + " (TL)", Pt.Kur(app, dvKodu), decimalDigit: 4);
                alan.SabitBasamak = false;
                kurlar[dvKodu] = alan;
            }
            // Read once at draw time. After saving, Isle redraws the page, so the note picks up
            // the new value.
            var kurTarihi = app.SektorAyarMetin("kur_tarihi", "");
            var kurKarti = Ui.Dikey(12,
                Ui.Form((kurlar["eur"], AlanGenisligi.UcteBir), (kurlar["usd"], AlanGenisligi.UcteBir), (kurlar["gbp"], AlanGenisligi.UcteBir)),
                Ui.Yatay(8,
                    Ui.Buton("Kurları kaydet", "ikincil", "kaydet", delegate
                    {
                        Isle(delegate
                        {
                            foreach (var (dvKodu, kurAlani) in kurlar)
                            {
                                // Only positive values are written. An empty field, zero or a
                                // negative value leaves that stored rate unchanged. The date below
                                // is still stamped with today even if no rate was written.
                                if (kurAlani.Deger > 0) app.AyarYaz("sektor_kur_" + dvKodu, kurAlani.Deger.Value.ToString(Inv));
                            }
                            app.AyarYaz("sektor_kur_tarihi", Tr.Bugun());
                            app.Bildir("basari", "Kurlar kaydedildi; yeni hareketler bu kurla TL karşılığına çevrilir.");
                        });
                    }),
                    Ui.Buton("TCMB'den çek", "hayalet", "yenile", delegate
                    {
                        Isle(delegate
                        {
                            // Returns code/rate pairs. The message upper-cases each code and shows
                            // each rate with four digits.
                            var cekilen = Pt.TcmbCek(app);
                            app.Bildir("basari", "TCMB döviz alış kurları güncellendi: " + string.Join(" · ", cekilen.Select(x => x.Key.ToUpperInvariant() + " " + Tr.SayiKisa(x.Value, 4))));
                        });
                    })),
                PtArayuz.Not($"Kur tarihi: {(kurTarihi.Length > 0 ? Tr.TarihBicim(kurTarihi) : "—")}. TCMB döviz alış kuru kullanılır; internet yoksa elle girin."));

            // Both pickers share one list. Their defaults are nakit_eur as the source and
            // nakit_try as the target.
            var kasaSecenekleri = Pt.KasaListesi.Select(k => new SecimOgesi(k.Kod, k.Ad)).ToList();
            var kaynak = Ui.Secim("Bozdurulan kasa", kasaSecenekleri, "nakit_eur");
            var hedef = Ui.Secim("Giren kasa", kasaSecenekleri, "nakit_try");
            var tutar = Ui.Sayi("Tutar (kaynak dövizinde)", null, decimalDigit: 2, min: 0m);
            // The default is the stored EUR rate, matching the nakit_eur default source. It does
            // not follow later changes of the source picker.
            var uygulanan = Ui.Sayi("Uygulanan kur (1 kaynak = ? hedef)", Pt.Kur(app, "eur"), decimalDigit: 4);
            uygulanan.SabitBasamak = false;
            var not = Ui.Metin("Not", yer: "Döviz bürosu / banka");
            var bozdurCubugu = Ui.Dikey(12,
                Ui.Form((kaynak, AlanGenisligi.Yarim), (hedef, AlanGenisligi.Yarim), (tutar, AlanGenisligi.UcteBir), (uygulanan, AlanGenisligi.UcteBir), (not, AlanGenisligi.UcteBir)),
                Ui.Yatay(8, Ui.Buton("Bozdurmayı kaydet", "ikincil", "yenile", delegate
                {
                    Isle(delegate
                    {
                        // A missing selection is passed as an empty string and a missing amount or
                        // rate as 0. Pt.Bozdur receives these values as they are, with no check on
                        // this page.
                        var sonuc = Pt.Bozdur(app, kaynak.SeciliDeger ?? "", hedef.SeciliDeger ?? "", tutar.Deger ?? 0, uygulanan.Deger ?? 0, not.Deger.Trim());
                        // Reports the linked number, the amount credited in the target register's
                        // currency, and the exchange difference in TL returned by Pt.Bozdur.
                        app.Bildir("basari", "Bozdurma kaydedildi (" + sonuc.No + "): " + Pt.Kasalar[hedef.SeciliDeger ?? ""] + " kasasına " + Pt.Para(sonuc.HedefTutar, Pt.KasaDoviz[hedef.SeciliDeger ?? ""]) + " girdi. TCMB kuruna göre kur farkı: " + Tr.ParaBicim(sonuc.KurFarkiTl, "₺") + ".");
                    });
                })),
                PtArayuz.Not("İki hareket oluşur: kaynak kasadan çıkış ve hedef kasaya giriş, aynı bağlı işlem numarasıyla. Kur farkı TCMB kuruna göre hesaplanır."));
            // Places the rate card and the exchange card side by side in a two-column grid.
            icerik.Children.Add(Ui.Izgara(new UIElement[] { Ui.Kart(kurKarti, "Döviz kurları"), Ui.Kart(bozdurCubugu, "Döviz bozdurma") }, 2, 16, 380));
        }

        // The table is built only when rows exist. A row click indexes back into hareketler, which
        // works because the rows are built in the same order.
        UIElement hareketTablosu = hareketler.Count > 0
            ? Ui.Tablo(new List<TabloSutunu>
            {
                new("Saat"), new("No"), new("Kasa", false, "1.2*"), new("Tür"), new("Açıklama", false, "2.5*"),
                new("Giriş", true), new("Çıkış", true), new("TL karşılığı", true),
            }, hareketler.Select(x => new object[]
            {
                Tr.AltMetin(x.Metin("tarih_saat"), 11, 5), x.Metin("islem_no"),
                Pt.Kasalar.TryGetValue(x.Metin("kasa"), out var k) ? k : x.Metin("kasa"),
                Ui.SecimRozeti(app, "kasa_hareket", "tur", x["tur"]),
                Tr.Kisalt(x.Metin("aciklama"), 60),
                x.Ondalik("giris") != 0 ? Pt.Para(x["giris"], x.Metin("doviz")) : "",
                x.Ondalik("cikis") != 0 ? Pt.Para(x["cikis"], x.Metin("doviz")) : "",
                Tr.ParaBicim(x["tl_karsiligi"], "₺"),
            }).ToList(), siraSec: i => Gezgin.Ac("kasa_hareket", hareketler[i].Id))
            : Ui.Bos("Bu gün kasa hareketi yok.", "cuzdan");
        // The page is refreshed only when the new-record dialog returns a record.
        icerik.Children.Add(Ui.Kart(hareketTablosu, "Günün hareketleri", yaz ? Ui.Buton("Tahsilat / ödeme", "ikincil", "ekle", delegate { if (Gezgin.YeniKayit("kasa_hareket") is not null) b.Yenile(); }) : null));

        return new SayfaIcerigi(icerik) { AltBaslik = Tr.TarihUzun(gun) };
    }

    /// <summary>
    /// Builds the day navigation. Git clears every page parameter before setting "gun", so any
    /// other parameter is dropped when the day changes.
    /// </summary>
    private static UIElement GunCubugu(SayfaBaglami b, string gun)
    {
        var onceki = Tr.TarihEkle(gun, -1, "day");
        var sonraki = Tr.TarihEkle(gun, 1, "day");
        void Git(string t)
        {
            b.Parametreler.Clear();
            b.Parametreler["gun"] = t;
            b.Yenile();
        }
        // If the picker is cleared, Show goes to today.
        var secim = Ui.Tarih(null, Tr.TarihCoz(gun));
        secim.Width = 170;
        var satir = Ui.Yatay(8,
            Ui.Buton("‹ " + Tr.TarihBicim(onceki), "hayalet", null, () => Git(onceki)),
            secim,
            Ui.Buton("Göster", "ikincil", "takvim", () => Git(secim.Deger?.ToString("yyyy-MM-dd", Inv) ?? Tr.Bugun())),
            Ui.Buton(Tr.TarihBicim(sonraki) + " ›", "hayalet", null, () => Git(sonraki)));
        // The Today button is hidden while today is already being shown.
        if (gun != Tr.Bugun())
        {
            satir.Children.Add(Ui.Buton("Bugün", "hayalet", null, () => Git(Tr.Bugun())));
        }
        return Ui.Kart(satir);
    }

    // === GÜN SONU PDF'İ (tarih çağırandan gelir) ===

    public static BelgeYazici Rapor(Uygulama app, string gun)
    {
        // Gathers the same data as Ciz, independent of write permission, so the printed summary
        // matches the on-screen one for that day.
        var ozet = Pt.KasaOzet(app, gun);
        var sayim = Pt.GunSonuOku(app, gun);
        var hareketler = app.Listele("kasa_hareket", new Kosul
        {
            ["tarih_saat >="] = gun + " 00:00:00",
            ["tarih_saat <="] = gun + " 23:59:59",
        }, "tarih_saat ASC, id ASC", 300);
        var y = BelgeServisi.Yazici(app, "Gün sonu kasa raporu", Tr.TarihUzun(gun), null, Tr.TarihCoz(gun));

        y.Bolum("Kasa özeti (" + Tr.TarihBicim(gun) + ")");
        // The closing balance is wrapped in "**" markers for emphasis. Indices 1–4 are the amount
        // columns.
        y.Tablo(new[] { "Kasa", "Açılış", "Giriş", "Çıkış", "Kapanış" },
            ozet.Select(o => new[] { o.Ad, Pt.Para(o.Acilis, o.Doviz), Pt.Para(o.Giris, o.Doviz), Pt.Para(o.Cikis, o.Doviz), "**" + Pt.Para(o.Bakiye, o.Doviz) + "**" }).ToList(),
            new[] { 1, 2, 3, 4 });

        y.Bolum("Hareketler");
        if (hareketler.Count == 0)
        {
            y.Not("Bu gün kasa hareketi yok.");
        }
        else
        {
            // Only the free-text description goes through BelgeBicim.Kacis. Unlike the screen
            // table, there is no TL column, and 5 and 6 are the entry and exit columns.
            y.Tablo(new[] { "Saat", "No", "Kasa", "Tür", "Açıklama", "Giriş", "Çıkış" },
                hareketler.Select(x => new[]
                {
                    Tr.AltMetin(x.Metin("tarih_saat"), 11, 5), x.Metin("islem_no"),
                    Pt.Kasalar.TryGetValue(x.Metin("kasa"), out var k) ? k : x.Metin("kasa"),
                    app.Goster("kasa_hareket", "tur", x["tur"]), BelgeBicim.Kacis(x.Metin("aciklama")),
                    x.Ondalik("giris") != 0 ? Pt.Para(x["giris"], x.Metin("doviz")) : "",
                    x.Ondalik("cikis") != 0 ? Pt.Para(x["cikis"], x.Metin("doviz")) : "",
                }).ToList(), new[] { 5, 6 });
        }
        if (sayim is not null)
        {
            // Adds the count status only when a count exists. There are no per-register count
            // figures here.
            y.Not("Gün sonu sayımı: " + sayim.Zaman + " · " + sayim.Kullanici + (sayim.Fark.Count == 0 ? " · fark yok" : " · sayım farkı işlendi"));
        }
        // Signature lines close the report after all content.
        y.Imzalar("Teslim eden (kasa)", "Teslim alan / kontrol");
        return y;
    }
}
