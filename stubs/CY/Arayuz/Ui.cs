// Stand-in for the missing CY framework: the control factory of CY.Arayuz (plain WPF, no theme).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Builds the plain WPF controls the pages, reports and detail sections are made of.</summary>
public static class Ui
{
    /// <summary>The named colours (kirmizi, yesil, ...) as brushes.</summary>
    public static Brush Renk(string? renk) => new SolidColorBrush(renk switch
    {
        "kirmizi" or "tehlike" or "hata" => Color.FromRgb(0xc0, 0x39, 0x2b),
        "yesil" or "basari" => Color.FromRgb(0x27, 0xae, 0x60),
        "sari" or "uyari" => Color.FromRgb(0xd4, 0xa0, 0x17),
        "turuncu" => Color.FromRgb(0xe6, 0x7e, 0x22),
        "mavi" or "ana" or "bilgi" => Color.FromRgb(0x1d, 0x4e, 0x89),
        "mor" => Color.FromRgb(0x8e, 0x44, 0xad),
        _ => Color.FromRgb(0x7f, 0x8c, 0x8d),
    });

    // ---------- Text ----------

    public static TextBlock Yazi(string metin, bool muted = false, double boyut = 13, bool kalin = false, bool italik = false) => new()
    {
        Text = metin, FontSize = boyut, TextWrapping = TextWrapping.Wrap, Opacity = muted ? 0.65 : 1,
        FontWeight = kalin ? FontWeights.SemiBold : FontWeights.Normal, FontStyle = italik ? FontStyles.Italic : FontStyles.Normal,
    };

    public static TextBlock Kalin(string metin) => Yazi(metin, kalin: true);
    public static TextBlock Ipucu(string metin) => Yazi(metin, true, 12);
    public static UIElement UstBaslik(string metin) => Yazi(metin, boyut: 15, kalin: true);

    /// <summary>Text followed by parts, each bold or not.</summary>
    public static TextBlock ZenginYazi(string metin, params (string Metin, bool Kalin)[] parcalar)
    {
        var t = new TextBlock { TextWrapping = TextWrapping.Wrap };
        t.Inlines.Add(new Run(metin));
        foreach (var (m, k) in parcalar) t.Inlines.Add(new Run(m) { FontWeight = k ? FontWeights.Bold : FontWeights.Normal });
        return t;
    }

    public static StackPanel IkiSatir(string ust, string? alt, bool kalin = false, string? renk = null)
    {
        var p = new StackPanel();
        var u = Yazi(ust, kalin: kalin);
        if (renk is not null) u.Foreground = Renk(renk);
        p.Children.Add(u);
        if (!string.IsNullOrEmpty(alt)) p.Children.Add(Yazi(alt, true, 11.5));
        return p;
    }

    public static UIElement Rozet(string metin, string renk, bool kucuk = false) => new Border
    {
        Background = Renk(renk), CornerRadius = new CornerRadius(8), Padding = new Thickness(7, 1, 7, 1),
        HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center,
        Child = new TextBlock { Text = metin, Foreground = Brushes.White, FontSize = kucuk ? 11 : 12 },
    };

    /// <summary>A badge with the option label of a column's value.</summary>
    public static UIElement SecimRozeti(Uygulama app, string tablo, string alan, object? deger) =>
        Rozet(app.Goster(tablo, alan, deger), "mavi");

    public static UIElement Uyari(string mesaj, string tur) => new Border
    {
        BorderBrush = Renk(tur), BorderThickness = new Thickness(4, 0, 0, 0), Padding = new Thickness(10, 6, 10, 6),
        Background = new SolidColorBrush(Color.FromArgb(0x18, 0, 0, 0)), Child = Yazi(mesaj),
    };

    public static UIElement Baglanti(string metin, Action eylem)
    {
        var link = new Hyperlink(new Run(metin));
        link.Click += (_, _) => eylem();
        return new TextBlock(link);
    }

    // ---------- Layout ----------

    public static Yigin Dikey(double aralik, params UIElement?[] ogeler) => Yigin(Orientation.Vertical, aralik, ogeler);
    public static Yigin Yatay(double aralik, params UIElement?[] ogeler) => Yigin(Orientation.Horizontal, aralik, ogeler);

    private static Yigin Yigin(Orientation yon, double aralik, UIElement?[] ogeler)
    {
        var y = new Yigin { Orientation = yon };
        foreach (var o in ogeler)
        {
            if (o is null) continue;
            if (o is FrameworkElement f && y.Children.Count > 0)
                f.Margin = yon == Orientation.Vertical ? new Thickness(0, aralik, 0, 0) : new Thickness(aralik, 0, 0, 0);
            y.Children.Add(o);
        }
        return y;
    }

    public static UIElement Izgara(params UIElement[] ogeler) => DengeliIzgara(ogeler);

