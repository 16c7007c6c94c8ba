/*
 * Static helpers for fish batches ("parti") read from the database: conversions for raw column
 * values, date ranges, size classes, water temperature and oxygen lookups, a degree-day growth
 * model, harvest-date forecasting and batch costing. The growth path is GramSerisi, which gathers
 * anchor weights from Capalar, a daily temperature series from SicaklikSerisi and fed days from
 * YemHaritasi, then grows the cube root of weight day by day. Refresh requests can be queued while
 * Erteleme is on and are flushed by ErtelenenleriYenile. The queue and the keyed store are reached
 * through the shared HafizaDepo, ErtelemeDurum and KirliListe holders.
 */
using System.Text.RegularExpressions;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace AkuaDefter;

public static partial class Akd
{
    /// <summary>
    /// Wraps each value of GirisHareketleri in single quotes and joins them with commas, so values
    /// a and b give 'a','b', ready to embed in an SQL IN (...) list.
    /// </summary>
    internal static string GirisIn => "'" + string.Join("','", GirisHareketleri) + "'";
    /// <summary>
    /// Same quoted, comma-joined form as GirisIn, built from CikisHareketleri.
    /// </summary>
    internal static string CikisIn => "'" + string.Join("','", CikisHareketleri) + "'";

    // ============================================================ sayı / tarih

    /// <summary>Sayıyı belirtilen basamağa yarıdan-uzağa yuvarlar (<see cref="Math.Round(double)"/> ise banker's rounding uygular).</summary>
    public static decimal Yuvarla(decimal x, int basamak)
        => Math.Round(x, basamak, MidpointRounding.AwayFromZero);

    /// <summary>
    /// NaN and infinities are returned unchanged; other values round half away from zero, so R(2.5)
    /// is 3 and R(-2.5) is -3.
    /// </summary>
    public static double R(double x, int basamak = 0)
        => double.IsNaN(x) || double.IsInfinity(x) ? x : Math.Round(x, basamak, MidpointRounding.AwayFromZero);
    /// <summary>
    /// Any value Cevir.SayisalMi rejects, including null, becomes 0.
    /// </summary>
    public static double F(object? d) => Cevir.SayisalMi(d) ? Cevir.Double(d) : 0;
    /// <summary>
    /// Unlike F, a non-numeric value gives null, so callers can tell a missing reading from a real
    /// zero.
    /// </summary>
    public static double? N(object? d) => Cevir.SayisalMi(d) ? Cevir.Double(d) : null;
    /// <summary>
    /// Rounds half away from zero before the cast, so 2.5 gives 3; non-numeric gives null.
    /// </summary>
    public static long? I(object? d) => Cevir.SayisalMi(d) ? (long)R(Cevir.Double(d)) : null;
    /// <summary>
    /// Keeps at most the first 10 characters, which reduces a "yyyy-MM-dd HH:mm:ss" value to its
    /// yyyy-MM-dd day key; shorter text is returned whole.
    /// </summary>
    public static string T(object? d)
    {
        var s = Cevir.Metin(d);
        return s.Length <= 10 ? s : s[..10];
    }
    /// <summary>
    /// Null and DBNull both become an empty string; anything else is converted and trimmed.
    /// </summary>
    public static string Metin(object? d) => d is null or DBNull ? "" : Cevir.Metin(d).Trim();
    /// <summary>
    /// Unlike I, this truncates instead of rounding, so 2.9 gives 2; non-numeric input gives 0,
    /// which every caller here treats as "no id".
    /// </summary>
    public static long Id(object? d) => Cevir.SayisalMi(d) ? (long)Cevir.Double(d) : 0;

    // ============================================================ erişim yardımcıları

    public static Kayit? Satir(Uygulama app, string tablo, object? id)
    {
        // Zero, negative or non-numeric ids return null without querying; the table name goes
        // through app.Db.Q and the id is bound as a parameter.
        var i = Id(id);
        return i <= 0 ? null : app.Db.Satir($"SELECT * FROM {app.Db.Q(tablo)} WHERE `id` = ?", i);
    }

    /// <summary>
    /// Looks up the species row from the balik_turu table; a missing or invalid id gives null.
    /// </summary>
    public static Kayit? Tur(Uygulama app, object? id) => Satir(app, "balik_turu", id);

