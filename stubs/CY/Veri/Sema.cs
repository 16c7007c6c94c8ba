// Stand-in for the missing CY host framework: the sector's schema, read from its data file at start.
using System.IO;

namespace CY.Veri;

public sealed class SemaAlan
{
    public required string Ad { get; init; }
    /// <summary>metin, tam, sayi, tarih, tarihsaat, bool or liste (a string[] stored comma-joined).</summary>
    public required string Tur { get; init; }
    public string? Baglanti { get; init; }
    public string Baslik { get; init; } = "";
    public Dictionary<string, string> Secenekler { get; } = new(StringComparer.Ordinal);
}

public sealed class SemaTablo
{
    public required string Ad { get; init; }
    public string Baslik { get; set; } = "";
    public List<SemaAlan> Alanlar { get; } = [];
    public string? Kalem { get; set; }
    public string? Ust { get; set; }
    public string? Gorunum { get; set; }
    public (string Alan, string Onek)? Numara { get; set; }
    public List<string> Belgeler { get; } = [];
    public Dictionary<string, string> Varsayilanlar { get; } = new(StringComparer.Ordinal);
    public List<(string Alan, string Ifade)> Formuller { get; } = [];
    public List<(string Alan, string KalemAlani)> Toplamlar { get; } = [];

    public SemaAlan? Alan(string ad) => Alanlar.Find(a => a.Ad == ad);

    /// <summary>The title, else the table's name.</summary>
    public string Etiket => Baslik.Length > 0 ? Baslik : Ad;

    /// <summary>The field a record is known by: the display field, else the first text field.</summary>
    public string? GorunumAlani => Gorunum ?? Alanlar.FirstOrDefault(a => a.Tur == "metin")?.Ad;
}

/// <summary>
/// Tables, fields and sector settings, one directive a line (see the header of the sector's .sema file).
/// </summary>
public sealed class Sema
{
    public Dictionary<string, SemaTablo> Tablolar { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, string> Ayarlar { get; } = new(StringComparer.Ordinal);

    public static Sema Oku(string dosya)
    {
        var sema = new Sema();
        SemaTablo? tablo = null;
        var satirNo = 0;
        foreach (var ham in File.ReadLines(dosya))
        {
            satirNo++;
            var satir = ham.Trim();
            if (satir.Length == 0 || satir.StartsWith('#')) continue;
            var bol = satir.IndexOf(" | ", StringComparison.Ordinal);
            var etiket = bol >= 0 ? satir[(bol + 3)..].Trim() : "";
            var p = (bol >= 0 ? satir[..bol] : satir).Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (p[0] == "ayar") { sema.Ayarlar[p[1]] = p.Length > 2 ? p[2] : ""; continue; }
            if (p[0] == "tablo") { sema.Tablolar[p[1]] = tablo = new SemaTablo { Ad = p[1], Baslik = etiket }; continue; }
            if (tablo is null) throw new InvalidDataException($"{dosya}:{satirNo}: '{p[0]}' comes before any table");
            switch (p[0])
            {
                case "gorunum": tablo.Gorunum = p[1]; break;
                case "kalem": tablo.Kalem = p[1]; break;
                case "numara": tablo.Numara = (p[1], p[2]); break;
                case "belge": tablo.Belgeler.Add(p[1]); break;
                case "alan":
                    var tur = p[2].Split(' ', 2);
                    tablo.Alanlar.Add(new SemaAlan { Ad = p[1], Tur = tur[0], Baglanti = tur.Length > 1 ? tur[1].Trim() : null, Baslik = etiket });
                    break;
                case "secenek":
                    (tablo.Alan(p[1]) ?? throw new InvalidDataException($"{dosya}:{satirNo}: no field {p[1]}")).Secenekler[p[2]] = etiket;
                    break;
                case "varsayilan": tablo.Varsayilanlar[p[1]] = p[2]; break;
                case "formul": tablo.Formuller.Add((p[1], p[2])); break;
                case "toplam": tablo.Toplamlar.Add((p[1], p[2])); break;
                default: throw new InvalidDataException($"{dosya}:{satirNo}: unknown directive '{p[0]}'");
            }
        }
        foreach (var t in sema.Tablolar.Values)
            if (t.Kalem is { } kalem && sema.Tablolar.TryGetValue(kalem, out var k)) k.Ust = t.Ad;
        return sema;
    }
}
