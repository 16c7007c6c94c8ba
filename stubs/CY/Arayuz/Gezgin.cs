// Stand-in for the missing CY host framework: navigation (Gezgin), the save/notice helper (KayitIslemleri)
// and date parsing for fields (Alan). No WPF types here: the command line and the tests may touch these.
using System.Globalization;
using CY.Belge;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>
/// Opens pages, record cards and new-record forms. The window registers what each does; without a
/// window they do nothing (and <see cref="YeniKayit"/> returns null). Printing needs no window.
/// </summary>
public static class Gezgin
{
    /// <summary>The joined application (set by <c>Baslat</c>).</summary>
    public static Uygulama? Uygulama { get; set; }

    /// <summary>Set by the window: opens page (or report) <c>ad</c> with the given parameters.</summary>
    public static Action<string, object?>? SayfaAcici { get; set; }

    /// <summary>Set by the window: opens the card of a record.</summary>
    public static Action<string, long>? KayitAcici { get; set; }

    /// <summary>Set by the window: asks for a new record (prefilled); the new id, or null when cancelled.</summary>
    public static Func<string, object?, long?>? YeniKayitAcici { get; set; }

    public static void Sayfa(string ad, object? parametreler = null) => SayfaAcici?.Invoke(ad, parametreler);

    public static void Ac(string tablo, long id) => KayitAcici?.Invoke(tablo, id);

    public static long? YeniKayit(string tablo, object? doldur = null) => YeniKayitAcici?.Invoke(tablo, doldur);

    /// <summary>Writes document <c>ad</c> of a record to a file; returns its path.</summary>
    public static string Yazdir(string tablo, long id, string ad)
        => BelgeServisi.Yazdir(Uygulama ?? throw new InvalidOperationException("Gezgin.Uygulama is not set."), tablo, id, ad);
}

public static class KayitIslemleri
{
    /// <summary>Raised by <see cref="Duyur"/> with the table's name; open views redraw.</summary>
    public static event Action<string>? Degisti;

    /// <summary>Runs the action; a <see cref="Hata"/> becomes an error notice and false.</summary>
    public static bool Dene(Uygulama app, Action islem)
    {
        try
        {
            islem();
            return true;
        }
        catch (Hata h)
        {
            app.Bildir("hata", h.Message);
            return false;
        }
    }

    /// <summary>Tells the open views that a table's records changed.</summary>
    public static void Duyur(string tablo) => Degisti?.Invoke(tablo);
}

public static class Alan
{
    /// <summary>A typed date (yyyy-MM-dd, dd.MM.yyyy, with or without time) as yyyy-MM-dd; null when unreadable.</summary>
    public static string? TarihCoz(string? ham) => Cevir.Tarih(ham)?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
}
