// Stand-in for the missing CY framework: the program window of CY.Arayuz (plain WPF; Windows only).
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CY.Veri;
using MySqlConnector;

namespace CY.Arayuz;

/// <summary>The main window: first run, login, navigation, lists, records, forms, pages and reports.</summary>
public class Pencere
{
    /// <summary>The open window, when the program runs with one.</summary>
    public static Pencere? Acik { get; private set; }

    private readonly ArayuzSektoru _sektor;
    private readonly MySqlConnectionStringBuilder _baglanti;
    private Uygulama _app;
    private readonly Window _pencere = new() { Width = 1280, Height = 860, WindowStartupLocation = WindowStartupLocation.CenterScreen };
    private readonly ContentControl _icerik = new();
    private readonly TextBlock _bildirim = new() { Margin = new Thickness(12, 6, 12, 6), TextWrapping = TextWrapping.Wrap };
    /// <summary>Redraws the current view; the table it shows, for KayitIslemleri.Duyur.</summary>
    private Action? _yenile;
    private string? _tablo;

    private Pencere(ArayuzSektoru sektor, Uygulama app, MySqlConnectionStringBuilder baglanti)
    {
        (_sektor, _app, _baglanti) = (sektor, app, baglanti);
        _pencere.Title = sektor.Marka.Ad;
        app.Bildirici = Bildir;
        KayitIslemleri.Duyuruldu += (tablo, _) => { if (tablo == _tablo) _yenile?.Invoke(); };
    }

    public static int Ac(ArayuzSektoru sektor, Uygulama app, MySqlConnectionStringBuilder baglanti) =>
        Windowsta("Pencere yalnız Windows'ta açılır; bu makinede komutlar: test, demo.", () => Calistir(sektor, app, baglanti));

    /// <summary>WPF runs only on Windows; elsewhere the message and exit code 2.</summary>
    private static int Windowsta(string mesaj, Func<int> calistir)
    {
        if (OperatingSystem.IsWindows()) return calistir();
        Console.Error.WriteLine(mesaj);
        return 2;
    }

    private static int Calistir(ArayuzSektoru sektor, Uygulama app, MySqlConnectionStringBuilder baglanti)
    {
        var uygulama = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
        var p = Acik = new Pencere(sektor, app, baglanti);
        p._pencere.Content = p._icerik;
        if (p.KurulumGerekli()) p.IlkKurulum(); else p.GirisEkrani();
        return uygulama.Run(p._pencere);
    }

    private bool KurulumGerekli()
    {
        try { return _app.Db.DegerTam("SELECT COUNT(*) FROM `kullanici`") == 0; }
        catch (MySqlException) { return true; }
    }

    // ---------- First run and login ----------

    private static PasswordBox Sifre() => new() { Margin = new Thickness(0, 0, 0, 10) };

    private static UIElement Etiketli(string etiket, Control kutu) => Ui.Dikey(3, Ui.Yazi(etiket, true), kutu);

    private static UIElement Ortala(UIElement icerik) => new ScrollViewer
    {
        Content = new Border { Width = 460, Margin = new Thickness(30), HorizontalAlignment = HorizontalAlignment.Center, Child = Ui.Kart(icerik) },
    };

    /// <summary>Company name and the administrator's account, or a start with the demo data.</summary>
    private void IlkKurulum()
    {
        var firma = new TextBox { ToolTip = _sektor.FirmaOrnegi };
        var ad = new TextBox();
        var eposta = new TextBox();
        var sifre = Sifre();
        var hata = Ui.Yazi(string.Empty);
        hata.Foreground = Ui.Renk("kirmizi");
        void Kur(bool demo)
        {
            if ((!demo && firma.Text.Trim().Length == 0) || ad.Text.Trim().Length == 0 || eposta.Text.Trim().Length == 0 || sifre.Password.Length < 6)
            {
                hata.Text = "Firma, ad soyad, e-posta ve en az 6 karakterli şifre gerekli.";
                return;
            }
            try
            {
                _app = Baslat.Kur(_app.Davranis, _baglanti);
                _app.Bildirici = Bildir;
                _app.AyarYaz("firma_adi", demo ? _sektor.DemoFirmaAdi : firma.Text.Trim());
                if (demo) Baslat.DemoYukle(_app);
                _app.KullaniciOlustur(ad.Text.Trim(), eposta.Text.Trim(), sifre.Password, Uygulama.YoneticiRolu);
                _app.Kimlik.GirisYap(eposta.Text, sifre.Password);
                Kabuk();
            }
            catch (Exception e) when (e is Hata or MySqlException) { hata.Text = e.Message; }
        }
        _icerik.Content = Ortala(Ui.Dikey(8,
            Ui.Yazi(_sektor.Marka.Ad + " · ilk kurulum", boyut: 20, kalin: true),
            Etiketli(_sektor.FirmaEtiketi, firma), Ui.Ipucu(_sektor.FirmaOrnegi),
            Etiketli("Yönetici ad soyad", ad), Etiketli("E-posta", eposta), Etiketli("Şifre", sifre), hata,
            Ui.Yatay(8, Ui.Buton("Kur ve başla", "ana", null, () => Kur(false)),
                Ui.Buton("Demo verisiyle başla", "ikincil", null, () => Kur(true), _sektor.DemoFirmaAdi))));
    }