    /// <summary>
    /// Only a logged-in administrator is authorised.
    /// </summary>
    public static bool Yetkili(Uygulama app) => app.Kimlik.Yonetici;
    /// <summary>
    /// A null role becomes an empty string.
    /// </summary>
    public static string Rol(Uygulama app) => app.Kimlik.Rol ?? "";

    /// <summary>Hafıza deposuna yazar ya da anahtarı alıp siler (iş parçacığı başına).</summary>
    public static object? Hafiza(string anahtar, object? deger = null, bool al = false)
    {
        // With al set, a missing key returns null; the key is removed either way, so a value is
        // handed out only once.
        var depo = HafizaDepo.Value!;
        if (al)
        {
            depo.TryGetValue(anahtar, out var degeri);
            depo.Remove(anahtar);
            return degeri;
        }
        depo[anahtar] = deger;
        return null;
    }

    // ============================================================ önbellek (biyokütle / stok)

    public static bool Erteleme(bool? ac = null)
    {
        // A null argument only reads the current flag.
        if (ac is not null) ErtelemeDurum.Value = ac.Value;
        return ErtelemeDurum.Value;
    }

    /// <summary>
    /// Records an id for a later refresh, grouped by kind ("parti" or "malzeme"). Because it is a
    /// set, repeated requests for the same id are refreshed only once.
    /// </summary>
    private static void Kirli(string tur, long id)
    {
        // Ids of zero or below are ignored.
        if (id <= 0) return;
        var kirli = KirliListe.Value!;
        // Creates the set for a kind the first time that kind is seen.
        if (!kirli.TryGetValue(tur, out var kume)) kirli[tur] = kume = [];
        kume.Add(id);
    }

    /// <summary>Ertelemede kirli listeye ekler, değilse hemen yeniler.</summary>
    public static void PartiYenileIste(Uygulama app, object? id) { var i = Id(id); if (i > 0) { if (Erteleme()) Kirli("parti", i); else PartiYenile(app, i, true); } }

    /// <summary>
    /// Same queue-or-run logic as PartiYenileIste, applied to material stock through StokYenile.
    /// </summary>
    public static void StokYenileIste(Uygulama app, object? id) { var i = Id(id); if (i > 0) { if (Erteleme()) Kirli("malzeme", i); else StokYenile(app, i); } }

    /// <summary>
    /// Flushes the queue. Deferral is turned off first, so any refresh request made from here on
    /// runs at once instead of being queued again.
    /// </summary>
    public static void ErtelenenleriYenile(Uygulama app)
    {
        Erteleme(false);
        var kirli = KirliListe.Value!;
        // Both sets are copied into lists and the shared store is cleared before any refresh runs,
        // so the loops work on a fixed snapshot.
        var malzemeler = kirli.TryGetValue("malzeme", out var m) ? m.ToList() : [];
        var partiler = kirli.TryGetValue("parti", out var p) ? p.ToList() : [];
        kirli.Clear();
        // All material stocks are refreshed before any batch. Batches get false here, while an
        // immediate PartiYenileIste request passes true.
        foreach (var k in malzemeler) StokYenile(app, k);
        foreach (var k in partiler) PartiYenile(app, k, false);
    }

    /// <summary>
    /// Günde bir kez (ya da zorlanınca) tüm aktif partileri ve malzeme stoklarını yeniler.
    /// </summary>
    public static void GunlukGorev(Uygulama app, bool zorla = false)
    {
        // The run marker holds today's date string; when it already equals today and zorla is
        // false, the call returns at once.
        var bugun = Tr.Bugun();
        if (!zorla && Cevir.Metin(app.Ayar("akd_son_gorev")) == bugun) return;
        // Only batches whose durum is 'aktif' are refreshed, but every material row is.
        foreach (var id in app.Db.KolonTam("SELECT `id` FROM `balik_parti` WHERE `durum` = 'aktif'"))
            PartiYenile(app, id, false);
        foreach (var id in app.Db.KolonTam("SELECT `id` FROM `malzeme`"))
            StokYenile(app, id);
        // The marker is written only after both loops finish, so if a refresh throws, the next
        // call runs the whole task again.
        app.AyarYaz("akd_son_gorev", bugun);
    }

    // ============================================================ gün aralığı

