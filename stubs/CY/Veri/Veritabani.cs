// Stand-in for the missing CY host framework: the database, one SQLite file through Microsoft.Data.Sqlite.
using System.Text;
using Microsoft.Data.Sqlite;

namespace CY.Veri;

/// <summary>
/// The given SQL uses backticks and <c>?</c> placeholders; each <c>?</c> outside quotes is bound in order.
/// SQL NULL comes back as null; dates are text (yyyy-MM-dd, yyyy-MM-dd HH:mm:ss).
/// </summary>
public sealed class Veritabani : IDisposable
{
    readonly SqliteConnection baglanti;
    readonly Sema sema;
    SqliteTransaction? islem;
    int derinlik;

    public Veritabani(string dosya, Sema sema)
    {
        this.sema = sema;
        baglanti = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dosya, Pooling = false }.ToString());
        baglanti.Open();
        SemaKur();
    }

    public void Dispose() => baglanti.Dispose();

    public string Q(string ad) => "`" + ad.Replace("`", "") + "`";

    static string Tip(string tur) => tur switch { "tam" or "bool" => "INTEGER", "sayi" => "REAL", _ => "TEXT" };

    /// <summary>Creates the framework's own tables and every table and column of the schema that is missing.</summary>
    void SemaKur()
    {
        Sorgu("CREATE TABLE IF NOT EXISTS `kullanici` (`id` INTEGER PRIMARY KEY AUTOINCREMENT, `ad` TEXT, `eposta` TEXT UNIQUE, `sifre` TEXT, `rol` TEXT)");
        Sorgu("CREATE TABLE IF NOT EXISTS `ayar` (`anahtar` TEXT PRIMARY KEY, `deger` TEXT)");
        Sorgu("CREATE TABLE IF NOT EXISTS `sektor_ayar` (`anahtar` TEXT PRIMARY KEY, `deger` TEXT)");
        foreach (var (anahtar, deger) in sema.Ayarlar)
            Sorgu("INSERT OR IGNORE INTO `sektor_ayar` (`anahtar`, `deger`) VALUES (?, ?)", anahtar, deger);
        foreach (var t in sema.Tablolar.Values)
        {
            Sorgu($"CREATE TABLE IF NOT EXISTS {Q(t.Ad)} (`id` INTEGER PRIMARY KEY AUTOINCREMENT)");
            var mevcutKolonlar = Satirlar($"PRAGMA table_info({Q(t.Ad)})").Select(s => s.Metin("name")).ToHashSet();
            foreach (var a in t.Alanlar.Where(a => !mevcutKolonlar.Contains(a.Ad)))
                Sorgu($"ALTER TABLE {Q(t.Ad)} ADD COLUMN {Q(a.Ad)} {Tip(a.Tur)}");
        }
    }

    /// <summary>Runs <paramref name="is"/> in one transaction; a nested call joins it as a savepoint. A throw rolls back.</summary>
    public T Islem<T>(Func<T> @is)
    {
        var nokta = "n" + derinlik;
        if (derinlik == 0) islem = baglanti.BeginTransaction();
        else islem!.Save(nokta);
        var acik = islem;
        derinlik++;
        T sonuc;
        try { sonuc = @is(); }
        catch
        {
            derinlik--;
            if (derinlik == 0) { acik.Rollback(); islem = null; }
            else acik.Rollback(nokta);
            throw;
        }
        derinlik--;
        if (derinlik == 0) { acik.Commit(); islem = null; }
        else acik.Release(nokta);
        return sonuc;
    }

    /// <summary>A value as SQLite takes it: decimals as REAL, a string list comma-joined, dates as text.</summary>
    static object YazimDegeri(object? d) => d switch
    {
        null => DBNull.Value,
        decimal m => (double)m,
        bool b => b ? 1L : 0L,
        DateTime or IEnumerable<string> => Cevir.Metin(d),
        _ => d,
    };

    SqliteCommand Komut(string sql, object?[] p)
    {
        var komut = baglanti.CreateCommand();
        komut.Transaction = islem;
        var metin = new StringBuilder();
        char? tirnak = null;
        var n = 0;
        foreach (var c in sql)
        {
            if (tirnak is { } t) { if (c == t) tirnak = null; }
            else if (c is '\'' or '"' or '`') tirnak = c;
            else if (c == '?') { metin.Append("@p").Append(n++); continue; }
            metin.Append(c);
        }
        komut.CommandText = metin.ToString();
        for (var i = 0; i < n; i++) komut.Parameters.AddWithValue("@p" + i, YazimDegeri(i < p.Length ? p[i] : null));
        return komut;
    }

    public List<Kayit> Satirlar(string sql, params object?[] p)
    {
        using var komut = Komut(sql, p);
        using var okuyucu = komut.ExecuteReader();
        var liste = new List<Kayit>();
        while (okuyucu.Read())
        {
            var k = new Kayit();
            for (var i = 0; i < okuyucu.FieldCount; i++)
                k[okuyucu.GetName(i)] = okuyucu.IsDBNull(i) ? null : okuyucu.GetValue(i);
            liste.Add(k);
        }
        return liste;
    }

    public Kayit? Satir(string sql, params object?[] p) => Satirlar(sql, p).FirstOrDefault();

    public object? Deger(string sql, params object?[] p)
    {
        using var komut = Komut(sql, p);
        var d = komut.ExecuteScalar();
        return d is DBNull ? null : d;
    }

    public long DegerTam(string sql, params object?[] p) => Cevir.Tam(Deger(sql, p));
    public string? DegerMetin(string sql, params object?[] p) => Deger(sql, p) is { } d ? Cevir.Metin(d) : null;
    public List<object?> Kolon(string sql, params object?[] p) => Satirlar(sql, p).Select(s => s.Values.FirstOrDefault()).ToList();
    public List<long> KolonTam(string sql, params object?[] p) => Kolon(sql, p).Select(Cevir.Tam).ToList();

    public int Sorgu(string sql, params object?[] p)
    {
        using var komut = Komut(sql, p);
        return komut.ExecuteNonQuery();
    }

    /// <summary>The fields of <paramref name="k"/> that are real columns of the table.</summary>
    List<(string Alan, object? Deger)> Kolonlar(string tablo, Kayit k)
    {
        var t = sema.Tablolar.TryGetValue(tablo, out var st) ? st : throw new Hata("Tanımsız tablo: " + tablo);
        return k.Where(x => t.Alan(x.Key) is not null).Select(x => (x.Key, x.Value)).ToList();
    }

    public long Ekle(string tablo, Kayit k)
    {
        var kol = Kolonlar(tablo, k);
        Sorgu(kol.Count == 0 ? $"INSERT INTO {Q(tablo)} DEFAULT VALUES"
            : $"INSERT INTO {Q(tablo)} ({string.Join(", ", kol.Select(x => Q(x.Alan)))}) VALUES ({string.Join(", ", kol.Select(_ => "?"))})",
            kol.Select(x => x.Deger).ToArray());
        return DegerTam("SELECT last_insert_rowid()");
    }

    /// <summary>Writes only the real columns among <paramref name="degerler"/> to row <paramref name="id"/>.</summary>
    public void Guncelle(string tablo, Kayit degerler, long id)
    {
        var kol = Kolonlar(tablo, degerler);
        if (kol.Count == 0) return;
        Sorgu($"UPDATE {Q(tablo)} SET {string.Join(", ", kol.Select(x => Q(x.Alan) + " = ?"))} WHERE `id` = ?",
            [.. kol.Select(x => x.Deger), id]);
    }

    public void SilId(string tablo, long id) => Sorgu($"DELETE FROM {Q(tablo)} WHERE `id` = ?", id);

    /// <summary>A per-row formula of the schema, evaluated by SQLite with every column of the row bound as :field.</summary>
    public object? Formul(SemaTablo t, string ifade, Kayit k)
    {
        using var komut = baglanti.CreateCommand();
        komut.Transaction = islem;
        komut.CommandText = "SELECT " + ifade;
        foreach (var a in t.Alanlar) komut.Parameters.AddWithValue(":" + a.Ad, YazimDegeri(k[a.Ad]));
        var d = komut.ExecuteScalar();
        return d is DBNull ? null : d;
    }
}
