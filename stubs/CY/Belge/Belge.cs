// Stand-in for the missing CY framework: the printed documents of CY.Belge, written as printable HTML.
using System.Text;
using System.Text.RegularExpressions;
using CY.Veri;

namespace CY.Belge;

public enum Hiza { Sol, Orta, Sag, Iki }

/// <summary>A signature block: role, name, note.</summary>
public record Imza(string Rol, string? Ad = null, string? Not = null);

/// <summary>The document markup: text is HTML, **bold** is bold, a new line breaks the line.</summary>
public static class BelgeBicim
{
    /// <summary>Escapes user text so it shows as written (no tags, no bold).</summary>
    public static string Kacis(string metin) => Metin(metin).Replace("*", "&#42;");

    /// <summary>Plain text as HTML text: only the characters HTML reserves are replaced.</summary>
    public static string Metin(string? metin) =>
        (metin ?? string.Empty).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");

    public static string Html(string? markup) =>
        Regex.Replace(markup ?? string.Empty, @"\*\*(.+?)\*\*", "<b>$1</b>", RegexOptions.Singleline).Replace("\n", "<br>");
}

/// <summary>A part of a document: boxes, columns, definition tables, paragraphs.</summary>
public class BelgeIcerigi
{
    protected readonly StringBuilder Govde = new();

    public void Kutu(string baslik, Action<BelgeIcerigi> icerik)
    {
        var ic = new BelgeIcerigi();
        icerik(ic);
        Govde.Append("<div class=\"kutu\"><div class=\"kutu-baslik\">").Append(BelgeBicim.Html(baslik)).Append("</div>").Append(ic.Govde).Append("</div>\n");
    }

    public void IkiSutun(Action<BelgeIcerigi> sol, Action<BelgeIcerigi> sag)
    {
        var s = new BelgeIcerigi();
        var g = new BelgeIcerigi();
        sol(s);
        sag(g);
        Govde.Append("<table class=\"iki\"><tr><td>").Append(s.Govde).Append("</td><td>").Append(g.Govde).Append("</td></tr></table>\n");
    }

    /// <summary>Label/value pairs, the given number of pairs side by side.</summary>
    public void TanimTablosu(IEnumerable<(string, string)> satirlar, int sagda = 1)
    {
        var liste = satirlar.ToList();
        Govde.Append("<table class=\"tanim\">");
        for (var i = 0; i < liste.Count; i += Math.Max(1, sagda))
        {
            Govde.Append("<tr>");
            foreach (var (etiket, deger) in liste.Skip(i).Take(Math.Max(1, sagda)))
                Govde.Append("<th>").Append(BelgeBicim.Html(etiket)).Append("</th><td>").Append(BelgeBicim.Html(deger)).Append("</td>");
            Govde.Append("</tr>");
        }
        Govde.Append("</table>\n");
    }

    public void Paragraf(string metin, Hiza hiza, bool kalin)
    {
        var h = hiza switch { Hiza.Orta => "center", Hiza.Sag => "right", Hiza.Iki => "justify", _ => "left" };
        Govde.Append("<p style=\"text-align:").Append(h).Append(kalin ? ";font-weight:bold" : string.Empty).Append("\">")
            .Append(BelgeBicim.Html(metin)).Append("</p>\n");
    }

    internal string Icerik => Govde.ToString();
}

/// <summary>A whole document: its heading and the parts, with sections, tables, totals, notes and signatures.</summary>
public class BelgeYazici(string firma, string baslik, string? altBaslik, string? belgeNo, DateTime? tarih, bool yatay) : BelgeIcerigi
{
    public string Baslik => baslik;

    public void Bolum(string baslik) => Govde.Append("<h2>").Append(BelgeBicim.Html(baslik)).Append("</h2>\n");
    public void Not(string metin) => Govde.Append("<div class=\"not\">").Append(BelgeBicim.Html(metin)).Append("</div>\n");