    /// <summary>%Y-%m-%d dizgesi olarak <paramref name="bas"/>→<paramref name="bit"/> arası her gün (4000 güvenlik sınırıyla).</summary>
    public static List<string> Gunler(string bas, string bit)
    {
        // Both ends are inclusive, so bas equal to bit gives one day.
        List<string> liste = [];
        // Comparing ordinally is valid because zero-padded yyyy-MM-dd strings sort in date order.
        // An empty or reversed range returns an empty list.
        if (bas == "" || bit == "" || string.CompareOrdinal(bas, bit) > 0) return liste;
        // Text that is not exactly yyyy-MM-dd also gives an empty list.
        if (!DateTime.TryParseExact(bas, "yyyy-MM-dd", Inv, System.Globalization.DateTimeStyles.None, out var tarih)) return liste;
        if (!DateTime.TryParseExact(bit, "yyyy-MM-dd", Inv, System.Globalization.DateTimeStyles.None, out var ust)) return liste;
        // At most 4000 days are produced, however far apart the bounds are.
        for (var n = 0; tarih <= ust && n < 4000; n++, tarih = tarih.AddDays(1)) liste.Add(tarih.ToString("yyyy-MM-dd", Inv));
        return liste;
    }

    // ============================================================ boy sınıfı

    /// <summary>Ortalama gramaja karşılık gelen boy sınıfı anahtarı.</summary>
    public static string? BoySinifi(Kayit? tur, double g)
    {
        // The species' boy_siniflari text is split on semicolons with any surrounding spaces. Each
        // part is matched by BoyDesen, where group 1 is the key and groups 2 and 3 are the lower
        // and upper gram bounds, with decimal commas turned into dots.
        foreach (var satir in Regex.Split(Cevir.Metin(tur?["boy_siniflari"]).Trim(), @"\s*;\s*"))
        {
            var parca = BoyDesen.Match(satir);
            if (!parca.Success) continue;
            var alt = Cevir.Double(parca.Groups[2].Value.Replace(',', '.'));
            var ust = Cevir.Double(parca.Groups[3].Value.Replace(',', '.'));
            // Ranges are half-open, [alt, ust). With parts 0–50 and 50–100, a weight of 50 falls
            // in the second range. The first matching part wins, and no match gives null.
            if (g >= alt && g < ust) return parca.Groups[1].Value;
        }
        return null;
    }

    /// <summary>Boy sınıfı etiketi; <see cref="BoySiniflari"/>'nda yoksa ham anahtar; null/boş → em dash.</summary>
    public static string BoyEtiket(string? k)
        => string.IsNullOrEmpty(k) ? "—" : BoySiniflari.TryGetValue(k, out var etiket) ? etiket : k;

    // ============================================================ sıcaklık

    /// <summary>Tesisin aylık sıcaklıkları; geçerli değilse varsayılan aylık dizi.</summary>
    public static double[] AylikSicaklik(Kayit? tesis)
        => AylikCoz(Cevir.Metin(tesis?["aylik_sicaklik"])) ?? VarsayilanAylik;

    /// <summary>Metindeki sayıları çözer; sayı olmayan parçalar atlanır, tam 12 değer yoksa null döner.</summary>
    public static double[]? AylikCoz(string metin)
    {
        // Splits on runs of semicolons or whitespace, accepts decimal commas, and drops tokens
        // that are not numbers.
        List<double> liste = [];
        foreach (var p in Regex.Split(metin.Trim(), @"[;\s]+"))
        {
            var x = p.Replace(',', '.');
            if (Cevir.SayisalMi(x)) liste.Add(Cevir.Double(x));
        }
        // Exactly twelve numbers are required; eleven or thirteen give null.
        return liste.Count != 12 ? null : liste.ToArray();
    }

    /// <summary>
    /// Picks the month value for a yyyy-MM-dd date. aylik must hold at least 12 entries.
    /// </summary>
    public static double VarsayilanSicaklik(double[] aylik, string tarih, bool ihtiyatli = false)
    {
        // Reads the month from characters 5–6; a short or unparsable date gives 0.
        var ay = tarih.Length >= 7 && int.TryParse(tarih.Substring(5, 2), System.Globalization.NumberStyles.Integer, Inv, out var m)
            ? m : 0;
        // Clamps the month to 1..12 and makes it a zero-based index, so 0 maps to January and 13
        // to December.
        var i = Math.Max(Math.Min(ay, 12), 1) - 1;
        double deger = aylik[i];
        // In cautious mode it returns the lowest of this month and both neighbours, wrapping
        // around the year: for January (index 0) it compares index 11 (December) and index 1
        // (February).
        return ihtiyatli ? Math.Min(deger, Math.Min(aylik[(i + 11) % 12], aylik[(i + 1) % 12])) : deger;
    }