    /// <summary>E-mail and password, under the brand.</summary>
    private void GirisEkrani()
    {
        var m = _sektor.Marka;
        var eposta = new TextBox();
        var sifre = Sifre();
        var hata = Ui.Yazi(string.Empty);
        hata.Foreground = Ui.Renk("kirmizi");
        void Gir()
        {
            if (_app.Kimlik.GirisYap(eposta.Text, sifre.Password)) Kabuk();
            else hata.Text = "E-posta ya da şifre hatalı.";
        }
        var baslik = Ui.Yazi(m.Ad, boyut: 26, kalin: true);
        baslik.Foreground = new BrushConverter().ConvertFromString(m.Renk) as Brush ?? Brushes.Black;
        var maddeler = Ui.Dikey(4, m.GirisMaddeleri.Select(x => (UIElement?)Ui.Yazi("• " + x.Split('|').Last())).ToArray());
        var gir = Ui.Buton("Giriş", "ana", null, Gir);
        gir.IsDefault = true;
        _icerik.Content = Ortala(Ui.Dikey(8, baslik, Ui.Yazi(m.Sektor, true), Ui.Kalin(_sektor.GirisBasligi), maddeler,
            Etiketli("E-posta", eposta), Etiketli("Şifre", sifre), hata, gir, Ui.Ipucu(m.Slogan + " · " + m.Surum)));
    }

    // ---------- The shell ----------

    internal static string Baslikla(string ad) => char.ToUpper(ad[0], Bicim.Kultur) + ad[1..].Replace('-', ' ');

    /// <summary>Navigation on the left (dashboard, tables, pages, reports), the view and the notices.</summary>
    private void Kabuk()
    {
        var d = _app.Davranis;
        var menu = Ui.Dikey(2, Ui.Kalin(_app.Ayar("firma_adi") ?? _sektor.Marka.Ad), Ui.Ipucu(_app.Kimlik.KullaniciAdSoyad ?? string.Empty));
        void Ekle(string etiket, Action git)
        {
            var b = Ui.Buton(etiket, "hayalet", null, git);
            b.HorizontalAlignment = HorizontalAlignment.Stretch;
            b.HorizontalContentAlignment = HorizontalAlignment.Left;
            menu.Children.Add(b);
        }
        Ekle("Pano", Pano);
        menu.Children.Add(Ui.UstBaslik("Kayıtlar"));
        foreach (var t in _app.Sema.Tablolar.Values.Where(t => t.OkuRolleri.Count > 0 && _app.Kimlik.Izin(t.Ad, "oku")))
            Ekle(t.Baslik, () => ListeAc(t.Ad, null));
        menu.Children.Add(Ui.UstBaslik("Ekranlar"));
        foreach (var (ad, _) in d.Sayfalar) Ekle(Baslikla(ad), () => SayfaAc(ad, false, new SayfaBaglami()));
        menu.Children.Add(Ui.UstBaslik("Raporlar"));
        foreach (var (ad, _) in d.Raporlar) Ekle(Baslikla(ad), () => SayfaAc(ad, true, new SayfaBaglami()));

        var kok = new DockPanel();
        var sol = new ScrollViewer { Content = menu, Width = 230, Padding = new Thickness(8) };
        DockPanel.SetDock(sol, Dock.Left);
        DockPanel.SetDock(_bildirim, Dock.Bottom);
        kok.Children.Add(sol);
        kok.Children.Add(_bildirim);
        var gorunum = new ContentControl();
        kok.Children.Add(gorunum);
        _icerik.Content = kok;
        _gorunum = gorunum;
        Pano();
    }