    public static UIElement Izgara(IEnumerable<UIElement> ogeler, int bolme = 2, double aralik = 12, double enAz = 0)
    {
        var g = new UniformGrid { Columns = Math.Max(1, bolme) };
        foreach (var o in ogeler)
        {
            if (o is FrameworkElement f) { f.Margin = new Thickness(0, 0, aralik, aralik); f.MinWidth = enAz; }
            g.Children.Add(o);
        }
        return g;
    }

    /// <summary>A grid with as many equal columns as items, at most enFazla.</summary>
    public static UIElement DengeliIzgara(IEnumerable<UIElement> ogeler, int enFazla = 4, double aralik = 12, double enAz = 0)
    {
        var liste = ogeler.ToList();
        return Izgara(liste, Math.Min(Math.Max(1, liste.Count), enFazla), aralik, enAz);
    }

    public static UIElement Kart(UIElement icerik, string? baslik = null, UIElement? sagUst = null)
    {
        var p = new DockPanel();
        if (baslik is not null || sagUst is not null)
        {
            var ust = new DockPanel { Margin = new Thickness(0, 0, 0, 8) };
            if (sagUst is not null) { DockPanel.SetDock(sagUst, Dock.Right); ust.Children.Add(sagUst); }
            ust.Children.Add(Yazi(baslik ?? string.Empty, boyut: 15, kalin: true));
            DockPanel.SetDock(ust, Dock.Top);
            p.Children.Add(ust);
        }
        p.Children.Add(icerik);
        return new Border
        {
            Child = p, Padding = new Thickness(14), Background = Brushes.White, CornerRadius = new CornerRadius(6),
            BorderBrush = new SolidColorBrush(Color.FromRgb(0xdd, 0xdd, 0xdd)), BorderThickness = new Thickness(1),
        };
    }

    public static UIElement Bolum(string baslik, UIElement icerik) => Dikey(6, UstBaslik(baslik), icerik);

    public static UIElement Bos(string mesaj, string ikon, UIElement? eylem = null)
    {
        var y = Dikey(8, Yazi(mesaj, true), eylem);
        y.HorizontalAlignment = HorizontalAlignment.Center;
        y.Margin = new Thickness(20);
        return y;
    }

    public static UIElement Istatistik(string etiket, string deger, string ikon, string renk, string? alt = null) => new Border
    {
        BorderBrush = Renk(renk), BorderThickness = new Thickness(0, 0, 0, 3), Padding = new Thickness(10), Background = Brushes.White,
        Child = Dikey(2, Yazi(etiket, true, 12), Yazi(deger, boyut: 20, kalin: true), alt is null ? null : Yazi(alt, true, 11.5)),
    };

    public static FrameworkElement IlerlemeCubugu(double oran, string renk, double yukseklik = 6) => new ProgressBar
    {
        Minimum = 0, Maximum = 1, Value = Math.Clamp(oran, 0, 1), Height = yukseklik, Foreground = Renk(renk),
    };

    /// <summary>Label / value rows; a value may be an element or text.</summary>
    public static UIElement TanimListesi(params (string Etiket, object Deger)[] satirlar)
    {
        var g = new Grid();
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        g.ColumnDefinitions.Add(new ColumnDefinition());
        foreach (var (etiket, deger) in satirlar)
        {
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var e = Yazi(etiket, true);
            e.Margin = new Thickness(0, 2, 14, 2);
            Hucre(g, e, g.RowDefinitions.Count - 1, 0);
            Hucre(g, Oge(deger), g.RowDefinitions.Count - 1, 1);
        }
        return g;
    }

    private static void Hucre(Grid g, UIElement e, int satir, int sutun)
    {
        Grid.SetRow(e, satir);
        Grid.SetColumn(e, sutun);
        g.Children.Add(e);
    }

    /// <summary>An element as it is, anything else as text.</summary>
    internal static UIElement Oge(object? deger) => deger as UIElement ?? Yazi(deger is decimal d ? Tr.SayiKisa(d, 2) : Cevir.Metin(deger));

    // ---------- Buttons and tables ----------

    public static Button Buton(string etiket, string tur, string? ikon, Action eylem, string? ipucu = null)
    {
        var b = new Button { Content = etiket, ToolTip = ipucu, Padding = new Thickness(10, 4, 10, 4), HorizontalAlignment = HorizontalAlignment.Left };
        if (tur is "ana" or "tehlike" or "basari") { b.Background = Renk(tur); b.Foreground = Brushes.White; }
        b.Click += (_, _) => eylem();
        return b;
    }