    /// <summary>
    /// Parti süresi boyunca su sıcaklık serisi (tarih → (derece, varsayılan?)). Öncelik: birim günlük kalemi
    /// → tesisin ölçüm kaydındaki seçili birim (günlük ortalama) → günlük kayıttaki giriş suyu
    /// → tesis geneli ölçüm (günlük ortalama) → aylık varsayılan.
    /// </summary>
    public static SortedDictionary<string, (double Derece, bool Varsayilan)> SicaklikSerisi(Uygulama app,
        long tesisId, long? uniteId, string bas, string bit, bool ihtiyatli = false)
    {
        // The result is sorted by day key. Each day in the range gets exactly one entry, and the
        // flag is true only for the monthly fallback.
        SortedDictionary<string, (double, bool)> seri = new(StringComparer.Ordinal);
        if (bas == "" || bit == "" || string.CompareOrdinal(bas, bit) > 0) return seri;
        var db = app.Db;
        // Without a facility, or when the facility's monthly text is invalid, AylikSicaklik falls
        // back to VarsayilanAylik.
        var aylik = AylikSicaklik(tesisId > 0 ? db.Satir("SELECT `aylik_sicaklik` FROM `tesis` WHERE `id` = ?", tesisId) : null);

        Dictionary<string, double> birim = [], girisSu = [];
        Dictionary<string, List<double>> birimOlc = [], tesisGenel = [];
        if (uniteId is > 0)
            foreach (var s in db.Satirlar("SELECT g.`tarih` AS t, k.`sicaklik` AS s FROM `gunluk_kalem` k JOIN `gunluk_kayit` g ON g.`id` = k.`gunluk_kayit_id` WHERE k.`unite_id` = ? AND k.`sicaklik` IS NOT NULL AND g.`tarih` >= ? AND g.`tarih` <= ?", uniteId, bas, bit))
                birim[T(s["t"])] = Cevir.Double(s["s"]);
        if (tesisId > 0)
        {
            // The bounds are extended with times of day so that timestamp rows anywhere on the
            // first and last day are included.
            foreach (var s in db.Satirlar("SELECT `olcum_zamani` AS z, `unite_id` AS u, `sicaklik` AS s FROM `su_olcum` WHERE `tesis_id` = ? AND `sicaklik` IS NOT NULL AND `olcum_zamani` >= ? AND `olcum_zamani` <= ?", tesisId, bas + " 00:00:00", bit + " 23:59:59"))
            {
                var gun = T(s["z"]);
                var derece = Cevir.Double(s["s"]);
                // A reading taken at the batch's own unit goes into the unit bucket and is also
                // counted in the facility-wide average below.
                if (uniteId is > 0 && Cevir.Tam(s["u"]) == uniteId)
                {
                    if (!birimOlc.TryGetValue(gun, out var birikim)) birimOlc[gun] = birikim = [];
                    birikim.Add(derece);
                }
                if (!tesisGenel.TryGetValue(gun, out var butunu)) tesisGenel[gun] = butunu = [];
                butunu.Add(derece);
            }
            // Inlet water temperature from the daily record, one value per date; a later row
            // overwrites an earlier one.
            foreach (var s in db.Satirlar("SELECT `tarih` AS t, `giris_suyu_sicaklik` AS s FROM `gunluk_kayit` WHERE `tesis_id` = ? AND `giris_suyu_sicaklik` IS NOT NULL AND `tarih` >= ? AND `tarih` <= ?", tesisId, bas, bit))
                girisSu[T(s["t"])] = Cevir.Double(s["s"]);
        }

        foreach (var gun in Gunler(bas, bit))
        {
            // Applies the priority order from the summary for each day. For example, a day with no
            // unit item but unit readings of 10 and 12 gets 11 with the flag false.
            if (birim.TryGetValue(gun, out var birimSicaklik)) seri[gun] = (birimSicaklik, false);
            else if (birimOlc.TryGetValue(gun, out var olcumler)) seri[gun] = (olcumler.Sum() / olcumler.Count, false);
            else if (girisSu.TryGetValue(gun, out var girisSuyu)) seri[gun] = (girisSuyu, false);
            else if (tesisGenel.TryGetValue(gun, out var butunOlcumler)) seri[gun] = (butunOlcumler.Sum() / butunOlcumler.Count, false);
            else seri[gun] = (VarsayilanSicaklik(aylik, gun, ihtiyatli), true);
        }
        return seri;
    }