    private ContentControl? _gorunum;

    /// <summary>Shows a view with its title and action buttons; cizim draws it again on refresh.</summary>
    private void Goster(string? tablo, Func<(string Baslik, string? Alt, IEnumerable<UIElement> Aksiyonlar, UIElement Icerik)> cizim)
    {
        void Ciz()
        {
            UIElement sayfa;
            try
            {
                var (baslik, alt, aksiyonlar, icerik) = cizim();
                var ust = new DockPanel { Margin = new Thickness(0, 0, 0, 12) };
                var dugmeler = Ui.Yatay(8, aksiyonlar.ToArray<UIElement?>());
                DockPanel.SetDock(dugmeler, Dock.Right);
                ust.Children.Add(dugmeler);
                ust.Children.Add(Ui.Dikey(2, Ui.Yazi(baslik, boyut: 20, kalin: true), alt is null ? null : Ui.Yazi(alt, true)));
                sayfa = Ui.Dikey(0, ust, icerik);
            }
            catch (Hata e) { sayfa = Ui.Uyari(e.Message, "hata"); }
            if (_gorunum is not null) _gorunum.Content = new ScrollViewer { Content = sayfa, Padding = new Thickness(16), Background = new SolidColorBrush(Color.FromRgb(0xf6, 0xf7, 0xf9)) };
        }
        _tablo = tablo;
        _yenile = Ciz;
        Ciz();
    }

    private void Pano() => Goster(null, () => ("Pano", _app.Ayar("firma_adi"), [],
        Ui.Dikey(16, _app.Davranis.Panolar.OrderBy(p => p.Sira).Select(p => (UIElement?)Ui.Oge(p.Ciz(_app))).ToArray())));

    public void Bildir(string tur, string mesaj)
    {
        _bildirim.Text = mesaj;
        _bildirim.Foreground = Ui.Renk(tur);
    }

    // ---------- Values ----------

    /// <summary>A stored value as shown: option label, record name, Turkish date or number.</summary>
    private string Bicimle(TabloBilgisi t, string alan, object? deger)
    {
        if (deger is null) return string.Empty;
        var k = t.Kolon(alan);
        if (k is null) return deger is decimal s ? Tr.SayiKisa(s, 2) : Cevir.Metin(deger);
        if (k.Secenekler.Count > 0) return _app.Goster(t.Ad, alan, deger);
        if (k.Referans.Length > 0) return Cevir.Tam(deger) == 0 ? string.Empty : _app.GorunumAdi(k.Referans, Cevir.Tam(deger));
        return k.Tip switch
        {
            "date" => Tr.TarihBicim(deger),
            "datetime" or "timestamp" => Tr.TarihSaatBicim(deger),
            "tinyint" => Cevir.Bos(deger) ? "Hayır" : "Evet",
            "decimal" => Tr.SayiKisa(deger, k.Basamak),
            _ => Cevir.Metin(deger),
        };
    }

    private IEnumerable<string> Sanallar(string tablo) => _app.Davranis.Sanallar.Where(s => s.Tablo == tablo).Select(s => s.Alan);

    // ---------- Lists, records, forms ----------

    /// <summary>The table's rows the user may see (ListeKosul), filtered by the given column values.</summary>
    public void ListeAc(string tablo, object? parametreler)
    {
        var t = _app.Sema.Tablo(tablo);
        Goster(tablo, () =>
        {
            var kosul = _app.Motor.Kisitla(tablo, new Kosul());
            foreach (var (a, v) in SayfaBaglami.Olustur(parametreler).Parametreler)
                if (t.Kolon(a) is not null) kosul[a + " ="] = v;
            var satirlar = _app.Listele(tablo, kosul, "`id` DESC", 500);
            var kolonlar = t.Kolonlar.Where(k => k.Ad != "id" && k.Tip is not ("text" or "mediumtext" or "longtext")).Take(9).Select(k => k.Ad)
                .Concat(Sanallar(tablo)).ToList();
            var sutunlar = new List<TabloSutunu> { new(string.Empty, Genislik: "6") }
                .Concat(kolonlar.Select(a => new TabloSutunu(t.Kolon(a)?.Etiket ?? Baslikla(a), t.Kolon(a)?.Tip is "decimal" or "int"))).ToList();
            var renkler = _app.Davranis.SatirRenkleri.Where(r => r.Tablo == tablo).ToList();
            var rows = satirlar.Select(s =>
            {
                var renk = renkler.Select(r => r.Renk(s, _app)).LastOrDefault(r => r is not null);
                UIElement serit = new Border { Background = renk is null ? Brushes.Transparent : Ui.Renk(renk), Width = 5, MinHeight = 18 };
                return (IEnumerable<object?>)new object?[] { serit }.Concat(kolonlar.Select(a => (object?)Bicimle(t, a, s[a]))).ToList();
            }).ToList();
            var yeni = _app.Kimlik.Izin(tablo, "yaz") ? new UIElement[] { Ui.Buton("Yeni", "ana", null, () => { if (FormAc(tablo, null, parametreler) is { } id) KayitAc(tablo, id); }) } : [];
            return (t.Baslik, satirlar.Count + " kayıt", yeni, Ui.Kart(Ui.Tablo(sutunlar, rows, siraSec: i => KayitAc(tablo, satirlar[i].Id))));
        });
    }

