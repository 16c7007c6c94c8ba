// Stand-in for the missing CY host framework: the named colours and their brush resource keys.
using System.Windows;
using System.Windows.Media;

namespace CY.Arayuz;

/// <summary>
/// Each colour name (kirmizi, sari, yesil, mavi, mor, turuncu, turkuaz, gri; "ana" is the brand colour)
/// has three brushes in the application resources: the colour itself, its light background ("Zemin")
/// and its text shade ("Metin"). Also DangerBrush, WarnBrush, OkBrush and AccentBrush.
/// </summary>
public static class RenkPaleti
{
    // (colour, background, text) as hex; no WPF types in static state.
    static readonly Dictionary<string, (string Renk, string Zemin, string Metin)> Renkler = new(StringComparer.Ordinal)
    {
        ["kirmizi"] = ("#d64545", "#fdecec", "#a61b1b"),
        ["sari"] = ("#e0b000", "#fff7d6", "#8a6d00"),
        ["yesil"] = ("#2e9d5b", "#e6f6ec", "#1d6b3c"),
        ["mavi"] = ("#2f6fd6", "#e8f0fc", "#1f4f9e"),
        ["mor"] = ("#8a4fd1", "#f2eafb", "#5f2fa0"),
        ["turuncu"] = ("#e07a1f", "#fdf0e4", "#a4520c"),
        ["turkuaz"] = ("#1aa3a3", "#e3f6f6", "#0f6f6f"),
        ["gri"] = ("#9aa3ad", "#f1f3f5", "#555e68"),
    };

    /// <summary>The resource key of a colour's brush; <paramref name="parca"/> is "Zemin", "Metin" or none. Unknown names are grey.</summary>
    public static string Anahtar(string? renk, string? parca = null)
    {
        var ad = renk == "ana" || (renk is not null && Renkler.ContainsKey(renk)) ? renk : "gri";
        return "Renk." + ad + (string.IsNullOrEmpty(parca) ? "" : "." + parca);
    }

    /// <summary>Puts every brush into the resources; <paramref name="anaRenk"/> is the brand colour ("#1d4e89").</summary>
    public static void Yukle(ResourceDictionary kaynaklar, string anaRenk)
    {
        if (string.IsNullOrWhiteSpace(anaRenk)) anaRenk = "#1d4e89";
        foreach (var (ad, (renk, zemin, metin)) in Renkler.Append(new("ana", (anaRenk, "#e8eef7", anaRenk))))
        {
            kaynaklar[Anahtar(ad)] = Firca(renk);
            kaynaklar[Anahtar(ad, "Zemin")] = Firca(zemin);
            kaynaklar[Anahtar(ad, "Metin")] = Firca(metin);
        }
        kaynaklar["DangerBrush"] = Firca(Renkler["kirmizi"].Metin);
        kaynaklar["WarnBrush"] = Firca(Renkler["turuncu"].Metin);
        kaynaklar["OkBrush"] = Firca(Renkler["yesil"].Renk);
        kaynaklar["AccentBrush"] = Firca(anaRenk);
    }

    static SolidColorBrush Firca(string hex)
    {
        var f = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        f.Freeze();
        return f;
    }
}