    // ============================================================ oksijen / doygunluk

    /// <summary>Null atlanarak en düşük değer; tüm değerler null ise null.</summary>
    public static double? MinOksijen(object? a, object? b)
    {
        // Nulls and non-numeric inputs are skipped, so (6.5, null) gives 6.5.
        var degerler = new[] { N(a), N(b) }.Where(x => x is not null).Select(x => x!.Value).ToList();
        return degerler.Count > 0 ? degerler.Min() : null;
    }

    /// <summary>Değerlendirme tarihindeki en son dolu ölçümler (oksijen en düşük — temkinli).</summary>
    public static (double? Sicaklik, double? Oksijen) SonOlcum(Uygulama app, long uniteId, long tesisId, string tarih)
    {
        double? sicaklik = null, oksijen = null;
        // Only the last five days up to tarih are searched, using the bound from
        // Tr.TarihEkle(tarih, -5).
        var sinir = Tr.TarihEkle(tarih, -5);
        if (uniteId > 0)
            foreach (var s in app.Db.Satirlar("SELECT k.`sicaklik`, k.`oksijen_sabah`, k.`oksijen_aksam` FROM `gunluk_kalem` k JOIN `gunluk_kayit` g ON g.`id` = k.`gunluk_kayit_id` WHERE k.`unite_id` = ? AND g.`tarih` <= ? AND g.`tarih` >= ? ORDER BY g.`tarih` DESC LIMIT 5", uniteId, tarih, sinir))
            {
                // Rows come newest first, and ??= keeps the first non-null value it meets.
                // Temperature and oxygen can therefore come from different rows; the newest value
                // of each wins.
                sicaklik ??= N(s["sicaklik"]);
                oksijen ??= MinOksijen(s["oksijen_sabah"], s["oksijen_aksam"]);
            }
        // Facility readings are consulted only for a field that is still missing. They include
        // readings for this unit and readings with no unit, and they never replace a value already
        // found.
        if ((sicaklik is null || oksijen is null) && tesisId > 0)
            foreach (var s in app.Db.Satirlar("SELECT `sicaklik`, `oksijen_mg_l` FROM `su_olcum` WHERE `tesis_id` = ? AND (`unite_id` = ? OR `unite_id` IS NULL) AND `olcum_zamani` <= ? AND `olcum_zamani` >= ? ORDER BY `olcum_zamani` DESC LIMIT 5", tesisId, uniteId, $"{tarih} 23:59:59", $"{sinir} 00:00:00"))
            {
                sicaklik ??= N(s["sicaklik"]);
                oksijen ??= N(s["oksijen_mg_l"]);
            }
        return (sicaklik, oksijen);
    }

    /// <summary>
    /// Returns oxygen as a percentage of the saturation level at temperature t, scaled down by the
    /// salinity term.
    /// </summary>
    public static double? O2Doygunluk(double t, double o2, double tuz = 0)
    {
        // The cubic gives saturation in mg/L at t °C, and the factor (1 − 0.0056·tuz) lowers it
        // with salinity. At t = 0 and tuz = 0 it is 14.62, so an o2 of 14.62 gives 100.0.
        var dogal = (14.62 - 0.3898 * t + 0.006969 * t * t - 0.000058960 * t * t * t) * (1 - 0.0056 * tuz);
        // If the polynomial is not positive, the result is null instead of dividing by it;
        // otherwise it is rounded to one decimal.
        return dogal > 0 ? R(o2 / dogal * 100, 1) : null;
    }

    // ============================================================ parti ağırlık serisi (model)

