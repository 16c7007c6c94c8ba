// Stand-in for the missing CY host framework: the host's main window (after sign-in; navigation, content area, notices),
// the record card, the new-record form and the record form they share.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CY.Veri;

namespace CY.Arayuz;

public static class AnaPencere
{
    /// <summary>Signs in through the sign-in window, then runs the main window until it is closed; returns the exit code.</summary>
    public static int Ac(Uygulama app, ArayuzSektoru sektor)
    {
        // The sign-in window is the first window, so WPF takes it as the main window: nothing shuts down
        // by itself until the real main window is set.
        var uygulama = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        RenkPaleti.Yukle(uygulama.Resources, sektor.Marka.Renk);
        // An error no page caught (e.g. a Hata from a button) becomes a notice instead of ending the program.
        uygulama.DispatcherUnhandledException += (_, e) =>
        {
            app.Bildir("hata", HataMetni(e.Exception));
            e.Handled = true;
        };
        if (new GirisPenceresi(app, sektor).ShowDialog() != true) return 0;
        var pencere = new Pencere(app, sektor);
        uygulama.MainWindow = pencere;
        uygulama.ShutdownMode = ShutdownMode.OnMainWindowClose;
        return uygulama.Run(pencere);
    }

    internal static string HataMetni(Exception e) => e is Hata ? e.Message : e.GetType().Name + ": " + e.Message;

    /// <summary>Runs a drawing function; an error shows as an error notice in its place.</summary>
    internal static object? Guvenli(Func<object?> ciz)
    {
        try { return ciz(); }
        catch (Exception e) { return Ui.Uyari(HataMetni(e), "hata"); }
    }

    /// <summary>What a page, report, widget or panel returned, as an element.</summary>
    internal static UIElement Eleman(object? sonuc) => sonuc switch
    {
        SayfaIcerigi s => s.Icerik,
        UIElement e => e,
        null => Ui.Bos("Gösterilecek bir şey yok.", ""),
        _ => Ui.Yazi(Cevir.Metin(sonuc), sec: true),
    };

    /// <summary>A field's value as shown in lists: linked record's name, option label, Turkish dates and numbers.</summary>
    internal static string DegerMetni(Uygulama app, string tablo, SemaAlan? a, object? d)
    {
        if (Cevir.Bos(d)) return "";
        if (a?.Baglanti is { } hedef && app.Sema.Tablolar.ContainsKey(hedef)) return app.GorunumAdi(hedef, Cevir.Tam(d));
        if (a?.Secenekler.Count > 0) return app.Goster(tablo, a.Ad, d);
        return a?.Tur switch
        {
            "tarih" => Tr.TarihBicim(d),
            "tarihsaat" => Tr.TarihSaatBicim(d),
            "bool" => Cevir.Bool(d) ? "✓" : "",
            "metin" or "tam" or "liste" => Cevir.Metin(d),
            _ => Cevir.SayisalMi(d) ? Tr.SayiKisa(d, 2) : Cevir.Metin(d),
        };
    }

    internal static string Etiket(SemaAlan a) => a.Baslik.Length > 0 ? a.Baslik : a.Ad;
}

/// <summary>The main window: navigation on the left, the current view with its header, notices at the bottom.</summary>
sealed class Pencere : Window
{
    readonly Uygulama app;
    readonly ArayuzSektoru sektor;
    readonly ListBox gezinti = new() { BorderThickness = new Thickness(0) };
    readonly TextBlock baslik = Ui.Baslik("", 1);
    readonly TextBlock altBaslik = Ui.Ipucu("");
    readonly WrapPanel aksiyonlar = new();
    readonly ScrollViewer icerik = new() { HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Padding = new Thickness(20, 12, 20, 20) };
    readonly StackPanel bildirimler = new() { Margin = new Thickness(20, 0, 20, 8) };
    Action? yenile;          // draws the current view again
    string? gorunenTablo;    // the table whose list is shown; "" for the dashboard

