// Stand-in for the missing CY host framework: a record as a field dictionary, and the framework's error.
namespace CY.Veri;

/// <summary>One record: field name → value. A missing field reads as null.</summary>
public sealed class Kayit : Dictionary<string, object?>
{
    public Kayit() : base(StringComparer.Ordinal) { }
    public Kayit(IDictionary<string, object?> kaynak) : base(kaynak, StringComparer.Ordinal) { }

    public new object? this[string alan]
    {
        get => TryGetValue(alan, out var deger) ? deger : null;
        set => base[alan] = value;
    }

    public long Id => Cevir.Tam(this["id"]);
    public string Metin(string alan) => Cevir.Metin(this[alan]);
    public string? MetinVeyaNull(string alan) => Cevir.Bos(this[alan]) ? null : Cevir.Metin(this[alan]);
    public long Tam(string alan) => Cevir.Tam(this[alan]);
    public decimal Ondalik(string alan) => Cevir.OndalikVeyaNull(this[alan]) ?? 0m;
    public Kayit Kopya() => new(this);

    /// <summary>A new record with only the given fields.</summary>
    public Kayit Sec(IEnumerable<string> alanlar)
    {
        var sonuc = new Kayit();
        foreach (var alan in alanlar)
            if (ContainsKey(alan)) sonuc[alan] = this[alan];
        return sonuc;
    }
}

/// <summary>An error meant for the user: a rule refused the operation.</summary>
public class Hata : Exception
{
    public Hata(string mesaj) : base(mesaj) { }
}

/// <summary>How a save is made; a silent save announces nothing on success.</summary>
public sealed class KaydetSecenek
{
    public bool Sessiz { get; init; }
    public static KaydetSecenek Varsayilan { get; } = new();
    public static KaydetSecenek SessizSecenek { get; } = new() { Sessiz = true };
}

/// <summary>The clock the framework reads.</summary>
public static class Saat
{
    public static DateTime Simdi => DateTime.Now;
    public static DateTime Bugun => DateTime.Today;
}
