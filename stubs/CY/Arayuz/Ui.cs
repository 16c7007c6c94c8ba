// Stand-in for the missing CY host framework: the plain WPF pieces pages, reports and panels are built from
// (Ui), the stack they return (Yigin), what a page returns (SayfaIcerigi) and the yes/no question (Ileti).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>A stack with a fixed gap between its children; children added later get the gap too.</summary>
public sealed class Yigin : StackPanel
{
    public double Aralik { get; }

    public Yigin(Orientation yon, double aralik)
    {
        Orientation = yon;
        Aralik = aralik;
    }

    protected override void OnVisualChildrenChanged(DependencyObject? eklenen, DependencyObject? cikan)
    {
        base.OnVisualChildrenChanged(eklenen, cikan);
        // A child that already has a margin of its own keeps it.
        if (eklenen is FrameworkElement fe && Children.IndexOf(fe) > 0 && fe.Margin == default)
            fe.Margin = Orientation == Orientation.Vertical ? new Thickness(0, Aralik, 0, 0) : new Thickness(Aralik, 0, 0, 0);
    }
}

/// <summary>What a page returns when it has more than its content: a title, a subtitle and action buttons for the host's header.</summary>
public sealed class SayfaIcerigi(UIElement icerik, string? baslik = null)
{
    public UIElement Icerik { get; } = icerik;
    public string? Baslik { get; set; } = baslik;
    public string? AltBaslik { get; set; }
    public List<UIElement> Aksiyonlar { get; } = [];
}

public static class Ileti
{
    /// <summary>Asks a yes/no question in a small modal window; true when the user chose <paramref name="evet"/>.</summary>
    public static bool Sor(string mesaj, string baslik = "Onay", string evet = "Evet", string hayir = "Vazgeç")
    {
        var pencere = new Window
        {
            Title = baslik, SizeToContent = SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Application.Current?.MainWindow,
        };
        var evetD = new Button { Content = evet, IsDefault = true, Padding = new Thickness(12, 4, 12, 4), Margin = new Thickness(0, 0, 8, 0) };
        var hayirD = new Button { Content = hayir, IsCancel = true, Padding = new Thickness(12, 4, 12, 4) };
        evetD.Click += (_, _) => pencere.DialogResult = true;
        pencere.Content = new StackPanel
        {
            Margin = new Thickness(18),
            Children =
            {
                new TextBlock { Text = mesaj, TextWrapping = TextWrapping.Wrap, MaxWidth = 420 },
                new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 16, 0, 0), Children = { evetD, hayirD } },
            },
        };
        return pencere.ShowDialog() == true;
    }
}

public static class Ui
{
    // ---------- text

    /// <param name="degistirme">Secondary text, in the muted colour.</param>
    /// <param name="sec">Wrap long text.</param>
    public static TextBlock Yazi(string metin, bool degistirme = false, double boyut = 13, bool kalin = false, bool sec = false)
    {
        var t = new TextBlock { Text = metin, FontSize = boyut };
        if (kalin) t.FontWeight = FontWeights.SemiBold;
        if (degistirme) t.SetResourceReference(TextBlock.ForegroundProperty, RenkPaleti.Anahtar("gri", "Metin"));
        if (sec) t.TextWrapping = TextWrapping.Wrap;
        return t;
    }

    public static TextBlock Kalin(string metin, double boyut = 13) => Yazi(metin, boyut: boyut, kalin: true);

    /// <param name="altRengi">A brush resource key for the lower line (e.g. "DangerBrush").</param>
    public static StackPanel IkiSatir(string ust, string alt, bool kalin = false, string? altRengi = null)
    {
        var a = Yazi(alt, true, 11.5);
        if (altRengi is not null) a.SetResourceReference(TextBlock.ForegroundProperty, altRengi);
        return new StackPanel { Children = { Yazi(ust, kalin: kalin), a } };
    }

    /// <summary>Text made of parts: a string, or (text, bold).</summary>
    public static TextBlock ZenginYazi(params object[] parcalar)
    {
        var t = new TextBlock { TextWrapping = TextWrapping.Wrap };
        foreach (var p in parcalar)
            t.Inlines.Add(p is ValueTuple<string, bool> (var metin, var kalin)
                ? new Run(metin) { FontWeight = kalin ? FontWeights.SemiBold : FontWeights.Normal }
                : new Run(Cevir.Metin(p)));
        return t;
    }

