// Stand-in for the missing CY host framework: Turkish number, money and date formats, date arithmetic, amounts in words.
using System.Globalization;
using System.Text;

namespace CY.Veri;

public static class Tr
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly CultureInfo Turkce = CultureInfo.GetCultureInfo("tr-TR");
    static readonly string[] Aylar = ["Ocak", "Şubat", "Mart", "Nisan", "Mayıs", "Haziran", "Temmuz", "Ağustos", "Eylül", "Ekim", "Kasım", "Aralık"];
    static readonly string[] Gunler = ["Pazar", "Pazartesi", "Salı", "Çarşamba", "Perşembe", "Cuma", "Cumartesi"];

    public static string Bugun() => Saat.Simdi.ToString("yyyy-MM-dd", Inv);
    public static string Simdi() => Saat.Simdi.ToString("yyyy-MM-dd HH:mm:ss", Inv);

    static DateTime Gun(object? tarih) => (Cevir.Tarih(tarih) ?? Saat.Bugun).Date;

    public static DateTime SureEkle(DateTime t, int n, string birim) => birim switch
    {
        "year" => t.AddYears(n),
        "month" => t.AddMonths(n),
        "week" => t.AddDays(7 * n),
        "hour" => t.AddHours(n),
        _ => t.AddDays(n),
    };

    /// <summary>The date <paramref name="n"/> units after <paramref name="tarih"/>, as yyyy-MM-dd.</summary>
    public static string TarihEkle(object? tarih, int n, string birim = "day") => SureEkle(Gun(tarih), n, birim).ToString("yyyy-MM-dd", Inv);

    public static string AyBasi(DateTime t) => t.ToString("yyyy-MM-01", Inv);

    /// <summary>Days from <paramref name="a"/> to <paramref name="b"/> (negative when b is earlier).</summary>
    public static int GunFarki(object? a, object? b) => (int)(Gun(b) - Gun(a)).TotalDays;

    public static string AyAdi(int ay) => ay is >= 1 and <= 12 ? Aylar[ay - 1] : "";

    /// <summary>1.234,56 with the given number of decimals; empty for a value that is not a number.</summary>
    public static string SayiBicim(object? x, int basamak = 2)
        => Cevir.SayisalMi(x) ? Cevir.Double(x).ToString("N" + basamak, Turkce) : "";

    /// <summary>As <see cref="SayiBicim"/>, with trailing decimal zeros dropped: 12,5 rather than 12,50.</summary>
    public static string SayiKisa(object? x, int basamak = 2)
        => Cevir.SayisalMi(x) ? Cevir.Double(x).ToString("#,0." + new string('#', basamak), Turkce) : "";

    public static string ParaBicim(object? x, string simge = "₺") => SayiBicim(Cevir.Double(x), 2) + " " + simge;

    public static string TarihBicim(object? t) => Cevir.Tarih(t) is { } d ? d.ToString("dd.MM.yyyy", Inv) : Cevir.Metin(t);

    public static string TarihSaatBicim(object? t)
        => Cevir.Tarih(t) is { } d ? d.ToString(Cevir.Metin(t).Length > 10 ? "dd.MM.yyyy HH:mm" : "dd.MM.yyyy", Inv) : Cevir.Metin(t);

    /// <summary>13 Aralık 2026, with the day's name after it when asked: 13 Aralık 2026 Pazar.</summary>
    public static string TarihUzun(object? t, bool gunAdi = false)
    {
        if (Cevir.Tarih(t) is not { } d) return Cevir.Metin(t);
        var metin = d.Day + " " + Aylar[d.Month - 1] + " " + d.Year;
        return gunAdi ? metin + " " + Gunler[(int)d.DayOfWeek] : metin;
    }

    /// <summary>A Turkish phone number as 0532 123 45 67; anything else as it came.</summary>
    public static string TelefonBicim(string? tel)
    {
        var rakam = new string((tel ?? "").Where(char.IsAsciiDigit).ToArray());
        if (rakam.Length == 10) rakam = "0" + rakam;
        return rakam.Length == 11 && rakam[0] == '0'
            ? $"{rakam[..4]} {rakam[4..7]} {rakam[7..9]} {rakam[9..]}"
            : tel ?? "";
    }

    public static string Kisalt(string? s, int n) => s is null ? "" : s.Length <= n ? s : s[..Math.Max(n - 1, 0)] + "…";

    static readonly string[] Birler = ["", "bir", "iki", "üç", "dört", "beş", "altı", "yedi", "sekiz", "dokuz"];
    static readonly string[] Onlar = ["", "on", "yirmi", "otuz", "kırk", "elli", "altmış", "yetmiş", "seksen", "doksan"];
    static readonly string[] Binler = ["", "bin", "milyon", "milyar", "trilyon"];

    /// <summary>An amount in words: 53600,30 → "elli üç bin altı yüz Türk lirası otuz kuruş".</summary>
    public static string Yaziyla(decimal tutar)
    {
        tutar = Math.Round(Math.Abs(tutar), 2, MidpointRounding.AwayFromZero);
        var lira = (long)Math.Truncate(tutar);
        var kurus = (int)((tutar - lira) * 100);
        var metin = (lira == 0 ? "sıfır" : Sayiyla(lira)) + " Türk lirası";
        return kurus > 0 ? metin + " " + Sayiyla(kurus) + " kuruş" : metin;
    }

    static string Sayiyla(long n)
    {
        var parcalar = new List<string>();
        for (var i = 0; n > 0; i++, n /= 1000)
        {
            var uclu = (int)(n % 1000);
            if (uclu == 0) continue;
            var s = new StringBuilder();
            if (uclu / 100 > 0) s.Append(uclu / 100 == 1 ? "yüz " : Birler[uclu / 100] + " yüz ");
            if (uclu % 100 / 10 > 0) s.Append(Onlar[uclu % 100 / 10] + " ");
            // "bin" stands alone for one thousand, not "bir bin".
            if (uclu % 10 > 0 && !(i == 1 && uclu == 1)) s.Append(Birler[uclu % 10] + " ");
            parcalar.Insert(0, (s + Binler[i]).Trim());
        }
        return string.Join(" ", parcalar);
    }
}