    public Pencere(Uygulama app, ArayuzSektoru sektor)
    {
        this.app = app;
        this.sektor = sektor;
        Title = sektor.Marka.Ad + " " + sektor.Marka.Surum;
        Width = 1320;
        Height = 860;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        SetResourceReference(BackgroundProperty, RenkPaleti.Anahtar("gri", "Zemin"));

        var marka = Ui.Yazi(sektor.Marka.Ad, boyut: 18, kalin: true);
        marka.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
        var markaKutusu = Ui.Dikey(2, marka, Ui.Yazi(sektor.GirisBasligi, true, 11.5, sec: true));
        markaKutusu.Margin = new Thickness(12, 12, 12, 10);
        var sol = new DockPanel { Width = 270, Background = Brushes.White, Children = { markaKutusu, gezinti } };
        DockPanel.SetDock(markaKutusu, Dock.Top);

        var bas = Ui.Dikey(4, baslik, altBaslik, aksiyonlar);
        bas.Margin = new Thickness(20, 16, 20, 0);
        var sag = new DockPanel { Children = { bas, bildirimler, icerik } };
        DockPanel.SetDock(bas, Dock.Top);
        DockPanel.SetDock(bildirimler, Dock.Bottom);
        var kok = new DockPanel { Children = { sol, sag } };
        DockPanel.SetDock(sol, Dock.Left);
        Content = kok;

        gezinti.SelectionChanged += (_, _) => { if (gezinti.SelectedItem is ListBoxItem { Tag: Action ac }) ac(); };
        GezintiKur();

        Gezgin.SayfaAcici = SayfaAc;
        Gezgin.KayitAcici = (t, id) => new KayitKarti(app, t, id) { Owner = this }.Show();
        Gezgin.YeniKayitAcici = (t, doldur) => YeniKayitFormu.Sor(app, t, doldur, Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? this);
        KayitIslemleri.Degisti += TabloDegisti;
        app.Bildirildi += Bildirildi;
        Closed += (_, _) =>
        {
            KayitIslemleri.Degisti -= TabloDegisti;
            app.Bildirildi -= Bildirildi;
            Gezgin.SayfaAcici = null;
            Gezgin.KayitAcici = null;
            Gezgin.YeniKayitAcici = null;
        };
        PanoAc();
    }

    void GezintiKur()
    {
        Grup("Pano");
        Oge("Pano", PanoAc);
        Grup("Sayfalar");
        foreach (var (ad, ciz) in app.Davranis.Sayfalar) Oge(Ad(ad), () => Ciz(Ad(ad), ciz, new SayfaBaglami()));
        Grup("Raporlar");
        foreach (var (ad, ciz) in app.Davranis.Raporlar) Oge(Ad(ad), () => Ciz(Ad(ad), ciz, new SayfaBaglami()));
        Grup("Ekran senaryoları");
        foreach (var s in sektor.EkranSenaryolari(app)) Oge(s.Ad, () => HedefAc(s.Hedef, s.Parametreler));
        Grup("Tablolar");
        foreach (var t in app.Sema.Tablolar.Values)
        {
            Oge(t.Etiket, () => Goster(t.Etiket, () => TabloListesi(t.Ad), t.Ad));
        }
    }

    void Grup(string ad) => gezinti.Items.Add(new ListBoxItem { Content = Ui.UstBaslik(ad), IsEnabled = false, Margin = new Thickness(0, 8, 0, 0) });

    void Oge(string ad, Action ac) => gezinti.Items.Add(new ListBoxItem { Content = ad, Tag = ac, Padding = new Thickness(14, 3, 6, 3) });

    /// <summary>"saha-girisi" → "Saha girisi".</summary>
    static string Ad(string ad) => ad.Length == 0 ? ad : char.ToUpperInvariant(ad[0]) + ad[1..].Replace('-', ' ');

    /// <summary>The dashboard: every widget in its order, each in a card.</summary>
    void PanoAc() => Goster("Pano", () => Ui.Dikey(16, app.Davranis.Panolar.OrderBy(p => p.Sira)
        .Select(p => (UIElement?)Ui.Kart(AnaPencere.Eleman(AnaPencere.Guvenli(() => p.Ciz(app))))).ToArray()), "");

    /// <summary>Gezgin.Sayfa: a page (or report) by name.</summary>
    void SayfaAc(string ad, object? parametreler)
    {
        var ciz = app.Davranis.Sayfalar.Concat(app.Davranis.Raporlar).FirstOrDefault(s => s.Ad == ad).Ciz;
        if (ciz is null) { app.Bildir("hata", "Böyle bir sayfa yok: " + ad); return; }
        gezinti.SelectedItem = null;
        Ciz(Ad(ad), ciz, new SayfaBaglami(parametreler));
        Activate();
    }

