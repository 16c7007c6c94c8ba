// Stand-in for the missing CY host framework: a plain table (header, rows, footer row, row click, row colours).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CY.Veri;

namespace CY.Arayuz;

/// <param name="Hizali">Right-aligned (numbers).</param>
/// <param name="Genislik">"Auto", "*", "2*", or pixels; none = "*".</param>
/// <param name="AsgariGenislik">Minimum width in pixels.</param>
/// <param name="Sar">Wrap long text in the cells.</param>
public sealed record TabloSutunu(string Baslik, bool Hizali = false, string? Genislik = null, double AsgariGenislik = 0, bool Sar = true);

/// <summary>
/// A table drawn on a grid. A cell is an element (placed as it is), null (empty) or any value (its text).
/// </summary>
public sealed class TabloGorunumu : Border
{
    public TabloGorunumu(IReadOnlyList<TabloSutunu> sutunlar, IReadOnlyList<IReadOnlyList<object?>> satirlar, IReadOnlyList<object?>? son,
        Action<int>? onTikla, string? bos, bool baslikSatiri, Func<int, string?>? satirRengi, bool kaydir)
    {
        var izgara = new Grid();
        foreach (var s in sutunlar)
            izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = Genislik(s.Genislik), MinWidth = s.AsgariGenislik });

        if (baslikSatiri)
        {
            var satir = SatirEkle(izgara);
            Zemin(izgara, satir, sutunlar.Count, new Thickness(0, 0, 0, 1), null);
            for (int j = 0; j < sutunlar.Count; j++)
                Yerlestir(izgara, new TextBlock { Text = sutunlar[j].Baslik, FontWeight = FontWeights.SemiBold, FontSize = 12, TextWrapping = TextWrapping.Wrap,
                    TextAlignment = sutunlar[j].Hizali ? TextAlignment.Right : TextAlignment.Left }, satir, j, null);
        }

        for (int i = 0; i < satirlar.Count; i++)
        {
            var satir = SatirEkle(izgara);
            int sira = i;
            var tikla = onTikla is null ? null : (Action)(() => onTikla(sira));
            Zemin(izgara, satir, sutunlar.Count, new Thickness(0, 0, 0, 1), tikla, satirRengi?.Invoke(i));
            for (int j = 0; j < sutunlar.Count && j < satirlar[i].Count; j++)
                if (Hucre(satirlar[i][j], sutunlar[j]) is { } h) Yerlestir(izgara, h, satir, j, tikla);
        }

        if (satirlar.Count == 0)
        {
            var satir = SatirEkle(izgara);
            var yazi = Ui.Ipucu(bos ?? "Kayıt bulunamadı.");
            yazi.Margin = new Thickness(6, 10, 6, 10);
            Grid.SetRow(yazi, satir);
            Grid.SetColumnSpan(yazi, Math.Max(sutunlar.Count, 1));
            izgara.Children.Add(yazi);
        }

        if (son is not null)
        {
            var satir = SatirEkle(izgara);
            Zemin(izgara, satir, sutunlar.Count, new Thickness(0, 1, 0, 0), null);
            for (int j = 0; j < sutunlar.Count && j < son.Count; j++)
                if (Hucre(son[j], sutunlar[j]) is { } h)
                {
                    if (h is TextBlock t) t.FontWeight = FontWeights.SemiBold;
                    Yerlestir(izgara, h, satir, j, null);
                }
        }

        Child = kaydir ? Ui.YatayKaydirici(izgara) : izgara;
    }

    static GridLength Genislik(string? g)
    {
        if (string.IsNullOrWhiteSpace(g) || g == "*") return new GridLength(1, GridUnitType.Star);
        if (g.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
        if (g.EndsWith('*')) return new GridLength(Cevir.Double(g[..^1]), GridUnitType.Star);
        return new GridLength(Cevir.Double(g));
    }

    static int SatirEkle(Grid izgara)
    {
        izgara.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        return izgara.RowDefinitions.Count - 1;
    }

    static UIElement? Hucre(object? deger, TabloSutunu sutun) => deger switch
    {
        null => null,
        UIElement e => e,
        _ => new TextBlock
        {
            Text = Cevir.Metin(deger),
            TextAlignment = sutun.Hizali ? TextAlignment.Right : TextAlignment.Left,
            TextWrapping = sutun.Sar ? TextWrapping.Wrap : TextWrapping.NoWrap,
        },
    };

    /// <summary>The row's background and separator line, under its cells; clickable when the row is.</summary>
    static void Zemin(Grid izgara, int satir, int sutunSayisi, Thickness cizgi, Action? tikla, string? renk = null)
    {
        var zemin = new Border { BorderThickness = cizgi, Background = Brushes.Transparent };
        zemin.SetResourceReference(BorderBrushProperty, RenkPaleti.Anahtar("gri", "Zemin"));
        if (renk is not null) zemin.SetResourceReference(BackgroundProperty, RenkPaleti.Anahtar(renk, "Zemin"));
        Grid.SetRow(zemin, satir);
        Grid.SetColumnSpan(zemin, Math.Max(sutunSayisi, 1));
        izgara.Children.Add(zemin);
        Tiklanir(zemin, tikla);
    }

    static void Yerlestir(Grid izgara, UIElement eleman, int satir, int sutun, Action? tikla)
    {
        var hucre = new Border { Padding = new Thickness(6, 5, 6, 5), Child = eleman, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetRow(hucre, satir);
        Grid.SetColumn(hucre, sutun);
        izgara.Children.Add(hucre);
        Tiklanir(hucre, tikla);
    }

    static void Tiklanir(Border b, Action? tikla)
    {
        if (tikla is null) return;
        b.Cursor = Cursors.Hand;
        b.MouseLeftButtonUp += (_, e) =>
        {
            // A click meant for an input, a button or a link inside the cell does not open the row.
            if (e.Handled || IcindeKontrol(e.OriginalSource as DependencyObject, b)) return;
            e.Handled = true;
            tikla();
        };
    }

    static bool IcindeKontrol(DependencyObject? d, DependencyObject sinir)
    {
        for (; d is not null && d != sinir; d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
            if (d is ButtonBase or TextBoxBase or ComboBox or DatePicker or Hyperlink) return true;
        return false;
    }
}
