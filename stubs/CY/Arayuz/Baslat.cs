// Stand-in for the missing CY host framework: the host's start — sector base type, brand, screen scenarios,
// and the command line (test, demo, belge, ekran; signed in as an administrator) or, on Windows, sign-in and the main window.
using System.IO;
using System.Runtime.CompilerServices;
using CY.Belge;
using CY.Veri;

namespace CY.Arayuz;

public sealed class Marka
{
    public string Ad { get; init; } = "";
    public string AsciiAd { get; init; } = "";
    public string UrunKodu { get; init; } = "";
    public string Sektor { get; init; } = "";
    public string Slogan { get; init; } = "";
    public string Renk { get; init; } = "";
    public string Ikon { get; init; } = "";
    public string Surum { get; init; } = "";
    public string[] GirisMaddeleri { get; init; } = [];
}

/// <summary>A screen the host can open: target "s:page" or "r:report", with its page parameters.</summary>
public sealed record EkranSenaryosu(string Ad, string Hedef, object? Parametreler = null);

/// <summary>A sector plugged into the host: its brand, its registrations and its screen scenarios.</summary>
public abstract class ArayuzSektoru
{
    public abstract Marka Marka { get; }
    public virtual string GirisBasligi => Marka.Slogan;
    public virtual string FirmaEtiketi => "Firma";
    public virtual string FirmaOrnegi => "";
    public virtual string DemoFirmaAdi => "";
    public abstract void Davranislar(Davranis d);
    public virtual IEnumerable<EkranSenaryosu> EkranSenaryolari(Uygulama app) => [];
}

public static class Baslat
{
    /// <summary>The database file: CY_VERITABANI, else &lt;AsciiAd&gt;.db in the current folder.</summary>
    public static string VeritabaniDosyasi(ArayuzSektoru sektor)
        => Environment.GetEnvironmentVariable("CY_VERITABANI") is { Length: > 0 } dosya ? dosya : sektor.Marka.AsciiAd + ".db";

    /// <summary>
    /// Joins a sector to a database: reads its schema (&lt;AsciiAd&gt;.sema beside its assembly), opens or creates
    /// the database, and registers the sector. The command line, the window and the tests all start here.
    /// </summary>
    public static Uygulama Baglan(ArayuzSektoru sektor, string dosya)
    {
        var klasor = Path.GetDirectoryName(sektor.GetType().Assembly.Location) ?? AppContext.BaseDirectory;
        var sema = Sema.Oku(Path.Combine(klasor, sektor.Marka.AsciiAd + ".sema"));
        var d = new Davranis();
        sektor.Davranislar(d);
        var app = new Uygulama(dosya, sema, d, sektor);
        Gezgin.Uygulama = app;
        return app;
    }

    /// <summary>Signs in as an administrator, creating one on a database that has none.</summary>
    public static void YoneticiOturumu(Uygulama app)
    {
        var id = app.Db.DegerTam("SELECT `id` FROM `kullanici` WHERE `rol` = 'yonetici' ORDER BY `id` LIMIT 1");
        app.Kimlik.OturumAc(id != 0 ? id : app.KullaniciOlustur("Yönetici", "yonetici@demo.local", "Demo1234", "yonetici"));
    }

    /// <summary>Runs one of the sector's own tests on a scratch database of its own, signed in as an administrator.</summary>
    public static void TestCalistir(ArayuzSektoru sektor, string ad)
    {
        var dosya = Path.Combine(Path.GetTempPath(), "cy-test-" + Guid.NewGuid().ToString("N") + ".db");
        try
        {
            using var app = Baglan(sektor, dosya);
            YoneticiOturumu(app);
            var test = app.Davranis.Testler.Find(t => t.Ad == ad);
            (test.Calistir ?? throw new ArgumentException("Böyle bir test yok: " + ad))(app);
        }
        finally { File.Delete(dosya); }
    }

    public static int Calistir(ArayuzSektoru sektor, string[] args)
    {
        var komut = args.Length > 0 ? args[0] : "";
        try
        {
            switch (komut)
            {
                case "test": return Testler(sektor);
                case "demo": return Demo(sektor);
                case "ekran": return Ekranlar(sektor);
                case "belge" when args.Length == 4:
                {
                    using var app = Baglan(sektor, VeritabaniDosyasi(sektor));
                    YoneticiOturumu(app);
                    Console.WriteLine(BelgeServisi.Yazdir(app, args[1], Cevir.Tam(args[2]), args[3]));
                    return 0;
                }
                case "" when OperatingSystem.IsWindows(): return Pencere(sektor);
                default:
                    Console.WriteLine($"{sektor.Marka.Ad} {sektor.Marka.Surum}: the window needs Windows. Commands: test | demo | belge TABLO ID AD | ekran");
                    return komut == "" ? 0 : 2;
            }
        }
        catch (Hata h)
        {
            Console.Error.WriteLine(h.Message);
            return 1;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static int Pencere(ArayuzSektoru sektor)
    {
        var app = Baglan(sektor, VeritabaniDosyasi(sektor));
        return AnaPencere.Ac(app, sektor);
    }

    /// <summary>The names of the sector's own tests (d.Test), in registration order.</summary>
    public static IEnumerable<string> TestAdlari(ArayuzSektoru sektor)
    {
        var d = new Davranis();
        sektor.Davranislar(d);
        return d.Testler.Select(t => t.Ad);
    }

    static int Testler(ArayuzSektoru sektor)
    {
        int gecen = 0, kalan = 0;
        foreach (var ad in TestAdlari(sektor))
        {
            try { TestCalistir(sektor, ad); gecen++; Console.WriteLine("ok   " + ad); }
            catch (Exception e) { kalan++; Console.WriteLine("FAIL " + ad + ": " + e.Message); }
        }
        Console.WriteLine($"{gecen} passed, {kalan} failed");
        return kalan == 0 ? 0 : 1;
    }

    /// <summary>Writes the sector's demo company, signed in as an administrator, in one transaction.</summary>
    public static void DemoYukle(Uygulama app)
    {
        YoneticiOturumu(app);
        var yukle = app.Davranis.DemoYukleyici ?? throw new Hata("Bu sektörün demo verisi yok.");
        app.Db.Islem(() => { yukle(app); return 0; });
    }

    static int Demo(ArayuzSektoru sektor)
    {
        var dosya = VeritabaniDosyasi(sektor);
        File.Delete(dosya);
        using var app = Baglan(sektor, dosya);
        DemoYukle(app);
        Console.WriteLine("Demo: " + Path.GetFullPath(dosya));
        foreach (var t in app.Sema.Tablolar.Keys)
            Console.WriteLine($"  {t,-22} {app.Db.DegerTam($"SELECT COUNT(*) FROM {app.Db.Q(t)}"),6}");
        foreach (var (tur, mesaj) in app.Bildirimler) Console.WriteLine($"  [{tur}] {mesaj}");
        return 0;
    }

    static int Ekranlar(ArayuzSektoru sektor)
    {
        using var app = Baglan(sektor, VeritabaniDosyasi(sektor));
        foreach (var s in sektor.EkranSenaryolari(app))
            Console.WriteLine($"{s.Ad,-34} {s.Hedef,-22} {string.Join(", ", new SayfaBaglami(s.Parametreler).Parametreler.Select(p => p.Key + "=" + Cevir.Metin(p.Value)))}");
        return 0;
    }
}
