// Stand-in for the missing CY framework: the control types of CY.Arayuz (plain WPF).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>How much of a form row a field takes; the callers' several names map onto four widths.</summary>
public enum AlanGenisligi
{
    Tam = 12, Yari = 6, UcteBir = 4, Ceyrek = 3,
    Yarim = Yari, YariGenis = Yari, Orta = Yari, Uc = UcteBir, Dort = Ceyrek, Geniş = Tam, Standart = Ceyrek,
}

/// <summary>A table column: header, right-aligned numbers, width ("Auto", "2*", pixels), minimum width.</summary>
public record TabloSutunu(string Baslik, bool Saga = false, string? Genislik = null, double? MinGenislik = null);

/// <summary>An option of a selection: stored value and shown label.</summary>
public record SecimOgesi(string Deger, string Etiket);

/// <summary>A vertical or horizontal stack.</summary>
public class Yigin : StackPanel;

/// <summary>A table built by Ui.Tablo.</summary>
public class TabloGorunumu : Grid;

/// <summary>A labelled field: the label above the input.</summary>
public abstract class Alan : StackPanel
{
    protected Alan(string? etiket, bool zorunlu)
    {
        if (!string.IsNullOrEmpty(etiket))
            Children.Add(new TextBlock { Text = etiket + (zorunlu ? " *" : string.Empty), Margin = new Thickness(0, 0, 0, 3), Opacity = 0.8 });
    }
}

/// <summary>A text field (single or multi-line).</summary>
public class MetinAlani : Alan
{
    public MetinAlani(string? etiket, string? deger, string? yer, bool zorunlu, bool cokSatir, int maxLen) : base(etiket, zorunlu)
    {
        Kutu = new TextBox { Text = deger ?? string.Empty, ToolTip = yer, MaxLength = maxLen, AcceptsReturn = cokSatir, TextWrapping = cokSatir ? TextWrapping.Wrap : TextWrapping.NoWrap };
        if (cokSatir) Kutu.MinHeight = 70;
        Children.Add(Kutu);
    }

    public TextBox Kutu { get; }
    public string Deger { get => Kutu.Text.Trim(); set => Kutu.Text = value; }
}

/// <summary>A number field with decimals and bounds; Degisti fires on every valid change.</summary>
public class SayiAlani : Alan
{
    private readonly TextBox _kutu;
    private readonly int _basamak;
    private readonly decimal? _min, _maks;

    public SayiAlani(string? etiket, decimal? deger, int basamak, string? yer, bool zorunlu, decimal? min, decimal? maks) : base(etiket, zorunlu)
    {
        (_basamak, _min, _maks) = (basamak, min, maks);
        _kutu = new TextBox { ToolTip = yer, TextAlignment = TextAlignment.Right };
        Deger = deger;
        _kutu.TextChanged += (_, _) => Degisti?.Invoke(this, EventArgs.Empty);
        _kutu.LostFocus += (_, _) => Deger = Deger;
        Children.Add(_kutu);
    }

    public event EventHandler? Degisti;
    private bool _sabit = true;

    /// <summary>Shows every decimal place (the default), or only the ones used.</summary>
    public bool SabitBasamak
    {
        get => _sabit;
        set
        {
            var d = Deger;
            _sabit = value;
            Deger = d;
        }
    }

    public decimal? Deger
    {
        get
        {
            var t = _kutu.Text.Trim();
            if (!decimal.TryParse(t, System.Globalization.NumberStyles.Number, Bicim.Kultur, out var v)) return null;
            v = Math.Round(v, _basamak, MidpointRounding.AwayFromZero);
            if (_min is { } a && v < a) v = a;
            if (_maks is { } b && v > b) v = b;
            return v;
        }
        set => _kutu.Text = value is null ? string.Empty
            : value.Value.ToString(SabitBasamak ? "N" + _basamak : "#,0." + new string('#', _basamak), Bicim.Kultur);
    }
}

/// <summary>A date field.</summary>
public class TarihAlani : Alan
{
    private readonly DatePicker _secici;

    public TarihAlani(string? etiket, DateTime? deger, bool zorunlu) : base(etiket, zorunlu)
    {
        _secici = new DatePicker { SelectedDate = deger };
        Children.Add(_secici);
    }

    public DateTime? Deger { get => _secici.SelectedDate; set => _secici.SelectedDate = value; }
}

/// <summary>A selection; the empty option (emptyText) gives null.</summary>
public class SecimAlani : Alan
{
    private readonly ComboBox _kutu = new();

    public SecimAlani(string etiket, IEnumerable<SecimOgesi> ogeler, string? secili, string? bosYazi) : base(etiket, false)
    {
        if (bosYazi is not null) _kutu.Items.Add(new ComboBoxItem { Content = bosYazi, Tag = null });
        foreach (var o in ogeler) _kutu.Items.Add(new ComboBoxItem { Content = o.Etiket, Tag = o.Deger });
        _kutu.SelectedItem = _kutu.Items.Cast<ComboBoxItem>().FirstOrDefault(i => (string?)i.Tag == secili)
                             ?? _kutu.Items.Cast<ComboBoxItem>().FirstOrDefault();
        Children.Add(_kutu);
    }

    public string? SeciliDeger => (_kutu.SelectedItem as ComboBoxItem)?.Tag as string;
}

/// <summary>A check box.</summary>
public class OnayAlani : StackPanel
{
    private readonly CheckBox _kutu;

    public OnayAlani(string etiket, bool deger)
    {
        _kutu = new CheckBox { Content = etiket, IsChecked = deger, Margin = new Thickness(0, 4, 0, 4) };
        Children.Add(_kutu);
    }

    public bool Deger { get => _kutu.IsChecked == true; set => _kutu.IsChecked = value; }
}

/// <summary>A page's content: title, subtitle and action buttons above it.</summary>
public class SayfaIcerigi(UIElement icerik, string? baslik = null)
{
    public UIElement Icerik { get; } = icerik;
    public string? Baslik { get; set; } = baslik;
    public string? AltBaslik { get; set; }
    public List<UIElement> Aksiyonlar { get; } = [];
}

internal static class Tiklama
{
    /// <summary>Runs the action on a left click of the element.</summary>
    public static void Bagla(UIElement e, Action eylem)
    {
        e.MouseLeftButtonUp += (_, _) => eylem();
        if (e is FrameworkElement f) f.Cursor = Cursors.Hand;
    }
}
