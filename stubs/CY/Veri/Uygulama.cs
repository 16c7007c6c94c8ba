// Stand-in for the missing CY host framework: the running application — database, save pipeline, settings, users, notices.
using System.Globalization;

namespace CY.Veri;

public sealed class Uygulama : IDisposable
{
    public Veritabani Db { get; }
    public Sema Sema { get; }
    public Davranis Davranis { get; }
    public Kimlik Kimlik { get; }
    /// <summary>The sector this application runs (a CY.Arayuz.ArayuzSektoru).</summary>
    public object Sektor { get; }
    public List<(string Tur, string Mesaj)> Bildirimler { get; } = [];
    public event Action<string, string>? Bildirildi;

    public Uygulama(string dosya, Sema sema, Davranis davranis, object sektor)
    {
        Sema = sema;
        Davranis = davranis;
        Sektor = sektor;
        Db = new Veritabani(dosya, sema);
        Kimlik = new Kimlik(Db);
    }

    public void Dispose() => Db.Dispose();

    SemaTablo Tablo(string tablo) => Sema.Tablolar.TryGetValue(tablo, out var t) ? t : throw new Hata("Tanımsız tablo: " + tablo);

    /// <summary>A schema default as a value: bugun / simdi are today and now.</summary>
    internal static object? VarsayilanDeger(string deger) => deger switch
    {
        "bugun" => Tr.Bugun(),
        "simdi" => Tr.Simdi(),
        _ => deger,
    };