    /// <summary>A screen scenario's target: "s:page" or "r:report".</summary>
    void HedefAc(string hedef, object? parametreler)
    {
        var p = hedef.Split(':', 2);
        var liste = p[0] == "r" ? app.Davranis.Raporlar : app.Davranis.Sayfalar;
        var ciz = p.Length == 2 ? liste.FirstOrDefault(s => s.Ad == p[1]).Ciz : null;
        if (ciz is null) app.Bildir("hata", "Ekran bulunamadı: " + hedef);
        else Ciz(Ad(p[1]), ciz, new SayfaBaglami(parametreler));
    }

    /// <summary>A page or report; SayfaBaglami.Yenile draws it again with its current parameters.</summary>
    void Ciz(string ad, Func<Uygulama, SayfaBaglami, object?> ciz, SayfaBaglami b)
    {
        b.YenileIslemi = () => Goster(ad, () => ciz(app, b), null, false);
        Goster(ad, () => ciz(app, b));
    }

    void Goster(string ad, Func<object?> uret, string? tablo = null, bool yeni = true)
    {
        yenile = () => Goster(ad, uret, tablo, false);
        gorunenTablo = tablo;
        baslik.Text = ad;
        altBaslik.Text = "";
        aksiyonlar.Children.Clear();
        var sonuc = AnaPencere.Guvenli(uret);
        if (sonuc is SayfaIcerigi s)
        {
            if (!string.IsNullOrEmpty(s.Baslik)) baslik.Text = s.Baslik;
            altBaslik.Text = s.AltBaslik ?? "";
            foreach (var a in s.Aksiyonlar)
            {
                if (a is FrameworkElement fe) fe.Margin = new Thickness(0, 6, 8, 0);
                aksiyonlar.Children.Add(a);
            }
        }
        icerik.Content = AnaPencere.Eleman(sonuc);
        if (yeni) icerik.ScrollToHome();
    }

    /// <summary>One table's records (newest first), coloured by the sector's row colours; a click opens the card.</summary>
    object TabloListesi(string tablo)
    {
        var t = app.Sema.Tablolar[tablo];
        var alanlar = t.Alanlar.Take(8).ToList();
        var satirlar = app.Db.Satirlar($"SELECT * FROM {app.Db.Q(tablo)} ORDER BY `id` DESC LIMIT 500");
        // Row colours may read virtual fields (a permit's status), so such tables are read with them.
        if (app.Davranis.SanalAlanlar(tablo).Any()) satirlar = satirlar.Select(s => app.Bul(tablo, s.Id)).ToList();
        var sutunlar = alanlar.Select(a => new TabloSutunu(AnaPencere.Etiket(a), a.Tur == "sayi" && a.Secenekler.Count == 0, "*", 90))
            .Prepend(new TabloSutunu("#", true, "Auto"));
        var hucreler = satirlar.Select(s => alanlar.Select(a => (object?)AnaPencere.DegerMetni(app, tablo, a, s[a.Ad])).Prepend(s.Id)).ToList();
        var liste = Ui.Tablo(sutunlar, hucreler, null, i => Gezgin.Ac(tablo, satirlar[i].Id), "Kayıt yok.", true,
            i => app.Davranis.Renk(tablo, satirlar[i], app), true);
        return new SayfaIcerigi(Ui.Kart(liste))
        {
            AltBaslik = satirlar.Count + " kayıt" + (satirlar.Count == 500 ? " (en yeni 500)" : ""),
            Aksiyonlar = { Ui.Buton("Yeni kayıt", "ana", "ekle", () => Gezgin.YeniKayit(tablo)) },
        };
    }

    /// <summary>KayitIslemleri.Duyur: the shown list of that table, or the dashboard, is drawn again.</summary>
    void TabloDegisti(string tablo)
    {
        if (gorunenTablo == tablo || gorunenTablo == "") yenile?.Invoke();
    }

    /// <summary>app.Bildir: the newest notices above the bottom edge; a click dismisses one.</summary>
    void Bildirildi(string tur, string mesaj) => Dispatcher.Invoke(() =>
    {
        var u = Ui.Uyari(mesaj, tur);
        u.Margin = new Thickness(0, 6, 0, 0);
        u.ToolTip = "Kapatmak için tıklayın";
        u.MouseLeftButtonUp += (_, _) => bildirimler.Children.Remove(u);
        bildirimler.Children.Insert(0, u);
        while (bildirimler.Children.Count > 5) bildirimler.Children.RemoveAt(bildirimler.Children.Count - 1);
    });
}

/// <summary>Gezgin.Ac: a record's fields (and lines), its computed fields, its detail panels, save, delete and its documents.</summary>
sealed class KayitKarti : Window
{
    readonly Uygulama app;
    readonly string tablo;
    readonly long id;
    KayitFormu? form;