    public static List<Capa> Capalar(Uygulama app, Kayit p, long? haricTartim = null)
    {
        // Anchors are known weights the growth model restarts from: stocking (order 0), merge
        // transfers into this batch (1) and weighings flagged biyokutle_guncelle (2).
        List<Capa> liste = [];
        var partiId = Id(p["id"]);
        // The stocking anchor is added only when both a stocking date and a positive stocking
        // weight exist; it has no TGC and id 0.
        if (!Cevir.Bos(p["stoklama_tarihi"]) && F(p["stoklama_ort_g"]) > 0)
            liste.Add(new(T(p["stoklama_tarihi"]), F(p["stoklama_ort_g"]), null, 0, 0, "stoklama"));
        if (partiId > 0)
        {
            foreach (var t in app.Db.Satirlar("SELECT `id`, `tarih`, `ort_g`, `kalibre_tgc` FROM `ornek_tartim` WHERE `balik_parti_id` = ? AND `biyokutle_guncelle` = 1 AND `ort_g` > 0", partiId))
                if (haricTartim is not > 0 || t.Id != haricTartim)
                    liste.Add(new(T(t["tarih"]), F(t["ort_g"]), N(t["kalibre_tgc"]), 2, t.Id, "tartim"));
            foreach (var b in app.Db.Satirlar("SELECT `id`, `tarih`, `birlesim_ort_g` FROM `transfer` WHERE `hedef_parti_id` = ? AND `hedef_islem` = 'birlestir' AND `birlesim_ort_g` > 0", partiId))
                liste.Add(new(T(b["tarih"]), F(b["birlesim_ort_g"]), null, 1, b.Id, "birlesim"));
        }
        // Sorted by date, then by order, then by id, so on the same day the stocking comes before
        // a merge and a merge before a weighing.
        return [.. liste.OrderBy(x => x.Tarih, StringComparer.Ordinal).ThenBy(x => x.Sira).ThenBy(x => x.Id)];
    }

    /// <summary>Partinin TGC'si; tanımlı değilse türün varsayılanı, o da yoksa 2.</summary>
    public static double TgcBaslangic(Kayit p, Kayit? tur)
    {
        // A zero or unreadable parti_tgc counts as unset; negative values are returned as they
        // are.
        var secili = F(p["parti_tgc"]);
        if (secili != 0) return secili;
        var varsayilan = F(tur?["varsayilan_tgc"]);
        return varsayilan == 0 ? 2 : varsayilan;
    }

    /// <summary>Parti bazlı günlük yem (kg).</summary>
    public static Dictionary<string, double> YemHaritasi(Uygulama app, long partiId, string bas, string bit)
    {
        // Keys are yyyy-MM-dd days. A day without rows is absent, which GramSerisi reads as "fed".
        Dictionary<string, double> m = [];
        if (partiId <= 0) return m;
        foreach (var s in app.Db.Satirlar("SELECT g.`tarih` AS t, SUM(k.`verilen_kg`) AS kg FROM `gunluk_kalem` k JOIN `gunluk_kayit` g ON g.`id` = k.`gunluk_kayit_id` WHERE k.`balik_parti_id` = ? AND g.`tarih` >= ? AND g.`tarih` <= ? GROUP BY g.`tarih`", partiId, bas, bit))
            if (s["kg"] is not null) m[T(s["t"])] = Cevir.Double(s["kg"]);
        return m;
    }

    // ============================================================ gram serisi

    private static double Kup(double x) => Math.Pow(Math.Max(x, 0.001), 1.0 / 3.0);