    /// <summary>A record: its fields, the sector's sections, its actions, documents, edit and delete.</summary>
    public void KayitAc(string tablo, long id)
    {
        var t = _app.Sema.Tablo(tablo);
        if (!_app.Motor.ErisimVar(tablo, id))
        {
            Bildir("hata", "Bu kayda erişiminiz yok.");
            return;
        }
        Goster(tablo, () =>
        {
            var k = _app.Bul(tablo, id) ?? throw new Hata("Kayıt bulunamadı.");
            var aksiyonlar = new List<UIElement>();
            for (var i = 0; i < t.Islemler.Count; i++)
            {
                var (sira, sayfa) = (i, t.Islemler[i]);
                if (_app.Davranis.IslemKosullari.Where(x => x.Tablo == tablo && x.Islem == sira).All(x => x.Kosul(k, _app)))
                    aksiyonlar.Add(Ui.Buton(Baslikla(sayfa), "ikincil", null, () => SayfaAc(sayfa, false, new SayfaBaglami { Varlik = tablo, Id = id })));
            }
            foreach (var belge in t.Belgeler)
                aksiyonlar.Add(Ui.Buton("Yazdır: " + Baslikla(belge), "hayalet", "yazdir", () => Dene(() => Gezgin.Yazdir(tablo, id, belge))));
            if (_app.Kimlik.Izin(tablo, "yaz"))
            {
                aksiyonlar.Add(Ui.Buton("Düzenle", "ana", null, () => { if (FormAc(tablo, id, null) is not null) _yenile?.Invoke(); }));
                aksiyonlar.Add(Ui.Buton("Sil", "tehlike", null, () =>
                {
                    if (Sor("Bu kayıt silinsin mi?", t.Baslik, "Sil", "Vazgeç") && Dene(() => _app.Sil(tablo, id)))
                    {
                        Bildir("basari", "Silindi.");
                        ListeAc(tablo, null);
                    }
                }));
            }
            var alanlar = t.Kolonlar.Where(c => c.Ad != "id").Select(c => c.Ad).Concat(Sanallar(tablo))
                .Select(a => (t.Kolon(a)?.Etiket ?? Baslikla(a), (object)Bicimle(t, a, k[a]))).ToArray();
            var bolumler = _app.Davranis.DetayEkleri.Where(x => x.Tablo == tablo).Select(x => (UIElement?)Ui.Kart(Ui.Oge(x.Ciz(k, _app))));
            return (t.Baslik + " · " + _app.GorunumAdi(tablo, id), null, aksiyonlar,
                Ui.Dikey(16, new UIElement?[] { Ui.Kart(Ui.TanimListesi(alanlar)) }.Concat(bolumler).ToArray()));
        });
    }

    /// <summary>Runs an action; a rule's refusal is shown as a notice. False when refused.</summary>
    private bool Dene(Action eylem)
    {
        try
        {
            eylem();
            return true;
        }
        catch (DogrulamaHatasi e) { Bildir("hata", "Kaydedilemedi: " + string.Join(" ", e.Hatalar.Values)); }
        catch (Hata e) { Bildir("hata", e.Message); }
        return false;
    }

