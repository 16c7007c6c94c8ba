// Stand-in for the missing CY host framework: creating documents and writing a registered one for a record.
using CY.Veri;

namespace CY.Belge;

public static class BelgeServisi
{
    /// <summary>
    /// A new document. Unless it draws its own template (<paramref name="kendiSablonu"/>), its
    /// head names the company (setting <c>firma_adi</c>); the date defaults to today.
    /// </summary>
    public static BelgeYazici Yazici(Uygulama app, string baslik, string? altBaslik = null, string? belgeNo = null,
        DateTime? tarih = null, bool kendiSablonu = false)
    {
        var kunye = new List<string>();
        var firma = Cevir.Metin(app.Ayar("firma_adi"));
        if (!kendiSablonu && firma.Length > 0) kunye.Add(firma);
        if (!string.IsNullOrWhiteSpace(belgeNo)) kunye.Add("Belge no: " + belgeNo);
        kunye.Add("Tarih: " + Tr.TarihBicim(tarih ?? Saat.Bugun));
        return new BelgeYazici(baslik, altBaslik, kunye);
    }

    /// <summary>
    /// Writes document <paramref name="ad"/> (registered with <c>d.BelgeYaz</c>) for record
    /// <paramref name="id"/> of <paramref name="tablo"/> to a file; returns the file path.
    /// </summary>
    public static string Yazdir(Uygulama app, string tablo, long id, string ad)
    {
        if (!app.Davranis.Belgeler.TryGetValue(ad, out var yaz))
            throw new Hata($"Bilinmeyen belge: '{ad}'. Kayıtlı belgeler: {string.Join(", ", app.Davranis.Belgeler.Keys)}.");
        var kayit = app.Bul(tablo, id);
        var gorunum = app.GorunumAdi(tablo, id);
        var belge = Yazici(app, BelgeAdi(ad), gorunum);
        yaz(belge, kayit, app);
        return CY.Arayuz.DisaAktar.Pdf(app, belge, ad + " - " + gorunum);
    }

    /// <summary>"sevk-irsaliyesi" → "Sevk irsaliyesi".</summary>
    private static string BelgeAdi(string ad)
    {
        var s = ad.Replace('-', ' ').Replace('_', ' ').Trim();
        return s.Length == 0 ? ad : char.ToUpper(s[0], System.Globalization.CultureInfo.GetCultureInfo("tr-TR")) + s[1..];
    }
}