    /// <summary>
    /// Models cube-root weight as growing linearly with degree-days: each day adds tgc × effective
    /// degrees / 1000. For example, 125 g has h = 5; one day at 15 °C with TGC 2 gives h = 5.03, or
    /// about 127.26 g.
    /// </summary>
    public static GramSonuc GramSerisi(Uygulama app, Kayit p, string bas, string bit, Kayit? tur = null, long? haricTartim = null)
    {
        tur ??= Tur(app, p["balik_turu_id"]);
        var tgc = TgcBaslangic(p, tur);
        var capalar = Capalar(app, p, haricTartim);
        // With no anchors the result is the stocking weight, with zero degree-days and an empty
        // series.
        if (capalar.Count == 0)
            return new GramSonuc { Tgc = tgc, Dg = 0, G = F(p["stoklama_ort_g"]) };
        // Selects the last anchor dated on or before bas. If every anchor is later than bas, index
        // 0 is kept.
        var i = 0;
        for (var j = 0; j < capalar.Count; j++)
            if (string.CompareOrdinal(capalar[j].Tarih, bas) <= 0) i = j;
        // The latest positive calibrated TGC among the anchors up to the start overrides the
        // starting TGC.
        for (var j = 0; j <= i; j++)
            if (capalar[j].Tgc is > 0 and var tgcJ) tgc = tgcJ;
        var cp = capalar[i];
        // When the range ends on or before the start anchor, no growth is modelled; the series
        // holds bit only if bit falls on the anchor day.
        if (string.CompareOrdinal(bit, cp.Tarih) <= 0)
        {
            var sonuc = new GramSonuc { Tgc = tgc, Capa = cp, Dg = 0, G = cp.G };
            if (bit == cp.Tarih && string.CompareOrdinal(bas, bit) <= 0) sonuc.Seri[bit] = cp.G;
            return sonuc;
        }
        var minBuyumeSicaklik = F(tur?["min_buyume_sicaklik"]);
        long uniteId = Id(p["unite_id"]);
        // Temperatures begin the day after the anchor, because the anchor day's weight is already
        // measured.
        var sicaklik = SicaklikSerisi(app, Id(p["tesis_id"]), uniteId <= 0 ? null : uniteId, Tr.TarihEkle(cp.Tarih, 1), bit);
        var yemHaritasi = YemHaritasi(app, Id(p["id"]), cp.Tarih, bit);
        var h = Kup(cp.G);
        var son = cp;
        double dg = 0;
        SortedDictionary<string, double> seri = new(StringComparer.Ordinal);
        if (string.CompareOrdinal(cp.Tarih, bas) >= 0) seri[cp.Tarih] = cp.G;
        var capaSayisi = capalar.Count;
        var siradaki = i + 1;
        foreach (var (tarih, deger) in sicaklik)
        {
            var derece = deger.Derece;
            // A day counts zero degrees if it is below the species minimum or has a feed entry of
            // zero kg or less. Negative temperatures are clamped to 0 even when the minimum is
            // below zero.
            var etkin = derece >= minBuyumeSicaklik && !(yemHaritasi.TryGetValue(tarih, out var kg) && kg <= 0)
                ? Math.Max(derece, 0) : 0.0;
            h += tgc * etkin / 1000;
            dg += etkin;
            // When a later anchor is reached, the model snaps to that measured weight, takes its
            // TGC if it has one, and restarts the degree-day count. The growth just added for that
            // day is discarded.
            while (siradaki < capaSayisi && string.CompareOrdinal(capalar[siradaki].Tarih, tarih) <= 0)
            {
                h = Kup(capalar[siradaki].G);
                if (capalar[siradaki].Tgc is > 0 and var capaTgc) tgc = capaTgc;
                son = capalar[siradaki];
                dg = 0;
                siradaki++;
            }
            // Days before bas still drive growth but are left out of the series.
            if (string.CompareOrdinal(tarih, bas) >= 0) seri[tarih] = Math.Pow(h, 3);
        }
        // Dg holds the degree-days since the last anchor passed, and G is the modelled weight at
        // bit.
        var gramSonuc = new GramSonuc { Tgc = tgc, Capa = son, Dg = dg, G = Math.Pow(h, 3) };
        foreach (var (tarih, deger) in seri) gramSonuc.Seri[tarih] = deger;
        return gramSonuc;
    }

    /// <summary>
    /// A single-day call; G is the modelled weight on tarih.
    /// </summary>
    public static GramSonuc ModelGram(Uygulama app, Kayit p, string tarih, Kayit? tur = null, long? haricTartim = null)
        => GramSerisi(app, p, tarih, tarih, tur, haricTartim);

    /// <summary>Kalibre edilmiş TGC ile hedef gramaja tahmin tarihi.</summary>
    public static string? HasatTarihiTahmin(Uygulama app, Kayit p, Kayit? tur, double ort, double tgc, double hedef)
    {
        // Any non-positive input gives null; a weight already at or past the target gives today.
        if (hedef <= 0 || ort <= 0 || tgc <= 0) return null;
        var bugun = Tr.Bugun();
        if (ort >= hedef) return bugun;
        // Degree-days needed under the cube-root model. From 125 g to 1000 g with TGC 2: (10 − 5)
        // × 1000 / 2 = 2500.
        var gerekenDg = (Math.Pow(hedef, 1.0 / 3.0) - Math.Pow(ort, 1.0 / 3.0)) * 1000 / tgc;
        var aylik = AylikSicaklik(Satir(app, "tesis", p["tesis_id"]));
        var asgari = F(tur?["min_buyume_sicaklik"]);
        var simdi = Saat.Bugun;
        double toplam = 0;
        // Steps forward one day at a time using only monthly default temperatures, for at most
        // 1095 days; days below the species minimum add nothing. If the total is never reached,
        // the result is null.
        for (var n = 1; n <= 1095; n++)
        {
            simdi = simdi.AddDays(1);
            var tarih = simdi.ToString("yyyy-MM-dd", Inv);
            var derece = VarsayilanSicaklik(aylik, tarih);
            if (derece >= asgari) toplam += derece;
            if (toplam >= gerekenDg) return tarih;
        }
        return null;
    }