    /// <summary>A table; the number columns (0-based) are right-aligned.</summary>
    public void Tablo(IEnumerable<string> basliklar, IEnumerable<IReadOnlyList<string>> satirlar, IEnumerable<int>? sayiSutunlar = null)
    {
        var sayi = (sayiSutunlar ?? []).ToHashSet();
        string Hucre(string etiket, string metin, int i) =>
            "<" + etiket + (sayi.Contains(i) ? " class=\"sayi\"" : string.Empty) + ">" + BelgeBicim.Html(metin) + "</" + etiket + ">";
        Govde.Append("<table class=\"liste\"><thead><tr>").Append(string.Concat(basliklar.Select((b, i) => Hucre("th", b, i)))).Append("</tr></thead><tbody>");
        foreach (var s in satirlar)
            Govde.Append("<tr>").Append(string.Concat(s.Select((h, i) => Hucre("td", h, i)))).Append("</tr>");
        Govde.Append("</tbody></table>\n");
    }

    public void Toplamlar(IEnumerable<(string, string)> toplamlar)
    {
        Govde.Append("<table class=\"toplam\">");
        foreach (var (etiket, tutar) in toplamlar)
            Govde.Append("<tr><th>").Append(BelgeBicim.Html(etiket)).Append("</th><td class=\"sayi\">").Append(BelgeBicim.Html(tutar)).Append("</td></tr>");
        Govde.Append("</table>\n");
    }

    public void Imzalar(params string[] roller) => Imzalar(roller.Select(r => new Imza(r)).ToArray());

    public void Imzalar(params Imza[] imzalar)
    {
        Govde.Append("<table class=\"imza\"><tr>");
        foreach (var i in imzalar)
            Govde.Append("<td><div class=\"rol\">").Append(BelgeBicim.Html(i.Rol)).Append("</div><div>").Append(BelgeBicim.Html(i.Ad ?? string.Empty))
                .Append("</div><div class=\"cizgi\">").Append(BelgeBicim.Html(i.Not ?? string.Empty)).Append("</div></td>");
        Govde.Append("</tr></table>\n");
    }

    /// <summary>The printable HTML page.</summary>
    public string Html() => new StringBuilder()
        .Append("<!DOCTYPE html>\n<html lang=\"tr\"><head><meta charset=\"utf-8\"><title>").Append(BelgeBicim.Metin(baslik)).Append("</title><style>")
        .Append("@page{size:A4 ").Append(yatay ? "landscape" : "portrait").Append(";margin:15mm}")
        .Append("body{font-family:sans-serif;font-size:10pt}h1{font-size:15pt;margin:0}h2{font-size:12pt;border-bottom:1px solid #999}")
        .Append("table{border-collapse:collapse;width:100%;margin:6px 0}.liste th,.liste td{border:1px solid #bbb;padding:3px}.sayi{text-align:right}")
        .Append(".tanim th{text-align:left;color:#555;font-weight:normal;width:20%}.iki td{vertical-align:top;width:50%}.kutu{border:1px solid #999;padding:6px;margin:8px 0}")
        .Append(".kutu-baslik{font-weight:bold}.not{color:#444;margin:6px 0}.toplam{width:45%;margin-left:auto}.imza{table-layout:fixed}.imza td{padding-top:40px;text-align:center}.cizgi{border-top:1px solid #000;margin-top:30px}")
        .Append("</style></head><body>\n<div class=\"ust\"><div>").Append(BelgeBicim.Metin(firma)).Append("</div><h1>").Append(BelgeBicim.Metin(baslik)).Append("</h1>")
        .Append(altBaslik is null ? string.Empty : "<div>" + BelgeBicim.Metin(altBaslik) + "</div>")
        .Append(belgeNo is null ? string.Empty : "<div>No: " + BelgeBicim.Metin(belgeNo) + "</div>")
        .Append("<div>").Append(Tr.TarihBicim(tarih ?? Saat.Simdi)).Append("</div></div>\n")
        .Append(Icerik).Append("</body></html>\n").ToString();
}

/// <summary>Creates a document with the company name at its top.</summary>
public static class BelgeServisi
{
    public static BelgeYazici Yazici(Uygulama app, string baslik, string? altBaslik, string? belgeNo = null, DateTime? tarih = null, bool yatay = false) =>
        new(app.Ayar("firma_adi") ?? string.Empty, baslik, altBaslik, belgeNo, tarih, yatay);
}
