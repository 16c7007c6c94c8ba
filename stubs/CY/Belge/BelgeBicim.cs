// Stand-in for the missing CY host framework: Markdown escaping for values written into documents.
using System.Text;

namespace CY.Belge;

public static class BelgeBicim
{
    private const string Ozel = "\\`*_[]<>#|~";

    /// <summary>Escapes the Markdown special characters of a value, so that it prints as written.</summary>
    public static string Kacis(string? metin)
    {
        if (string.IsNullOrEmpty(metin)) return "";
        var sb = new StringBuilder(metin.Length + 8);
        foreach (var c in metin)
        {
            if (Ozel.Contains(c)) sb.Append('\\');
            sb.Append(c);
        }
        return sb.ToString();
    }
}
