// Stand-in for the missing CY host framework: every registration a sector makes, and the lists the host reads.
using CY.Arayuz;
using CY.Belge;

namespace CY.Veri;

public sealed class Davranis
{
    readonly Dictionary<string, List<(string Alan, Func<Kayit, Uygulama, object?> Hesap)>> sanallar = [];
    readonly Dictionary<string, List<Func<Kayit, Kayit?, Uygulama, List<Kayit>?, Kayit>>> kaydetOnce = [];
    readonly Dictionary<string, List<Action<Kayit, Kayit?, Uygulama, List<Kayit>?>>> kaydetSonra = [];
    readonly Dictionary<string, List<Action<Kayit, Uygulama>>> silOnce = [];
    readonly Dictionary<string, List<Action<Kayit, Uygulama>>> silSonra = [];
    readonly Dictionary<string, List<Func<Kayit, Uygulama, object?>>> detaylar = [];
    readonly Dictionary<string, Func<Kayit, Uygulama, string?>> renkler = [];
    readonly Dictionary<string, List<(string Alan, Func<Uygulama, object?> Deger)>> varsayilanlar = [];

    public List<(string Ad, Func<Uygulama, SayfaBaglami, object?> Ciz)> Sayfalar { get; } = [];
    public List<(string Ad, Func<Uygulama, SayfaBaglami, object?> Ciz)> Raporlar { get; } = [];
    public List<(int Sira, Func<Uygulama, object?> Ciz)> Panolar { get; } = [];
    public Dictionary<string, Action<BelgeYazici, Kayit, Uygulama>> Belgeler { get; } = [];
    public List<(string Ad, Action<Uygulama> Calistir)> Testler { get; } = [];
    public Action<Uygulama>? DemoYukleyici { get; private set; }

    static void Ekle<T>(Dictionary<string, List<T>> sozluk, string tablo, T deger)
    {
        if (!sozluk.TryGetValue(tablo, out var liste)) sozluk[tablo] = liste = [];
        liste.Add(deger);
    }

    static IEnumerable<T> Al<T>(Dictionary<string, List<T>> sozluk, string tablo)
        => sozluk.TryGetValue(tablo, out var liste) ? liste : [];

    public void Sanal(string tablo, string alan, Func<Kayit, Uygulama, object?> f) => Ekle(sanallar, tablo, (alan, f));
    public void KaydetOnce(string tablo, Func<Kayit, Kayit?, Uygulama, List<Kayit>?, Kayit> f) => Ekle(kaydetOnce, tablo, f);
    public void KaydetSonra(string tablo, Action<Kayit, Kayit?, Uygulama, List<Kayit>?> f) => Ekle(kaydetSonra, tablo, f);
    public void SilOnce(string tablo, Action<Kayit, Uygulama> f) => Ekle(silOnce, tablo, f);
    public void SilSonra(string tablo, Action<Kayit, Uygulama> f) => Ekle(silSonra, tablo, f);
    public void DetayEk(string tablo, Func<Kayit, Uygulama, object?> f) => Ekle(detaylar, tablo, f);
    public void SatirRengi(string tablo, Func<Kayit, Uygulama, string?> f) => renkler[tablo] = f;
    public void Varsayilan(string tablo, string alan, Func<Uygulama, object?> f) => Ekle(varsayilanlar, tablo, (alan, f));
    public void PanoOzel(int sira, Func<Uygulama, object?> f) => Panolar.Add((sira, f));
    public void Rapor(string ad, Func<Uygulama, SayfaBaglami, object?> f) => Raporlar.Add((ad, f));
    public void Sayfa(string ad, Func<Uygulama, SayfaBaglami, object?> f) => Sayfalar.Add((ad, f));
    public void BelgeYaz(string ad, Action<BelgeYazici, Kayit, Uygulama> f) => Belgeler[ad] = f;
    public void Demo(Action<Uygulama> f) => DemoYukleyici = f;
    public void Test(string ad, Action<Uygulama> f) => Testler.Add((ad, f));

    public IEnumerable<(string Alan, Func<Kayit, Uygulama, object?> Hesap)> Sanallar(string tablo) => Al(sanallar, tablo);
    public IEnumerable<string> SanalAlanlar(string tablo) => Sanallar(tablo).Select(s => s.Alan);
    public IEnumerable<Func<Kayit, Kayit?, Uygulama, List<Kayit>?, Kayit>> KaydetOnceler(string tablo) => Al(kaydetOnce, tablo);
    public IEnumerable<Action<Kayit, Kayit?, Uygulama, List<Kayit>?>> KaydetSonralar(string tablo) => Al(kaydetSonra, tablo);
    public IEnumerable<Action<Kayit, Uygulama>> SilOnceler(string tablo) => Al(silOnce, tablo);
    public IEnumerable<Action<Kayit, Uygulama>> SilSonralar(string tablo) => Al(silSonra, tablo);
    public IEnumerable<Func<Kayit, Uygulama, object?>> DetayEkleri(string tablo) => Al(detaylar, tablo);
    public IEnumerable<(string Alan, Func<Uygulama, object?> Deger)> Varsayilanlar(string tablo) => Al(varsayilanlar, tablo);
    public string? Renk(string tablo, Kayit k, Uygulama app) => renkler.TryGetValue(tablo, out var f) ? f(k, app) : null;
}