    public KayitKarti(Uygulama app, string tablo, long id)
    {
        this.app = app;
        this.tablo = tablo;
        this.id = id;
        Width = 1000;
        Height = 780;
        SetResourceReference(BackgroundProperty, RenkPaleti.Anahtar("gri", "Zemin"));
        // Any saved change (here or elsewhere) redraws the card, so panels show fresh figures.
        app.Bul(tablo, id);   // a missing record throws here (a notice), before the window exists
        KayitIslemleri.Degisti += Degisti;
        Closed += (_, _) => KayitIslemleri.Degisti -= Degisti;
        Ciz();
    }

    void Degisti(string _) => Ciz();

    void Ciz()
    {
        Kayit k;
        try { k = app.Bul(tablo, id); }
        catch (Hata) { Close(); return; }
        var t = app.Sema.Tablolar[tablo];
        Title = t.Etiket + " · " + app.GorunumAdi(tablo, id);
        form = new KayitFormu(app, tablo, k, t.Kalem is null ? null : app.Kalemler(tablo, id));

        var dugmeler = new WrapPanel();
        dugmeler.Children.Add(Ui.Buton("Kaydet", "ana", "kaydet", Kaydet));
        dugmeler.Children.Add(Ui.Buton("Sil", "tehlike", "sil", Sil));
        foreach (var ad in t.Belgeler)
            dugmeler.Children.Add(Ui.Buton("Yazdır: " + ad, "hayalet", "yazdir", () => KayitIslemleri.Dene(app, () => Gezgin.Yazdir(tablo, id, ad))));
        foreach (var d in dugmeler.Children.OfType<FrameworkElement>()) d.Margin = new Thickness(0, 0, 8, 0);

        var govde = Ui.Dikey(14, Ui.Baslik(Title, 2), dugmeler, Ui.Kart(form.Eleman, "Alanlar"));
        var sanal = app.Davranis.SanalAlanlar(tablo)
            .Select(a => (t.Alan(a) is { } sa ? AnaPencere.Etiket(sa) : a, (object?)AnaPencere.DegerMetni(app, tablo, t.Alan(a), k[a]))).ToArray();
        if (sanal.Length > 0) govde.Children.Add(Ui.Kart(Ui.TanimListesi(sanal), "Hesaplanan alanlar"));
        foreach (var ek in app.Davranis.DetayEkleri(tablo))
            if (AnaPencere.Guvenli(() => ek(k, app)) is { } panel) govde.Children.Add(Ui.Kart(AnaPencere.Eleman(panel)));
        Content = new ScrollViewer { Content = govde, Padding = new Thickness(16), HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled };
    }

    void Kaydet()
    {
        if (form is null) return;
        var k = form.Degisenler();
        var kalemler = form.Kalemler();
        if (k.Count == 0 && kalemler is null) { app.Bildir("bilgi", "Değişiklik yok."); return; }
        if (KayitIslemleri.Dene(app, () => app.Kaydet(tablo, k, id, kalemler))) KayitIslemleri.Duyur(tablo);
    }

    void Sil()
    {
        if (!Ileti.Sor(Title + " silinecek. Emin misiniz?", "Kaydı sil", "Sil", "Vazgeç")) return;
        var ad = Title;
        if (!KayitIslemleri.Dene(app, () => app.Sil(tablo, id))) return;
        Close();
        app.Bildir("basari", ad + " silindi.");
        KayitIslemleri.Duyur(tablo);
    }
}

/// <summary>Gezgin.YeniKayit: a modal form, prefilled from the schema's defaults and the given object; returns the new id.</summary>
sealed class YeniKayitFormu : Window
{
    long? yeniId;

    public static long? Sor(Uygulama app, string tablo, object? doldur, Window sahip)
    {
        var f = new YeniKayitFormu(app, tablo, doldur) { Owner = sahip };
        return f.ShowDialog() == true ? f.yeniId : null;
    }