    /// <summary>Date and date-time fields in their stored form (yyyy-MM-dd, yyyy-MM-dd HH:mm:ss); a text that is no date stays.</summary>
    static void Tarihler(SemaTablo t, Kayit k)
    {
        foreach (var (alan, deger) in k.ToList())
            if (t.Alan(alan) is { Tur: "tarih" or "tarihsaat" } a && Cevir.Tarih(deger) is { } d)
                k[alan] = d.ToString(a.Tur == "tarih" ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }

    void Formuller(SemaTablo t, Kayit k)
    {
        foreach (var (alan, ifade) in t.Formuller) k[alan] = Db.Formul(t, ifade, k);
    }

    /// <summary>
    /// Saves a record and its lines in one transaction: merge with the stored row (<c>eski</c>) or apply
    /// defaults and numbering, dates in their stored form, formulas and totals, the before-hooks, the row, the lines, the after-hooks.
    /// </summary>
    public long Kaydet(string tablo, Kayit k, long? id = null, List<Kayit>? kalemler = null, KaydetSecenek? secenek = null)
        => Db.Islem(() =>
        {
            var t = Tablo(tablo);
            Kayit? eski = null;
            if (id is > 0)
            {
                eski = Db.Satir($"SELECT * FROM {Db.Q(tablo)} WHERE `id` = ?", id) ?? throw new Hata(t.Etiket + ": kayıt bulunamadı.");
                var birlesik = eski.Kopya();
                foreach (var (alan, deger) in k) birlesik[alan] = deger;
                k = birlesik;
            }
            else
            {
                k = k.Kopya();
                foreach (var (alan, deger) in t.Varsayilanlar)
                    if (Cevir.Bos(k[alan])) k[alan] = VarsayilanDeger(deger);
                foreach (var (alan, deger) in Davranis.Varsayilanlar(tablo))
                    if (Cevir.Bos(k[alan])) k[alan] = deger(this);
                if (t.Numara is var (numaraAlani, onek) && Cevir.Bos(k[numaraAlani]))
                    k[numaraAlani] = YeniNumara(tablo, numaraAlani, onek);
            }
            Tarihler(t, k);
            if (kalemler is not null && t.Kalem is { } kalemTablosu)
            {
                var kt = Tablo(kalemTablosu);
                foreach (var kalem in kalemler) { Tarihler(kt, kalem); Formuller(kt, kalem); }
                foreach (var (alan, kalemAlani) in t.Toplamlar) k[alan] = kalemler.Sum(x => Cevir.Double(x[kalemAlani]));
            }
            Formuller(t, k);
            foreach (var once in Davranis.KaydetOnceler(tablo)) k = once(k, eski, this, kalemler);

            long yeniId;
            if (eski is null) yeniId = Db.Ekle(tablo, k);
            else { yeniId = eski.Id; Db.Guncelle(tablo, k, yeniId); }
            k["id"] = yeniId;
            if (kalemler is not null && t.Kalem is { } kalemTablo) KalemleriYaz(tablo, kalemTablo, yeniId, kalemler);

            foreach (var sonra in Davranis.KaydetSonralar(tablo)) sonra(k, eski, this, kalemler);
            if (secenek?.Sessiz != true) Bildir("basari", t.Etiket + " kaydedildi.");
            return yeniId;
        });

    /// <summary>Updates the lines that have an id, inserts the rest and deletes the stored lines left out.</summary>
    void KalemleriYaz(string tablo, string kalemTablo, long id, List<Kayit> kalemler)
    {
        var dis = tablo + "_id";
        var kalan = new HashSet<long>();
        foreach (var kalem in kalemler)
        {
            kalem[dis] = id;
            if (kalem.Id > 0) Db.Guncelle(kalemTablo, kalem, kalem.Id);
            else kalem["id"] = Db.Ekle(kalemTablo, kalem);
            kalan.Add(kalem.Id);
        }
        foreach (var eskiKalem in Db.KolonTam($"SELECT `id` FROM {Db.Q(kalemTablo)} WHERE {Db.Q(dis)} = ?", id))
            if (!kalan.Contains(eskiKalem)) Db.SilId(kalemTablo, eskiKalem);
    }

    /// <summary>PREFIX-YYYY-NNNN, the next number of this year.</summary>
    string YeniNumara(string tablo, string alan, string onek)
    {
        var bas = onek + "-" + Saat.Simdi.Year + "-";
        var enBuyuk = Db.Kolon($"SELECT {Db.Q(alan)} FROM {Db.Q(tablo)} WHERE {Db.Q(alan)} LIKE ?", bas + "%")
            .Select(d => Cevir.Tam(Cevir.Metin(d)[bas.Length..])).DefaultIfEmpty(0).Max();
        return bas + (enBuyuk + 1).ToString("0000");
    }

    /// <summary>The stored row with the table's virtual (Sanal) fields added.</summary>
    public Kayit Bul(string tablo, long id)
    {
        var k = Db.Satir($"SELECT * FROM {Db.Q(Tablo(tablo).Ad)} WHERE `id` = ?", id) ?? throw new Hata(tablo + " #" + id + " bulunamadı.");
        foreach (var (alan, hesap) in Davranis.Sanallar(tablo)) k[alan] = hesap(k, this);
        return k;
    }

    public List<Kayit> Kalemler(string tablo, long id)
        => Tablo(tablo).Kalem is { } kalem ? Db.Satirlar($"SELECT * FROM {Db.Q(kalem)} WHERE {Db.Q(tablo + "_id")} = ? ORDER BY `id`", id) : [];

    /// <summary>Deletes a record and its lines between the before- and after-hooks, in one transaction.</summary>
    public void Sil(string tablo, long id) => Db.Islem(() =>
    {
        var t = Tablo(tablo);
        var k = Db.Satir($"SELECT * FROM {Db.Q(tablo)} WHERE `id` = ?", id) ?? throw new Hata(tablo + " #" + id + " bulunamadı.");
        foreach (var once in Davranis.SilOnceler(tablo)) once(k, this);
        if (t.Kalem is { } kalem) Db.Sorgu($"DELETE FROM {Db.Q(kalem)} WHERE {Db.Q(tablo + "_id")} = ?", id);
        Db.SilId(tablo, id);
        foreach (var sonra in Davranis.SilSonralar(tablo)) sonra(k, this);
        return 0;
    });

    public object? Ayar(string anahtar) => Db.Deger("SELECT `deger` FROM `ayar` WHERE `anahtar` = ?", anahtar);

    public void AyarYaz(string anahtar, object? deger)
        => Db.Sorgu("INSERT INTO `ayar` (`anahtar`, `deger`) VALUES (?, ?) ON CONFLICT(`anahtar`) DO UPDATE SET `deger` = excluded.`deger`", anahtar, Cevir.Metin(deger));

    public object? SektorAyar(string anahtar, object? varsayilan = null)
        => Db.Deger("SELECT `deger` FROM `sektor_ayar` WHERE `anahtar` = ?", anahtar) ?? varsayilan;

    public decimal SektorAyarOndalik(string anahtar, decimal varsayilan) => Cevir.OndalikVeyaNull(SektorAyar(anahtar)) ?? varsayilan;

    public bool SektorAyarBool(string anahtar, bool varsayilan) => SektorAyar(anahtar) is { } d ? Cevir.Bool(d) : varsayilan;

    /// <summary>The option label(s) of a field's value; the value itself where the schema names no label.</summary>
    public string Goster(string tablo, string alan, object? deger)
    {
        if (Cevir.Bos(deger)) return "";
        var secenekler = Tablo(tablo).Alan(alan)?.Secenekler;
        return string.Join(", ", Cevir.Metin(deger).Split(',').Select(d => secenekler is not null && secenekler.TryGetValue(d, out var e) ? e : d));
    }

    /// <summary>The text a record is known by: its display field, else its number.</summary>
    public string GorunumAdi(string tablo, long id)
    {
        var alan = Tablo(tablo).GorunumAlani;
        var deger = alan is null ? null : Db.DegerMetin($"SELECT {Db.Q(alan)} FROM {Db.Q(tablo)} WHERE `id` = ?", id);
        return string.IsNullOrEmpty(deger) ? "#" + id : deger;
    }

    public void Bildir(string tur, string mesaj)
    {
        Bildirimler.Add((tur, mesaj));
        Bildirildi?.Invoke(tur, mesaj);
    }

    /// <summary>A test's assertion: throws with the message when the condition is false.</summary>
    public void Dogrula(bool kosul, string mesaj)
    {
        if (!kosul) throw new DogrulamaHatasi(mesaj);
    }

    public long KullaniciOlustur(string ad, string eposta, string sifre, string rol) => Kimlik.Olustur(ad, eposta, sifre, rol);
}

/// <summary>A failed test assertion (<see cref="Uygulama.Dogrula"/>).</summary>
public sealed class DogrulamaHatasi(string mesaj) : Exception(mesaj);