    /// <summary>
    /// A table of text or element cells; numbers right-aligned where the column says so, an optional
    /// totals row, the empty text, and the row-click callback.
    /// </summary>
    public static TabloGorunumu Tablo(IEnumerable<TabloSutunu> sutunlar, IEnumerable<IEnumerable<object?>> satirlar,
        IEnumerable<object?>? toplamSatiri = null, bool yigin = false, Action<int>? siraSec = null, string? bosYazi = null)
    {
        var sut = sutunlar.ToList();
        var liste = satirlar.Select(s => s.ToList()).ToList();
        var g = new TabloGorunumu();
        if (liste.Count == 0)
        {
            g.Children.Add(Yazi(bosYazi ?? "Kayıt yok.", true));
            return g;
        }
        if (yigin)
        {
            var dikey = Dikey(8);
            for (var i = 0; i < liste.Count; i++)
            {
                var kart = new Border { BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(0, 0, 0, 1), Padding = new Thickness(0, 4, 0, 4),
                    Child = TanimListesi(sut.Select((s, j) => (s.Baslik, (object)Oge(j < liste[i].Count ? liste[i][j] : null))).ToArray()) };
                var sira = i;
                if (siraSec is not null) Tiklama.Bagla(kart, () => siraSec(sira));
                dikey.Children.Add(kart);
            }
            g.Children.Add(dikey);
            return g;
        }
        foreach (var s in sut)
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = Genislik(s.Genislik), MinWidth = s.MinGenislik ?? 0 });
        void Satir(IReadOnlyList<object?> hucreler, int sira, bool baslik, bool kalin)
        {
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var r = g.RowDefinitions.Count - 1;
            var zemin = new Border { Background = baslik ? new SolidColorBrush(Color.FromRgb(0xf2, 0xf2, 0xf2)) : Brushes.Transparent,
                BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(0, 0, 0, 1) };
            Grid.SetColumnSpan(zemin, Math.Max(1, sut.Count));
            Hucre(g, zemin, r, 0);
            if (!baslik && siraSec is not null) Tiklama.Bagla(zemin, () => siraSec(sira));
            for (var j = 0; j < sut.Count && j < hucreler.Count; j++)
            {
                var e = Oge(hucreler[j]);
                if (e is TextBlock t)
                {
                    t.FontWeight = baslik || kalin ? FontWeights.SemiBold : FontWeights.Normal;
                    t.TextAlignment = sut[j].Saga ? TextAlignment.Right : TextAlignment.Left;
                    t.IsHitTestVisible = false;
                }
                if (e is FrameworkElement f) { f.Margin = new Thickness(6, 4, 6, 4); f.VerticalAlignment = VerticalAlignment.Center; }
                Hucre(g, e, r, j);
            }
        }
        Satir(sut.Select(s => (object?)s.Baslik).ToList(), -1, true, false);
        for (var i = 0; i < liste.Count; i++) Satir(liste[i], i, false, false);
        if (toplamSatiri is not null) Satir(toplamSatiri.ToList(), -1, false, true);
        return g;
    }

    private static GridLength Genislik(string? g)
    {
        if (string.IsNullOrEmpty(g) || g == "*") return new GridLength(1, GridUnitType.Star);
        if (g.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        return g.EndsWith('*') ? new GridLength(double.Parse(g[..^1], inv), GridUnitType.Star) : new GridLength(double.Parse(g, inv));
    }

    // ---------- Fields ----------

    /// <summary>Fields laid out in rows of twelfths by their widths.</summary>
    public static UIElement Form(params (UIElement Alan, AlanGenisligi Genislik)[] alanlar)
    {
        var g = new Grid();
        for (var i = 0; i < 12; i++) g.ColumnDefinitions.Add(new ColumnDefinition());
        int satir = -1, sutun = 12;
        foreach (var (alan, genislik) in alanlar)
        {
            var w = (int)genislik;
            if (sutun + w > 12) { g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); satir++; sutun = 0; }
            if (alan is FrameworkElement f) f.Margin = new Thickness(0, 0, 10, 10);
            Grid.SetColumnSpan(alan, w);
            Hucre(g, alan, satir, sutun);
            sutun += w;
        }
        return g;
    }

    public static MetinAlani Metin(string etiket, string? deger = null, string? yer = null, bool zorunlu = false, string? onEk = null, string? sonEk = null, int maxLen = 0) =>
        new(etiket, deger, yer, zorunlu, false, maxLen);

    public static MetinAlani UzunMetin(string etiket, string? deger = null, string? yer = null) => new(etiket, deger, yer, false, true, 0);

    /// <summary>A number field with its decimal digits and an optional minimum and maximum.</summary>
    public static SayiAlani Sayi(string? etiket, decimal? deger = null, int decimalDigit = 0, string? yer = null, bool zorunlu = false,
        string? onEk = null, string? sonEk = null, decimal? min = null, decimal? maks = null) =>
        new(etiket, deger, decimalDigit, yer, zorunlu, min, maks);

    public static TarihAlani Tarih(string? etiket, DateTime? deger = null, bool zorunlu = false) => new(etiket, deger, zorunlu);

    public static SecimAlani Secim(string etiket, IEnumerable<SecimOgesi> ogeler, string? secili = null, string? emptyText = null) =>
        new(etiket, ogeler, secili, emptyText);

    public static OnayAlani OnayKutusu(string etiket, bool deger = false) => new(etiket, deger);
}
