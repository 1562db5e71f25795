// Stand-in for the missing CY framework: what a sector of CY.Arayuz declares (brand, behaviour, scenarios).
using CY.Veri;

namespace CY.Arayuz;

/// <summary>The brand shown on the login screen.</summary>
public class Marka
{
    public string Ad { get; init; } = string.Empty;
    public string AsciiAd { get; init; } = string.Empty;
    public string UrunKodu { get; init; } = string.Empty;
    public string Sektor { get; init; } = string.Empty;
    public string Slogan { get; init; } = string.Empty;
    public string Renk { get; init; } = "#1d4e89";
    public string Ikon { get; init; } = string.Empty;
    public string Surum { get; init; } = string.Empty;
    /// <summary>Login screen points, each "ikon|metin".</summary>
    public List<string> GirisMaddeleri { get; init; } = [];
}

/// <summary>A screen scenario: a page ("s:ad") or report ("r:ad") with its parameters.</summary>
public record EkranSenaryosu(string Ad, string Hedef, object? Parametreler);

/// <summary>A sector: the program the framework runs.</summary>
public abstract class ArayuzSektoru
{
    public abstract Marka Marka { get; }
    public virtual string GirisBasligi => Marka.Slogan;
    public virtual string FirmaEtiketi => "Firma adı";
    public virtual string FirmaOrnegi => string.Empty;
    public virtual string DemoFirmaAdi => "Demo";
    public virtual void Davranislar(Davranis d) { }
    public virtual IEnumerable<EkranSenaryosu> EkranSenaryolari(Uygulama app) => [];
}