    // ============================================================ parti maliyeti

    public static PartiMaliyet PartiMaliyeti(Uygulama app, Kayit p)
    {
        var db = app.Db;
        long partiId = Id(p["id"]);
        long tesisId = Id(p["tesis_id"]);
        var bas = T(p["stoklama_tarihi"]);
        // A closed batch with a closing date is costed up to that date; otherwise the period runs
        // to today.
        var bit = KapaliDurumlar.Contains(p.Metin("durum")) && !Cevir.Bos(p["kapanis_tarihi"])
            ? T(p["kapanis_tarihi"]) : Tr.Bugun();
        var yavru = F(p["yavru_maliyet"]) + F(p["devir_maliyet"]);
        var yem = Cevir.Double(db.Deger("SELECT COALESCE(SUM(`yem_maliyet`), 0) FROM `gunluk_kalem` WHERE `balik_parti_id` = ?", partiId));
        var ilac = Cevir.Double(db.Deger("SELECT COALESCE(SUM(`ilac_maliyeti`), 0) FROM `tedavi` WHERE `balik_parti_id` = ?", partiId));
        var dogrudan = Cevir.Double(db.Deger("SELECT COALESCE(SUM(`tutar`), 0) FROM `finans_hareket` WHERE `balik_parti_id` = ? AND `hareket_turu` = 'gider'", partiId));
        // Facility expenses not tied to any batch within the period form a pool that is shared out
        // by feed.
        var havuz = Cevir.Double(db.Deger("SELECT COALESCE(SUM(`tutar`), 0) FROM `finans_hareket` WHERE `tesis_id` = ? AND `balik_parti_id` IS NULL AND `hareket_turu` = 'gider' AND `tarih` >= ? AND `tarih` <= ?", tesisId, bas, bit));
        var tesisYemi = Cevir.Double(db.Deger("SELECT COALESCE(SUM(k.`verilen_kg`), 0) FROM `gunluk_kalem` k JOIN `gunluk_kayit` g ON g.`id` = k.`gunluk_kayit_id` WHERE g.`tesis_id` = ? AND g.`tarih` >= ? AND g.`tarih` <= ?", tesisId, bas, bit));
        var partiyemi = Cevir.Double(db.Deger("SELECT COALESCE(SUM(k.`verilen_kg`), 0) FROM `gunluk_kalem` k JOIN `gunluk_kayit` g ON g.`id` = k.`gunluk_kayit_id` WHERE k.`balik_parti_id` = ? AND g.`tarih` >= ? AND g.`tarih` <= ?", partiId, bas, bit));
        // The batch's share of the pool follows its share of facility feed in kg. For example, a
        // pool of 1000 with 500 kg facility feed and 100 kg for this batch gives 200; when the
        // facility has no feed, the share is 0.
        var havuzPay = tesisYemi > 0 ? havuz * partiyemi / tesisYemi : 0;
        // Cost already passed to child batches (rows whose ust_parti_id is this batch) is
        // subtracted so it is not counted twice.
        var devredilen = Cevir.Double(db.Deger("SELECT COALESCE(SUM(`devir_maliyet`), 0) FROM `balik_parti` WHERE `ust_parti_id` = ?", partiId));
        var toplam = yavru + yem + ilac + dogrudan + havuzPay - devredilen;
        // The kg base is cumulative harvest plus current biomass; when it is zero, the per-kg cost
        // is null.
        var hasat = F(p["kum_hasat_kg"]) + F(p["biyokutle_kg"]);
        return new PartiMaliyet(yavru, yem, ilac, dogrudan, havuzPay, devredilen, toplam, hasat, hasat > 0 ? toplam / hasat : null);
    }
}
