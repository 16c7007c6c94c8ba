// Stand-in for the missing CY host framework: value conversions between database, records and code.
using System.Globalization;

namespace CY.Veri;

public static class Cevir
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly string[] TarihBicimleri = ["yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "dd.MM.yyyy", "dd.MM.yyyy HH:mm"];

    public static bool Bos(object? d) => d is null or DBNull || (d is string s && s.Trim().Length == 0);

    public static bool SayisalMi(object? d) => d switch
    {
        null or DBNull => false,
        bool => false,
        string s => double.TryParse(s.Trim(), NumberStyles.Float, Inv, out _),
        IConvertible => d is not DateTime and not char,
        _ => false,
    };

    public static double Double(object? d) => d switch
    {
        null or DBNull => 0,
        double x => x,
        bool b => b ? 1 : 0,
        string s => double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var x) ? x : 0,
        IConvertible c when SayisalMi(d) => c.ToDouble(Inv),
        _ => 0,
    };

    public static long Tam(object? d) => d switch
    {
        long x => x,
        int x => x,
        string s when long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out var x) => x,
        _ => (long)Math.Round(Double(d), MidpointRounding.AwayFromZero),
    };

    public static decimal? OndalikVeyaNull(object? d) => SayisalMi(d) ? d is decimal m ? m : (decimal)Double(d) : null;

    public static decimal DoubleOndalik(double d) => (decimal)d;

    /// <summary>True for a non-zero number or a non-empty text other than "0"/"false".</summary>
    public static bool Bool(object? d) => d switch
    {
        null or DBNull => false,
        bool b => b,
        string s => s.Trim() is not ("" or "0" or "false" or "False") && !(SayisalMi(s) && Double(s) == 0),
        _ => Double(d) != 0,
    };

    public static string Metin(object? d) => d switch
    {
        null or DBNull => "",
        string s => s,
        DateTime t => t.TimeOfDay == TimeSpan.Zero ? t.ToString("yyyy-MM-dd", Inv) : t.ToString("yyyy-MM-dd HH:mm:ss", Inv),
        IEnumerable<string> liste => string.Join(",", liste),
        IFormattable f => f.ToString(null, Inv),
        _ => d.ToString() ?? "",
    };

    public static DateTime? Tarih(object? d)
    {
        if (d is DateTime t) return t;
        var s = Metin(d).Trim();
        return DateTime.TryParseExact(s, TarihBicimleri, Inv, DateTimeStyles.None, out var sonuc) ? sonuc : null;
    }
}
