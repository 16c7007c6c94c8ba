// Stand-in for the missing CY host framework: seeded random values for demo data, in valid formats.
namespace CY.Veri;

public static class Demo
{
    static Random Rastgele = new(1);

    /// <summary>Seeds the generator, so a demo writes the same values on every run.</summary>
    public static void Tohum(int tohum) => Rastgele = new Random(tohum);

    public static long Sayi(long min, long max) => Rastgele.NextInt64(min, max + 1);

    public static decimal Ondalik(decimal min, decimal max, int basamak)
        => Math.Round(min + (decimal)Rastgele.NextDouble() * (max - min), basamak, MidpointRounding.AwayFromZero);

    public static T Sec<T>(IReadOnlyList<T> secenekler) => secenekler[Rastgele.Next(secenekler.Count)];

    /// <summary>True with the given chance in percent.</summary>
    public static bool Olasilik(int yuzde) => Rastgele.Next(100) < yuzde;

    static string Rakamlar(int n) => string.Concat(Enumerable.Range(0, n).Select(_ => Rastgele.Next(10)));

    /// <summary>A mobile number, 05XX XXX XX XX.</summary>
    public static string Telefon() => "05" + Rastgele.Next(30, 60) + Rakamlar(7);

    /// <summary>A 10-digit tax number whose last digit satisfies the VKN check.</summary>
    public static string Vkn()
    {
        var ilk = Rastgele.Next(1, 10) + Rakamlar(8);
        var toplam = 0;
        for (var i = 0; i < 9; i++)
        {
            var basamak = (ilk[i] - '0' + 9 - i) % 10;
            if (basamak == 0) continue;
            var v = basamak * (int)Math.Pow(2, 9 - i) % 9;
            toplam += v == 0 ? 9 : v;
        }
        return ilk + (10 - toplam % 10) % 10;
    }

    /// <summary>An 11-digit identity number with both check digits right.</summary>
    public static string Tckn()
    {
        var r = (Rastgele.Next(1, 10) + Rakamlar(8)).Select(c => c - '0').ToList();
        var tek = r[0] + r[2] + r[4] + r[6] + r[8];
        var cift = r[1] + r[3] + r[5] + r[7];
        r.Add(((tek * 7 - cift) % 10 + 10) % 10);
        r.Add(r.Sum() % 10);
        return string.Concat(r);
    }

    /// <summary>A Turkish IBAN (TR + 24 digits) with valid mod-97 check digits.</summary>
    public static string Iban()
    {
        var bban = "000" + Rastgele.Next(10, 99) + "0" + Rakamlar(16);
        // Check digits: the BBAN, then "TR00" with T=29 and R=27, mod 97.
        var kalan = (bban + "292700").Aggregate(0, (k, c) => (k * 10 + (c - '0')) % 97);
        return "TR" + (98 - kalan).ToString("00") + bban;
    }
}