    public static TextBlock Ipucu(string metin) => Yazi(metin, true, 12);

    public static TextBlock Baslik(string metin, int seviye = 2)
        => Yazi(metin, boyut: seviye switch { 1 => 22, 2 => 18, 3 => 15, _ => 13 }, kalin: true);

    public static TextBlock UstBaslik(string metin) => Yazi(metin, kalin: true);

    public static TextBlock Baglanti(string metin, Action tik)
    {
        var link = new Hyperlink(new Run(metin));
        link.Click += (_, _) => tik();
        return new TextBlock(link);
    }

    /// <summary>Label and value rows; a value is text or an element.</summary>
    public static UIElement TanimListesi(params (string Etiket, object? Deger)[] ogeler)
    {
        var g = new Grid();
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        foreach (var (etiket, deger) in ogeler)
        {
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var e = Yazi(etiket, true);
            e.Margin = new Thickness(0, 3, 14, 3);
            UIElement d = deger as UIElement ?? Yazi(Cevir.Metin(deger), sec: true);
            if (d is FrameworkElement fe && fe.Margin == default) { fe.Margin = new Thickness(0, 3, 0, 3); fe.HorizontalAlignment = HorizontalAlignment.Left; }
            Grid.SetRow(e, g.RowDefinitions.Count - 1);
            Grid.SetRow(d, g.RowDefinitions.Count - 1);
            Grid.SetColumn(d, 1);
            g.Children.Add(e);
            g.Children.Add(d);
        }
        return g;
    }

    // ---------- badges, notices, empty states

