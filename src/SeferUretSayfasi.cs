/*
 * Builds the trip-generation page: it reads product, boat, date range, weekdays, times, capacity,
 * captain and status from the page parameters and fills gaps from product and boat defaults. It
 * then asks Pt.SeferPlani for a day-by-day plan and shows it beside the form. The Preview button
 * writes the form values back into b.Parametreler and calls b.Yenile, so the whole page is rebuilt
 * from the parameters. The create button computes the plan again at click time, passes it to
 * Pt.SeferUret, then announces the change and opens the trip list filtered by product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

namespace GalvaTro;

/// <summary>
/// Sefer üretme — Pt.SeferPlani / SeferUret'in arayüzü.
/// </summary>
public static class SeferUretSayfasi
{
	/// <summary>
	/// Ids and dates written into the parameters use this culture, so they parse back the same way
	/// in any user locale.
	/// </summary>
	private static readonly System.Globalization.CultureInfo Inv
		= System.Globalization.CultureInfo.InvariantCulture;

	public static object Ciz(Uygulama app, SayfaBaglami b)
	{
		// Lower bound given to the capacity input below.
		var kapasiteTaban = 1;

		var urunler = app.Listele("urun", new Kosul { ["aktif"] = 1, ["kategori"] = new[] { "gunluk_tur", "ozel_tur", "gun_batimi" } }, "ad ASC");
		var tekneler = app.Listele("tekne", new Kosul { ["aktif"] = 1 }, "ad ASC");
		var kaptanlar = app.Listele("personel", new Kosul { ["aktif"] = 1, ["gorev"] = new[] { "kaptan", "ikinci_kaptan" } }, "ad_soyad ASC");
		// Both lists must be non-empty, because urunler[0] and tekneler[0] are the fallbacks used
		// further down.
		if (urunler.Count == 0 || tekneler.Count == 0)
			return Ui.Kart(Ui.Bos("Önce en az bir tekne ve günlük tur ürünü tanımlayın.", "gemi", Ui.Yatay(8,
					Ui.Buton("Tekneler", "ikincil", "gemi", () => Gezgin.Liste("tekne")),
					Ui.Buton("Turlar", "ikincil", "liste", () => Gezgin.Liste("urun")))));

		// A missing or non-numeric "urun" parameter gives 0, which matches no id, so the first
		// product in name order is chosen.
		long urunId = Pt.Metin(b.Al("urun")) is var s0 && Cevir.SayisalMi(s0) ? Cevir.Tam(s0) : 0;
		var urun = urunler.FirstOrDefault(u => u.Id == urunId) ?? urunler[0];
		urunId = urun.Id;
		// A non-zero boat parameter wins; otherwise the product's tekne_id is used. If neither is
		// among the active boats, the first boat is taken.
		long tekneId = Pt.Metin(b.Al("tekne")) is var s1 && Cevir.SayisalMi(s1) && Cevir.Tam(s1) != 0
			? Cevir.Tam(s1) : urun.Tam("tekne_id");
		var tekne = tekneler.FirstOrDefault(t => t.Id == tekneId) ?? tekneler[0];
		tekneId = tekne.Id;

		// The default range starts tomorrow and ends 13 days later, which is 14 days inclusive.
		// Both ends stay in yyyy-MM-dd form, so an ordinal string compare orders them by date and
		// a reversed range is swapped.
		var bas = Tr.TarihCoz(Pt.Metin(b.Al("bas")))?.ToString("yyyy-MM-dd", Inv) ?? Tr.TarihEkle(Tr.Bugun(), 1, "day");
		var bit = Tr.TarihCoz(Pt.Metin(b.Al("bit")))?.ToString("yyyy-MM-dd", Inv) ?? Tr.TarihEkle(bas, 13, "day");
		if (string.CompareOrdinal(bit, bas) < 0) (bas, bit) = (bit, bas);

		// Unknown codes and duplicates are dropped. The next line puts the survivors back into
		// Pt.Gunler order. An empty list means every day, as the checkbox label says.
		var gunler = Pt.Metin(b.Al("gunler")).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
			.Where(g => Pt.Gunler.Any(x => x.Kod == g)).Distinct().ToList();
		gunler = Pt.Gunler.Select(x => x.Kod).Where(gunler.Contains).ToList();
		// An invalid or empty time falls back to the product's own departure or return time.
		var saat = SaatCoz(Pt.Metin(b.Al("saat"))) ?? urun.Metin("kalkis_saati");
		var donus = SaatCoz(Pt.Metin(b.Al("donus"))) ?? urun.Metin("donus_saati");
		// Negative input is clamped to 0. Zero means the boat's documented capacity is used, as in
		// the seat statistic below.
		var kapasite = Math.Max(0, Cevir.SayisalMi(Pt.Metin(b.Al("kapasite"))) ? Cevir.Tam(Pt.Metin(b.Al("kapasite"))) : 0);
		var kaptanId = Cevir.SayisalMi(Pt.Metin(b.Al("kaptan"))) ? Cevir.Tam(Pt.Metin(b.Al("kaptan"))) : 0;
		// Any status other than "planli" becomes "satista".
		var durum = Pt.Metin(b.Al("durum")) == "planli" ? "planli" : "satista";

		// This preview plan uses the same inputs as the later create call. Its Durum values
		// "yeni", "mevcut" and "charter" drive the counts and badges.
		var plan = Pt.SeferPlani(app, urunId, tekneId, bas, bit, gunler, saat);

		// Benzersizlik: aynı tur + tekne + gün + kalkış zaten varsa yenisi üretilmez; plan
		// önizlemesi nedenini gösterir.
		var urunSec = Ui.Secim("Tur", urunler.Select(u => new SecimOgesi(u.Id.ToString(Inv), u.Metin("ad"))),
			urunId.ToString(Inv));
		var tekneSec = Ui.Secim("Tekne", tekneler.Select(t => new SecimOgesi(t.Id.ToString(Inv), t.Metin("ad") + " (belge " + t.Tam("yolcu_kapasitesi") + " kişi)")),
			tekneId.ToString(Inv));
		var basT = Ui.Tarih("İlk gün", Tr.TarihCoz(bas));
		var bitT = Ui.Tarih("Son gün", Tr.TarihCoz(bit));
		var saatM = Ui.Metin("Kalkış", saat, "SS:DD");
		var donusM = Ui.Metin("Dönüş", donus, "SS:DD");
		var kutular = new List<(string K, CheckBox Cb)>();
		var gunPan = new WrapPanel();
		foreach (var (k, ad) in Pt.Gunler)
		{
			var cb = new CheckBox { Content = ad, IsChecked = gunler.Contains(k), Margin = new Thickness(0, 4, 16, 4) };
			kutular.Add((k, cb));
			gunPan.Children.Add(cb);
		}
		var gunAlani = Ui.Dikey(4, Ui.UstBaslik("Haftanın günleri (hiçbiri seçilmezse her gün)"), gunPan);

		var kapS = Ui.Sayi("Satılabilir kapasite (boşsa belge kapasitesi)", kapasite > 0 ? kapasite : (decimal?)null,
			0, min: kapasiteTaban, maks: tekne.Tam("yolcu_kapasitesi"));
		var kaptanSec = Ui.Secim("Kaptan", kaptanlar.Select(p => new SecimOgesi(p.Id.ToString(Inv), p.Metin("ad_soyad"))),
			kaptanId != 0 ? kaptanId.ToString(Inv) : null, "Sonra atanacak");
		var durumSec = Ui.Secim("Durum", [new("satista", "Satışta"), new("planli", "Planlı (satışa kapalı değil, taslak)")],
			durum);

		var form = Ui.Form(
			(urunSec, AlanGenisligi.YariGenis), (tekneSec, AlanGenisligi.YariGenis),
			(basT, AlanGenisligi.Dort), (bitT, AlanGenisligi.Dort), (saatM, AlanGenisligi.Dort), (donusM, AlanGenisligi.Dort),
			(gunAlani, AlanGenisligi.Tam),
			(kapS, AlanGenisligi.Uc), (kaptanSec, AlanGenisligi.Uc), (durumSec, AlanGenisligi.Uc));
		var onizle = Ui.Buton("Önizle", "ikincil", "ara", () => { b.Parametreler.Clear();
			b.Parametreler["urun"] = urunSec.SeciliDeger;
			// If the product changed while the boat still shows the value derived for the old
			// product, the boat parameter is cleared. The next render then picks the new product's
			// default boat.
			b.Parametreler["tekne"] = urunSec.SeciliDeger != urunId.ToString(Inv) && tekneSec.SeciliDeger == tekneId.ToString(Inv) ? null : tekneSec.SeciliDeger;
			b.Parametreler["bas"] = basT.Deger?.ToString("yyyy-MM-dd", Inv);
			b.Parametreler["bit"] = bitT.Deger?.ToString("yyyy-MM-dd", Inv);
			b.Parametreler["saat"] = saatM.Deger; b.Parametreler["donus"] = donusM.Deger;
			b.Parametreler["gunler"] = string.Join(",", kutular.Where(k => k.Cb.IsChecked == true).Select(k => k.K));
			// A fractional capacity is truncated by the cast. Zero or empty is sent as null,
			// meaning the documented capacity.
			b.Parametreler["kapasite"] = kapS.Deger is { } d && d > 0 ? ((long)d).ToString(Inv) : null;
			b.Parametreler["kaptan"] = kaptanSec.SeciliDeger; b.Parametreler["durum"] = durumSec.SeciliDeger;
			b.Yenile(); });

		var icerik = Ui.Dikey(16, Ui.Kart(Ui.Dikey(12, form, Ui.Yatay(8, onizle)), "Sefer planı"));
		// Warns about each critical document of the boat whose date falls on or before the last
		// day of the range.
		foreach (var belge in Pt.TekneBelgeListesi(tekne, bas).Where(x => Pt.KritikBelgeler.Contains(x.Alan) && string.CompareOrdinal(x.Tarih, bit) <= 0))
			icerik.Children.Add(Ui.Uyari(tekne.Metin("ad") + ": " + belge.Ad + " " + Tr.TarihBicim(belge.Tarih) + " tarihinde bitiyor; bu tarihten sonraki seferlerden önce yenileyin.", "uyari"));

		if (plan.Count == 0)
		{
			icerik.Children.Add(Ui.Kart(Ui.Bos("Seçilen aralıkta sefer günü yok.", "takvim")));
			return new SayfaIcerigi(icerik) { AltBaslik = Tr.TarihBicim(bas) + " – " + Tr.TarihBicim(bit) };
		}

		// With 5 new trips and a capacity of 40, the seat statistic shows 200.
		var yeni = plan.Count(p => p.Durum == "yeni");
		var mevcut = plan.Count(p => p.Durum == "mevcut");
		var charter = plan.Count(p => p.Durum == "charter");
		icerik.Children.Add(Ui.DengeliIzgara(new UIElement[] {
			Ui.Istatistik("Oluşturulacak", yeni.ToString(Inv), "ekle", "yesil"),
			Ui.Istatistik("Zaten var", mevcut.ToString(Inv), "liste", "gri"),
			Ui.Istatistik("Charter çakışması", charter.ToString(Inv), "capa", "kirmizi"),
			Ui.Istatistik("Koltuk", (yeni * (kapasite > 0 ? kapasite : tekne.Tam("yolcu_kapasitesi"))).ToString(Inv), "kullanicilar", "mavi", "Satışa açılacak toplam"),
		}, enAz: 200));

		var durumAd = new Dictionary<string, (string Ad, string Renk)> { ["yeni"] = ("Oluşturulacak", "yesil"), ["mevcut"] = ("Zaten var", "gri"), ["charter"] = ("Charter çakışması", "kirmizi") };
		var tablo = Ui.Tablo([new("Tarih"), new("Gün"), new("Kalkış"), new("Durum"), new("Not", false, "3*")],
			plan.Select(p => new object?[] { Tr.TarihBicim(p.Tarih), Tr.GunAdi(Tr.IsoGun(Tr.TarihCoz(p.Tarih) ?? Saat.Bugun)),
				saat.Length > 0 ? saat : "—", Ui.Rozet(durumAd[p.Durum].Ad, durumAd[p.Durum].Renk), p.Not }).ToList());
		UIElement? kaydet = null;
		// The button appears only when at least one trip would be new and the user may write
		// trips.
		if (yeni > 0 && app.Kimlik.Izin("sefer", "yaz"))
			kaydet = Ui.Buton(yeni + " seferi oluştur", "ana", "onay", () =>
			{
				// When Dene returns false, the handler stops here without announcing or
				// navigating.
				if (!PtArayuz.Dene(app, () =>
				{
					// The plan is recomputed because trips or charters may have changed since the
					// preview was drawn.
					if (kapasite > tekne.Tam("yolcu_kapasitesi")) throw new Hata($"Kapasite ({kapasite}) teknenin belgedeki yolcu kapasitesini ({tekne.Tam("yolcu_kapasitesi")}) aşamaz.");
					var hesap = Pt.SeferPlani(app, urunId, tekneId, bas, bit, gunler, saat);
					if (hesap.All(p => p.Durum != "yeni"))
						throw new Hata("Oluşturulacak yeni sefer yok (günler zaten planlı ya da tekne charterda).");
					var olusan = Pt.SeferUret(app, hesap, new() { ["urun_id"] = urunId, ["tekne_id"] = tekneId,
						["kalkis_saati"] = saat.Length > 0 ? saat : null, ["donus_saati"] = donus.Length > 0 ? donus : null,
						["kapasite"] = kapasite > 0 ? kapasite : null, ["kaptan_id"] = kaptanId != 0 ? kaptanId : null,
						["durum"] = durum, ["iskele"] = urun.MetinVeyaNull("iskele") ?? tekne.MetinVeyaNull("varsayilan_iskele") });
					// The skipped count is plan days minus created trips. For example, 10 plan
					// days and 7 created trips report 3 skipped.
					app.Bildir("basari", $"{olusan} sefer oluşturuldu" + (hesap.Count - olusan is > 0 and var atlanan ? $", {atlanan} gün atlandı (mevcut / charter)" : "") + ".");
				})) return;
				KayitIslemleri.Duyur("sefer", 0); Gezgin.Liste("sefer", new { urun_id = urunId }); });
		icerik.Children.Add(Ui.Kart(tablo, "Önizleme · " + urun.Metin("ad") + " · " + tekne.Metin("ad"), kaydet));
		icerik.Children.Add(PtArayuz.Not("Fiyat her seferin tarihini kapsayan fiyat döneminden (yoksa üründen) alınır. Aynı tur, tekne, gün ve saatte sefer varsa atlanır; tekne o gün charter sözleşmesindeyse sefer açılmaz. En fazla 6 aylık aralık üretilir."));
		return new SayfaIcerigi(icerik) { AltBaslik = Tr.TarihBicim(bas) + " – " + Tr.TarihBicim(bit) };
	}

	/// <summary>
	/// Accepts H:MM or HH:MM and left-pads to five characters, so "9:30" becomes "09:30". Any other
	/// text gives null.
	/// </summary>
	private static string? SaatCoz(string s) =>
		System.Text.RegularExpressions.Regex.IsMatch(s, @"^\d{1,2}:\d{2}$") ? s.PadLeft(5, '0') : null;
}
