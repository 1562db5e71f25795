// Stand-in for the missing CY framework: the record and condition types of CY.Veri.
using System.Collections;

namespace CY.Veri;

/// <summary>A record: column name → value, in insertion order. A missing key reads as null.</summary>
public class Kayit : IEnumerable<KeyValuePair<string, object?>>
{
    private readonly Dictionary<string, object?> _alanlar = new(StringComparer.Ordinal);

    public object? this[string alan]
    {
        get => _alanlar.TryGetValue(alan, out var v) ? v : null;
        set => _alanlar[alan] = value;
    }

    public long Id => Tam("id");
    public bool ContainsKey(string alan) => _alanlar.ContainsKey(alan);
    public bool Var(string alan) => _alanlar.ContainsKey(alan);
    public string Metin(string alan) => Cevir.Metin(this[alan]);
    public string? MetinVeyaNull(string alan) => this[alan] is null || Metin(alan).Length == 0 ? null : Metin(alan);
    public long Tam(string alan) => Cevir.Tam(this[alan]);
    public decimal Ondalik(string alan) => Cevir.Ondalik(this[alan]);
    public bool Bool(string alan) => !Cevir.Bos(this[alan]);

    public IEnumerator<KeyValuePair<string, object?>> GetEnumerator() => _alanlar.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>Where-conditions: key "alan" or "alan op" (=, !=, &lt;, &lt;=, &gt;, &gt;=, not in); a list value means IN.</summary>
public class Kosul : IEnumerable<KeyValuePair<string, object?>>
{
    private readonly Dictionary<string, object?> _kosullar = new(StringComparer.Ordinal);

    public object? this[string anahtar]
    {
        get => _kosullar.TryGetValue(anahtar, out var v) ? v : null;
        set => _kosullar[anahtar] = value;
    }

    public IEnumerator<KeyValuePair<string, object?>> GetEnumerator() => _kosullar.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
