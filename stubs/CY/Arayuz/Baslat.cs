// Stand-in for the missing CY framework: the start of CY.Arayuz — command line (test, demo, ekran) and the window.
using System.IO;
using CY.Veri;
using MySqlConnector;

namespace CY.Arayuz;

/// <summary>Starts a sector: "test", "demo", "ekran &lt;folder&gt;", or the window with no argument.</summary>
public static class Baslat
{
    /// <summary>The environment variable with the database connection string.</summary>
    public const string VeritabaniAyari = "CY_VERITABANI";

    public static Uygulama? Uygulama { get; private set; }
    public static ArayuzSektoru? Sektor { get; private set; }

    public static int Calistir(ArayuzSektoru sektor, string[] args)
    {
        Sektor = sektor;
        var d = new Davranis();
        sektor.Davranislar(d);
        var baglanti = Baglanti(sektor);
        try
        {
            return args.FirstOrDefault() switch
            {
                "test" => Test(d, baglanti),
                "demo" => Demo(d, baglanti),
                "ekran" => Pencere.Ekran(sektor, Ac(d, baglanti), args.ElementAtOrDefault(1) ?? "ekran"),
                _ => Pencere.Ac(sektor, Ac(d, baglanti), baglanti),
            };
        }
        catch (Exception e) when (e is MySqlException or Hata)
        {
            Console.Error.WriteLine(e.Message);
            return 2;
        }
    }

    /// <summary>The setting's connection string, else this machine's server with the sector's own database.</summary>
    public static MySqlConnectionStringBuilder Baglanti(ArayuzSektoru sektor)
    {
        var ad = sektor.Marka.AsciiAd.ToLowerInvariant();
        return new MySqlConnectionStringBuilder(Environment.GetEnvironmentVariable(VeritabaniAyari)
                                                ?? $"Server=localhost;User ID={ad};Password={ad};Database={ad}")
        { TreatTinyAsBoolean = false, CharacterSet = "utf8mb4" };
    }

    private static Uygulama Ac(Davranis d, MySqlConnectionStringBuilder baglanti) => Uygulama = new Uygulama(d, baglanti.ConnectionString);

    /// <summary>The framework's own tables: settings (key → text) and users.</summary>
    private const string CerceveTablolari = """
        CREATE TABLE `ayar` (`anahtar` VARCHAR(190) PRIMARY KEY, `deger` TEXT NULL) COMMENT 'Ayarlar||||';
        CREATE TABLE `kullanici` (`id` BIGINT AUTO_INCREMENT PRIMARY KEY, `ad_soyad` VARCHAR(120) NOT NULL COMMENT 'Ad soyad',
          `eposta` VARCHAR(190) NOT NULL UNIQUE COMMENT 'E-posta', `sifre` VARCHAR(200) NOT NULL COMMENT 'Şifre',
          `rol` VARCHAR(30) NOT NULL COMMENT 'Rol', `aktif` TINYINT(1) NOT NULL DEFAULT 1 COMMENT 'Aktif') COMMENT 'Kullanıcılar|ad_soyad|||';
        """;

    /// <summary>Drops and creates the database and applies the schema next to the program (sema.sql).</summary>
    public static Uygulama Kur(Davranis d, MySqlConnectionStringBuilder baglanti)
    {
        var sunucu = new MySqlConnectionStringBuilder(baglanti.ConnectionString) { Database = string.Empty };
        using (var b = new MySqlConnection(sunucu.ConnectionString))
        {
            b.Open();
            var ad = Veritabani.Ad(baglanti.Database);
            new MySqlCommand($"DROP DATABASE IF EXISTS {ad}; CREATE DATABASE {ad} CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci", b).ExecuteNonQuery();
        }
        var app = Ac(d, baglanti);
        app.Db.Sorgu(CerceveTablolari);
        app.Db.Sorgu(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sema.sql")));
        return app;
    }

    /// <summary>Runs the sector's registered demo loaders.</summary>
    public static void DemoYukle(Uygulama app)
    {
        foreach (var yukle in app.Davranis.DemoYukleyiciler) yukle(app);
    }

    private static int Demo(Davranis d, MySqlConnectionStringBuilder baglanti)
    {
        DemoYukle(Kur(d, baglanti));
        Console.WriteLine("Demo verisi yüklendi: " + baglanti.Database);
        return 0;
    }

    /// <summary>A test database with the demo data, then every registered test as the system user.</summary>
    private static int Test(Davranis d, MySqlConnectionStringBuilder baglanti)
    {
        var testBaglanti = new MySqlConnectionStringBuilder(baglanti.ConnectionString) { Database = baglanti.Database + "_test" };
        var app = Kur(d, testBaglanti);
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CY_CIKTI")))
            Environment.SetEnvironmentVariable("CY_CIKTI", Path.Combine(Path.GetTempPath(), testBaglanti.Database));
        DemoYukle(app);
        int gecen = 0, kalan = 0;
        foreach (var (ad, calistir) in d.Testler)
        {
            app.Kimlik.OturumAc((Kayit?)null);
            try
            {
                calistir(app);
                gecen++;
                Console.WriteLine("ok    " + ad);
            }
            catch (Exception e)
            {
                kalan++;
                Console.WriteLine("FAIL  " + ad + ": " + e.Message);
            }
        }
        Console.WriteLine($"{gecen} passed, {kalan} failed");
        return kalan == 0 ? 0 : 1;
    }
}
