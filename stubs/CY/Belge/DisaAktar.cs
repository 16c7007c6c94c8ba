// Stand-in for the missing CY host framework: exports to files (documents as Markdown, tables as CSV).
using System.IO;
using System.Text;
using CY.Belge;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>
/// Writes into the folder named by the setting <c>cikti_klasoru</c>, or the current folder, and
/// tells the user the path through <c>app.Bildir</c>.
/// </summary>
public static class DisaAktar
{
    /// <summary>The document as a Markdown text file <c>&lt;ad&gt;.md</c> (a PDF renderer is not rebuilt); returns the path.</summary>
    public static string Pdf(Uygulama app, BelgeYazici belge, string ad)
    {
        var yol = Yol(app, ad, ".md");
        File.WriteAllText(yol, belge.Markdown(), new UTF8Encoding(false));
        app.Bildir("basari", $"{(belge.Baslik.Length > 0 ? belge.Baslik : "Belge")} yazıldı: {yol}");
        return yol;
    }

    /// <summary>A CSV file <c>&lt;ad&gt;.csv</c> (UTF-8 with BOM, comma-separated, RFC 4180 quoting); returns the path.</summary>
    public static string Tablo(Uygulama app, string ad, string baslik, IReadOnlyList<string> basliklar, IEnumerable<IReadOnlyList<object?>> satirlar)
    {
        var yol = Yol(app, ad, ".csv");
        var sb = new StringBuilder();
        sb.Append(string.Join(",", basliklar.Select(Alan))).Append("\r\n");
        int n = 0;
        foreach (var satir in satirlar)
        {
            sb.Append(string.Join(",", satir.Select(Alan))).Append("\r\n");
            n++;
        }
        // The byte order mark lets spreadsheet programs read the Turkish letters as UTF-8.
        File.WriteAllText(yol, sb.ToString(), new UTF8Encoding(true));
        app.Bildir("basari", $"{baslik} yazıldı ({n} satır): {yol}");
        return yol;
    }

    private static string Alan(object? deger)
    {
        var s = Cevir.Metin(deger);
        return s.IndexOfAny([',', '"', '\r', '\n']) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
    }

    private static string Yol(Uygulama app, string ad, string uzanti)
    {
        var klasor = Cevir.Metin(app.Ayar("cikti_klasoru")).Trim();
        klasor = klasor.Length > 0 ? Path.GetFullPath(klasor) : Directory.GetCurrentDirectory();
        Directory.CreateDirectory(klasor);
        return Path.Combine(klasor, DosyaAdi(ad) + uzanti);
    }

    /// <summary>A file name that is valid on every system: path and reserved characters become '-'.</summary>
    private static string DosyaAdi(string ad)
    {
        var s = new string(ad.Select(c => char.IsControl(c) || "\\/:*?\"<>|".Contains(c) ? '-' : c).ToArray()).Trim(' ', '.');
        return s.Length > 0 ? s : "belge";
    }
}
