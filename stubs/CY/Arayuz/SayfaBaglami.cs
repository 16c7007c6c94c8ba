// Stand-in for the missing CY host framework: the context a page or report is drawn with.
namespace CY.Arayuz;

/// <summary>Parameters a page or report is opened with, and the way back to the host to draw it again.</summary>
public sealed class SayfaBaglami
{
    public Dictionary<string, object?> Parametreler { get; } = new(StringComparer.Ordinal);

    /// <summary>Set by the host: draws the page again with the current parameters.</summary>
    public Action? YenileIslemi { get; set; }

    public SayfaBaglami(object? parametreler = null)
    {
        if (parametreler is IDictionary<string, object?> sozluk)
            foreach (var (ad, deger) in sozluk) Parametreler[ad] = deger;
        else if (parametreler is not null)
            foreach (var ozellik in parametreler.GetType().GetProperties())
                Parametreler[ozellik.Name] = ozellik.GetValue(parametreler);
    }

    /// <summary>A parameter as text; the default when it is missing or empty.</summary>
    public string? Al(string ad, string? varsayilan = null)
        => Parametreler.TryGetValue(ad, out var deger) && !CY.Veri.Cevir.Bos(deger) ? CY.Veri.Cevir.Metin(deger) : varsayilan;

    public void Yenile() => YenileIslemi?.Invoke();
}
