using CY.Arayuz;
using CY.Veri;

namespace AkuaDefter.Tests;

/// <summary>A scratch database joined to the sector as the host joins it, signed in as an administrator.</summary>
public class Ortam : IDisposable
{
    readonly string klasor = Directory.CreateTempSubdirectory("akd-").FullName;
    public Uygulama App { get; }
    public string Klasor => klasor;

    public Ortam()
    {
        App = Baslat.Baglan(new AkuaDefterSektoru(), Path.Combine(klasor, "akd.db"));
        Baslat.YoneticiOturumu(App);
        App.AyarYaz("cikti_klasoru", klasor);
    }

    public long K(string tablo, Kayit k, long? id = null, List<Kayit>? kalemler = null)
        => App.Kaydet(tablo, k, id, kalemler, KaydetSecenek.SessizSecenek);

    public Kayit Bul(string tablo, long id) => App.Bul(tablo, id);

    /// <summary>The message of the rule that refuses <paramref name="islem"/>.</summary>
    public static string Red(Action islem) => Assert.Throws<Hata>(islem).Message;

    /// <summary>A facility, a species, a unit, a feed and an active batch stocked <paramref name="gun"/> days from today.</summary>
    public (long Tesis, long Tur, long Unite, long Yem, long Parti) Kur(string kod, int gun = -10, long adet = 1000, double g = 100)
    {
        var tesis = K("tesis", new Kayit { ["kod"] = kod, ["ad"] = "Tesis " + kod, ["aylik_sicaklik"] = string.Join(";", Enumerable.Repeat("10", 12)) });
        var tur = K("balik_turu", new Kayit
        {
            ["ad"] = "Alabalık " + kod, ["varsayilan_tgc"] = 2, ["hedef_hasat_g"] = 350, ["min_buyume_sicaklik"] = 3,
            ["max_yem_sicaklik"] = 21, ["o2_azalt_esik"] = 7, ["o2_alarm"] = 6, ["o2_durdur_esik"] = 5, ["min_aclik_saat"] = 48,
        });
        var unite = K("unite", new Kayit { ["kod"] = "U-1", ["tesis_id"] = tesis, ["unite_tipi"] = "beton_havuz", ["en_m"] = 4, ["boy_m"] = 40, ["su_derinligi_m"] = 1.25m });
        var yem = K("malzeme", new Kayit { ["ad"] = "Yem " + kod, ["malzeme_turu"] = "yem", ["birim"] = "kg" }, kalemler: []);
        var parti = K("balik_parti", new Kayit
        {
            ["unite_id"] = unite, ["balik_turu_id"] = tur, ["stoklama_tarihi"] = Tr.TarihEkle(Tr.Bugun(), gun),
            ["stoklama_adet"] = adet, ["stoklama_ort_g"] = g, ["parti_tgc"] = 2, ["yem_malzeme_id"] = yem,
        });
        return (tesis, tur, unite, yem, parti);
    }

    public virtual void Dispose()
    {
        App.Dispose();
        Directory.Delete(klasor, true);
        GC.SuppressFinalize(this);
    }
}

/// <summary>The scratch database with the demo company written by the sector's demo (d.Demo), as the demo command writes it.</summary>
public sealed class DemoOrtam : Ortam
{
    public DemoOrtam() => Baslat.DemoYukle(App);
}