    /// <param name="yumusak">Light background with the colour's text; otherwise white text on the colour.</param>
    public static Border Rozet(string metin, string renk, bool yumusak = false)
    {
        var t = new TextBlock { Text = metin, FontSize = 11.5 };
        var r = new Border { Child = t, Padding = new Thickness(7, 1, 7, 2), CornerRadius = new CornerRadius(9), BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
        r.SetResourceReference(Border.BorderBrushProperty, RenkPaleti.Anahtar(renk));
        if (yumusak)
        {
            r.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(renk, "Zemin"));
            t.SetResourceReference(TextBlock.ForegroundProperty, RenkPaleti.Anahtar(renk, "Metin"));
        }
        else
        {
            r.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(renk));
            t.Foreground = Brushes.White;
        }
        return r;
    }

    /// <summary>The option label of a field's value as a light badge; null for an empty value.</summary>
    public static Border? SecimRozeti(Uygulama app, string tablo, string alan, object? deger)
        => Cevir.Bos(deger) ? null : Rozet(app.Goster(tablo, alan, deger), "gri", true);

    /// <param name="tur">hata, uyari, bilgi or basari.</param>
    public static Border Uyari(string mesaj, string tur = "uyari")
    {
        var renk = TurRengi(tur);
        var t = new TextBlock { Text = mesaj, TextWrapping = TextWrapping.Wrap };
        t.SetResourceReference(TextBlock.ForegroundProperty, RenkPaleti.Anahtar(renk, "Metin"));
        var b = new Border { Child = t, Padding = new Thickness(10, 7, 10, 7), CornerRadius = new CornerRadius(6), BorderThickness = new Thickness(1) };
        b.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(renk, "Zemin"));
        b.SetResourceReference(Border.BorderBrushProperty, RenkPaleti.Anahtar(renk));
        return b;
    }

    internal static string TurRengi(string tur) => tur switch { "hata" => "kirmizi", "uyari" => "sari", "basari" => "yesil", _ => "mavi" };

    /// <summary>An empty state: the message and, when given, an action under it. The icon is not drawn.</summary>
    public static Yigin Bos(string mesaj, string ikon, UIElement? aksiyon = null)
    {
        var y = YiginKur(Orientation.Vertical, 10, Yazi(mesaj, true, 13, sec: true), aksiyon);
        y.HorizontalAlignment = HorizontalAlignment.Center;
        y.Margin = new Thickness(0, 12, 0, 12);
        if (aksiyon is FrameworkElement fe) fe.HorizontalAlignment = HorizontalAlignment.Center;
        return y;
    }

    // ---------- buttons

    /// <param name="tur">ana, ikincil, hayalet, basari or tehlike.</param>
    /// <param name="simge">The icon's name; icons are not drawn.</param>
    public static Button Buton(string metin, string tur, string simge, Action onTik)
    {
        var b = new Button { Content = metin, Padding = new Thickness(12, 4, 12, 4), HorizontalAlignment = HorizontalAlignment.Left };
        switch (tur)
        {
            case "ana": b.FontWeight = FontWeights.SemiBold; b.SetResourceReference(Control.ForegroundProperty, "AccentBrush"); break;
            case "basari": b.SetResourceReference(Control.ForegroundProperty, "OkBrush"); break;
            case "tehlike": b.SetResourceReference(Control.ForegroundProperty, "DangerBrush"); break;
            case "hayalet": b.Background = Brushes.Transparent; break;
        }
        b.Click += (_, _) => onTik();
        return b;
    }

    /// <summary>Buttons side by side; the selected one is marked.</summary>
    public static Yigin Segment(IEnumerable<(string Etiket, bool Secili, Action Tik)> ogeler)
    {
        var y = new Yigin(Orientation.Horizontal, 4);
        foreach (var (etiket, secili, tik) in ogeler)
        {
            var b = Buton(etiket, secili ? "ana" : "ikincil", "", tik);
            if (secili)
            {
                b.BorderThickness = new Thickness(2);
                b.SetResourceReference(Control.BorderBrushProperty, "AccentBrush");
            }
            y.Children.Add(b);
        }
        return y;
    }

    // ---------- containers

    public static Yigin Dikey(double aralik, params UIElement?[] ogeler) => YiginKur(Orientation.Vertical, aralik, ogeler);

    public static Yigin Yatay(double aralik, params UIElement?[] ogeler)
    {
        var y = YiginKur(Orientation.Horizontal, aralik, ogeler);
        foreach (var c in y.Children.OfType<FrameworkElement>()) c.VerticalAlignment = VerticalAlignment.Center;
        return y;
    }

    static Yigin YiginKur(Orientation yon, double aralik, params UIElement?[] ogeler)
    {
        var y = new Yigin(yon, aralik);
        foreach (var o in ogeler) if (o is not null) y.Children.Add(o);
        return y;
    }

    /// <summary>A bordered card; with a title and an action in its head when given.</summary>
    public static Border Kart(UIElement icerik, string? baslik = null, UIElement? aksiyon = null)
    {
        UIElement govde = icerik;
        if (baslik is not null || aksiyon is not null)
        {
            var bas = new DockPanel { Margin = new Thickness(0, 0, 0, 10) };
            if (aksiyon is not null) { DockPanel.SetDock(aksiyon, Dock.Right); bas.Children.Add(aksiyon); }
            bas.Children.Add(Yazi(baslik ?? "", boyut: 14, kalin: true, sec: true));
            govde = new DockPanel { Children = { bas, icerik } };
            DockPanel.SetDock(bas, Dock.Top);
        }
        var k = new Border { Child = govde, Padding = new Thickness(14), CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(1), Background = Brushes.White };
        k.SetResourceReference(Border.BorderBrushProperty, RenkPaleti.Anahtar("gri"));
        return k;
    }

    /// <summary>A titled section (no border).</summary>
    public static Yigin Bolum(string baslik, UIElement icerik) => Dikey(8, UstBaslik(baslik), icerik);

    /// <summary>Elements in rows of <paramref name="sutun"/> equal columns, each at least <paramref name="asgariGenislik"/> wide.</summary>
    public static Grid Izgara(IEnumerable<UIElement> ogeler, int sutun = 2, double aralik = 16, double asgariGenislik = 0)
        => IzgaraKur(ogeler.ToList(), sutun, aralik, asgariGenislik);

    public static Grid Izgara(params UIElement[] ogeler) => IzgaraKur(ogeler.ToList(), 2, 16, 0);

    /// <summary>Like <see cref="Izgara(IEnumerable{UIElement}, int, double, double)"/>, with the columns chosen so every row holds about as many elements (8 in at most 4 columns: 4 + 4, 5: 3 + 2).</summary>
    public static Grid DengeliIzgara(IEnumerable<UIElement> ogeler, int sutun = 4, double aralik = 16, double asgariGenislik = 0)
    {
        var liste = ogeler.ToList();
        var satir = Math.Max((liste.Count + sutun - 1) / Math.Max(sutun, 1), 1);
        return IzgaraKur(liste, Math.Max((liste.Count + satir - 1) / satir, 1), aralik, asgariGenislik);
    }

    public static Grid DengeliIzgara(params UIElement[] ogeler) => DengeliIzgara(ogeler, 4);

    static Grid IzgaraKur(List<UIElement> ogeler, int sutun, double aralik, double asgariGenislik)
    {
        sutun = Math.Max(sutun, 1);
        var g = new Grid();
        for (int j = 0; j < sutun; j++)
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = asgariGenislik });
        for (int i = 0; i < ogeler.Count; i++)
        {
            if (i % sutun == 0) g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var o = ogeler[i];
            // Gaps between cells: half on each side between columns, the whole above every row but the first.
            var hucre = new Border { Child = o, Padding = new Thickness(i % sutun == 0 ? 0 : aralik / 2, i < sutun ? 0 : aralik, (i % sutun == sutun - 1) ? 0 : aralik / 2, 0) };
            Grid.SetRow(hucre, i / sutun);
            Grid.SetColumn(hucre, i % sutun);
            g.Children.Add(hucre);
        }
        return g;
    }

    /// <summary>Scrolls its content sideways; the mouse wheel still scrolls the page around it.</summary>
    public static ScrollViewer YatayKaydirici(UIElement icerik)
    {
        var s = new ScrollViewer { Content = icerik, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled };
        s.PreviewMouseWheel += (_, e) =>
        {
            if (e.Handled || VisualTreeHelper.GetParent(s) is not UIElement ust) return;
            e.Handled = true;
            ust.RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = UIElement.MouseWheelEvent, Source = s });
        };
        return s;
    }

    // ---------- figures

    /// <summary>A figure: title, value in the accent colour, and a detail line.</summary>
    public static Border Istatistik(string baslik, string deger, string icon, string accent, string? detay = null)
    {
        var d = Yazi(deger, boyut: 20, kalin: true, sec: true);
        d.SetResourceReference(TextBlock.ForegroundProperty, RenkPaleti.Anahtar(accent, "Metin"));
        var y = Dikey(3, Yazi(baslik, true, 12, sec: true), d, string.IsNullOrEmpty(detay) ? null : Yazi(detay, true, 11.5, sec: true));
        var k = new Border { Child = y, Padding = new Thickness(12, 10, 12, 10), CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(1, 1, 1, 1), Background = Brushes.White };
        k.SetResourceReference(Border.BorderBrushProperty, RenkPaleti.Anahtar(accent));
        return k;
    }

    /// <summary>Vertical bars with the value above and the label below each; <paramref name="bicim"/> is "sayi" at every caller.</summary>
    public static UIElement CubukGrafik(IEnumerable<(string Etiket, double Deger)> veri, string bicim, double yukseklik, string renk = "ana")
    {
        var liste = veri.ToList();
        if (liste.Count == 0) return Ipucu("Gösterilecek veri yok.");
        var enBuyuk = liste.Max(v => Math.Abs(v.Deger));
        var g = new Grid();
        g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(yukseklik) });
        g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        for (int i = 0; i < liste.Count; i++)
        {
            var (etiket, deger) = liste[i];
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 26 });
            var cubuk = new Rectangle { Margin = new Thickness(3, 0, 3, 0), Height = enBuyuk > 0 ? Math.Max(Math.Abs(deger) / enBuyuk * (yukseklik - 20), 1) : 1 };
            cubuk.SetResourceReference(Shape.FillProperty, RenkPaleti.Anahtar(renk));
            var ust = Yazi(Tr.SayiKisa(deger, 1), true, 10.5);
            ust.HorizontalAlignment = HorizontalAlignment.Center;
            var sutun = new StackPanel { VerticalAlignment = VerticalAlignment.Bottom, Children = { ust, cubuk } };
            var alt = Yazi(etiket, true, 10.5, sec: true);
            alt.TextAlignment = TextAlignment.Center;
            alt.Margin = new Thickness(1, 3, 1, 0);
            Grid.SetColumn(sutun, i);
            Grid.SetColumn(alt, i);
            Grid.SetRow(alt, 1);
            g.Children.Add(sutun);
            g.Children.Add(alt);
        }
        return g;
    }

    /// <param name="oran">0 to 1.</param>
    public static ProgressBar IlerlemeCubugu(double oran, string renk)
    {
        var p = new ProgressBar { Minimum = 0, Maximum = 1, Value = Math.Clamp(oran, 0, 1), Height = 8 };
        p.SetResourceReference(Control.ForegroundProperty, RenkPaleti.Anahtar(renk));
        return p;
    }

    // ---------- tables

    public static TabloSutunu Sutun(string baslik, bool hizali = false, string? genislik = null) => new(baslik, hizali, genislik);

    /// <param name="son">The footer row (totals).</param>
    /// <param name="onTikla">Row click, with the row's index.</param>
    /// <param name="bos">Text shown when there are no rows.</param>
    /// <param name="baslikSatiri">Show the column titles.</param>
    /// <param name="satirRengi">A row's colour name (by index), for its background.</param>
    /// <param name="kaydir">Scroll sideways instead of squeezing the columns.</param>
    public static TabloGorunumu Tablo(IEnumerable<TabloSutunu> sutunlar, IEnumerable<IEnumerable<object?>> satirlar, IEnumerable<object?>? son = null,
        Action<int>? onTikla = null, string? bos = null, bool baslikSatiri = true, Func<int, string?>? satirRengi = null, bool kaydir = false)
        => new(sutunlar.ToList(), satirlar.Select(s => (IReadOnlyList<object?>)s.ToList()).ToList(), son?.ToList(), onTikla, bos, baslikSatiri, satirRengi, kaydir);

    /// <summary>The same table, for callers that name the row click <c>satir</c>.</summary>
    public static TabloGorunumu Tablo(IEnumerable<TabloSutunu> sutunlar, IEnumerable<IEnumerable<object?>> satirlar, Action<int> satir, string? bos = null)
        => Tablo(sutunlar, satirlar, null, satir, bos);

    /// <summary>The same table with its columns given one by one (up to nine), then the rows by name.</summary>
    public static TabloGorunumu Tablo(TabloSutunu s1, TabloSutunu? s2 = null, TabloSutunu? s3 = null, TabloSutunu? s4 = null, TabloSutunu? s5 = null,
        TabloSutunu? s6 = null, TabloSutunu? s7 = null, TabloSutunu? s8 = null, TabloSutunu? s9 = null,
        IEnumerable<IEnumerable<object?>>? satirlar = null, IEnumerable<object?>? son = null, Action<int>? onSec = null, string? varsayilan = null)
        => Tablo(new[] { s1, s2, s3, s4, s5, s6, s7, s8, s9 }.OfType<TabloSutunu>(), satirlar ?? [], son, onSec, varsayilan);

    // ---------- fields and forms

    public static MetinAlani Metin(string? etiket, string? deger = null, string? yerTutucu = null, bool cok = false) => new(etiket, deger, yerTutucu, cok);

    /// <param name="birim">A unit shown after the box ("₺/kg").</param>
    public static SayiAlani Sayi(string? etiket, decimal? deger, int basamak = 2, string? birim = null) => new(etiket, deger, basamak, birim);

    public static SecimAlani Secim(string? etiket, IEnumerable<SecimOgesi> ogeler, string? secili = null, string? bosEtiket = null)
        => new(etiket, ogeler, secili, bosEtiket);

    /// <param name="secenekler">Value → label.</param>
    public static SecimAlani Secim(string? etiket, IReadOnlyDictionary<string, string> secenekler, string? secili = null, string? bosEtiket = null)
        => new(etiket, secenekler.Select(s => new SecimOgesi(s.Key, s.Value)), secili, bosEtiket);

    public static TarihAlani Tarih(string? etiket, DateTime? deger) => new(etiket, deger);

    public static OnayAlani OnayKutusu(string etiket, bool secili) => new(etiket, secili);

    /// <summary>Fields in rows of twelve parts: Genis 12, Yarim 6, Ucte 4, Ceyrek 3.</summary>
    public static Grid Form(params (UIElement Uye, AlanGenisligi Gen)[] alanlar)
    {
        var g = new Grid();
        for (int j = 0; j < 12; j++) g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        int satir = -1, sutun = 12;
        foreach (var (uye, gen) in alanlar)
        {
            var pay = gen switch { AlanGenisligi.Yarim => 6, AlanGenisligi.Ucte => 4, AlanGenisligi.Ceyrek => 3, _ => 12 };
            if (sutun + pay > 12) { g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); satir++; sutun = 0; }
            if (uye is FrameworkElement fe && fe.Margin == default) fe.Margin = new Thickness(0, 0, 10, 8);
            Grid.SetRow(uye, satir);
            Grid.SetColumn(uye, sutun);
            Grid.SetColumnSpan(uye, pay);
            g.Children.Add(uye);
            sutun += pay;
        }
        return g;
    }
}