    YeniKayitFormu(Uygulama app, string tablo, object? doldur)
    {
        var t = app.Sema.Tablolar[tablo];
        Title = "Yeni " + t.Etiket;
        Width = 900;
        Height = 720;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        SetResourceReference(BackgroundProperty, RenkPaleti.Anahtar("gri", "Zemin"));

        var on = new SayfaBaglami(doldur).Parametreler;
        var ilk = new Kayit();
        foreach (var (a, d) in t.Varsayilanlar) ilk[a] = Uygulama.VarsayilanDeger(d);
        foreach (var (a, d) in on) ilk[a] = d;
        var form = new KayitFormu(app, tablo, ilk, null);

        var kaydet = Ui.Buton("Kaydet", "ana", "kaydet", () =>
        {
            // Fields left as they were are not sent, so the save applies the defaults; the given values always go.
            var k = form.Degisenler();
            foreach (var (a, d) in on) if (!k.ContainsKey(a)) k[a] = d;
            if (!KayitIslemleri.Dene(app, () => yeniId = app.Kaydet(tablo, k, null, form.Kalemler()))) return;
            KayitIslemleri.Duyur(tablo);
            DialogResult = true;
        });
        var vazgec = Ui.Buton("Vazgeç", "hayalet", "kapat", () => DialogResult = false);
        vazgec.IsCancel = true;
        var dugmeler = Ui.Yatay(8, kaydet, vazgec);
        dugmeler.Margin = new Thickness(16, 8, 16, 12);
        var kok = new DockPanel
        {
            Children = { dugmeler, new ScrollViewer { Content = Ui.Kart(form.Eleman), Padding = new Thickness(16, 16, 16, 0), HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled } },
        };
        DockPanel.SetDock(dugmeler, Dock.Bottom);
        Content = kok;
    }
}

