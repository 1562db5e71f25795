/*
 * Renders four printable documents into a BelgeYazici: a customer voucher for one booking, a
 * passenger and crew manifest for a trip, a hotel pick-up list for a trip, and a yacht charter
 * contract. Each public method reads fields from a Kayit record, looks up related records and
 * display names through Uygulama, builds label/value lists and table rows, and then writes boxes,
 * tables, notes and signature lines in a fixed order. Free text goes through K before "**" bold
 * markers are wrapped around it, so the markers stay intact while the stored text is escaped. The
 * voucher and contract pick Turkish or English labels per record, while the manifest and pick-up
 * list are Turkish only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CY.Belge;
using CY.Veri;

namespace GalvaTro
{
    public static class PtBelgeler
    {
        /// <summary>
        /// Used for row numbers so the digits do not depend on the current culture.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Escapes text for the document format, turning null into an empty string first so callers
        /// can pass missing fields directly.
        /// </summary>
        private static string K(string s)
        {
            return BelgeBicim.Kacis(s ?? string.Empty);
        }

        /// <summary>
        /// Writes a voucher for booking r: a booking box and a trip box side by side, then pick-up
        /// and payment boxes side by side, then a fixed notice and two signature lines.
        /// </summary>
        public static void Voucher(BelgeYazici b, Kayit r, Uygulama app)
        {
            // Language comes from the booking's "dil" field and defaults to Turkish; any value
            // other than "en" gives Turkish.
            var en = ((r.MetinVeyaNull("dil") ?? "tr") == "en");
            string Dil(string tr, string eng)
            {
                return en ? eng : tr;
            }
            // If the trip is not found, the boat and product lookups are skipped and stay null,
            // and the trip box falls back to empty values.
            var sefer = app.Bul("sefer", r.Tam("sefer_id"));
            var tekneKayit = sefer != null ? app.Bul("tekne", sefer.Tam("tekne_id")) : null;
            var urun = sefer != null ? app.Bul("urun", sefer.Tam("urun_id")) : null;
            // In English the product's "ad_en" is used, falling back to the Turkish "ad" when it
            // is null.
            var urunAd = urun != null ? (en ? (urun.MetinVeyaNull("ad_en") ?? urun.Metin("ad")) : urun.Metin("ad")) : string.Empty;
            // Maps stored status codes to Turkish and English labels.
            var durumlar = new Dictionary<string, (string, string)> {
                { "kesin", ("Kesin", "Confirmed") },
                { "opsiyon", ("Opsiyon", "On option") },
                { "check_in", ("Check-in yapıldı", "Checked in") },
                { "no_show", ("No-show", "No-show") },
                { "iptal", ("İptal", "Cancelled") },
                { "iptal_hava", ("Hava iptali", "Cancelled (weather)") }
            };
            // A status code missing from the table is shown as stored, untranslated.
            var durum = durumlar.TryGetValue(r.Metin("durum"), out var durumAd) ? (en ? durumAd.Item2 : durumAd.Item1) : r.Metin("durum");
            // A channel id of 0 means no selling channel; the empty name makes the "Sold by" row
            // be left out below.
            var satisKanaliAd = r.Tam("satis_kanali_id") != 0L ? app.GorunumAdi("satis_kanali", r.Tam("satis_kanali_id")) : string.Empty;
            // When the channel collected the money, the due-on-board row shows a note instead of
            // an amount; otherwise it shows "teknede_tahsil" in the booking currency.
            var odenecek = r.Metin("tahsil_eden") == "kanal" ? Dil("Ödeme satış kanalına yapılmıştır", "Paid to the selling agent") : Pt.Para(r["teknede_tahsil"], r.Metin("doviz"));
            // Adults are always shown, children and infants only when above zero; for example 2
            // adults, 1 child and 0 infants gives "2 adult + 1 child" in English.
            var kisi = r.Tam("yetiskin") + " " + Dil("yetişkin", "adult") + (r.Tam("cocuk") > 0 ? (" + " + r.Tam("cocuk") + " " + Dil("çocuk", "child")) : string.Empty) + (r.Tam("bebek") > 0 ? (" + " + r.Tam("bebek") + " " + Dil("bebek", "infant")) : string.Empty);
            // The voucher number is the only bold row in the booking box.
            List<(string, string)> rez = new List<(string, string)>() {
                (Dil("Voucher no", "Voucher no"), "**" + K(r.Metin("rez_no")) + "**")
            };
            // The agent reference and phone rows appear only when their fields are not empty.
            if (!Cevir.Bos(r["kanal_voucher_no"]))
            {
                rez.Add((Dil("Kanal voucher", "Agent ref."), K(r.Metin("kanal_voucher_no"))));
            }
            rez.Add((Dil("Lider yolcu", "Lead guest"), K(r.Metin("lider_yolcu"))));
            if (!Cevir.Bos(r["telefon"]))
            {
                rez.Add((Dil("Telefon", "Phone"), Tr.TelefonBicim(r.Metin("telefon"))));
            }
            rez.Add((Dil("Kişi", "Guests"), kisi));
            rez.Add((Dil("Durum", "Status"), durum));
            if (satisKanaliAd.Length > 0)
            {
                rez.Add((Dil("Satış kanalı", "Sold by"), K(satisKanaliAd)));
            }
            // Null-conditional reads let every row render as empty when the trip is missing; the
            // return time is appended as " – 17:00" only when it is set, so "09:30" alone means no
            // return time.
            var tur = new List<(string, string)>() {
                (Dil("Tur", "Trip"), "**" + K(urunAd) + "**"),
                (Dil("Tarih", "Date"), "**" + Tr.TarihBicim(sefer?["tarih"]) + "**"),
                (Dil("Kalkış / dönüş", "Departure / return"), (sefer?.Metin("kalkis_saati") ?? string.Empty) + (((sefer?.Metin("donus_saati") ?? string.Empty).Length > 0) ? " – " + (sefer?.Metin("donus_saati") ?? string.Empty) : string.Empty)),
                (Dil("Tekne", "Boat"), K(tekneKayit?.Metin("ad"))),
                (Dil("İskele", "Pier"), K(sefer?.Metin("iskele")))
            };
            // The lunch row needs both a found product and its "yemek_dahil" flag.
            if (urun != null && urun.Bool("yemek_dahil"))
            {
                tur.Add((Dil("Dahil", "Included"), Dil("Öğle yemeği", "Lunch")));
            }
            // The left delegate fills the left column and the right delegate the right one.
            b.IkiSutun(delegate (BelgeIcerigi sol) {
                sol.Kutu(Dil("Rezervasyon", "Booking"), delegate (BelgeIcerigi k) {
                    k.TanimTablosu(rez, 1);
                });
            }, delegate (BelgeIcerigi sag) {
                sag.Kutu(Dil("Tur", "Trip"), delegate (BelgeIcerigi k) {
                    k.TanimTablosu(tur, 1);
                });
            });
            // Builds "Hotel · room 12"; Trim removes the leading space when the hotel name is
            // empty, and both empty gives an empty value.
            var otel = (r.Metin("otel") + (!Cevir.Bos(r["oda_no"]) ? " · " + Dil("oda", "room") + " " + r.Metin("oda_no") : string.Empty)).Trim();
            b.IkiSutun(delegate (BelgeIcerigi sol) {
                sol.Kutu(Dil("Transfer", "Pick-up"), delegate (BelgeIcerigi k) {
                    // A missing pick-up point is shown as meeting at the pier, and a missing
                    // pick-up time as a dash.
                    k.TanimTablosu(new List<(string, string)>() {
                        (Dil("Otel", "Hotel"), K(otel)),
                        (Dil("Alınış noktası", "Pick-up point"), K(r.MetinVeyaNull("pickup_noktasi") ?? Dil("İskelede buluşma", "Meet at the pier"))),
                        (Dil("Alınış saati", "Pick-up time"), "**" + ((r.MetinVeyaNull("pickup_saati")) ?? "—") + "**")
                    }, 1);
                });
            }, delegate (BelgeIcerigi sag) {
                sag.Kutu(Dil("Ödeme", "Payment"), delegate (BelgeIcerigi k) {
                    k.TanimTablosu(new List<(string, string)>() {
                        (Dil("Toplam", "Total"), Pt.Para(r["brut_tutar"], r.Metin("doviz"))),
                        (Dil("Ödenen", "Paid"), Pt.Para(r["tahsil_edilen"], r.Metin("doviz"))),
                        (Dil("Teknede ödenecek", "Due on board"), "**" + odenecek + "**")
                    }, 1);
                });
            });
            // Fixed passenger notice in the chosen language, written after both pairs of boxes.
            b.Not(Dil(
                "Lütfen alınış saatinden 5 dakika önce otel önünde hazır olun. Kalkıştan sonra gelen yolcu no-show sayılır. Hava muhalefetinde tur iptal edilir ya da ertelenir; ödemeniz iade edilir. Teknede kimlik / pasaport ile yolcu listesine kayıt zorunludur (Liman Başkanlığı).",
                "Please be ready in front of your hotel 5 minutes before the pick-up time. Guests arriving after departure are treated as no-show. In adverse weather the trip is cancelled or rescheduled and your payment is refunded. An ID or passport is required for the passenger list (Harbour Master)."
            ));
            b.Imzalar(Dil("Düzenleyen", "Issued by"), Dil("Yolcu", "Guest"));
        }

        /// <summary>
        /// Writes the manifest for trip s from the data gathered by Pt.Manifesto: a header box,
        /// then either a blocking reason or passenger and crew tables, warnings, a data notice and
        /// signatures.
        /// </summary>
        public static void Manifesto(BelgeYazici b, Kayit s, Uygulama app)
        {
            var m = Pt.Manifesto(app, s);
            // An empty record stands in for a missing boat so the boat rows render blank.
            var t = m.Tekne ?? new Kayit();
            // The header box is written before the Engel check, so it appears even when the list
            // cannot be produced.
            b.Kutu("Yolcu ve mürettebat listesi / Passenger and crew list", delegate (BelgeIcerigi k) {
                k.TanimTablosu(new List<(string, string)>() {
                    ("Tekne adı", "**" + K(t.Metin("ad")) + "**"),
                    ("Bayrak", K(t.Metin("bayrak"))),
                    ("Bağlama kütüğü / ruhsat", K(t.Metin("ruhsat_no"))),
                    ("Grostonilato / boy", Tr.SayiKisa(t["tonilato"], 1) + " GT · " + Tr.SayiKisa(t["uzunluk_m"], 1) + " m"),
                    ("Sefer no", s.Metin("sefer_no")),
                    ("Tarih / kalkış", "**" + Tr.TarihBicim(s["tarih"]) + " " + s.Metin("kalkis_saati") + "**" + (!Cevir.Bos(s["donus_saati"]) ? " · dönüş " + s.Metin("donus_saati") : string.Empty)),
                    ("Kalkış iskelesi", K(s.Metin("iskele"))),
                    ("Tur / rota", K(app.GorunumAdi("urun", s.Tam("urun_id")))),
                    ("Belgedeki yolcu kapasitesi", t.Metin("yolcu_kapasitesi")),
                    ("Yolcu / mürettebat", "**" + m.Yolcular.Count + " / " + m.Ekip.Count + "**")
                }, 2);
            });
            // A non-null Engel ends the document after its note: no tables, warnings or signatures
            // follow.
            if (m.Engel != null)
            {
                b.Not("**Liste üretilemez:** " + K(m.Engel));
                return;
            }
            b.Bolum("Yolcular");
            if (m.Yolcular.Count == 0)
            {
                b.Not("Check-in yapan yolcu yok.");
            }
            else
            {
                // The counter is incremented inside the Select lambda; ToList runs it once right
                // away, so passengers are numbered 1, 2, 3 in list order.
                int i = 0;
                b.Tablo(new List<string>() {
                    "#", "Soyad", "Ad", "Cins.", "Doğum tarihi", "Uyruk", "Belge türü", "Belge no / TCKN"
                }, m.Yolcular.Select(y => {
                    // For Turkish ID cards the "tckn" field is preferred, falling back to
                    // "belge_no" when it is null.
                    var kimlik = y.Metin("belge_turu") == "tc_kimlik" ? (y.MetinVeyaNull("tckn") ?? y.Metin("belge_no")) : y.Metin("belge_no");
                    return new string[] {
                        (++i).ToString(Inv),
                        K(y.Metin("soyad")),
                        K(y.Metin("ad")),
                        y.Metin("cinsiyet") == "e" ? "E" : y.Metin("cinsiyet") == "k" ? "K" : string.Empty,
                        Tr.TarihBicim(y["dogum_tarihi"]),
                        y.Metin("uyruk"),
                        app.Goster("yolcu", "belge_turu", y["belge_turu"]),
                        y.Bool("anonimlestirildi") ? "anonim" : K(kimlik)
                    };
                }).ToList(), new List<int>() {
                    0
                });
            }
            // The crew section is written even when there are no passengers.
            b.Bolum("Mürettebat");
            if (m.Ekip.Count == 0)
            {
                b.Not("Sefere ekip atanmamış.");
            }
            else
            {
                // Separate counter, so crew numbering restarts at 1.
                int j = 0;
                b.Tablo(new List<string>() {
                    "#", "Görev", "Ad soyad", "TCKN", "Gemiadamı cüzdan no", "Yeterlik"
                }, m.Ekip.Select(p => {
                    return new string[] {
                        (++j).ToString(Inv),
                        app.Goster("personel", "gorev", p["gorev"]),
                        K(p.Metin("ad_soyad")),
                        p.Metin("tckn"),
                        K(p.Metin("gemiadami_cuzdan_no")),
                        K(p.Metin("yeterlik_derecesi"))
                    };
                }).ToList(), new List<int>() {
                    0
                });
            }
            // All warnings go into one note, one per line.
            if (m.Uyarilar.Count > 0)
            {
                b.Not(string.Join("\n", m.Uyarilar.Select(x => K(x))));
            }
            b.Not("Kişisel veriler 6698 sayılı KVKK kapsamında yalnızca yolcu listesi bildirimi amacıyla işlenmiştir.");
            // The captain signature carries the name of the first crew entry, or no name when
            // there is no crew; the harbour office line is left unnamed.
            b.Imzalar(new Imza("Kaptan", m.Ekip.Count > 0 ? m.Ekip[0].Metin("ad_soyad") : null, null), new Imza("Liman Başkanlığı (onay)", null, null));
        }

        /// <summary>
        /// Writes the pick-up list for trip s, grouped by pick-up point from Pt.PickupListesi.
        /// </summary>
        public static void Pickup(BelgeYazici b, Kayit s, Uygulama app)
        {
            List<Pt.PickupGrubu> gruplar = Pt.PickupListesi(app, s);
            b.Kutu("Transfer listesi", delegate (BelgeIcerigi k) {
                // The total shows the group count and the sum of each group's Pax, for example 3
                // groups with 4, 2 and 6 guests gives "3 nokta · 12 kişi".
                k.TanimTablosu(new List<(string, string)>() {
                    ("Sefer", "**" + K(Pt.SeferAdi(app, s)) + "**"),
                    ("İskele", K(s.Metin("iskele"))),
                    ("Toplam", gruplar.Count + " nokta · " + gruplar.Sum(g => g.Pax) + " kişi")
                }, 1);
            });
            // With no groups only the header box and this note are written; the table and
            // signatures are skipped.
            if (gruplar.Count == 0)
            {
                b.Not("Bu seferde aktif rezervasyon yok.");
                return;
            }
            // Each group adds one bold heading row followed by one row per booking, all in a
            // single table.
            List<IReadOnlyList<string>> satirlar = new List<IReadOnlyList<string>>();
            foreach (Pt.PickupGrubu g in gruplar)
            {
                // The sentinel time "99:99" is shown as a dash; the trailing empty cells keep the
                // row at six cells to match the header.
                satirlar.Add(new string[] {
                    "**" + (g.Saat != "99:99" ? g.Saat : "—") + "**",
                    "**" + K(g.Nokta) + "**",
                    g.Pax + " kişi",
                    string.Empty,
                    string.Empty,
                    string.Empty
                });
                foreach (Kayit h in g.Rez)
                {
                    // Booking rows leave the time cell empty so they read as belonging to the
                    // heading row above.
                    satirlar.Add(new string[] {
                        string.Empty,
                        h.Metin("rez_no"),
                        K(h.Metin("lider_yolcu")),
                        K(h.Metin("oda_no")),
                        h.Tam("pax").ToString(Inv),
                        Tr.TelefonBicim(h.Metin("telefon"))
                    });
                }
            }
            b.Tablo(new List<string>() {
                "Saat", "Rezervasyon / nokta", "Lider yolcu", "Oda", "Kişi", "Telefon"
            }, satirlar, new List<int>() {
                4
            });
            b.Imzalar("Şoför", "Operasyon");
        }

        /// <summary>
        /// Writes charter contract c: parties and yacht box, period box, price table, totals,
        /// numbered terms with an optional note, and signatures.
        /// </summary>
        public static void CharterSozlesme(BelgeYazici b, Kayit c, Uygulama app)
        {
            // Unlike the voucher, the contract defaults to English when "dil" is null.
            var en = (c.MetinVeyaNull("dil") ?? "en") == "en";
            string Dil(string tr, string eng)
            {
                return en ? eng : tr;
            }
            // Shows a code's label in the chosen language, or the code itself when the table does
            // not contain it.
            string Etiket(Dictionary<string, (string, string)> liste, string k)
            {
                return liste.TryGetValue(k, out var v) ? (en ? v.Item2 : v.Item1) : k;
            }
            var doviz = c.Metin("doviz");
            // A missing boat becomes an empty record so the yacht rows render blank instead of
            // failing.
            var tekne = app.Bul("tekne", c.Tam("tekne_id")) ?? new Kayit();
            // Falls back to "GalvaTro" both through the default argument and when Ayar returns
            // null.
            var firma = app.Ayar("firma_adi", "GalvaTro") ?? "GalvaTro";
            var turler = new Dictionary<string, (string, string)> {
                { "murettebatli", ("Mürettebatlı tüm tekne", "Crewed charter (whole yacht)") },
                { "kabin", ("Kabin charter", "Cabin charter") },
                { "bareboat", ("Bareboat (kaptansız)", "Bareboat") },
                { "gunluk_ozel", ("Özel günlük kiralama", "Private day charter") }
            };
            var pansiyonlar = new Dictionary<string, (string, string)> {
                { "tam", ("Tam pansiyon", "Full board") },
                { "yarim", ("Yarım pansiyon", "Half board") },
                { "kahvalti", ("Kahvaltı", "Breakfast only") },
                { "yemeksiz", ("Yemeksiz", "No meals") },
                { "apa", ("APA (avans)", "APA (advance provisioning)") }
            };
            // Balance is total minus advance, rounded to 2 places; for example 10000 − 3000 gives
            // 7000, and it is listed below only when above zero.
            var bakiye = Pt.Yuvarla(c.Ondalik("toplam") - c.Ondalik("on_odeme_tutari"), 2);
            // The duration uses "gun_sayisi" with a nights label, and it is reused in the charter
            // fee line.
            var sure = c.Tam("gun_sayisi") + " " + Dil("gece", "nights");

            // Trim keeps a single value clean when the nationality, document number, phone or
            // e-mail part is empty.
            var taraflar = new List<(string, string)>() {
                (Dil("Kiraya veren", "Owner / operator"), "**" + K(firma) + "**"),
                (Dil("Kiracı", "Charterer"), "**" + K(c.Metin("kiraci_ad")) + "**"),
                (Dil("Uyruk / belge", "Nationality / ID"), K((c.Metin("kiraci_uyruk") + " " + c.Metin("kiraci_belge_no")).Trim())),
                (Dil("İletişim", "Contact"), K((Tr.TelefonBicim(c.Metin("kiraci_telefon")) + " " + c.Metin("kiraci_eposta")).Trim()))
            };
            // A non-zero channel id adds a broker row with that channel's display name.
            if (c.Tam("satis_kanali_id") != 0L)
            {
                taraflar.Add((Dil("Broker", "Broker"), K(app.GorunumAdi("satis_kanali", c.Tam("satis_kanali_id")))));
            }
            var yat = new List<(string, string)>() {
                (Dil("Tekne", "Yacht"), "**" + K(tekne.Metin("ad")) + "** (" + app.Goster("tekne", "tur", tekne["tur"]) + ")"),
                (Dil("Bayrak / boy", "Flag / length"), K(tekne.Metin("bayrak")) + " · " + Tr.SayiKisa(tekne["uzunluk_m"], 1) + " m"),
                (Dil("Charter türü", "Charter type"), Etiket(turler, c.Metin("tur"))),
                (Dil("Misafir", "Guests"), c.Tam("misafir_sayisi") + " (" + Dil("azami", "max.") + " " + tekne.Metin("yolcu_kapasitesi") + ")"),
                (Dil("Pansiyon", "Board"), Etiket(pansiyonlar, c.Metin("pansiyon")))
            };
            // One box titled with the contract number holds parties on the left and yacht details
            // on the right.
            b.Kutu(Dil("Yat kiralama sözleşmesi", "Yacht charter agreement") + " · " + c.Metin("sozlesme_no"), delegate (BelgeIcerigi k) {
                k.IkiSutun(delegate (BelgeIcerigi sol) {
                    sol.TanimTablosu(taraflar, 1);
                }, delegate (BelgeIcerigi sag) {
                    sag.TanimTablosu(yat, 1);
                });
            });
            var sureler = new List<(string, string)>() {
                (Dil("Biniş", "Embarkation"), "**" + Tr.TarihBicim(c["baslangic"]) + "** · " + K(c.Metin("binis_limani"))),
                (Dil("Dönüş", "Disembarkation"), "**" + Tr.TarihBicim(c["bitis"]) + "** · " + K(c.MetinVeyaNull("donus_limani") ?? c.Metin("binis_limani"))),
                (Dil("Süre", "Duration"), sure)
            };
            // The itinerary row appears only when "rota" is not empty.
            if (!Cevir.Bos(c["rota"]))
            {
                sureler.Add((Dil("Rota", "Itinerary"), K(c.Metin("rota"))));
            }
            b.Kutu(Dil("Süre ve rota", "Period and itinerary"), delegate (BelgeIcerigi k) {
                k.TanimTablosu(sureler, 1);
            });

            // The charter fee row is always present; extras and discount rows are added only when
            // non-zero.
            var kalemler = new List<IReadOnlyList<string>> {
                new string[] {
                    Dil("Kiralama bedeli", "Charter fee") + " (" + sure + ")",
                    Pt.Para(c["kiralama_bedeli"], doviz)
                }
            };
            if (c.Ondalik("ek_hizmetler") != 0m)
            {
                kalemler.Add(new string[] {
                    Dil("Ek hizmetler (yemek, içecek paketi, transfer)", "Extras (food, drinks package, transfer)"),
                    Pt.Para(c["ek_hizmetler"], doviz)
                });
            }
            if (c.Ondalik("indirim") != 0m)
            {
                kalemler.Add(new string[] {
                    Dil("İndirim", "Discount"),
                    "−" + Pt.Para(c["indirim"], doviz)
                });
            }
            b.Tablo(new List<string>() {
                Dil("Kalem", "Item"), Dil("Tutar", "Amount")
            }, kalemler, new List<int>() {
                1
            });

            // The advance row shows the rate as "(%30)" followed by the due date, then the advance
            // amount.
            var toplamlar = new List<(string, string)> {
                (
                    Dil("Ön ödeme", "Advance payment") + " (%" + Tr.SayiKisa(c["on_odeme_orani"], 4) + ") · " + Tr.TarihBicim(c["on_odeme_vade"]),
                    Pt.Para(c["on_odeme_tutari"], doviz)
                )
            };
            if (bakiye > 0m)
            {
                toplamlar.Add((
                    Dil("Bakiye", "Balance") + " · " + Tr.TarihBicim(c["bakiye_vade"]),
                    Pt.Para(bakiye, doviz)
                ));
            }
            // Deposit and APA rows are added only when non-zero; the contract total is always the
            // last row.
            if (c.Ondalik("depozito") != 0m)
            {
                toplamlar.Add((
                    Dil("Hasar depozitosu (iade edilir)", "Security deposit (refundable)"),
                    Pt.Para(c["depozito"], doviz)
                ));
            }
            if (c.Ondalik("apa_tutari") != 0m)
            {
                toplamlar.Add((
                    Dil("APA avansı", "APA (advance provisioning allowance)"),
                    Pt.Para(c["apa_tutari"], doviz)
                ));
            }
            toplamlar.Add((
                Dil("Sözleşme toplamı", "Total charter price"),
                Pt.Para(c["toplam"], doviz)
            ));
            b.Toplamlar(toplamlar);

            // The whole list of terms is chosen once by language.
            var kosullar = en ? new string[] {
                "The advance payment confirms the booking; the balance is due by the date above, otherwise the owner may cancel the charter and retain the advance payment.",
                "Cancellation by the charterer: more than 60 days before embarkation 50% of the advance payment is retained; within 60 days the advance payment is retained; within 30 days the full charter price is due.",
                "The security deposit is refunded at disembarkation after deduction of damages and the unpaid bar account.",
                "APA is spent on fuel, port fees and provisions on behalf of the charterer; the balance is refunded or charged at the end of the charter.",
                "The captain may change the itinerary for safety and weather reasons. A passenger list with ID/passport details is required by the Harbour Master."
            } : new string[] {
                "Ön ödeme ile rezervasyon kesinleşir; bakiye yukarıdaki tarihe kadar ödenmezse kiraya veren sözleşmeyi feshedebilir ve ön ödemeyi irat kaydeder.",
                "Kiracının iptali: binişe 60 günden fazla varsa ön ödemenin %50'si, 60 gün içinde ön ödemenin tamamı, 30 gün içinde sözleşme bedelinin tamamı tahsil edilir.",
                "Hasar depozitosu dönüşte hasar ve ödenmemiş bar hesabı düşülerek iade edilir.",
                "APA yakıt, liman ve kumanya giderleri için kiracı adına harcanır; dönüşte bakiyesi iade edilir ya da ek tahsil edilir.",
                "Kaptan emniyet ve hava koşulları nedeniyle rotayı değiştirebilir. Liman Başkanlığına verilecek yolcu listesi için kimlik / pasaport bilgisi zorunludur."
            };
            b.Kutu(Dil("Koşullar", "Terms"), delegate (BelgeIcerigi k) {
                // Terms are numbered "1. ", "2. " from their index and joined into one paragraph;
                // the contract's free-text note follows as a separate left-aligned paragraph.
                k.Paragraf(string.Join("\n", kosullar.Select((x, i) => (i + 1).ToString(Inv) + ". " + x)), Hiza.Iki, false);
                if (!Cevir.Bos(c["not"]))
                {
                    k.Paragraf(K(c.Metin("not")), Hiza.Sol, false);
                }
            });
            // Both signature lines carry names: the company name from settings and the charterer's
            // name.
            b.Imzalar(new Imza(Dil("Kiraya veren", "Owner / operator"), firma, null), new Imza(Dil("Kiracı", "Charterer"), c.Metin("kiraci_ad"), null));
        }
    }
}
