// Stand-in for the missing CY host framework: the document writer (a Markdown text, no renderer).
using System.Text;

namespace CY.Belge;

/// <summary>A labelled box of lines (a crate label); several are laid side by side by <see cref="BelgeYazici.Kutular"/>.</summary>
public sealed record KutuIcerigi(string Baslik, IReadOnlyList<string> Satirlar);

/// <summary>
/// Collects what a document writes, in order, and renders it as one Markdown text. Values come
/// in as Markdown (the documents escape free text with <see cref="BelgeBicim.Kacis"/> and write
/// bold themselves); titles, labels and headers come in as plain text and are escaped here.
/// </summary>
public sealed class BelgeYazici
{
    private readonly List<string> bloklar = [];
    private readonly IReadOnlyList<string> kunye;

    public BelgeYazici(string baslik, string? altBaslik = null, IReadOnlyList<string>? kunye = null)
    {
        Baslik = baslik;
        AltBaslik = altBaslik;
        this.kunye = kunye ?? [];
    }

    public string Baslik { get; }
    public string? AltBaslik { get; }

    /// <summary>Two columns side by side; in the text the left one comes first, then the right one.</summary>
    public void IkiSutun(Action<BelgeYazici> sol, Action<BelgeYazici> sag)
    {
        bloklar.AddRange(Alt(sol));
        bloklar.AddRange(Alt(sag));
    }

    public void Kutu(string baslik, Action<BelgeYazici> icerik)
    {
        bloklar.Add("### " + BelgeBicim.Kacis(baslik));
        bloklar.AddRange(Alt(icerik));
    }

    /// <summary>Label / value pairs. <paramref name="sutun"/> is how many pairs a printed row holds; the text lists one a line.</summary>
    public void TanimTablosu(IReadOnlyList<(string Etiket, string Deger)> satirlar, int sutun = 1) => bloklar.Add(Liste(satirlar));

    /// <summary>
    /// A table; the columns in <paramref name="sagSutunlar"/> (0-based) are right-aligned. Column
    /// widths, font size and row height are print layout, which a Markdown text does not carry.
    /// </summary>
    public void Tablo(IReadOnlyList<string> basliklar, IEnumerable<IReadOnlyList<string>> satirlar, IReadOnlyList<int>? sagSutunlar = null,
        IReadOnlyList<double>? genislikler = null, double? yaziBoyutu = null, double? satirYuksekligi = null)
    {
        var sb = new StringBuilder();
        sb.Append(Satir(basliklar.Select(BelgeBicim.Kacis), basliklar.Count));
        sb.Append(Satir(basliklar.Select((_, i) => sagSutunlar?.Contains(i) == true ? "---:" : "---"), basliklar.Count));
        foreach (var satir in satirlar) sb.Append(Satir(satir, basliklar.Count));
        bloklar.Add(sb.ToString().TrimEnd('\n'));
    }

    public void Toplamlar(IReadOnlyList<(string Etiket, string Deger)> satirlar) => bloklar.Add(Liste(satirlar));

    public void Bolum(string baslik) => bloklar.Add("## " + BelgeBicim.Kacis(baslik));

    public void Paragraf(string metin) => bloklar.Add(metin.Replace("\n", "  \n"));

    public void Not(string metin) => bloklar.Add("> " + metin.Replace("\n", "  \n> "));

    /// <summary>Boxes in one row: a table with a column per box.</summary>
    public void Kutular(IReadOnlyList<KutuIcerigi> kutular)
    {
        if (kutular.Count == 0) return;
        var sb = new StringBuilder();
        sb.Append(Satir(kutular.Select(k => BelgeBicim.Kacis(k.Baslik)), kutular.Count));
        sb.Append(Satir(kutular.Select(_ => "---"), kutular.Count));
        sb.Append(Satir(kutular.Select(k => string.Join("<br>", k.Satirlar)), kutular.Count));
        bloklar.Add(sb.ToString().TrimEnd('\n'));
    }

    public void Imzalar(params string[] roller) =>
        bloklar.Add(string.Join("  \n", roller.Select(r => "**" + BelgeBicim.Kacis(r) + ":** ………………………………")));

    /// <summary>The whole document as one Markdown text.</summary>
    public string Markdown()
    {
        var ust = new List<string>();
        if (Baslik.Length > 0) ust.Add("# " + BelgeBicim.Kacis(Baslik));
        if (!string.IsNullOrWhiteSpace(AltBaslik)) ust.Add("**" + BelgeBicim.Kacis(AltBaslik) + "**");
        if (kunye.Count > 0) ust.Add(string.Join(" · ", kunye.Select(BelgeBicim.Kacis)));
        return string.Join("\n\n", ust.Concat(bloklar)) + "\n";
    }

    private static List<string> Alt(Action<BelgeYazici> icerik)
    {
        var alt = new BelgeYazici("");
        icerik(alt);
        return alt.bloklar;
    }

    private static string Liste(IReadOnlyList<(string Etiket, string Deger)> satirlar) =>
        string.Join("\n", satirlar.Select(s => "- **" + BelgeBicim.Kacis(s.Etiket) + ":** " + s.Deger.Replace("\n", "  \n  ")));

    /// <summary>One table row of exactly <paramref name="n"/> cells; a line break in a cell becomes &lt;br&gt;.</summary>
    private static string Satir(IEnumerable<string> hucreler, int n)
    {
        var h = hucreler.Select(x => (x ?? "").Replace("\r\n", "\n").Replace("\n", "<br>")).ToList();
        while (h.Count < n) h.Add("");
        return "| " + string.Join(" | ", h) + " |\n";
    }
}
