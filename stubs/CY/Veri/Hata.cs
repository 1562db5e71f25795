// Stand-in for the missing CY framework: the errors and save options of CY.Veri.
namespace CY.Veri;

/// <summary>A refusal the user is shown (a rule of the sector or of the framework).</summary>
public class Hata(string mesaj) : Exception(mesaj);

/// <summary>Required fields left empty: field → message.</summary>
public class DogrulamaHatasi(IReadOnlyDictionary<string, string> hatalar) : Exception(string.Join(" ", hatalar.Values))
{
    public IReadOnlyDictionary<string, string> Hatalar { get; } = hatalar;
}

/// <summary>Options of a save; SessizSecenek silences the save's own success notice.</summary>
public class KaydetSecenek
{
    public static KaydetSecenek SessizSecenek { get; } = new() { Sessiz = true };
    public bool Sessiz { get; init; }
}
