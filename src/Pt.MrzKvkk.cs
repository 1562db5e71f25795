/*
 * Reads machine-readable zones from passports and ID cards into a MrzSonuc, and clears the
 * identity fields of old passengers. MrzCoz normalises the text, picks the TD3 or TD1 layout and
 * cuts fields at fixed positions. It checks each check digit with MrzHane and reads dates with
 * MrzTarih and names with MrzIsim. Every failed check is collected in Hatalar rather than thrown.
 * KvkkAnonimlestir works separately, on stored yolcu rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CY.Veri;

namespace GalvaTro;

public static partial class Pt
{
    // ---------- MRZ / TCKN / KVKK ----------

    public static int MrzHane(string s)
    {
        int[] agirlik = [7, 3, 1];
        var toplam = 0;
        for (var i = 0; i < s.Length; i++)
        {
            var c = s[i];
            // Digits weigh their own value, A to Z map to 10 to 35 through c - 55, and '<' or
            // anything else counts 0. For "AB2" the sum is 10×7 + 11×3 + 2×1 = 105, giving check
            // digit 5.
            var v = c >= '0' && c <= '9' ? c - '0' : c >= 'A' && c <= 'Z' ? c - 55 : 0;
            toplam += v * agirlik[i % 3];
        }
        return toplam % 10;
    }

    public static string? MrzTarih(string yymmdd, bool dogum)
    {
        if (!Regex.IsMatch(yymmdd, @"^\d{6}$")) return null;
        var yy = int.Parse(yymmdd[..2], Inv);
        // For birth dates, two-digit years above the current year's last two digits go to the
        // 1900s and the rest to the 2000s. Expiry years always go to the 2000s. If the current
        // two-digit year is 25, birth year 30 becomes 1930 and 25 becomes 2025.
        var y = dogum ? (yy > Saat.Simdi.Year % 100 ? 1900 + yy : 2000 + yy) : 2000 + yy;
        var mo = int.Parse(yymmdd.Substring(2, 2), Inv);
        var d = int.Parse(yymmdd.Substring(4, 2), Inv);
        // A month or day outside the real calendar, such as day 30 in month 02, returns null.
        if (mo < 1 || mo > 12 || d < 1 || d > DateTime.DaysInMonth(y, mo)) return null;
        return y.ToString("0000", Inv) + "-" + mo.ToString("00", Inv) + "-" + d.ToString("00", Inv);
    }

    public static (string Soyad, string Ad) MrzIsim(string s)
    {
        // Surname and given names split at the first "<<". Remaining fillers become spaces, and
        // runs of spaces collapse: "AB<<CD<EF<<<" gives ("AB", "CD EF").
        var parca = s.Trim('<').Split("<<", 2);
        var soyad = parca[0].Replace('<', ' ').Trim();
        var ad = parca.Length > 1 ? Regex.Replace(parca[1].Replace('<', ' '), @"\s+", " ").Trim() : string.Empty;
        return (soyad, ad);
    }

    public sealed class MrzSonuc
    {
        public string Bicim { get; set; } = null!;
        public string Soyad { get; set; } = string.Empty;
        public string Ad { get; set; } = string.Empty;
        public string? DogumTarihi { get; set; }
        public string? Cinsiyet { get; set; }
        public string Uyruk { get; set; } = string.Empty;
        public string BelgeNo { get; set; } = string.Empty;
        public string? Gecerlilik { get; set; }
        public string? Tckn { get; set; }
        public string BelgeTuru { get; set; } = "diger";
        /// <summary>
        /// Set to true only when Hatalar is empty.
        /// </summary>
        public bool Gecerli { get; set; }
        public List<string> Hatalar { get; } = [];
    }

    /// <summary>
    /// MRZ (TD3 pasaport 2×44 / TD1 kimlik 3×30).
    /// Kontrol rakamı 7-3-1 ağırlıklı mod 10.
    /// </summary>
    public static MrzSonuc MrzCoz(string ham)
    {
        // Input is uppercased and line endings unified. Each line keeps only A–Z, 0–9 and '<', and
        // lines left blank are dropped.
        ham = (ham ?? string.Empty).ToUpperInvariant().Replace("\r\n", "\n").Replace('\r', '\n');
        var satirlar = ham.Split('\n').Select(x => Regex.Replace(x, @"[^A-Z0-9<]", string.Empty)).Where(x => x.Length > 0).ToList();
        var flat = string.Concat(satirlar);
        // A wrong line count or width makes the joined text be re-split. Other total lengths leave
        // the lines unchanged, to be rejected below.
        if (satirlar.Count is not (2 or 3) || satirlar[0].Length is not (30 or 44))
        {
            // Tek satıra yapışmış TD3 pasaport (88 hane) veya TD1 kimlik (90 hane)
            if (flat.Length == 88) satirlar = [flat[..44], flat[44..]];
            else if (flat.Length == 90) satirlar = [flat[..30], flat[30..60], flat[60..]];
        }
        var sonuc = new MrzSonuc();
        string docRaw, dobRaw, expRaw, personal;
        char sexChar;
        List<(string Alan, string Ham, char Kon)> kontroller;

        if (satirlar.Count == 2 && satirlar[0].Length == 44 && satirlar[1].Length == 44)
        {
            var l1 = satirlar[0];
            var l2 = satirlar[1];
            sonuc.Bicim = "TD3";
            sonuc.BelgeTuru = l1[0] == 'P' ? "pasaport" : "diger";
            (sonuc.Soyad, sonuc.Ad) = MrzIsim(l1[5..]);
            docRaw = l2[..9];
            sonuc.Uyruk = l2.Substring(10, 3).TrimEnd('<');
            dobRaw = l2.Substring(13, 6);
            sexChar = l2[20];
            expRaw = l2.Substring(21, 6);
            personal = l2.Substring(28, 14);
            kontroller = [("Belge no", docRaw, l2[9]), ("Doğum tarihi", dobRaw, l2[19]), ("Geçerlilik tarihi", expRaw, l2[27]),
                   ("Kişisel no", personal, l2[42]), ("Genel kontrol", l2[..10] + l2.Substring(13, 7) + l2.Substring(21, 22), l2[43])];
            // An 11-digit personal number becomes the Tckn candidate whatever the issuing state.
            var tck = Regex.Match(personal.TrimStart('<'), @"^\d{11}");
            if (tck.Success) sonuc.Tckn = tck.Value;
        }
        else if (satirlar.Count == 3 && satirlar.All(s => s.Length == 30))
        {
            var l1 = satirlar[0];
            var l2 = satirlar[1];
            var l3 = satirlar[2];
            sonuc.Bicim = "TD1";
            docRaw = l1.Substring(5, 9);
            var optData = l1.Substring(15, 15);
            dobRaw = l2[..6];
            sexChar = l2[7];
            expRaw = l2.Substring(8, 6);
            sonuc.Uyruk = l2.Substring(15, 3).TrimEnd('<');
            (sonuc.Soyad, sonuc.Ad) = MrzIsim(l3);
            kontroller = [("Belge no", docRaw, l1[14]), ("Doğum tarihi", dobRaw, l2[6]), ("Geçerlilik tarihi", expRaw, l2[14]),
                   ("Genel kontrol", l1.Substring(5, 25) + l2[..7] + l2.Substring(8, 7) + l2.Substring(18, 11), l2[29])];
            var ulke = l1.Substring(2, 3);
            var tck = Regex.Match(optData, @"\d{11}");
            if (ulke == "TUR" && tck.Success) sonuc.Tckn = tck.Value;
            sonuc.BelgeTuru = ulke == "TUR" && l1[0] == 'I' ? "tc_kimlik" : "diger";
        }
        else
        {
            sonuc.Hatalar.Add("MRZ biçimi tanınmadı: pasaport (2 satır × 44) ya da kimlik kartı (3 satır × 30) bekleniyor.");
            return sonuc;
        }

        sonuc.BelgeNo = docRaw.TrimEnd('<');
        sonuc.DogumTarihi = MrzTarih(dobRaw, true);
        sonuc.Gecerlilik = MrzTarih(expRaw, false);
        sonuc.Cinsiyet = sexChar == 'M' ? "e" : sexChar == 'F' ? "k" : null;

        foreach (var (alan, alanHam, kon) in kontroller)
        {
            // A '<' check digit counts as 0, while any other non-digit gives -1 and never matches.
            var beklenen = kon == '<' ? 0 : (kon >= '0' && kon <= '9') ? kon - '0' : -1;
            if (beklenen != MrzHane(alanHam)) sonuc.Hatalar.Add(alan + " kontrol hanesi tutmuyor.");
        }
        if (sonuc.DogumTarihi is null) sonuc.Hatalar.Add("Doğum tarihi okunamadı.");
        // A candidate that fails TcknGecerli is reported and then cleared.
        if (sonuc.Tckn is not null && !Tr.TcknGecerli(sonuc.Tckn, false))
        {
            sonuc.Hatalar.Add("Kimlik numarası TCKN doğrulamasından geçmedi.");
            sonuc.Tckn = null;
        }
        sonuc.Gecerli = sonuc.Hatalar.Count == 0;
        return sonuc;
    }

    /// <summary>
    /// Süresi geçmiş yolcuların kimlik/iletişim alanlarını siler.
    /// Ad / soyad / uyruk / KVKK kaydı kalır (adet ve uyruk hesapları bozulmasın).
    /// </summary>
    public static int KvkkAnonimlestir(Uygulama app)
    {
        // The cut-off is kvkk_saklama_gun days (default 365) before today.
        var sinir = Tr.TarihEkle(Tr.Bugun(), -(int)app.SektorAyarTam("kvkk_saklama_gun", 365))!;
        // A passenger qualifies by its sefer date, or by the charter end when there is no sefer
        // date. Passengers with neither are never cleared, and rows already marked are skipped.
        var idler = app.Db.KolonTam(
            "SELECT y.`id` FROM `yolcu` y LEFT JOIN `sefer` s ON s.`id` = y.`sefer_id` LEFT JOIN `charter` c ON c.`id` = y.`charter_id` " +
            "WHERE y.`anonimlestirildi` = 0 AND ((s.`tarih` IS NOT NULL AND s.`tarih` < ?) OR (s.`tarih` IS NULL AND c.`bitis` IS NOT NULL AND c.`bitis` < ?))",
            sinir, sinir);
        // Each row is updated on its own; ad, soyad and uyruk are not in the update.
        foreach (var id in idler)
            app.Db.Guncelle("yolcu", new Kayit { ["belge_no"] = null, ["tckn"] = null, ["dogum_tarihi"] = null, ["belge_gecerlilik"] = null, ["telefon"] = null, ["anonimlestirildi"] = 1 }, id);
        return idler.Count;
    }
}