    /// <summary>A form with an input per writable column; the saved id, or null when cancelled.</summary>
    public long? FormAc(string tablo, long? id, object? parametreler)
    {
        var t = _app.Sema.Tablo(tablo);
        if (!_app.Kimlik.Izin(tablo, "yaz")) { Bildir("hata", "Bu tabloya yazma yetkiniz yok."); return null; }
        var k = id is > 0 ? _app.Bul(tablo, id.Value) ?? new Kayit() : new Kayit();
        if (id is not > 0)
            foreach (var c in t.Kolonlar.Where(c => c.Yazilir && c.Varsayilan is { } v && !v.Contains('(')))
                k[c.Ad] = c.Varsayilan!.Trim('\'');
        foreach (var (a, v) in SayfaBaglami.Olustur(parametreler).Parametreler) k[a] = v;
        foreach (var (tt, kanca) in _app.Davranis.FormOnceler)
            if (tt == tablo) kanca(k, _app, id);

        var girdiler = new List<(string Alan, Func<object?> Oku)>();
        var alanlar = new List<(UIElement, AlanGenisligi)>();
        foreach (var c in t.Kolonlar.Where(c => c.Yazilir))
        {
            var etiket = c.Etiket + (c.Zorunlu ? " *" : string.Empty);
            (UIElement Alan, Func<object?> Oku) g;
            if (c.Secenekler.Count > 0)
            {
                var s = Ui.Secim(etiket, c.Secenekler.Select(x => new SecimOgesi(x.Kod, x.Ad)), k.MetinVeyaNull(c.Ad), "—");
                g = (s, () => s.SeciliDeger);
            }
            else if (c.Referans.Length > 0)
            {
                var adAlani = _app.Sema.Tablo(c.Referans).AdAlani;
                var kayitlar = _app.Db.Satirlar("SELECT `id`" + (adAlani.Length > 0 ? ", " + Veritabani.Ad(adAlani) + " AS ad" : string.Empty)
                                                + " FROM " + Veritabani.Ad(c.Referans) + " ORDER BY `id` DESC LIMIT 1000");
                var s = Ui.Secim(etiket, kayitlar.Select(r => new SecimOgesi(r.Id.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    r.MetinVeyaNull("ad") ?? "#" + r.Id)), k.Tam(c.Ad) == 0 ? null : k.Tam(c.Ad).ToString(System.Globalization.CultureInfo.InvariantCulture), "—");
                g = (s, () => s.SeciliDeger);
            }
            else if (c.Tip == "tinyint")
            {
                var o = Ui.OnayKutusu(etiket, !Cevir.Bos(k[c.Ad]));
                g = (o, () => o.Deger ? 1 : 0);
            }
            else if (c.Tip is "int" or "bigint" or "decimal" or "smallint")
            {
                var n = Ui.Sayi(etiket, k[c.Ad] is null ? null : k.Ondalik(c.Ad), c.Basamak);
                g = (n, () => n.Deger);
            }
            else if (c.Tip == "date")
            {
                var d = Ui.Tarih(etiket, Cevir.Tarih(k[c.Ad]));
                g = (d, () => d.Deger?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
            }
            else
            {
                var m = c.Tip == "text" ? Ui.UzunMetin(etiket, k.Metin(c.Ad)) : Ui.Metin(etiket, k.Metin(c.Ad), c.Tip == "datetime" ? "yyyy-MM-dd HH:mm" : null);
                g = (m, () => m.Deger);
            }
            girdiler.Add((c.Ad, g.Oku));
            alanlar.Add((g.Alan, c.Tip == "text" ? AlanGenisligi.Tam : AlanGenisligi.Yari));
        }

        long? sonuc = null;
        var pencere = new Window
        {
            Title = t.Baslik + (id is > 0 ? " · düzenle" : " · yeni"), Width = 760, Height = 700, Owner = _pencere,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
        };
        var hata = Ui.Yazi(string.Empty);
        hata.Foreground = Ui.Renk("kirmizi");
        void Kaydet()
        {
            var veri = new Kayit();
            foreach (var (alan, oku) in girdiler) veri[alan] = oku();
            try
            {
                sonuc = _app.Kaydet(tablo, veri, id is > 0 ? id : null);
                KayitIslemleri.Duyur(tablo, sonuc);
                pencere.DialogResult = true;
            }
            catch (DogrulamaHatasi e) { hata.Text = string.Join(" ", e.Hatalar.Values); }
            catch (Hata e) { hata.Text = e.Message; }
        }
        pencere.Content = new ScrollViewer
        {
            Padding = new Thickness(16),
            Content = Ui.Dikey(12, Ui.Form(alanlar.ToArray()), hata,
                Ui.Yatay(8, Ui.Buton("Kaydet", "ana", null, Kaydet), Ui.Buton("Vazgeç", "hayalet", null, () => pencere.DialogResult = false))),
        };
        pencere.ShowDialog();
        return sonuc;
    }

    // ---------- Pages and reports ----------

    private static Func<Uygulama, SayfaBaglami, object>? Cizici(Uygulama app, string ad, bool rapor) =>
        (rapor ? app.Davranis.Raporlar : app.Davranis.Sayfalar).FirstOrDefault(x => x.Ad == ad).Ciz;

    /// <summary>Shows a page or report; SayfaBaglami.Yenile draws it again with the current parameters.</summary>
    public void SayfaAc(string ad, bool rapor, SayfaBaglami b)
    {
        var ciz = Cizici(_app, ad, rapor);
        if (ciz is null) { Bildir("hata", "Ekran bulunamadı: " + ad); return; }
        Goster(b.Varlik, () =>
        {
            var (icerik, baslik, alt, aksiyonlar) = Cerceve(ciz(_app, b));
            return (baslik ?? Baslikla(ad), alt, aksiyonlar, icerik);
        });
        b.Yenileyici = _yenile;
    }

    private static (UIElement Icerik, string? Baslik, string? Alt, List<UIElement> Aksiyonlar) Cerceve(object sonuc) =>
        sonuc is SayfaIcerigi s ? (s.Icerik, s.Baslik, s.AltBaslik, s.Aksiyonlar) : (Ui.Oge(sonuc), null, null, []);

    /// <summary>A yes/no question with the given button texts.</summary>
    public bool Sor(string mesaj, string baslik, string evet, string hayir)
    {
        var w = new Window { Title = baslik, SizeToContent = SizeToContent.WidthAndHeight, Owner = _pencere, WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize };
        var metin = Ui.Yazi(mesaj);
        metin.MaxWidth = 420;
        w.Content = new Border
        {
            Padding = new Thickness(18),
            Child = Ui.Dikey(14, metin, Ui.Yatay(8, Ui.Buton(evet, "ana", null, () => w.DialogResult = true), Ui.Buton(hayir, "hayalet", null, () => w.DialogResult = false))),
        };
        return w.ShowDialog() == true;
    }

    // ---------- Screen scenarios ----------

    /// <summary>Renders each screen scenario (s: page, r: report) with its parameters to a PNG in the folder.</summary>
    public static int Ekran(ArayuzSektoru sektor, Uygulama app, string klasor) =>
        Windowsta("Ekran görüntüleri yalnız Windows'ta alınır.", () => EkranCiz(sektor, app, klasor));

    private static int EkranCiz(ArayuzSektoru sektor, Uygulama app, string klasor)
    {
        Directory.CreateDirectory(klasor);
        var hatali = 0;
        foreach (var s in sektor.EkranSenaryolari(app).ToList())
        {
            var ad = s.Hedef[2..];
            var ciz = Cizici(app, ad, s.Hedef.StartsWith("r:", StringComparison.Ordinal));
            if (ciz is null) { Console.WriteLine("yok   " + s.Ad); hatali++; continue; }
            try
            {
                var (icerik, baslik, alt, aksiyonlar) = Cerceve(ciz(app, SayfaBaglami.Olustur(s.Parametreler)));
                var sayfa = new Border
                {
                    Background = Brushes.White, Padding = new Thickness(16), Width = 1280,
                    Child = Ui.Dikey(12, Ui.Yazi(baslik ?? Baslikla(ad), boyut: 20, kalin: true), alt is null ? null : Ui.Yazi(alt, true),
                        Ui.Yatay(8, aksiyonlar.ToArray<UIElement?>()), icerik),
                };
                sayfa.Measure(new Size(1280, double.PositiveInfinity));
                sayfa.Arrange(new Rect(sayfa.DesiredSize));
                sayfa.UpdateLayout();
                var resim = new RenderTargetBitmap((int)Math.Ceiling(sayfa.ActualWidth), (int)Math.Ceiling(Math.Max(1, sayfa.ActualHeight)), 96, 96, PixelFormats.Pbgra32);
                resim.Render(sayfa);
                var png = new PngBitmapEncoder();
                png.Frames.Add(BitmapFrame.Create(resim));
                using var dosya = File.Create(Path.Combine(klasor, s.Ad + ".png"));
                png.Save(dosya);
                Console.WriteLine("ok    " + s.Ad);
            }
            catch (Hata e) { Console.WriteLine("FAIL  " + s.Ad + ": " + e.Message); hatali++; }
        }
        return hatali == 0 ? 0 : 1;
    }
}