/// <summary>
/// The editable fields of a record (virtual fields left out) and, for a table with lines, its lines.
/// Reads back only what the user changed, so a save never rewrites values it did not show faithfully.
/// </summary>
sealed class KayitFormu
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    sealed record Girdi(SemaAlan Alan, UIElement Eleman, Func<object?> Oku);

    sealed class Satir(long id, Kayit ilk, List<Girdi> girdiler)
    {
        public long Id => id;
        public Kayit Ilk => ilk;
        public List<Girdi> Girdiler => girdiler;
    }

    readonly Uygulama app;
    readonly Kayit ilk;
    readonly List<Girdi> girdiler;
    readonly SemaTablo? kalemTablosu;
    readonly string ustAlan;
    readonly List<Satir> satirlar = [];
    readonly Yigin satirPaneli = Ui.Dikey(8);
    readonly Dictionary<string, List<SecimOgesi>> kayitSecenekleri = new(StringComparer.Ordinal);
    bool satirEklendiCikti;

    public UIElement Eleman { get; }

    public KayitFormu(Uygulama app, string tablo, Kayit ilk, List<Kayit>? kalemler)
    {
        this.app = app;
        this.ilk = ilk;
        ustAlan = tablo + "_id";
        var t = app.Sema.Tablolar[tablo];
        var sanal = app.Davranis.SanalAlanlar(tablo).ToHashSet();
        girdiler = t.Alanlar.Where(a => !sanal.Contains(a.Ad)).Select(a => Yap(a, ilk[a.Ad])).ToList();
        var govde = Ui.Dikey(12, Ui.Form(girdiler.Select(g => (g.Eleman, AlanGenisligi.Ucte)).ToArray()));
        if (t.Kalem is { } kt && app.Sema.Tablolar.TryGetValue(kt, out kalemTablosu))
        {
            foreach (var s in kalemler ?? []) SatirEkle(s);
            govde.Children.Add(Ui.Kart(satirPaneli, kalemTablosu.Etiket,
                Ui.Buton("Satır ekle", "ikincil", "ekle", () => { SatirEkle(new Kayit()); satirEklendiCikti = true; })));
        }
        Eleman = govde;
    }

    void SatirEkle(Kayit s)
    {
        var satir = new Satir(s.Id, s, kalemTablosu!.Alanlar.Where(a => a.Ad != ustAlan).Select(a => Yap(a, s[a.Ad])).ToList());
        satirlar.Add(satir);
        Border? kutu = null;
        var cikar = Ui.Buton("Satırı çıkar", "hayalet", "sil", () =>
        {
            satirlar.Remove(satir);
            satirPaneli.Children.Remove(kutu);
            satirEklendiCikti = true;
        });
        kutu = Ui.Kart(Ui.Dikey(6, Ui.Form(satir.Girdiler.Select(g => (g.Eleman, AlanGenisligi.Ceyrek)).ToArray()), cikar));
        satirPaneli.Children.Add(kutu);
    }

    /// <summary>The header fields whose value differs from the start.</summary>
    public Kayit Degisenler()
    {
        var k = new Kayit();
        foreach (var g in girdiler)
            if (g.Oku() is var v && Farkli(ilk[g.Alan.Ad], v)) k[g.Alan.Ad] = v;
        return k;
    }

    /// <summary>All lines as they stand when any was added, removed or changed; otherwise null (the stored lines stay).</summary>
    public List<Kayit>? Kalemler()
    {
        if (kalemTablosu is null) return null;
        if (!satirEklendiCikti && !satirlar.Any(s => s.Girdiler.Any(g => Farkli(s.Ilk[g.Alan.Ad], g.Oku())))) return null;
        return satirlar.Select(s =>
        {
            var k = new Kayit();
            if (s.Id > 0) k["id"] = s.Id;
            foreach (var g in s.Girdiler) k[g.Alan.Ad] = g.Oku();
            return k;
        }).ToList();
    }

    static bool Farkli(object? eski, object? yeni)
    {
        if (Cevir.Bos(eski) || Cevir.Bos(yeni)) return Cevir.Bos(eski) != Cevir.Bos(yeni);
        if (Cevir.SayisalMi(eski) && Cevir.SayisalMi(yeni)) return Math.Abs(Cevir.Double(eski) - Cevir.Double(yeni)) > 1e-9;
        return Cevir.Metin(eski) != Cevir.Metin(yeni);
    }

    /// <summary>The input for a field: a choice of records for a link, a choice of options, a number, a date, a check box or text.</summary>
    Girdi Yap(SemaAlan a, object? d)
    {
        var etiket = AnaPencere.Etiket(a);
        if (a.Baglanti is { } hedef && app.Sema.Tablolar.TryGetValue(hedef, out var ht))
        {
            var secili = Cevir.Bos(d) ? null : Cevir.Tam(d).ToString(Inv);
            var ogeler = KayitSecenekleri(ht).ToList();
            if (secili is not null && ogeler.All(o => o.Deger != secili)) ogeler.Insert(0, new SecimOgesi(secili, app.GorunumAdi(ht.Ad, Cevir.Tam(d))));
            var s = new SecimAlani(etiket, ogeler, secili, "—");
            return new(a, s, () => s.SeciliDeger is { } v ? Cevir.Tam(v) : null);
        }
        if (a.Secenekler.Count > 0)
        {
            var s = new SecimAlani(etiket, a.Secenekler.Select(o => new SecimOgesi(o.Key, o.Value)), Cevir.Bos(d) ? null : Cevir.Metin(d), "—");
            // A value the options do not name (e.g. several joined by commas) is kept unless the user picks another.
            return new(a, s, () => s.SeciliDeger ?? (Cevir.Bos(d) || a.Secenekler.ContainsKey(Cevir.Metin(d)) ? null : d));
        }
        switch (a.Tur)
        {
            case "tam":
            case "sayi":
                var n = new SayiAlani(etiket, Cevir.OndalikVeyaNull(d), a.Tur == "tam" ? 0 : 6, null) { SabitBasamak = false };
                return new(a, n, () => n.Deger is not { } x ? null : a.Tur == "tam" ? (long)Math.Round(x) : (double)x);
            case "tarih":
                var t = new TarihAlani(etiket, Cevir.Tarih(d));
                return new(a, t, () => t.Deger?.ToString("yyyy-MM-dd", Inv));
            case "bool":
                var o = new OnayAlani(etiket, Cevir.Bool(d));
                return new(a, o, () => o.Deger ? 1L : Cevir.Bos(d) ? null : 0L);
            default:
                var m = new MetinAlani(etiket, Cevir.Metin(d), null, false);
                return new(a, m, () => m.Deger.Length > 0 ? m.Deger : null);
        }
    }

    /// <summary>The newest 500 records of a linked table by their display text (read once per form).</summary>
    List<SecimOgesi> KayitSecenekleri(SemaTablo ht)
    {
        if (kayitSecenekleri.TryGetValue(ht.Ad, out var liste)) return liste;
        var alan = ht.GorunumAlani;
        var sql = $"SELECT `id`{(alan is null ? "" : ", " + app.Db.Q(alan) + " AS `g`")} FROM {app.Db.Q(ht.Ad)} ORDER BY `id` DESC LIMIT 500";
        liste = app.Db.Satirlar(sql).Select(s => new SecimOgesi(s.Id.ToString(Inv), s.MetinVeyaNull("g") ?? "#" + s.Id)).ToList();
        kayitSecenekleri[ht.Ad] = liste;
        return liste;
    }
}
