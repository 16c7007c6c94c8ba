/*
 * Fills an Uygulama instance with a demonstration fish-farm data set through Yukle: settings,
 * users, counterparties, species, feeds with feeding tables, stock lots, sites, units and opening
 * batches. A 46-day loop from day −45 to day 0 then runs a small growth model. For each site and
 * day it turns the in-memory batch state into one daily log, and dated events save transfers,
 * treatments, weighings and harvests while adjusting that state. Water readings, shipments sized
 * from the stored harvest kilos, finance entries and documents follow. Baglam and SimDurum carry
 * the shared ids and state by ref between the helpers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CY.Veri;

namespace AkuaDefter;

/// <summary>
/// Keeps no mutable static state. Each helper receives the run's context and simulation state by
/// ref, and Yukle is the only public method.
/// </summary>
public static class AkdDemo
{
    /// <summary>
    /// Every int.Parse and ToString here goes through this culture, so the date digits read in
    /// SuSicakligi and the digits written by Kunye do not depend on the machine's culture.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// In-memory state of one simulated batch, keyed in SimDurum.sim by the batch id. The daily
    /// loop reads it to build that batch's log line and then advances it.
    /// </summary>
    sealed class Sim
    {
        /// <summary>
        /// Live fish count. Each daily line subtracts its deaths, and the transfer and harvest
        /// events subtract the fish they take out.
        /// </summary>
        public long N { get; set; }
        /// <summary>
        /// Mean weight in grams. It grows once per fed day by the TGC step in the daily loop and is
        /// overwritten when a weighing returns a usable mean.
        /// </summary>
        public double G { get; set; }
        /// <summary>
        /// Growth coefficient for that step. SimHizala falls back to 1.8 when the batch row has
        /// none, and weighings may replace it with the stored kalibre_tgc.
        /// </summary>
        public double Tgc { get; set; }
        public long Unite { get; init; }
        public long Tesis { get; init; }
        /// <summary>
        /// One-day marker read by the next daily line. It becomes that line's death reason, and the
        /// value boylama also sets the line's note. The loop clears it right after the line is
        /// built.
        /// </summary>
        public string? Olay { get; set; }
        /// <summary>
        /// Day offsets from today (e.g. −16) on which the batch is fasted: no feed, no feed
        /// material, no appetite and no growth that day. SimHizala replaces the whole Sim, so these
        /// must be set after it.
        /// </summary>
        public int[] Ac { get; set; } = [];
    }
    /// <summary>
    /// Run-wide context shared by ref: the app, today's date text and the production user id used
    /// as default responsible person.
    /// </summary>
    struct Baglam
    {
        /// <summary>
        /// Today's date text, set once in Yukle. Every relative date in the run is an offset from
        /// it via Gun. SuSicakligi expects the month at index 5 and the day at index 8 of such
        /// text.
        /// </summary>
        public string bugun;
        public Uygulama app;
        /// <summary>
        /// Production user id. It is the default sorumlu in BelgeEkle, the weigher in
        /// OrnekTartimEkle and the approver written by the closing UPDATE.
        /// </summary>
        public long uUretim;
    }
    /// <summary>
    /// Simulation state: stored ids needed to pick feeds and place batches, the monthly water
    /// temperature series and the ordered batch map. It is a struct, so it stays shared only
    /// because every helper receives it by ref.
    /// </summary>
    struct SimDurum
    {
        public long tAlabalik;
        /// <summary>
        /// Twelve monthly mean temperatures per site id, with index 0 for month 01. SuSicakligi
        /// interpolates between them.
        /// </summary>
        public Dictionary<long, double[]> aylik;
        /// <summary>
        /// Batches in insertion order, which is the order the daily loop writes lines in. Removing
        /// a batch (the day −14 harvest) drops it from later logs. Adding one (transfers, K-04)
        /// puts it at the end.
        /// </summary>
        public OrderedDictionary<long, Sim> sim;
        /// <summary>
        /// mY0 to mY4 hold the five trout feed ids that YemSec chooses by weight. Their feeding
        /// tables cover 2–30, 30–150, 150–800 (mY2 and mY3 alike) and 800–3000 grams.
        /// </summary>
        public long mY0;
        public long mY1;
        public long mY4;
        /// <summary>
        /// Id of the cage site. YemSec compares a batch's site with it, and the daily loop skips
        /// this site on day 0.
        /// </summary>
        public long kbn;
        /// <summary>
        /// Batches that stay on mY2 in the 150–800 g range even on the kbn site. Only the day −44
        /// transfer adds to it.
        /// </summary>
        public HashSet<long> kucukler;
        public long mY3;
        public long mY2;
    }
    /// <summary>
    /// Demo.Ondalik yields decimals; this converts them for the double arithmetic of the
    /// simulation.
    /// </summary>
    static double D(decimal x) => (double)x;
    /// <summary>
    /// Defaults fill only keys that are absent. A key given explicitly as null stays null (for
    /// example tesis_id on the AKY15-2609-11 lot), because ContainsKey is true for it.
    /// </summary>
    static Kayit Ile(Kayit v, Kayit varsayilan)
    {
        var sonuc = v.Kopya();
        foreach (var (alan, deger) in varsayilan)
            if (!sonuc.ContainsKey(alan)) sonuc[alan] = deger;
        return sonuc;
    }
    /// <summary>
    /// Date text d days from a.bugun. Negative d gives past days, e.g. Gun(-46) for the opening
    /// stock date.
    /// </summary>
    static string Gun(int d, ref Baglam a) => Tr.TarihEkle(a.bugun, d, "day");
    /// <summary>
    /// Saves one record of type v, with optional line items, through Uygulama.Kaydet and returns
    /// the new id. The third argument is null and the option is SessizSecenek for every save here.
    /// The items are turned into a list first.
    /// </summary>
    static long Kaydet(string v, Kayit veri, IEnumerable<Kayit>? kalemler, ref Baglam a)
        => a.app.Kaydet(v, veri, null, kalemler?.ToList(), KaydetSecenek.SessizSecenek);
    /// <summary>
    /// Counterparty defaults are a generated phone and tax number plus aktif 1. The two calls that
    /// pass vkn_tckn keep their own value, because Ile only fills absent keys.
    /// </summary>
    static long CariEkle(Kayit v, ref Baglam a) => Kaydet("cari", Ile(v, new Kayit { ["telefon"] = Demo.Telefon(), ["vkn_tckn"] = Demo.Vkn(), ["aktif"] = 1 }), null, ref a);
    /// <summary>Besleme tablosu: her ağırlık aralığı × sıcaklık aralığı için bir satır.</summary>
    internal static List<Kayit> BeslemeTablosu(double[][] agirliklar, double[][] oranlar, double granul, int ogun, double[][]? sicakliklar = null)
    {
        // Four default water temperature bands. Each oranlar[i] needs one rate per band, so rows
        // of four rates fit this default; the sea bass feed passes its own four bands instead.
        sicakliklar ??= [[-2, 8], [8, 12], [12, 16], [16, 30]];
        var l = new List<Kayit>();
        // Rows run weight band by weight band, each crossed with every temperature band. Two
        // weight bands give eight rows, and oranlar[1][2] is the rate for the second weight band
        // in the third temperature band.
        for (int i = 0; i < agirliklar.Length; i++)
            for (int j = 0; j < sicakliklar.Length; j++)
                l.Add(new Kayit { ["agirlik_min_g"] = agirliklar[i][0], ["agirlik_max_g"] = agirliklar[i][1], ["sicaklik_min"] = sicakliklar[j][0], ["sicaklik_max"] = sicakliklar[j][1], ["oran_yuzde"] = oranlar[i][j], ["granul_mm"] = granul, ["ogun_sayisi"] = ogun });
        return l;
    }
    /// <summary>
    /// Ties each feed to the trout species in b.tAlabalik, so that species must be saved before any
    /// YemEkle. Explicit fields such as ambalaj_miktar 20 or tedarik_gun 10 win over the 25 and 7
    /// here.
    /// </summary>
    static long YemEkle(Kayit v, List<Kayit> kalem, ref Baglam a, ref SimDurum b) => Kaydet("malzeme", Ile(v, new Kayit { ["malzeme_turu"] = "yem", ["balik_turu_id"] = b.tAlabalik, ["birim"] = "kg", ["ambalaj_miktar"] = 25, ["tedarik_gun"] = 7, ["aktif"] = 1 }), kalem, ref a);
    static long MalzemeEkle(Kayit v, ref Baglam a) => Kaydet("malzeme", Ile(v, new Kayit { ["aktif"] = 1, ["tedarik_gun"] = 5 }), null, ref a);
    /// <summary>
    /// Stock movement defaults: a purchase (alis) with kdv_orani 1. Opening transfers, waste (fire)
    /// and returns (iade) override hareket_turu, and most non-feed lots override the VAT rate.
    /// </summary>
    static void LotEkle(Kayit v, ref Baglam a) => Kaydet("malzeme_lot", Ile(v, new Kayit { ["hareket_turu"] = "alis", ["kdv_orani"] = 1 }), null, ref a);
    /// <summary>
    /// Batch defaults: trout species, opening-transfer source and a stocking date of day −46, the
    /// day before the first simulated day. The fry batch overrides kaynak, and K-04 overrides both
    /// kaynak and the stocking date.
    /// </summary>
    static long PartiEkle(Kayit v, ref Baglam a, ref SimDurum b) => Kaydet("balik_parti", Ile(v, new Kayit { ["balik_turu_id"] = b.tAlabalik, ["kaynak"] = "acilis_devri", ["stoklama_tarihi"] = Gun(-46, ref a) }), null, ref a);
    /// <summary>Yerel ortalama (klimatolojik ay ortalaması arasında yumuşatılır).</summary>
    static double SuSicakligi(long tesis, string t, ref SimDurum b)
    {
        // Series of the given site. A site id absent from b.aylik makes the dictionary indexer
        // throw.
        var seri = b.aylik[tesis];
        // Reads month and day from fixed character positions, so t must be laid out as four-digit
        // year, dash, two-digit month, dash, two-digit day; ay0 is the zero-based month.
        int ay0 = int.Parse(t.Substring(5, 2), Inv) - 1, gun = int.Parse(t.Substring(8, 2), Inv);
        // f is the signed distance from mid-month, in months. From day 15 on, the neighbour is the
        // next month, and before it the previous one. The modulo wraps between index 11 and index
        // 0 in both directions.
        double f = (gun - 15) / 30.0; int ay1 = f >= 0 ? (ay0 + 1) % 12 : (ay0 + 11) % 12;
        // Linear blend toward the neighbour. On the kbn series, day 25 of index 6 gives f = 0.333
        // and 21 + 0.333 × (22 − 21) ≈ 21.33. Day 5 of index 0 blends toward index 11: 5 + 0.333 ×
        // (7 − 5) ≈ 5.67.
        return seri[ay0] + Math.Abs(f) * (seri[ay1] - seri[ay0]);
    }
    /// <summary>
    /// Calls Akd.ErtelenenleriYenile, then calls Akd.Erteleme(true) again. Every transfer,
    /// treatment and harvest event calls it before saving, and it runs once more before the
    /// shipments are built.
    /// </summary>
    static void Yenile(ref Baglam a) { Akd.ErtelenenleriYenile(a.app); Akd.Erteleme(true); }
    /// <summary>Simülasyon stoğunu veritabanındaki yaşayan parti kaydıyla hizala.</summary>
    static void SimHizala(long pid, string tarih, long? adet, double? g, ref Baglam a, ref SimDurum b)
    {
        // Reads the stored batch row, so the batch must already be saved. Batches created by
        // transfers go through here too, with ids taken from the transfer row.
        var kay = Akd.Satir(a.app, "balik_parti", pid);
        double tgc = Akd.F(kay["model_tgc"]);
        // Builds a fresh Sim that replaces any earlier entry for pid, which resets Ac and Olay.
        // Explicit adet and g win; otherwise it uses the stored stocking count and Akd.ModelGram
        // at tarih. A zero model_tgc gives 1.8.
        b.sim[pid] = new Sim { N = adet ?? Cevir.Tam(kay["stoklama_adet"]), G = g ?? Akd.ModelGram(a.app, kay, tarih).G, Tgc = tgc != 0 ? tgc : 1.8, Unite = Cevir.Tam(kay["unite_id"]), Tesis = Cevir.Tam(kay["tesis_id"]) };
    }
    /// <summary>
    /// Picks the feed by mean weight: under 30 g mY0, under 150 g mY1, from 800 g mY4, and between
    /// 150 and 800 g the rule below.
    /// </summary>
    static long YemSec(long pid, double g, ref SimDurum b)
    {
        if (g < 30) return b.mY0;
        if (g < 150) return b.mY1;
        if (g >= 800) return b.mY4;
        // In that middle range, batches on the kbn site get mY3 unless they are in kucukler, and
        // batches elsewhere get mY2. Example: keban2 at 470 g gets mY3, while the batch made by
        // the day −44 transfer, also on kbn, gets mY2.
        return b.sim[pid].Tesis == b.kbn && !b.kucukler.Contains(pid) ? b.mY3 : b.mY2;
    }
    static void OrnekTartimEkle(long pid, string tarih, Kayit? ek, ref Baglam a, ref SimDurum b)
    {
        // Weighs a batch around its model weight and saves the weighing with four bucket lines;
        // the stored result may then be copied into the simulation.
        var kay = Akd.Satir(a.app, "balik_parti", pid);
        // Target mean for the buckets: the model weight at tarih times a factor drawn between 0.95
        // and 1.06.
        double bas = Akd.ModelGram(a.app, kay, tarih).G * D(Demo.Ondalik(0.95m, 1.06m, 3));
        var ornekler = new List<Kayit>();
        // From a 50 g mean upward, each bucket holds 12–16 fish instead of 40–60.
        bool iri = bas >= 50;
        for (int i = 0; i < 4; i++)
        {
            long adedi = iri ? Demo.Sayi(12, 16) : Demo.Sayi(40, 60);
            // Gross weight is fish count × mean × a factor between 0.97 and 1.03, plus a 1850 g
            // tare stored as dara_g. Example: 14 fish at 200 g with factor 1.000 give 2800 + 1850
            // = 4650 g.
            ornekler.Add(new Kayit { ["adet"] = adedi, ["brut_g"] = Akd.R(adedi * bas * D(Demo.Ondalik(0.97m, 1.03m, 3)) + 1850, 0), ["dara_g"] = 1850 });
        }
        // ek is the base record, so its fields win over these defaults, and a null ek starts from
        // an empty record. The day −2 call uses this to set its own weigher and note.
        var k = Ile(ek ?? new Kayit(), new Kayit { ["tarih"] = tarih, ["balik_parti_id"] = pid, ["yontem"] = "kova_toplu", ["tartan"] = a.uUretim, ["biyokutle_guncelle"] = 1 });
        // ort_g and kalibre_tgc are not supplied here; they are read back from the saved weighing.
        long oid = Kaydet("ornek_tartim", k, ornekler, ref a);
        var o = Akd.Satir(a.app, "ornek_tartim", oid);
        // The stored weighing's mean and calibrated TGC are adopted only when biomass update is
        // still 1 and the mean is positive. Passing biyokutle_guncelle = 0 (the keban1 check weighing on day −2) leaves the
        // simulation untouched. The "ellecleme" marker becomes the death reason in the next daily
        // log.
        if (Cevir.Tam(o["biyokutle_guncelle"]) == 1 && Akd.F(o["ort_g"]) > 0) { b.sim[pid].G = Akd.F(o["ort_g"]); if (Akd.F(o["kalibre_tgc"]) > 0) b.sim[pid].Tgc = Akd.F(o["kalibre_tgc"]); b.sim[pid].Olay = "ellecleme"; }
    }
    static Dictionary<string, double> HasatKilolari(long hid, ref Baglam a)
    {
        // Sums kg per size class and quality under the key boy_sinifi + "_" + kalite, e.g.
        // porsiyon_a, so repeated pairs add up. Shipments index these keys directly, and a pair
        // absent from the harvest makes that indexer throw KeyNotFoundException.
        var r = new Dictionary<string, double>(); foreach (var kk in a.app.Kalemler("hasat", hid)) { string anah = kk.Metin("boy_sinifi") + "_" + kk.Metin("kalite"); r[anah] = (r.TryGetValue(anah, out var n) ? n : 0) + Akd.F(kk["kg"]); }
        return r;
    }
    /// <summary>
    /// Shipment line for one harvest. Crates are the ceiling of kg over kasaKg, so 1234.5 kg in 10
    /// kg crates needs 124. A null fiyat leaves the unit price empty for a sale awaiting a market
    /// price.
    /// </summary>
    internal static Kayit SevkKalemi(long hid, string boy, string kalite, double kg, double? fiyat, int kasaKg = 10) => new() { ["hasat_id"] = hid, ["boy_sinifi"] = boy, ["kalite"] = kalite, ["kg"] = Akd.R(kg, 1), ["kasa_adet"] = (long)Math.Ceiling(kg / kasaKg), ["birim_fiyat"] = fiyat };
    /// <summary>
    /// Shipment defaults: delivered, firm price, e-invoice marked hazir and kdv_orani 1. Calls
    /// override fatura_durum, fiyat_durum, durum or fatura_turu where a shipment differs.
    /// </summary>
    static long SevkiyatEkle(Kayit v, Kayit[] kalemler, ref Baglam a) => Kaydet("sevkiyat", Ile(v, new Kayit { ["kdv_orani"] = 1, ["fiyat_durum"] = "kesin", ["durum"] = "teslim_edildi", ["fatura_turu"] = "e_fatura", ["fatura_durum"] = "hazir" }), kalemler, ref a);
    static void FinansEkle(Kayit v, ref Baglam a) => Kaydet("finans_hareket", Ile(v, new Kayit { ["odeme_sekli"] = "havale_eft" }), null, ref a);
    /// <summary>
    /// net_tutar is never supplied here; it is read from the stored shipment, so each finance entry
    /// that uses it must come after its shipment is saved.
    /// </summary>
    static double NetTutar(long sid, ref Baglam a) => Akd.F(Akd.Satir(a.app, "sevkiyat", sid)["net_tutar"]);
    /// <summary>
    /// Documents default to the production user as responsible person.
    /// </summary>
    static void BelgeEkle(Kayit v, ref Baglam a) => Kaydet("belge_izin", Ile(v, new Kayit { ["sorumlu"] = a.uUretim }), null, ref a);

    public static void Yukle(Uygulama app)
    {
        // Sixteen-digit tag text: the literal 26, an eight-digit draw and a six-digit draw,
        // written with the invariant culture.
        string Kunye() => "26" + Demo.Sayi(10000000, 99999999).ToString(Inv) + Demo.Sayi(100000, 999999).ToString(Inv);
        var bag = new Baglam { app = app };
        Demo.Tohum(37);
        // Today is fixed once, and all offsets in the run use this value, even if the run crosses
        // midnight.
        bag.bugun = Tr.Bugun();
        bag.app.AyarYaz("firma_adi", "Fırat Kaynak Su Ürünleri Ltd. Şti.");
        // uUretim goes into the context for defaults and approvals. uS below records every daily
        // log and several water readings.
        bag.uUretim = bag.app.KullaniciOlustur("Mert Aydoğan", "uretim@demo.local", "Demo1234", "uretim");
        var uS = bag.app.KullaniciOlustur("Hasan Kılıç", "saha@demo.local", "Demo1234", "saha");
        bag.app.KullaniciOlustur("Elif Şahin", "veteriner@demo.local", "Demo1234", "veteriner");
        bag.app.KullaniciOlustur("Zeynep Arslan", "muhasebe@demo.local", "Demo1234", "muhasebe");
        // Deferral is switched on before any batch, transfer or harvest is saved. The finally
        // block flushes it even when seeding throws.
        Akd.Erteleme(true);
        var durum = new SimDurum();
        // All seeding that works under deferral runs inside this try.
        try
        {
        // ----- Cariler ----------------------------------------------------
        var cDogan = CariEkle(new() { ["unvan"] = "Doğan Su Ürünleri Komisyonculuk", ["cari_turu"] = "hal_komisyoncusu", ["hal_adi"] = "Elazığ Toptancı Hali", ["komisyon_yuzde"] = 8, ["rusum_yuzde"] = 2, ["il"] = "Elazığ", ["ilce"] = "Merkez", ["vade_gun"] = 15, ["yetkili_kisi"] = "Kadir Doğan", ["vergi_dairesi"] = "Harput" }, ref bag);
        var cKaradeniz = CariEkle(new() { ["unvan"] = "Karadeniz Balıkçılık Komisyon Ltd. Şti.", ["cari_turu"] = "hal_komisyoncusu", ["hal_adi"] = "İstanbul Gürpınar Su Ürünleri Hali", ["komisyon_yuzde"] = 7, ["rusum_yuzde"] = 1, ["il"] = "İstanbul", ["ilce"] = "Beylikdüzü", ["vade_gun"] = 20, ["yetkili_kisi"] = "Sinan Yazıcı", ["vergi_dairesi"] = "Beylikdüzü" }, ref bag);
        var cIsleme = CariEkle(new() { ["unvan"] = "Fırat Su Ürünleri İşleme ve Dondurma A.Ş.", ["cari_turu"] = "isleme_tesisi", ["il"] = "Malatya", ["ilce"] = "Battalgazi", ["vade_gun"] = 45, ["risk_limiti"] = 2500000, ["yetkili_kisi"] = "Gülay Erdem", ["vergi_dairesi"] = "Beydağı" }, ref bag);
        var cToptanci = CariEkle(new() { ["unvan"] = "Demirtaş Balık Toptan Gıda Ltd. Şti.", ["cari_turu"] = "toptanci", ["il"] = "Malatya", ["ilce"] = "Yeşilyurt", ["vade_gun"] = 30, ["risk_limiti"] = 750000, ["yetkili_kisi"] = "Yusuf Demirtaş", ["vergi_dairesi"] = "Fırat" }, ref bag);
        var cIhracatci = CariEkle(new() { ["unvan"] = "Anadolu Deniz Ürünleri Dış Ticaret Ltd. Şti.", ["cari_turu"] = "ihracatci", ["il"] = "İzmir", ["ilce"] = "Torbalı", ["vade_gun"] = 30, ["yetkili_kisi"] = "Can Özkan", ["vergi_dairesi"] = "Torbalı" }, ref bag);
        var cRestoran = CariEkle(new() { ["unvan"] = "Harput Balık Restoranı", ["cari_turu"] = "musteri", ["il"] = "Elazığ", ["ilce"] = "Merkez", ["vade_gun"] = 0, ["yetkili_kisi"] = "Ömer Aslan" }, ref bag);
        var cAkarsu = CariEkle(new() { ["unvan"] = "Akarsu Yem Sanayi A.Ş.", ["cari_turu"] = "tedarikci_yem", ["il"] = "Elazığ", ["ilce"] = "Merkez", ["vade_gun"] = 60, ["iban"] = Demo.Iban(), ["yetkili_kisi"] = "Bölge satış: Erkan Tunç" }, ref bag);
        var cMaviKorfez = CariEkle(new() { ["unvan"] = "Mavi Körfez Yem ve Gıda A.Ş.", ["cari_turu"] = "tedarikci_yem", ["il"] = "İzmir", ["ilce"] = "Kemalpaşa", ["vade_gun"] = 45, ["iban"] = Demo.Iban(), ["yetkili_kisi"] = "Teknik servis: Burcu Akın" }, ref bag);
        var cMunzur = CariEkle(new() { ["unvan"] = "Munzur Alabalık Kuluçkahanesi", ["cari_turu"] = "tedarikci_yavru", ["il"] = "Tunceli", ["ilce"] = "Ovacık", ["vade_gun"] = 30, ["iban"] = Demo.Iban() }, ref bag);
        var cEcza = CariEkle(new() { ["unvan"] = "Doğu Veteriner Ecza Deposu", ["cari_turu"] = "tedarikci_ilac", ["il"] = "Elazığ", ["ilce"] = "Merkez", ["vade_gun"] = 30 }, ref bag);
        CariEkle(new() { ["unvan"] = "Vet. Hek. Elif Şahin – Akvatik Hayvan Sağlığı", ["cari_turu"] = "veteriner", ["il"] = "Elazığ", ["ilce"] = "Merkez", ["vkn_tckn"] = Demo.Tckn() }, ref bag);
        var cNakliye = CariEkle(new() { ["unvan"] = "Hazar Soğuk Zincir Nakliyat", ["cari_turu"] = "nakliyeci", ["il"] = "Elazığ", ["ilce"] = "Sivrice" }, ref bag);
        var cDalgic = CariEkle(new() { ["unvan"] = "Keban Dalgıçlık ve Ağ Bakım", ["cari_turu"] = "hizmet", ["il"] = "Elazığ", ["ilce"] = "Keban", ["vkn_tckn"] = Demo.Tckn() }, ref bag);
        // ----- Balık türleri ve malzemeler --------------------------------
        durum.tAlabalik = Kaydet("balik_turu", new Kayit { ["ad"] = "Gökkuşağı alabalığı", ["latince_ad"] = "Oncorhynchus mykiss", ["ortam"] = "her_ikisi", ["varsayilan_tgc"] = 1.8m, ["hedef_hasat_g"] = 350, ["tartim_araligi_gun"] = 21, ["min_ornek_adet"] = 50, ["boy_siniflari"] = "kucuk:0-200;porsiyon:200-350;orta:350-600;iri:600-1200;ekstra_iri:1200-99999", ["min_buyume_sicaklik"] = 3, ["max_yem_sicaklik"] = 21, ["max_sicaklik_alarm"] = 20, ["o2_azalt_esik"] = 7, ["o2_alarm"] = 6, ["o2_durdur_esik"] = 5, ["gunluk_olum_alarm_yuzde"] = 0.1m, ["min_aclik_saat"] = 48, ["ihbari_mecburi"] = new[] { "vhs", "ihn", "ipn" }, ["aktif"] = 1 }, null, ref bag);
        // The sea bass id is used once, by the sea bass feed; the two other species are saved
        // without keeping their ids.
        long tLevrek = Kaydet("balik_turu", new Kayit { ["ad"] = "Levrek", ["latince_ad"] = "Dicentrarchus labrax", ["ortam"] = "deniz", ["varsayilan_tgc"] = 1.0m, ["hedef_hasat_g"] = 400, ["tartim_araligi_gun"] = 30, ["min_ornek_adet"] = 50, ["boy_siniflari"] = "kucuk:0-250;porsiyon:250-400;orta:400-600;iri:600-1500;ekstra_iri:1500-99999", ["min_buyume_sicaklik"] = 12, ["max_yem_sicaklik"] = 28, ["max_sicaklik_alarm"] = 27, ["o2_azalt_esik"] = 5, ["o2_alarm"] = 4.5m, ["o2_durdur_esik"] = 4, ["gunluk_olum_alarm_yuzde"] = 0.08m, ["min_aclik_saat"] = 48, ["ihbari_mecburi"] = new[] { "vhs" }, ["aktif"] = 1 }, null, ref bag);
        Kaydet("balik_turu", new Kayit { ["ad"] = "Çipura", ["latince_ad"] = "Sparus aurata", ["ortam"] = "deniz", ["varsayilan_tgc"] = 1.0m, ["hedef_hasat_g"] = 400, ["tartim_araligi_gun"] = 30, ["min_ornek_adet"] = 50, ["boy_siniflari"] = "kucuk:0-250;porsiyon:250-400;orta:400-600;iri:600-1500;ekstra_iri:1500-99999", ["min_buyume_sicaklik"] = 13, ["max_yem_sicaklik"] = 28, ["max_sicaklik_alarm"] = 27, ["o2_azalt_esik"] = 5, ["o2_alarm"] = 4.5m, ["o2_durdur_esik"] = 4, ["gunluk_olum_alarm_yuzde"] = 0.08m, ["min_aclik_saat"] = 48, ["aktif"] = 1 }, null, ref bag);
        Kaydet("balik_turu", new Kayit { ["ad"] = "Sarıağız", ["latince_ad"] = "Argyrosomus regius", ["ortam"] = "deniz", ["varsayilan_tgc"] = 1.3m, ["hedef_hasat_g"] = 1200, ["tartim_araligi_gun"] = 30, ["min_ornek_adet"] = 40, ["boy_siniflari"] = "kucuk:0-500;porsiyon:500-1000;orta:1000-2000;iri:2000-4000;ekstra_iri:4000-99999", ["min_buyume_sicaklik"] = 14, ["max_yem_sicaklik"] = 28, ["max_sicaklik_alarm"] = 28, ["o2_azalt_esik"] = 5, ["o2_alarm"] = 4.5m, ["o2_durdur_esik"] = 4, ["gunluk_olum_alarm_yuzde"] = 0.08m, ["min_aclik_saat"] = 48, ["aktif"] = 1 }, null, ref bag);
        // Feed ids land in durum as mY0 to mY4 for YemSec. mY0's table crosses two weight bands
        // (2–12 g, 12–30 g) with four temperature bands, giving eight rows for five meals a day.
        durum.mY0 = YemEkle(new() { ["kod"] = "AY-015", ["ad"] = "Alabalık yavru yemi 1,5 mm", ["marka"] = "Akarsu Yem", ["granul_mm"] = 1.5m, ["protein_yuzde"] = 52, ["yag_yuzde"] = 16, ["ambalaj_miktar"] = 20, ["kritik_stok"] = 150 }, BeslemeTablosu([[2, 12], [12, 30]], [[2.2, 3.2, 3.8, 4.2], [1.6, 2.4, 2.9, 3.2]], 1.5, 5), ref bag, ref durum);
        durum.mY1 = YemEkle(new() { ["kod"] = "AY-030", ["ad"] = "Alabalık büyütme yemi 3 mm", ["marka"] = "Akarsu Yem", ["granul_mm"] = 3, ["protein_yuzde"] = 46, ["yag_yuzde"] = 20, ["kritik_stok"] = 1500 }, BeslemeTablosu([[30, 80], [80, 150]], [[1.0, 1.6, 2.0, 2.2], [0.8, 1.3, 1.7, 1.9]], 3.0, 3), ref bag, ref durum);
        // mY2 and mY3 cover the same 150–800 g bands, but mY3's rates are lower cell by cell, e.g.
        // 1.30 against 1.40 for 150–250 g in the 12–16 °C band.
        durum.mY2 = YemEkle(new() { ["kod"] = "AY-045", ["ad"] = "Alabalık büyütme yemi 4,5 mm", ["marka"] = "Akarsu Yem", ["granul_mm"] = 4.5m, ["protein_yuzde"] = 42, ["yag_yuzde"] = 24, ["kritik_stok"] = 1500 }, BeslemeTablosu([[150, 250], [250, 400], [400, 800]], [[0.70, 1.10, 1.40, 1.50], [0.60, 0.90, 1.20, 1.30], [0.50, 0.80, 1.00, 1.10]], 4.5, 2), ref bag, ref durum);
        durum.mY3 = YemEkle(new() { ["kod"] = "MK-045", ["ad"] = "Ekstrüde alabalık yemi 4,5 mm", ["marka"] = "Mavi Körfez Yem", ["granul_mm"] = 4.5m, ["protein_yuzde"] = 43, ["yag_yuzde"] = 26, ["kritik_stok"] = 4000, ["tedarik_gun"] = 10 }, BeslemeTablosu([[150, 250], [250, 400], [400, 800]], [[0.65, 1.00, 1.30, 1.40], [0.55, 0.85, 1.10, 1.20], [0.45, 0.75, 0.95, 1.00]], 4.5, 2), ref bag, ref durum);
        durum.mY4 = YemEkle(new() { ["kod"] = "MK-060", ["ad"] = "İri alabalık yemi 6 mm (astaksantinli)", ["marka"] = "Mavi Körfez Yem", ["granul_mm"] = 6, ["protein_yuzde"] = 40, ["yag_yuzde"] = 28, ["kritik_stok"] = 10000, ["tedarik_gun"] = 10 }, BeslemeTablosu([[800, 1500], [1500, 3000]], [[0.45, 0.70, 0.85, 0.90], [0.40, 0.60, 0.75, 0.80]], 6.0, 2), ref bag, ref durum);
        // Levrek büyütme yemi (MK)
        Kaydet("malzeme", new Kayit { ["kod"] = "MK-L40", ["ad"] = "Levrek büyütme yemi 4 mm", ["malzeme_turu"] = "yem", ["marka"] = "Mavi Körfez Yem", ["balik_turu_id"] = tLevrek, ["birim"] = "kg", ["granul_mm"] = 4, ["protein_yuzde"] = 45, ["yag_yuzde"] = 18, ["ambalaj_miktar"] = 25, ["aktif"] = 1 }, BeslemeTablosu([[100, 250], [250, 600]], [[0.90, 1.30, 1.60, 1.40], [0.70, 1.00, 1.30, 1.10]], 4, 2, [[12, 18], [18, 22], [22, 26], [26, 30]]), ref bag);
        // Medicine ids are kept for the treatment events. The two antibiotics carry
        // arinma_derece_gun and arinma_gun_min of 500/40 and 150/12.
        long mOTC = MalzemeEkle(new() { ["kod"] = "İL-OTC", ["ad"] = "Oksitetrasiklin premiks %20", ["malzeme_turu"] = "ilac", ["marka"] = "Anavet İlaç", ["birim"] = "kg", ["etken_madde"] = "Oksitetrasiklin HCl", ["etken_oran_yuzde"] = 20, ["ruhsat_no"] = "TR-VET-0182", ["antibiyotik"] = 1, ["recete_zorunlu"] = 1, ["arinma_derece_gun"] = 500, ["arinma_gun_min"] = 40, ["kritik_stok"] = 5 }, ref bag);
        long mFLF = MalzemeEkle(new() { ["kod"] = "İL-FLF", ["ad"] = "Florfenikol premiks %50", ["malzeme_turu"] = "ilac", ["marka"] = "Anavet İlaç", ["birim"] = "kg", ["etken_madde"] = "Florfenikol", ["etken_oran_yuzde"] = 50, ["ruhsat_no"] = "TR-VET-0377", ["antibiyotik"] = 1, ["recete_zorunlu"] = 1, ["arinma_derece_gun"] = 150, ["arinma_gun_min"] = 12, ["kritik_stok"] = 3 }, ref bag);
        long mYR = MalzemeEkle(new() { ["kod"] = "AŞ-YR", ["ad"] = "Yersinia ruckeri aşısı (daldırma)", ["malzeme_turu"] = "asi", ["marka"] = "Akvagen Biyolojik", ["birim"] = "lt", ["etken_madde"] = "İnaktif Y. ruckeri", ["ruhsat_no"] = "TR-VET-B-0041", ["recete_zorunlu"] = 1 }, ref bag);
        long mFRM = MalzemeEkle(new() { ["kod"] = "DZ-FRM", ["ad"] = "Formalin %37 (banyo)", ["malzeme_turu"] = "dezenfektan", ["birim"] = "lt", ["etken_madde"] = "Formaldehit" }, ref bag);
        long mIYT = MalzemeEkle(new() { ["kod"] = "DZ-IYT", ["ad"] = "İyotlu dezenfektan (iyodofor)", ["malzeme_turu"] = "dezenfektan", ["birim"] = "lt", ["etken_madde"] = "Povidon iyot" }, ref bag);
        long mVTC = MalzemeEkle(new() { ["kod"] = "VT-C35", ["ad"] = "C vitamini katkısı (stabil %35)", ["malzeme_turu"] = "vitamin", ["birim"] = "kg" }, ref bag);
        long mKAS = MalzemeEkle(new() { ["kod"] = "SR-K10", ["ad"] = "Strafor balık kasası 10 kg", ["malzeme_turu"] = "ambalaj", ["birim"] = "adet", ["kritik_stok"] = 500 }, ref bag);
        long mBUZ = MalzemeEkle(new() { ["kod"] = "SR-BUZ", ["ad"] = "Pul buz", ["malzeme_turu"] = "buz", ["birim"] = "kg" }, ref bag);

        // ----- Malzeme lotları (geçmiş + güncel) --------------------------
        LotEkle(new() { ["tarih"] = Gun(-46, ref bag), ["hareket_turu"] = "acilis_devri", ["malzeme_id"] = durum.mY0, ["lot_no"] = "AKY15-2607-03", ["skt"] = Gun(60, ref bag), ["miktar"] = 300, ["birim_fiyat"] = 56, ["aciklama"] = "Programa geçiş açılış devri" }, ref bag);
        LotEkle(new() { ["tarih"] = Gun(-30, ref bag), ["malzeme_id"] = durum.mY0, ["cari_id"] = cAkarsu, ["tesis_id"] = null, ["lot_no"] = "AKY15-2609-11", ["skt"] = Gun(150, ref bag), ["miktar"] = 800, ["birim_fiyat"] = 58, ["irsaliye_no"] = "AKY-İ-2609-118", ["fatura_no"] = "AKY2026000004121" }, ref bag);
        LotEkle(new() { ["tarih"] = Gun(-46, ref bag), ["hareket_turu"] = "acilis_devri", ["malzeme_id"] = durum.mY1, ["lot_no"] = "AKY30-2605-21", ["skt"] = Gun(20, ref bag), ["miktar"] = 2000, ["birim_fiyat"] = 45, ["aciklama"] = "Programa geçiş açılış devri" }, ref bag);
        LotEkle(new() { ["tarih"] = Gun(-35, ref bag), ["malzeme_id"] = durum.mY1, ["cari_id"] = cAkarsu, ["lot_no"] = "AKY30-2609-04", ["skt"] = Gun(140, ref bag), ["miktar"] = 4000, ["birim_fiyat"] = 47, ["irsaliye_no"] = "AKY-İ-2609-052", ["fatura_no"] = "AKY2026000003987" }, ref bag);
        LotEkle(new() { ["tarih"] = Gun(-10, ref bag), ["malzeme_id"] = durum.mY1, ["cari_id"] = cAkarsu, ["lot_no"] = "AKY30-2610-02", ["skt"] = Gun(170, ref bag), ["miktar"] = 4000, ["birim_fiyat"] = 48, ["irsaliye_no"] = "AKY-İ-2610-021", ["fatura_no"] = "AKY2026000004390" }, ref bag);
        LotEkle(new() { ["tarih"] = Gun(-46, ref bag), ["hareket_turu"] = "acilis_devri", ["malzeme_id"] = durum.mY2, ["lot_no"] = "AKY45-2606-14", ["skt"] = Gun(45, ref bag), ["miktar"] = 2500, ["birim_fiyat"] = 42.5m, ["aciklama"] = "Programa geçiş açılış devri" }, ref bag);
        LotEkle(new() { ["tarih"] = Gun(-30, ref bag), ["malzeme_id"] = durum.mY2, ["cari_id"] = cAkarsu, ["lot_no"] = "AKY45-2609-09", ["skt"] = Gun(150, ref bag), ["miktar"] = 4000, ["birim_fiyat"] = 44, ["irsaliye_no"] = "AKY-İ-2609-119", ["fatura_no"] = "AKY2026000004122" }, ref bag);
        LotEkle(new() { ["tarih"] = Gun(-8, ref bag), ["malzeme_id"] = durum.mY2, ["cari_id"] = cAkarsu, ["lot_no"] = "AKY45-2610-05", ["skt"] = Gun(175, ref bag), ["miktar"] = 3000, ["birim_fiyat"] = 45, ["irsaliye_no"] = "AKY-İ-2610-044" }, ref bag);
        LotEkle(new() { ["tarih"] = Gun(-46, ref bag), ["hareket_turu"] = "acilis_devri", ["malzeme_id"] = durum.mY3, ["lot_no"] = "MKY-E45-2606-77", ["skt"] = Gun(30, ref bag), ["miktar"] = 8000, ["birim_fiyat"] = 42, ["aciklama"] = "Programa geçiş açılış devri" }, ref bag);
        LotEkle(new() { ["tarih"] = Gun(-30, ref bag), ["malzeme_id"] = durum.mY3, ["cari_id"] = cMaviKorfez, ["lot_no"] = "MKY-E45-2609-15", ["skt"] = Gun(150, ref bag), ["miktar"] = 12000, ["birim_fiyat"] = 43, ["irsaliye_no"] = "MK-2609-3312", ["fatura_no"] = "MKY2026000018840" }, ref bag);
        LotEkle(new() { ["tarih"] = Gun(-12, ref bag), ["malzeme_id"] = durum.mY3, ["cari_id"] = cMaviKorfez, ["lot_no"] = "MKY-E45-2610-03", ["skt"] = Gun(170, ref bag), ["miktar"] = 8000, ["birim_fiyat"] = 43.5m, ["irsaliye_no"] = "MK-2610-0418" }, ref bag);
        LotEkle(new() { ["tarih"] = Gun(-46, ref bag), ["hareket_turu"] = "acilis_devri", ["malzeme_id"] = durum.mY4, ["lot_no"] = "MKY-E60-2606-41", ["skt"] = Gun(25, ref bag), ["miktar"] = 6000, ["birim_fiyat"] = 40, ["aciklama"] = "Programa geçiş açılış devri" }, ref bag);
        LotEkle(new() { ["tarih"] = Gun(-35, ref bag), ["malzeme_id"] = durum.mY4, ["cari_id"] = cMaviKorfez, ["lot_no"] = "MKY-E60-2609-08", ["skt"] = Gun(140, ref bag), ["miktar"] = 12000, ["birim_fiyat"] = 41, ["irsaliye_no"] = "MK-2609-2760", ["fatura_no"] = "MKY2026000018102" }, ref bag);
        LotEkle(new() { ["tarih"] = Gun(-15, ref bag), ["malzeme_id"] = durum.mY4, ["cari_id"] = cMaviKorfez, ["lot_no"] = "MKY-E60-2610-01", ["skt"] = Gun(165, ref bag), ["miktar"] = 6000, ["birim_fiyat"] = 41.5m, ["irsaliye_no"] = "MK-2610-0211" }, ref bag);
        // Yem fireleri/iadesi
        LotEkle(new() { ["tarih"] = Gun(-20, ref bag), ["hareket_turu"] = "fire", ["malzeme_id"] = durum.mY2, ["miktar"] = 50, ["aciklama"] = "Yağmurda ıslanan 2 torba imha edildi" }, ref bag);
        // Returns carry a counterparty and a price but no lot number, like the waste movement
        // above; both override hareket_turu.
        LotEkle(new() { ["tarih"] = Gun(-25, ref bag), ["hareket_turu"] = "iade", ["malzeme_id"] = durum.mY3, ["cari_id"] = cMaviKorfez, ["miktar"] = 250, ["birim_fiyat"] = 43, ["aciklama"] = "Tozlu / kırık granül; tedarikçiye iade" }, ref bag);
        // Medicine, vaccine and vitamin lots override kdv_orani with 10, and disinfectant, crate
        // and ice lots with 20. Feed lots keep the default 1.
        LotEkle(new() { ["tarih"] = Gun(-40, ref bag), ["malzeme_id"] = mOTC, ["cari_id"] = cEcza, ["lot_no"] = "OTC-2608-B", ["skt"] = Gun(400, ref bag), ["miktar"] = 25, ["birim_fiyat"] = 850, ["kdv_orani"] = 10 }, ref bag);
        LotEkle(new() { ["tarih"] = Gun(-40, ref bag), ["malzeme_id"] = mFLF, ["cari_id"] = cEcza, ["lot_no"] = "FLF-2607-A", ["skt"] = Gun(380, ref bag), ["miktar"] = 15, ["birim_fiyat"] = 1450, ["kdv_orani"] = 10 }, ref bag);
        LotEkle(new() { ["tarih"] = Gun(-70, ref bag), ["malzeme_id"] = mYR, ["cari_id"] = cEcza, ["lot_no"] = "YR-26-0412", ["skt"] = Gun(70, ref bag), ["miktar"] = 5, ["birim_fiyat"] = 9800, ["kdv_orani"] = 10 }, ref bag);
        LotEkle(new() { ["tarih"] = Gun(-90, ref bag), ["malzeme_id"] = mFRM, ["cari_id"] = cEcza, ["lot_no"] = "FRM-2606", ["skt"] = Gun(300, ref bag), ["miktar"] = 200, ["birim_fiyat"] = 28, ["kdv_orani"] = 20 }, ref bag);
        LotEkle(new() { ["tarih"] = Gun(-60, ref bag), ["malzeme_id"] = mIYT, ["cari_id"] = cEcza, ["lot_no"] = "IYT-2607", ["skt"] = Gun(500, ref bag), ["miktar"] = 60, ["birim_fiyat"] = 210, ["kdv_orani"] = 20 }, ref bag);
        LotEkle(new() { ["tarih"] = Gun(-60, ref bag), ["malzeme_id"] = mVTC, ["cari_id"] = cEcza, ["lot_no"] = "VTC-2607", ["skt"] = Gun(25, ref bag), ["miktar"] = 50, ["birim_fiyat"] = 380, ["kdv_orani"] = 10 }, ref bag);
        LotEkle(new() { ["tarih"] = Gun(-50, ref bag), ["malzeme_id"] = mKAS, ["cari_id"] = cNakliye, ["miktar"] = 3000, ["birim_fiyat"] = 18, ["kdv_orani"] = 20 }, ref bag);
        LotEkle(new() { ["tarih"] = Gun(-15, ref bag), ["malzeme_id"] = mBUZ, ["miktar"] = 8000, ["birim_fiyat"] = 1.6m, ["kdv_orani"] = 20, ["aciklama"] = "Hasat buzu" }, ref bag);

        // ----- Tesisler ---------------------------------------------------
        string yil = Saat.Simdi.Year.ToString(Inv);
        // The aylik_sicaklik text repeats the series that durum.aylik holds. The loop reads the
        // arrays, not this field, so both must change together. devir_yili is the current year's
        // text.
        long hazar = Kaydet("tesis", new Kayit { ["kod"] = "HZR", ["ad"] = "Hazar Kaynak Alabalık Tesisi", ["tesis_tipi"] = "ic_su_beton", ["su_kaynagi"] = "kaynak", ["il"] = "Elazığ", ["ilce"] = "Sivrice", ["koordinat"] = "38.4521, 39.3107", ["adres"] = "Kavakdere Köyü Kaynak Mevkii, Sivrice / Elazığ", ["su_debisi_lt_sn"] = 450, ["aylik_sicaklik"] = "9;9;10;11;12;13;14;14;13;12;11;10", ["yetistiricilik_belge_no"] = "23-İS-0147", ["belge_tarihi"] = "2019-03-12", ["kapasite_ton_yil"] = 150, ["isletme_kayit_no"] = "TR-23-K-000412", ["devir_yili"] = yil, ["devir_uretim_kg"] = 96000, ["sorumlu"] = bag.uUretim, ["veteriner_hekim"] = "Vet. Hek. Elif Şahin", ["aktif"] = 1, ["notlar"] = "Kaynak suyu yıl boyu 9–14 °C; 5 adet 40 m beton havuz ve yavru tankı." }, null, ref bag);
        // The cage site id goes straight into durum.kbn, which YemSec and the daily loop compare
        // against.
        durum.kbn = Kaydet("tesis", new Kayit { ["kod"] = "KBN", ["ad"] = "Keban Baraj Gölü Kafes Sahası", ["tesis_tipi"] = "baraj_kafes", ["su_kaynagi"] = "baraj_golu", ["il"] = "Elazığ", ["ilce"] = "Keban", ["koordinat"] = "38.8012, 38.7364", ["adres"] = "Keban Baraj Gölü, Denizli Köyü açıkları, Keban / Elazığ", ["aylik_sicaklik"] = "5;5;7;10;14;18;21;22;19;15;10;7", ["yetistiricilik_belge_no"] = "23-BK-0089", ["belge_tarihi"] = "2021-05-04", ["kapasite_ton_yil"] = 400, ["isletme_kayit_no"] = "TR-23-K-000538", ["devir_yili"] = yil, ["devir_uretim_kg"] = 262000, ["sorumlu"] = bag.uUretim, ["veteriner_hekim"] = "Vet. Hek. Elif Şahin", ["aktif"] = 1, ["notlar"] = "Porsiyon ve iri (ihracatlık) alabalık; 6 kafes, platform ve iş botu." }, null, ref bag);
        // Hazar: 5 havuz (H-05 bakımda) + yavru tankı, Keban: 5 silindir + 1 kare kafes
        var hU = new Dictionary<string, long>();
        // Five concrete ponds on map row 1, columns 1–5, with aeration from column 4 on. H-05 is
        // saved as bakimda, with a note dated 10 days ahead, and the others as bos.
        foreach (var (kod, sat, sut) in new[] { ("H-01", 1, 1), ("H-02", 1, 2), ("H-03", 1, 3), ("H-04", 1, 4), ("H-05", 1, 5) })
            hU[kod] = Kaydet("unite", new Kayit { ["kod"] = kod, ["tesis_id"] = hazar, ["unite_tipi"] = "beton_havuz", ["en_m"] = 4, ["boy_m"] = 40, ["su_derinligi_m"] = 1.2m, ["max_yogunluk_kg_m3"] = 35, ["aerasyon"] = sut >= 4 ? 1 : 0, ["sira_no"] = sut, ["harita_satir"] = sat, ["harita_sutun"] = sut, ["dinlenme_gun"] = 14, ["durum"] = kod == "H-05" ? "bakimda" : "bos", ["notlar"] = kod == "H-05" ? "Giriş savağı ve beton çatlak onarımı; " + Tr.TarihBicim(Gun(10, ref bag)) + " tamamlanacak." : null }, null, ref bag);
        // Fry tank on map row 2; it holds the fry batch, which is graded on day −38.
        hU["Y-01"] = Kaydet("unite", new Kayit { ["kod"] = "Y-01", ["tesis_id"] = hazar, ["unite_tipi"] = "dairesel_tank", ["en_m"] = 6, ["su_derinligi_m"] = 1.2m, ["max_yogunluk_kg_m3"] = 30, ["aerasyon"] = 1, ["sira_no"] = 6, ["harita_satir"] = 2, ["harita_sutun"] = 1, ["dinlenme_gun"] = 10 }, null, ref bag);
        // agKontrolGun shifts each cage's net dates. A negative value puts the next net check in the past.
        foreach (var (kod, sat, sut, agKontrolGun) in new[] { ("K-01", 1, 1, 4), ("K-02", 1, 2, -3), ("K-03", 1, 3, 25), ("K-04", 2, 1, -2), ("K-05", 2, 2, 40) })
            hU[kod] = Kaydet("unite", new Kayit { ["kod"] = kod, ["tesis_id"] = durum.kbn, ["unite_tipi"] = "dairesel_kafes", ["cevre_m"] = 70, ["su_derinligi_m"] = 12, ["max_yogunluk_kg_m3"] = 20, ["ag_goz_mm"] = kod == "K-04" ? 14 : 22, ["ag_takilma_tarihi"] = Gun(-150 + agKontrolGun, ref bag), ["sonraki_ag_kontrol"] = Gun(agKontrolGun, ref bag), ["sira_no"] = ((sat - 1) * 3) + sut, ["harita_satir"] = sat, ["harita_sutun"] = sut, ["dinlenme_gun"] = 21 }, null, ref bag);
        // Round cages take sira_no (row − 1) × 3 + column, so K-04 at row 2, column 1 gets 4 and
        // K-05 gets 5. This square cage takes 6 at row 2, column 3, and has been resting since day
        // −20 with a new net.
        hU["K-06"] = Kaydet("unite", new Kayit { ["kod"] = "K-06", ["tesis_id"] = durum.kbn, ["unite_tipi"] = "kare_kafes", ["en_m"] = 12, ["boy_m"] = 12, ["su_derinligi_m"] = 8, ["max_yogunluk_kg_m3"] = 20, ["ag_goz_mm"] = 18, ["ag_takilma_tarihi"] = Gun(-20, ref bag), ["sonraki_ag_kontrol"] = Gun(70, ref bag), ["sira_no"] = 6, ["harita_satir"] = 2, ["harita_sutun"] = 3, ["durum"] = "dinlenmede", ["bosaltma_tarihi"] = Gun(-20, ref bag), ["dinlenme_gun"] = 30, ["notlar"] = "Hasat sonrası ağ değiştirildi, dip temizliği yapıldı." }, null, ref bag);

        // ----- Partiler ---------------------------------------------------
        long hazar1 = PartiEkle(new() { ["unite_id"] = hU["H-01"], ["stoklama_adet"] = 17600, ["stoklama_ort_g"] = 290, ["yavru_birim_fiyat"] = 24.5m, ["yavru_lot_no"] = "MNZ-2604-11", ["saglik_belge_no"] = "VSS-62-0417/2026", ["yem_malzeme_id"] = durum.mY2, ["hedef_hasat_g"] = 350, ["notlar"] = "Programa geçiş açılış devri: sayım ve kova tartımıyla. Yavru birim fiyatı alanında balık başı defter değeri." }, ref bag, ref durum);
        long hazar2 = PartiEkle(new() { ["unite_id"] = hU["H-02"], ["stoklama_adet"] = 21700, ["stoklama_ort_g"] = 215, ["yavru_birim_fiyat"] = 18.3m, ["yavru_lot_no"] = "MNZ-2606-02", ["saglik_belge_no"] = "VSS-62-0588/2026", ["yem_malzeme_id"] = durum.mY2, ["notlar"] = "Programa geçiş açılış devri: sayım ve kova tartımıyla. Yavru birim fiyatı alanında balık başı defter değeri." }, ref bag, ref durum);
        long hazar3 = PartiEkle(new() { ["unite_id"] = hU["H-03"], ["stoklama_adet"] = 24800, ["stoklama_ort_g"] = 72, ["yavru_birim_fiyat"] = 7.9m, ["yavru_lot_no"] = "MNZ-2607-19", ["saglik_belge_no"] = "VSS-62-0702/2026", ["yem_malzeme_id"] = durum.mY1, ["notlar"] = "Programa geçiş açılış devri: sayım ve kova tartımıyla. Yavru birim fiyatı alanında balık başı defter değeri." }, ref bag, ref durum);
        // The fry batch is a purchase (yavru_alimi) at 8 g. It is vaccinated on day −43 and graded
        // on day −38.
        long yavru = PartiEkle(new() { ["unite_id"] = hU["Y-01"], ["kaynak"] = "yavru_alimi", ["tedarikci_id"] = cMunzur, ["stoklama_adet"] = 40000, ["stoklama_ort_g"] = 8, ["yavru_birim_fiyat"] = 1.6m, ["yavru_lot_no"] = "MNZ-2608-31", ["saglik_belge_no"] = "VSS-62-0912/2026", ["yem_malzeme_id"] = durum.mY0, ["notlar"] = "Munzur kuluçkahanesinden yavru; canlı balık tankeriyle geldi." }, ref bag, ref durum);
        // keban1 has a planned harvest two days ahead. Besides its daily lines it gets the day −2
        // check weighing, which leaves its simulated mean as it was.
        long keban1 = PartiEkle(new() { ["unite_id"] = hU["K-01"], ["stoklama_adet"] = 39800, ["stoklama_ort_g"] = 950, ["yavru_birim_fiyat"] = 85, ["yavru_lot_no"] = "MNZ-2603-07", ["saglik_belge_no"] = "VSS-62-0211/2026", ["yem_malzeme_id"] = durum.mY4, ["hedef_hasat_g"] = 1200, ["planli_hasat_tarihi"] = Gun(2, ref bag), ["notlar"] = $"Programa geçiş açılış devri: sayım ve kova tartımıyla. Yavru birim fiyatı alanında balık başı defter değeri. İhracatlık iri alabalık; hasat {Tr.TarihBicim(Gun(2, ref bag))} planlandı." }, ref bag, ref durum);
        long keban2 = PartiEkle(new() { ["unite_id"] = hU["K-02"], ["stoklama_adet"] = 54200, ["stoklama_ort_g"] = 470, ["yavru_birim_fiyat"] = 40, ["yavru_lot_no"] = "MNZ-2605-14", ["saglik_belge_no"] = "VSS-62-0392/2026", ["yem_malzeme_id"] = durum.mY3, ["hedef_hasat_g"] = 600, ["notlar"] = "Programa geçiş açılış devri: sayım ve kova tartımıyla. Yavru birim fiyatı alanında balık başı defter değeri." }, ref bag, ref durum);
        long keban3 = PartiEkle(new() { ["unite_id"] = hU["K-03"], ["stoklama_adet"] = 49500, ["stoklama_ort_g"] = 120, ["yavru_birim_fiyat"] = 12, ["yavru_lot_no"] = "MNZ-2607-22", ["saglik_belge_no"] = "VSS-62-0731/2026", ["yem_malzeme_id"] = durum.mY1, ["notlar"] = "Programa geçiş açılış devri: sayım ve kova tartımıyla. Yavru birim fiyatı alanında balık başı defter değeri." }, ref bag, ref durum);
        // K-04 is stocked at day −40. It joins the simulation only on that day (the day −40 event), so it
        // gets no logs before then.
        long keban4 = PartiEkle(new() { ["unite_id"] = hU["K-04"], ["kaynak"] = "yavru_alimi", ["tedarikci_id"] = cMunzur, ["stoklama_tarihi"] = Gun(-40, ref bag), ["stoklama_adet"] = 45000, ["stoklama_ort_g"] = 45, ["yavru_birim_fiyat"] = 7, ["yavru_lot_no"] = "MNZ-2609-05", ["saglik_belge_no"] = "VSS-62-0988/2026", ["yem_malzeme_id"] = durum.mY1 }, ref bag, ref durum);

        // ----- Simülasyon: saha günlüğü, transferler, tedaviler, hasatlar --
        durum.aylik = new Dictionary<long, double[]> { [hazar] = [9, 9, 10, 11, 12, 13, 14, 14, 13, 12, 11, 10], [durum.kbn] = [5, 5, 7, 10, 14, 18, 21, 22, 19, 15, 10, 7] };
        // Batches start from their model weight at day −46, one day before the first simulated
        // day.
        durum.sim = new OrderedDictionary<long, Sim>();
        foreach (long pid in new[] { hazar1, hazar2, hazar3, yavru, keban1, keban2, keban3 }) SimHizala(pid, Gun(-46, ref bag), null, null, ref bag, ref durum);
        // Fasting days sit just before each harvest: hazar1 −16..−14 for day −14, hazar2 −7..−5
        // for day −5, keban2 −5..−3 for day −3. They must follow SimHizala, which resets Ac.
        durum.sim[hazar1].Ac = [-16, -15, -14]; durum.sim[hazar2].Ac = [-7, -6, -5]; durum.sim[keban2].Ac = [-5, -4, -3];
        // Inclusive sick windows per batch: hazar3 from day −34 to −22, keban4 from −9 to 0.
        // Batches without an entry get (99, 99), which no day in the loop reaches.
        var hastalik = new Dictionary<long, (int bas, int son)> { [hazar3] = (-34, -22), [keban4] = (-9, 0) };
        // Filled by the day −44 transfer and read by YemSec.
        durum.kucukler = new HashSet<long>();
        // Harvest ids under h1, h2 and h3 (days −14, −5 and −3), read later by the shipment
        // section.
        var hasatlar = new Dictionary<string, long>();
        // Three of the five appetite entries are iyi; sick lines use zayif, and fasting lines have
        // no appetite.
        var istahlar = new[] { "iyi", "iyi", "iyi", "normal", "normal" };
        // Fallback death reasons, used when no sickness, marker or predator draw applies.
        var nedenler = new[] { "bilinmiyor", "bilinmiyor", "bilinmiyor", "deformasyon", "ellecleme" };
        // Covers 46 simulated days. Each day, the site logs come first and the dated events after
        // them, so an event's changes show up in the next day's log.
        for (int gun = -45; gun <= 0; gun++)
        {
            string tarih = Gun(gun, ref bag);
            // Logs are built per site, hazar first, then kbn.
            foreach (long tid in new[] { hazar, durum.kbn })
            {
                // Day 0 has no kbn log at all.
                if (gun == 0 && tid == durum.kbn) continue;
                // The site temperature is computed once per site and day; each batch adds its own
                // noise of up to ±0.3 °C.
                double tesisSicakligi = SuSicakligi(tid, tarih, ref durum);
                var yeni = new List<Kayit>();
                // A snapshot of the keys, taken in insertion order.
                foreach (long pid in durum.sim.Keys.ToList())
                {
                    var parti = durum.sim[pid];
                    // Skips batches of the other site, and on day 0 every hazar batch outside
                    // units H-02 and H-03. Because units are compared, the fry tank and the H-04
                    // batch from the grading get no day 0 line.
                    if (parti.Tesis != tid || (gun == 0 && parti.Unite != hU["H-02"] && parti.Unite != hU["H-03"])) continue;
                    double g = parti.G;
                    // This temperature goes into the log and also drives the feeding table lookup
                    // and the growth step below.
                    double su = Akd.R(tesisSicakligi + D(Demo.Ondalik(-0.3m, 0.3m, 2)), 1);
                    // Morning oxygen on hazar is drawn from 9.1–10.2. On kbn it comes from a lower
                    // band when the water is above 18 °C.
                    double o2sabah = tid == hazar ? D(Demo.Ondalik(9.1m, 10.2m, 1)) : D(Demo.Ondalik(su > 18 ? 7.1m : 7.6m, su > 18 ? 8.2m : 8.9m, 1));
                    double o2aksam = tid == hazar ? D(Demo.Ondalik(8.6m, 9.6m, 1)) : D(Demo.Ondalik(7.8m, 9.2m, 1));
                    // Forced low oxygen so K-03 matches the −9 log note and the K-03 water reading
                    // on day −9.
                    if (parti.Unite == hU["K-03"] && gun == -9) o2sabah = 6.6;
                    // True on the batch's fasting days.
                    bool acGunu = parti.Ac.Contains(gun);
                    long malzeme = YemSec(pid, g, ref durum);
                    // Looks up the feeding-table row for the chosen feed at the current mean
                    // weight and temperature; when no row comes back, a 1.0 % rate is used.
                    var kalem = Akd.BeslemeSatiri(bag.app, malzeme, g, su).satir;
                    double oran = kalem is not null ? Akd.F(kalem["oran_yuzde"]) : 1.0;
                    // Daily factor between 0.92 and 1.06, halved when the lower of the two oxygen
                    // readings is under 7 mg/L. The forced 6.6 on K-03 at day −9 triggers this.
                    double carpan = D(Demo.Ondalik(0.92m, 1.06m, 3)) * (Math.Min(o2sabah, o2aksam) < 7 ? 0.5 : 1.0);
                    var (bas, son) = hastalik.TryGetValue(pid, out var hd) ? hd : (99, 99);
                    bool hasta = gun >= bas && gun <= son;
                    // Sick days cut the factor by another quarter.
                    if (hasta) carpan *= 0.75;
                    // Feed = biomass in kg × rate % × factor. Example: 17600 fish at 290 g are
                    // 5104 kg, and at 1.1 % with factor 1.0 that is about 56.1 kg. Fasting days
                    // give 0.
                    double yemKg = acGunu ? 0 : Akd.R(parti.N * g / 1000.0 * oran / 100 * carpan, 1);
                    // Day 0 logs only the morning meal, so its ration is cut to 55 %.
                    if (gun == 0) yemKg = Akd.R(yemKg * 0.55, 1);
                    // Daily death fraction: 0.0001–0.0005 when healthy, 0.0015–0.0032 inside a
                    // sick window. 24800 fish at 0.002 give about 50 deaths.
                    double olumOr = hasta ? D(Demo.Ondalik(0.0015m, 0.0032m, 5)) : D(Demo.Ondalik(0.0001m, 0.0005m, 5));
                    long olu = (long)Akd.R(parti.N * olumOr, 0);
                    // Reason order: sickness first, then the one-day marker (ellecleme after a
                    // weighing, boylama after a grading), then on hazar a Demo.Olasilik(15) draw
                    // for predator, else one of nedenler.
                    string neden = hasta ? "hastalik" : parti.Olay ?? (tid == hazar && Demo.Olasilik(15) ? "predator" : Demo.Sec(nedenler));
                    string? istah = acGunu ? null : hasta ? "zayif" : Demo.Sec(istahlar);
                    // A reason is stored only when fish died. Fasting lines have no feed material,
                    // and day 0 lines have no evening oxygen and carry the note Sabah öğünü.
                    yeni.Add(new Kayit { ["unite_id"] = parti.Unite, ["yem_malzeme_id"] = acGunu ? null : (object)malzeme, ["verilen_kg"] = yemKg, ["olu_adet"] = olu, ["olum_nedeni"] = olu > 0 ? neden : null, ["sicaklik"] = su, ["oksijen_sabah"] = o2sabah, ["oksijen_aksam"] = gun != 0 ? (object)o2aksam : null, ["istah"] = istah, ["aciklama"] = acGunu ? "Hasat öncesi aç bırakma" : gun != 0 ? (parti.Olay == "boylama" ? "Boylama sonrası ilk gün" : null) : "Sabah öğünü" });
                    // Deaths are removed before the growth step, and the marker is cleared so that
                    // it affects a single line.
                    parti.N -= olu; parti.Olay = null;
                    // TGC growth on the cube-root scale, skipped on fasting days and below 3 °C,
                    // the trout's min_buyume_sicaklik. Example: 290 g, TGC 1.8 and 12 °C give
                    // (6.619 + 0.0216)³ ≈ 292.8 g. It starts from g, the mean before this day.
                    if (!acGunu && su >= 3) parti.G = Math.Pow(Math.Pow(g, 1.0 / 3) + (parti.Tgc * su / 1000.0), 3);
                }
                // The log record is saved only when at least one batch produced a line.
                if (yeni.Count > 0)
                {
                    string hava = Demo.Sec(new[] { "acik", "acik", "bulutlu", "yagmurlu" });
                    // Inlet water temperature and oxygen are filled only for the hazar site.
                    double? girisSicaklik = tid == hazar ? Akd.R(tesisSicakligi, 1) : null;
                    double? girisOksijen = tid == hazar ? D(Demo.Ondalik(10.0m, 10.6m, 1)) : null;
                    // Logs two or more days old are marked approved. The UPDATE at the end of Yukle later sets their
                    // approver.
                    Kaydet("gunluk_kayit", new Kayit { ["tesis_id"] = tid, ["tarih"] = tarih, ["kaydeden"] = uS, ["hava_durumu"] = hava, ["giris_suyu_sicaklik"] = girisSicaklik, ["giris_suyu_oksijen"] = girisOksijen, ["onay_durumu"] = gun <= -2 ? "onaylandi" : "tamamlandi", ["notlar"] = gun == -9 && tid == durum.kbn ? "K-03 sabah oksijeni düşük; yem yarıya indirildi." : null }, yeni, ref bag);
                }
            }
            // ----- Olaylar --------------------------------------------
            if (gun == -44)
            {
                Yenile(ref bag);
                // Moves 8000 of hazar2's larger fish to K-05 at 8 % above the batch mean; the
                // saved transfer creates the target batch.
                long trId = Kaydet("transfer", new Kayit
                {
                    ["tarih"] = tarih,
                    ["islem_turu"] = "tesisler_arasi",
                    ["kaynak_parti_id"] = hazar2,
                    ["hedef_unite_id"] = hU["K-05"],
                    ["boy_grubu"] = "buyuk",
                    ["adet"] = 8000,
                    ["ort_g"] = Akd.R(durum.sim[hazar2].G * 1.08, 1),
                    ["tasima_olumu"] = 40,
                    ["nakil_belge_no"] = "VSR-23/2026-0912",
                    ["arac_plaka"] = "23 ACT 418",
                    ["sorumlu"] = bag.uUretim,
                    ["notlar"] = "İri boy balıklar kafeste büyütme için Keban'a taşındı (canlı balık tankeri, 2 sefer)."
                }, null, ref bag);
                var kayT = Akd.Satir(bag.app, "transfer", trId);
                // The simulation removes the moved fish plus the 40 transport deaths: 8000 + 40 =
                // 8040.
                durum.sim[hazar2].N -= 8040;
                // The new batch's id exists only on the stored transfer row, so it is read back
                // from there.
                long pidYeni = Cevir.Tam(kayT["hedef_parti_id"]);
                // Keeps the new kbn batch on mY2 rather than mY3 in YemSec.
                durum.kucukler.Add(pidYeni);
                // Aligns the new batch with the transferred count and the stored ort_g instead of
                // a model weight.
                SimHizala(pidYeni, tarih, 8000, Akd.F(kayT["ort_g"]), ref bag, ref durum);
                // It inherits the source TGC. Its first line, on day −43, carries the boylama note
                // and, when fish die, that reason.
                durum.sim[pidYeni].Tgc = durum.sim[hazar2].Tgc; durum.sim[pidYeni].Olay = "boylama";
            }
            if (gun == -43)
            {
                Yenile(ref bag);
                // Dip vaccination of the fry batch; nothing in the simulated state changes.
                Kaydet("tedavi", new()
                {
                    ["balik_parti_id"] = yavru,
                    ["tani"] = "koruyucu_asi",
                    ["tani_yontemi"] = "klinik",
                    ["veteriner_hekim"] = "Vet. Hek. Elif Şahin",
                    ["recete_no"] = "ER-2026-0972214",
                    ["tedavi_turu"] = "asi_daldirma",
                    ["ilac_id"] = mYR,
                    ["doz"] = 0.025m,
                    ["doz_birimi"] = "doz_1000_balik",
                    ["baslangic"] = tarih,
                    ["bitis"] = tarih,
                    ["sonuc"] = "iyilesti",
                    ["notlar"] = "Kırmızı ağız (yersiniosis) aşısı, 30 sn daldırma."
                }, null, ref bag);
            }
            if (gun == -40)
            {
                Yenile(ref bag);
                // Formalin bath for hazar1; the rest of this block brings K-04 into the
                // simulation.
                Kaydet("tedavi", new()
                {
                    ["balik_parti_id"] = hazar1,
                    ["tani"] = "gyrodactylus",
                    ["tani_yontemi"] = "klinik",
                    ["veteriner_hekim"] = "Vet. Hek. Elif Şahin",
                    ["tedavi_turu"] = "banyo",
                    ["ilac_id"] = mFRM,
                    ["doz"] = 200,
                    ["doz_birimi"] = "ppm_g_m3",
                    ["baslangic"] = tarih,
                    ["bitis"] = tarih,
                    ["sonuc"] = "iyilesti",
                    ["notlar"] = "1 saatlik formalin banyosu; su girişi kapatıldı, aerasyon verildi."
                }, null, ref bag);
                // keban4 joins with 45000 fish at 45 g after day −40's logs were written, so its
                // first line is on day −39.
                SimHizala(keban4, tarih, 45000, 45.0, ref bag, ref durum);
            }
            // On days −25 and −4, every simulated batch stocked more than ten days earlier is
            // weighed, compared as ordinal date text. On day −25 the cut-off is day −35, which
            // keban4 (stocked day −40) already passes. On day −4 hazar1 is no longer in the map.
            if (gun is -25 or -4)
                foreach (long pid in durum.sim.Keys.ToList())
                    if (string.CompareOrdinal(Akd.T(Akd.Satir(bag.app, "balik_parti", pid)["stoklama_tarihi"]), Tr.TarihEkle(tarih, -10, "day")) < 0)
                        OrnekTartimEkle(pid, tarih, null, ref bag, ref durum);
            if (gun == -38)
            {
                Yenile(ref bag);
                // Grading of the fry tank: 18000 large fry go to H-04 at 12 % above the tank mean.
                long trId = Kaydet("transfer", new Kayit
                {
                    ["tarih"] = tarih,
                    ["islem_turu"] = "boylama_bolme",
                    ["kaynak_parti_id"] = yavru,
                    ["hedef_unite_id"] = hU["H-04"],
                    ["boy_grubu"] = "buyuk",
                    ["adet"] = 18000,
                    ["ort_g"] = Akd.R(durum.sim[yavru].G * 1.12, 1),
                    ["tasima_olumu"] = 60,
                    ["sorumlu"] = bag.uUretim,
                    ["notlar"] = "Yavru tankında boylama: büyük boy havuza alındı."
                }, null, ref bag);
                var kayT = Akd.Satir(bag.app, "transfer", trId);
                // The tank loses 18000 plus 60 transport deaths, and its mean drops by 10 %
                // because the largest fish left. Both halves carry boylama into the next day's
                // lines.
                durum.sim[yavru].N -= 18060; durum.sim[yavru].G *= 0.9; durum.sim[yavru].Olay = "boylama";
                // As on day −44, the new batch id is read back from the transfer row.
                long pIdBoy = Cevir.Tam(kayT["hedef_parti_id"]);
                SimHizala(pIdBoy, tarih, 18000, Akd.F(kayT["ort_g"]), ref bag, ref durum);
                durum.sim[pIdBoy].Tgc = durum.sim[yavru].Tgc; durum.sim[pIdBoy].Olay = "boylama";
            }
            if (gun == -30)
            {
                Yenile(ref bag);
                // Medicated feed with mOTC for hazar3 through day −21, while the simulation treats
                // hazar3 as sick from day −34 to −22.
                Kaydet("tedavi", new()
                {
                    ["balik_parti_id"] = hazar3,
                    ["tani"] = "yersiniosis",
                    ["tani_yontemi"] = "laboratuvar",
                    ["veteriner_hekim"] = "Vet. Hek. Elif Şahin",
                    ["recete_no"] = "ER-2026-1182044",
                    ["tedavi_turu"] = "yem_ici",
                    ["ilac_id"] = mOTC,
                    ["doz"] = 375,
                    ["doz_birimi"] = "mg_kg_balik_gun",
                    ["baslangic"] = tarih,
                    ["bitis"] = Gun(-21, ref bag),
                    ["sonuc"] = "iyilesti",
                    ["notlar"] = "Kırmızı ağız; Elazığ Veteriner Kontrol Enstitüsü izolasyon + antibiyogram. Premiks yeme kaplanarak verildi."
                }, null, ref bag);
            }
            // Though written after the day −30 block, this runs on day −41, before it, since each
            // block tests its own day. It treats keban2 through day −32 with arinma_onaylayan set
            // to null explicitly.
            if (gun == -41)
            {
                Yenile(ref bag);
                Kaydet("tedavi", new()
                {
                    ["balik_parti_id"] = keban2,
                    ["tani"] = "furunkulozis",
                    ["tani_yontemi"] = "antibiyogram",
                    ["veteriner_hekim"] = "Vet. Hek. Elif Şahin",
                    ["recete_no"] = "ER-2026-1190318",
                    ["tedavi_turu"] = "yem_ici",
                    ["ilac_id"] = mFLF,
                    ["doz"] = 20,
                    ["doz_birimi"] = "mg_kg_balik_gun",
                    ["baslangic"] = tarih,
                    ["bitis"] = Gun(-32, ref bag),
                    ["sonuc"] = "iyilesti",
                    ["arinma_onaylayan"] = null,
                    ["notlar"] = "Ölüm artışı ve deri lezyonları; 10 gün ilaçlı yem."
                }, null, ref bag);
            }
            if (gun == -14)
            {
                Yenile(ref bag);
                // The harvest count starts from the stored mevcut_adet, read after Yenile, while
                // the mean weight comes from the simulation.
                long adetBas = Cevir.Tam(Akd.Satir(bag.app, "balik_parti", hazar1)["mevcut_adet"]);
                double gBas = durum.sim[hazar1].G;
                // 96.4 % of the stored count is harvested, and the 3.6 % gap is recorded with
                // sayim_farki_nedeni predator.
                long hasatAdedi = (long)Akd.R(adetBas * 0.964, 0);
                // Each row holds a size class, a quality, a share of the count and a weight
                // relative to the batch mean.
                var dagilim = new (string bs, string kal, double f, double kgOr)[] { ("porsiyon", "a", 0.62, 0.86), ("orta", "a", 0.30, 1.22), ("porsiyon", "b", 0.06, 0.82), ("porsiyon", "iskarta", 0.02, 0.70) };
                var satirlar = new List<Kayit>();
                long artan = hasatAdedi;
                for (int i = 0; i < dagilim.Length; i++)
                {
                    // The last row takes the remainder, so the rows sum to exactly hasatAdedi.
                    // Example: 16000 gives 9920, 4800 and 960, leaving 320.
                    long adet = i == dagilim.Length - 1 ? artan : (long)Akd.R(hasatAdedi * dagilim[i].f, 0);
                    // Row weight in kg is count × mean × kgOr / 1000. Example: 9920 fish at 300 g
                    // with 0.86 give about 2559.4 kg.
                    artan -= adet; double kg = Akd.R(adet * gBas * dagilim[i].kgOr / 1000.0, 1);
                    // Crates hold 10 kg, so 2559.4 kg needs 256 of them; ice is 30 % of the fish
                    // weight.
                    satirlar.Add(new() { ["boy_sinifi"] = dagilim[i].bs, ["kalite"] = dagilim[i].kal, ["adet"] = adet, ["kg"] = kg, ["kasa_tipi"] = "strafor_10", ["kasa_adet"] = (long)Math.Ceiling(kg / 10), ["buz_kg"] = Akd.R(kg * 0.30, 0) });
                }
                // The sale keys h1 reads later come from these rows, e.g. porsiyon_a and orta_a.
                hasatlar["h1"] = Kaydet("hasat", new()
                {
                    ["hasat_tarihi"] = tarih + " 08:00:00",
                    ["balik_parti_id"] = hazar1,
                    ["hasat_turu"] = "tam",
                    ["hasat_yontemi"] = "buzlu_su",
                    ["sorumlu"] = bag.uUretim,
                    ["sayim_farki_nedeni"] = "predator",
                    ["notlar"] = "Havuz tamamen boşaltıldı. Fark: balıkçıl ve karabatak baskısı (koruma ağı yaz boyunca yırtıktı)."
                }, satirlar, ref bag);
                // After the full harvest the batch leaves the simulation, so from day −13 on it
                // gets no lines, weighings or feed.
                durum.sim.Remove(hazar1);
            }
            // Single-fish weighing of keban3 if it is still simulated; unlike the events above, no
            // Yenile runs first.
            if (gun == -11 && durum.sim.ContainsKey(keban3))
            {
                double g = durum.sim[keban3].G;
                var satirlar = new List<Kayit>();
                for (int i = 0; i < 50; i++)
                {
                    // Each fish weighs between 55 % and 145 % of the simulated mean.
                    double brut = Akd.R(g * D(Demo.Ondalik(0.55m, 1.45m, 3)), 1);
                    // Length follows from W = 0.0105 × L³, with up to ±8 % noise; 200 g gives
                    // about 26.7 cm.
                    double boy = Akd.R(Math.Pow(g / 0.0105, 1.0 / 3) * D(Demo.Ondalik(0.92m, 1.08m, 3)), 1);
                    satirlar.Add(new() { ["adet"] = 1, ["brut_g"] = brut, ["dara_g"] = 0, ["boy_cm"] = boy });
                }
                long oid = Kaydet("ornek_tartim", new()
                {
                    ["tarih"] = tarih,
                    ["balik_parti_id"] = keban3,
                    ["yontem"] = "tek_tek",
                    ["tartan"] = bag.uUretim,
                    ["biyokutle_guncelle"] = 1,
                    ["notlar"] = "Boy dağılımı kontrolü: tek tek tartım."
                }, satirlar, ref bag);
                var kay = Akd.Satir(bag.app, "ornek_tartim", oid);
                double ort = Akd.F(kay["ort_g"]);
                // A zero stored mean keeps the simulated weight. Unlike OrnekTartimEkle, this
                // block sets no marker, so the next line gets an ordinary death reason.
                durum.sim[keban3].G = ort != 0 ? ort : g;
                if (Akd.F(kay["kalibre_tgc"]) > 0) durum.sim[keban3].Tgc = Akd.F(kay["kalibre_tgc"]);
            }
            if (gun == -6)
            {
                Yenile(ref bag);
                // Diagnosis for keban4 with disinfection and a report date one day later; keban4's
                // sick window in the simulation began on day −9.
                Kaydet("tedavi", new()
                {
                    ["balik_parti_id"] = keban4,
                    ["tani"] = "ipn",
                    ["tani_yontemi"] = "pcr",
                    ["veteriner_hekim"] = "Vet. Hek. Elif Şahin",
                    ["tedavi_turu"] = "dezenfeksiyon",
                    ["ilac_id"] = mIYT,
                    ["baslangic"] = tarih,
                    ["ihbar_tarihi"] = Gun(-5, ref bag),
                    ["ihbar_kurumu"] = "Keban İlçe Tarım ve Orman Müdürlüğü",
                    ["sonuc"] = "devam",
                    ["notlar"] = "Koyu renk, sarmal yüzme ve ani ölüm artışı. Numune Elazığ Veteriner Kontrol Enstitüsü'ne gönderildi (PCR pozitif). Kafes ekipmanı ve iş botu iyotlu dezenfektanla dezenfekte edildi."
                }, null, ref bag);
            }
            if (gun == -5)
            {
                Yenile(ref bag);
                double g = durum.sim[hazar2].G;
                // Partial harvest of hazar2: 3150 grade A fish at 102 % and 350 grade B fish at 92
                // % of the simulated mean. Crates are kg over 10, so at 250 g the 803.25 kg of
                // grade A needs 81.
                hasatlar["h2"] = Kaydet("hasat", new()
                {
                    ["hasat_tarihi"] = tarih + " 07:30:00",
                    ["balik_parti_id"] = hazar2,
                    ["hasat_turu"] = "kismi",
                    ["hasat_yontemi"] = "buzlu_su",
                    ["sorumlu"] = bag.uUretim,
                    ["notlar"] = "İstanbul hali siparişi için porsiyon boy seçme hasat."
                }, new[]
                {
                    new Kayit { ["boy_sinifi"] = "porsiyon", ["kalite"] = "a", ["adet"] = 3150, ["kg"] = Akd.R(3150 * g * 1.02 / 1000.0, 1), ["kasa_tipi"] = "strafor_10", ["kasa_adet"] = (long)Math.Ceiling(3150 * g * 1.02 / 10_000.0), ["buz_kg"] = 300 },
                    new Kayit { ["boy_sinifi"] = "porsiyon", ["kalite"] = "b", ["adet"] = 350, ["kg"] = Akd.R(350 * g * 0.92 / 1000.0, 1), ["kasa_tipi"] = "strafor_10", ["kasa_adet"] = (long)Math.Ceiling(350 * g * 0.92 / 10_000.0), ["buz_kg"] = 30 }
                }, ref bag);
                // Removes the 3500 fish of both rows from the simulation.
                durum.sim[hazar2].N -= 3500;
            }
            if (gun == -3)
            {
                Yenile(ref bag);
                double g = durum.sim[keban2].G;
                // Partial harvest of keban2 after its fasting days: 7300 large fish at 105 % of
                // the mean in 20 kg crates, and 700 medium fish at 82 % in 10 kg crates.
                hasatlar["h3"] = Kaydet("hasat", new()
                {
                    ["hasat_tarihi"] = tarih + " 07:00:00",
                    ["balik_parti_id"] = keban2,
                    ["hasat_turu"] = "kismi",
                    ["hasat_yontemi"] = "elektrikli",
                    ["sorumlu"] = bag.uUretim,
                    ["notlar"] = "İhracat siparişi: iri boy seçme hasat (arınma tamamlandıktan sonra)."
                }, new[]
                {
                    new Kayit { ["boy_sinifi"] = "iri", ["kalite"] = "a", ["adet"] = 7300, ["kg"] = Akd.R(7300 * g * 1.05 / 1000.0, 1), ["kasa_tipi"] = "strafor_20", ["kasa_adet"] = (long)Math.Ceiling(7300 * g * 1.05 / 20_000.0), ["buz_kg"] = 1500 },
                    new Kayit { ["boy_sinifi"] = "orta", ["kalite"] = "a", ["adet"] = 700, ["kg"] = Akd.R(700 * g * 0.82 / 1000.0, 1), ["kasa_tipi"] = "strafor_10", ["kasa_adet"] = (long)Math.Ceiling(700 * g * 0.82 / 10_000.0), ["buz_kg"] = 120 }
                }, ref bag);
                // 7300 + 700 = 8000 fish leave the simulation.
                durum.sim[keban2].N -= 8000;
            }
            // Refreshes feed stock for the five trout feeds on every day divisible by 3 from −45
            // to 0, 16 times in all. In C#, −45 % 3 is 0, so negative days match too.
            if (gun % 3 == 0) foreach (long mid in new[] { durum.mY0, durum.mY1, durum.mY2, durum.mY3, durum.mY4 }) Akd.StokYenile(bag.app, mid);
            // Runs after the day's logs and the stock refresh. The weighing is stored with the
            // field user as weigher.
            if (gun == -2 && durum.sim.ContainsKey(keban1))
                OrnekTartimEkle(keban1, tarih, new Kayit { ["biyokutle_guncelle"] = 0, ["tartan"] = uS, ["notlar"] = "Hasat öncesi kontrol tartımı (saha personeli; onay bekliyor)." }, ref bag, ref durum);
        }

        // ----- Su ölçümleri -----------------------------------------------
        for (int gn = -45; gn <= -1; gn += 3)
        {
            // Hazar inlet readings every third day from −45 to −3, 15 in all, at the interpolated
            // site temperature without noise.
            string ts = Gun(gn, ref bag);
            Kaydet("su_olcum", new Kayit { ["olcum_zamani"] = ts + " 07:15:00", ["tesis_id"] = hazar, ["olcum_noktasi"] = "giris_suyu", ["kaynak"] = "manuel", ["olcen"] = uS, ["sicaklik"] = Akd.R(SuSicakligi(hazar, ts, ref durum), 1), ["oksijen_mg_l"] = Demo.Ondalik(9.9m, 10.6m, 2) }, null, ref bag);
        }
        for (int gn = -42; gn <= -7; gn += 7)
        {
            // Weekly laboratory readings at H-03's outlet on days −42 to −7, six in all, 0.3 °C
            // above the site value.
            string ts = Gun(gn, ref bag);
            Kaydet("su_olcum", new Kayit { ["olcum_zamani"] = ts + " 10:30:00", ["tesis_id"] = hazar, ["unite_id"] = hU["H-03"], ["olcum_noktasi"] = "cikis_suyu", ["kaynak"] = "laboratuvar", ["olcen"] = bag.uUretim, ["sicaklik"] = Akd.R(SuSicakligi(hazar, ts, ref durum) + 0.3, 1), ["oksijen_mg_l"] = Demo.Ondalik(8.2m, 9.0m, 2), ["ph"] = Demo.Ondalik(7.5m, 7.9m, 2), ["amonyak_mg_l"] = Demo.Ondalik(0.010m, 0.028m, 3), ["nitrit_mg_l"] = Demo.Ondalik(0.015m, 0.05m, 3), ["alinan_onlem"] = "yok" }, null, ref bag);
        }
        for (int gn = -44; gn <= -1; gn += 4)
        {
            // On every fourth day from −44 to −4 (eleven days), one datalogger reading at the
            // bottom of K-02 and one of K-03, 0.6 °C below the site value.
            string ts = Gun(gn, ref bag);
            foreach (string kod in new[] { "K-02", "K-03" })
                Kaydet("su_olcum", new Kayit { ["olcum_zamani"] = ts + " 05:45:00", ["tesis_id"] = durum.kbn, ["unite_id"] = hU[kod], ["olcum_noktasi"] = "kafes_dip", ["kaynak"] = "datalogger", ["sicaklik"] = Akd.R(SuSicakligi(durum.kbn, ts, ref durum) - 0.6, 1), ["oksijen_mg_l"] = Demo.Ondalik(7.2m, 8.4m, 2), ["secchi_cm"] = Demo.Sayi(180, 320), ["alinan_onlem"] = "yok" }, null, ref bag);
        }
        // Matches the forced 6.6 mg/L morning oxygen of K-03 in the day −9 log and that log's
        // note.
        Kaydet("su_olcum", new Kayit { ["olcum_zamani"] = Gun(-9, ref bag) + " 06:30:00", ["tesis_id"] = durum.kbn, ["unite_id"] = hU["K-03"], ["olcum_noktasi"] = "kafes_yuzey", ["kaynak"] = "manuel", ["olcen"] = uS, ["sicaklik"] = Akd.R(SuSicakligi(durum.kbn, Gun(-9, ref bag), ref durum), 1), ["oksijen_mg_l"] = 6.6m, ["alinan_onlem"] = "yem_kesildi", ["notlar"] = "Sabah öğünü yarıya indirildi; öğleden sonra 7,8 mg/L." }, null, ref bag);
        // Reading taken on day −6, the day keban4 is diagnosed and its equipment disinfected.
        Kaydet("su_olcum", new Kayit { ["olcum_zamani"] = Gun(-6, ref bag) + " 09:00:00", ["tesis_id"] = durum.kbn, ["unite_id"] = hU["K-04"], ["olcum_noktasi"] = "kafes_yuzey", ["kaynak"] = "manuel", ["olcen"] = bag.uUretim, ["sicaklik"] = Akd.R(SuSicakligi(durum.kbn, Gun(-6, ref bag), ref durum), 1), ["oksijen_mg_l"] = 8.1m, ["ph"] = 8.1m, ["alinan_onlem"] = "yok", ["notlar"] = "Hastalık şüphesi; numune alımı sırasında ölçüldü." }, null, ref bag);
        // Today's K-03 reading of 5.6 mg/L has no daily line behind it, since kbn gets no log on
        // day 0.
        Kaydet("su_olcum", new Kayit { ["olcum_zamani"] = bag.bugun + " 06:40:00", ["tesis_id"] = durum.kbn, ["unite_id"] = hU["K-03"], ["olcum_noktasi"] = "kafes_yuzey", ["kaynak"] = "manuel", ["olcen"] = uS, ["sicaklik"] = Akd.R(SuSicakligi(durum.kbn, bag.bugun, ref durum), 1), ["oksijen_mg_l"] = 5.6m, ["notlar"] = "Durgun hava, sis. Platformdan bildirildi." }, null, ref bag);
        Kaydet("su_olcum", new Kayit { ["olcum_zamani"] = bag.bugun + " 07:10:00", ["tesis_id"] = hazar, ["olcum_noktasi"] = "giris_suyu", ["kaynak"] = "manuel", ["olcen"] = uS, ["sicaklik"] = Akd.R(SuSicakligi(hazar, bag.bugun, ref durum), 1), ["oksijen_mg_l"] = 10.2m }, null, ref bag);
        // Flushes deferred work before the shipment section reads harvest lines and shipment
        // totals.
        Yenile(ref bag);

        // ----- Sevkiyatlar --------------------------------------------------
        var kgH1 = HasatKilolari(hasatlar["h1"], ref bag);
        // Portion A from h1 is split 55% here and 45% in the processing-plant shipment below.
        long sevk1 = SevkiyatEkle(new() { ["tarih"] = Gun(-14, ref bag) + " 15:00:00", ["cari_id"] = cDogan, ["satis_turu"] = "hal_komisyoncu", ["sofor"] = "Murat Polat", ["arac_plaka"] = "23 AFK 512", ["sofor_telefon"] = Demo.Telefon(), ["varis_yeri"] = "Elazığ Toptancı Hali, 14 nolu dükkân", ["kunye_no"] = Kunye(), ["irsaliye_no"] = "İRS-2026-0412", ["fatura_no"] = "FKS2026000000412", ["fatura_durum"] = "kesildi", ["nakliye_tutar"] = 3500 }, new[] { SevkKalemi(hasatlar["h1"], "porsiyon", "a", kgH1["porsiyon_a"] * 0.55, 188, 10) }, ref bag);
        // Both orta_a and porsiyon_b from h1 go to the wholesaler; porsiyon_iskarta is not
        // shipped.
        long sevk2 = SevkiyatEkle(new() { ["tarih"] = Gun(-13, ref bag) + " 09:00:00", ["cari_id"] = cToptanci, ["satis_turu"] = "toptanci", ["sofor"] = "Yusuf Demirtaş", ["arac_plaka"] = "44 DB 2210", ["varis_yeri"] = "Malatya Balık Hali", ["kunye_no"] = Kunye(), ["irsaliye_no"] = "İRS-2026-0413", ["fatura_no"] = "FKS2026000000413", ["fatura_durum"] = "kesildi" }, new[] { SevkKalemi(hasatlar["h1"], "orta", "a", kgH1["orta_a"], 176, 10), SevkKalemi(hasatlar["h1"], "porsiyon", "b", kgH1["porsiyon_b"], 152, 10) }, ref bag);
        // The remaining 45 % of h1's portion grade A goes to the processing plant at 171.
        SevkiyatEkle(new() { ["tarih"] = Gun(-12, ref bag) + " 10:00:00", ["cari_id"] = cIsleme, ["satis_turu"] = "isleme_tesisi", ["sofor"] = "Ali Rıza Kaya", ["arac_plaka"] = "44 FS 118", ["varis_yeri"] = "Fırat Su Ürünleri İşleme Tesisi, Battalgazi", ["kunye_no"] = Kunye(), ["irsaliye_no"] = "İRS-2026-0414", ["e_irsaliye_ettn"] = "7c2b9e40-51d3-4f0a-9a7e-2f61c8a1d913", ["fatura_no"] = "FKS2026000000414", ["fatura_durum"] = "kesildi" }, new[] { SevkKalemi(hasatlar["h1"], "porsiyon", "a", kgH1["porsiyon_a"] * 0.45, 171, 10) }, ref bag);
        var kgH2 = HasatKilolari(hasatlar["h2"], ref bag);
        // 92 % of h2's grade A goes out with no unit price and fiyat_durum hal_bekliyor, pending a
        // market sales report.
        SevkiyatEkle(new() { ["tarih"] = Gun(-5, ref bag) + " 16:00:00", ["cari_id"] = cKaradeniz, ["satis_turu"] = "hal_komisyoncu", ["fiyat_durum"] = "hal_bekliyor", ["sofor"] = "Murat Polat", ["arac_plaka"] = "23 AFK 512", ["varis_yeri"] = "İstanbul Gürpınar Su Ürünleri Hali", ["kunye_no"] = Kunye(), ["irsaliye_no"] = "İRS-2026-0421", ["nakliye_tutar"] = 9800, ["notlar"] = "Satış hal fiyatıyla; komisyoncu satış raporu bekleniyor." }, new[] { SevkKalemi(hasatlar["h2"], "porsiyon", "a", kgH2["porsiyon_a"] * 0.92, null, 10) }, ref bag);
        // The restaurant takes all of grade B and 6 % of grade A, which leaves 2 % of h2's grade A
        // unshipped. The invoice type is e_arsiv.
        long sevk4 = SevkiyatEkle(new() { ["tarih"] = Gun(-4, ref bag) + " 11:00:00", ["cari_id"] = cRestoran, ["satis_turu"] = "perakende", ["varis_yeri"] = "Harput Balık Restoranı", ["fatura_turu"] = "e_arsiv", ["fatura_no"] = "EAR2026000001877", ["fatura_durum"] = "kesildi" }, new[] { SevkKalemi(hasatlar["h2"], "porsiyon", "b", kgH2["porsiyon_b"], 215, 10), SevkKalemi(hasatlar["h2"], "porsiyon", "a", kgH2["porsiyon_a"] * 0.06, 225, 10) }, ref bag);
        var kgH3 = HasatKilolari(hasatlar["h3"], ref bag);
        // 82 % of h3's large fish go out in 20 kg crates, with fatura_durum left at the default
        // hazir.
        SevkiyatEkle(new() { ["tarih"] = Gun(-3, ref bag) + " 14:00:00", ["cari_id"] = cIhracatci, ["satis_turu"] = "ihracatci", ["sofor"] = "Hakan Uçar", ["arac_plaka"] = "35 AHU 940", ["varis_yeri"] = "Torbalı paketleme tesisi (ihracat)", ["kunye_no"] = Kunye(), ["irsaliye_no"] = "İRS-2026-0427", ["fatura_no"] = "FKS2026000000427" }, new[] { SevkKalemi(hasatlar["h3"], "iri", "a", kgH3["iri_a"] * 0.82, 196, 20) }, ref bag);
        // Today's shipment is still yolda, with 12 % of the large fish and all medium ones and no
        // tag number yet; 94 % of h3's large fish are shipped in total.
        SevkiyatEkle(new() { ["tarih"] = bag.bugun + " 05:30:00", ["cari_id"] = cToptanci, ["satis_turu"] = "toptanci", ["durum"] = "yolda", ["sofor"] = "Yusuf Demirtaş", ["arac_plaka"] = "44 DB 2210", ["varis_yeri"] = "Malatya Balık Hali", ["irsaliye_no"] = "İRS-2026-0431", ["notlar"] = "Künye sabah HKS'de oluşturulacak." }, new[] { SevkKalemi(hasatlar["h3"], "iri", "a", kgH3["iri_a"] * 0.12, 182, 20), SevkKalemi(hasatlar["h3"], "orta", "a", kgH3["orta_a"], 168, 10) }, ref bag);

        // ----- Finans hareketleri -------------------------------------------
        FinansEkle(new() { ["tarih"] = Gun(-6, ref bag), ["hareket_turu"] = "tahsilat", ["cari_id"] = cDogan, ["sevkiyat_id"] = sevk1, ["tutar"] = NetTutar(sevk1, ref bag), ["belge_no"] = "DKNT-881204", ["aciklama"] = "Hal satış raporu mahsubu sonrası net ödeme" }, ref bag);
        // Half of the net amount, rounded to hundreds away from zero. A net of 123456 gives
        // 617.28, which rounds to 617, so 61700.
        FinansEkle(new() { ["tarih"] = Gun(-3, ref bag), ["hareket_turu"] = "tahsilat", ["cari_id"] = cToptanci, ["sevkiyat_id"] = sevk2, ["tutar"] = Math.Round(NetTutar(sevk2, ref bag) * 0.5 / 100, MidpointRounding.AwayFromZero) * 100, ["belge_no"] = "DKNT-881377", ["aciklama"] = "Kısmi ödeme" }, ref bag);
        // Cash, in full, for the restaurant's shipment.
        FinansEkle(new() { ["tarih"] = Gun(-4, ref bag), ["hareket_turu"] = "tahsilat", ["cari_id"] = cRestoran, ["sevkiyat_id"] = sevk4, ["tutar"] = NetTutar(sevk4, ref bag), ["odeme_sekli"] = "nakit", ["aciklama"] = "Peşin" }, ref bag);
        // The payments and expenses that follow use fixed amounts rather than values read from
        // stored records.
        FinansEkle(new() { ["tarih"] = Gun(-20, ref bag), ["hareket_turu"] = "odeme", ["cari_id"] = cAkarsu, ["tutar"] = 650000, ["kategori"] = "yem", ["belge_no"] = "EFT-552018", ["aciklama"] = "Ağustos yem faturaları" }, ref bag);
        FinansEkle(new() { ["tarih"] = Gun(-10, ref bag), ["hareket_turu"] = "odeme", ["cari_id"] = cMaviKorfez, ["tutar"] = 1250000, ["kategori"] = "yem", ["belge_no"] = "EFT-552311", ["aciklama"] = "Eylül yem faturaları" }, ref bag);
        FinansEkle(new() { ["tarih"] = Gun(-30, ref bag), ["hareket_turu"] = "odeme", ["cari_id"] = cMunzur, ["tutar"] = 280000, ["kategori"] = "yavru", ["belge_no"] = "EFT-551722", ["aciklama"] = "Yavru alımları ödemesi" }, ref bag);
        FinansEkle(new() { ["tarih"] = Gun(-15, ref bag), ["hareket_turu"] = "odeme", ["cari_id"] = cEcza, ["tutar"] = 24000, ["kategori"] = "ilac_veteriner", ["belge_no"] = "EFT-552140" }, ref bag);
        FinansEkle(new() { ["tarih"] = Gun(-31, ref bag), ["hareket_turu"] = "gider", ["kategori"] = "iscilik", ["tesis_id"] = hazar, ["tutar"] = 152000, ["aciklama"] = "Eylül maaş ve SGK (Hazar, 4 kişi)" }, ref bag);
        FinansEkle(new() { ["tarih"] = Gun(-31, ref bag), ["hareket_turu"] = "gider", ["kategori"] = "iscilik", ["tesis_id"] = durum.kbn, ["tutar"] = 260000, ["aciklama"] = "Eylül maaş ve SGK (Keban, 7 kişi)" }, ref bag);
        FinansEkle(new() { ["tarih"] = Gun(-29, ref bag), ["hareket_turu"] = "gider", ["kategori"] = "enerji", ["tesis_id"] = hazar, ["tutar"] = 48500, ["kdv_tutar"] = 8083, ["aciklama"] = "Elektrik (aeratör, pompa, aydınlatma)" }, ref bag);
        FinansEkle(new() { ["tarih"] = Gun(-27, ref bag), ["hareket_turu"] = "gider", ["kategori"] = "enerji", ["tesis_id"] = durum.kbn, ["tutar"] = 21000, ["aciklama"] = "Bot ve jeneratör yakıtı" }, ref bag);
        // Left owing to the diving contractor: odeme_sekli veresiye overrides the havale_eft
        // default.
        FinansEkle(new() { ["tarih"] = Gun(-18, ref bag), ["hareket_turu"] = "gider", ["kategori"] = "dalgic", ["tesis_id"] = durum.kbn, ["cari_id"] = cDalgic, ["odeme_sekli"] = "veresiye", ["tutar"] = 36000, ["aciklama"] = "Kafes ağ kontrolü ve ölü toplama dalışları (Eylül)" }, ref bag);
        FinansEkle(new() { ["tarih"] = Gun(-40, ref bag), ["hareket_turu"] = "gider", ["kategori"] = "ag_ekipman", ["tesis_id"] = durum.kbn, ["tutar"] = 84000, ["aciklama"] = "K-06 için yeni ağ (18 mm) ve yüzdürücü" }, ref bag);
        FinansEkle(new() { ["tarih"] = Gun(-35, ref bag), ["hareket_turu"] = "gider", ["kategori"] = "su_bedeli_kira", ["tesis_id"] = durum.kbn, ["tutar"] = 38000, ["aciklama"] = "Baraj gölü kafes alanı yıllık kira bedeli taksiti" }, ref bag);
        // Laboratory and transport costs point at batches hazar3 and hazar1 as well as at the
        // site.
        FinansEkle(new() { ["tarih"] = Gun(-21, ref bag), ["hareket_turu"] = "gider", ["kategori"] = "laboratuvar", ["tesis_id"] = hazar, ["balik_parti_id"] = hazar3, ["tutar"] = 6400, ["aciklama"] = "Bakteri izolasyonu ve antibiyogram" }, ref bag);
        FinansEkle(new() { ["tarih"] = Gun(-14, ref bag), ["hareket_turu"] = "gider", ["kategori"] = "nakliye", ["tesis_id"] = hazar, ["balik_parti_id"] = hazar1, ["cari_id"] = cNakliye, ["odeme_sekli"] = "veresiye", ["tutar"] = 18000, ["aciklama"] = "Hasat nakliyesi (soğuk zincir)" }, ref bag);
        FinansEkle(new() { ["tarih"] = Gun(-25, ref bag), ["hareket_turu"] = "diger_gelir", ["tesis_id"] = hazar, ["tutar"] = 85000, ["aciklama"] = "Su ürünleri yetiştiriciliği desteği (alabalık, ürün bazlı)" }, ref bag);

        // ----- Belgeler ve izinler ------------------------------------------
        BelgeEkle(new() { ["belge_turu"] = "yetistiricilik_belgesi", ["tesis_id"] = hazar, ["belge_no"] = "23-İS-0147", ["veren_kurum"] = "Elazığ İl Tarım ve Orman Müdürlüğü", ["baslangic"] = "2019-03-12", ["kapasite_ton_yil"] = 150, ["kapsam"] = "Gökkuşağı alabalığı, iç su beton havuz, 150 ton/yıl" }, ref bag);
        BelgeEkle(new() { ["belge_turu"] = "yetistiricilik_belgesi", ["tesis_id"] = durum.kbn, ["belge_no"] = "23-BK-0089", ["veren_kurum"] = "Elazığ İl Tarım ve Orman Müdürlüğü", ["baslangic"] = "2021-05-04", ["kapasite_ton_yil"] = 400, ["kapsam"] = "Gökkuşağı alabalığı, baraj gölü kafes, 400 ton/yıl" }, ref bag);
        BelgeEkle(new() { ["belge_turu"] = "su_tahsis_izni", ["tesis_id"] = hazar, ["belge_no"] = "DSİ-9-2019/224", ["veren_kurum"] = "DSİ 9. Bölge Müdürlüğü", ["baslangic"] = "2019-02-01", ["bitis"] = Gun(210, ref bag), ["kapsam"] = "450 lt/sn kaynak suyu kullanım izni" }, ref bag);
        BelgeEkle(new() { ["belge_turu"] = "kafes_alan_izni", ["tesis_id"] = durum.kbn, ["belge_no"] = "DSİ-KBN-KF-17", ["veren_kurum"] = "DSİ 9. Bölge Müdürlüğü", ["baslangic"] = "2021-05-01", ["bitis"] = Gun(48, ref bag), ["kapsam"] = "Keban Baraj Gölü 6 kafeslik alan kiralama; yenileme başvurusu hazırlanıyor." }, ref bag);
        BelgeEkle(new() { ["belge_turu"] = "ced_karari", ["tesis_id"] = durum.kbn, ["belge_no"] = "ÇED Gerekli Değildir – 2020/118", ["veren_kurum"] = "Elazığ Çevre, Şehircilik ve İklim Değişikliği İl Müdürlüğü", ["baslangic"] = "2020-11-20" }, ref bag);
        BelgeEkle(new() { ["belge_turu"] = "cevresel_izleme", ["tesis_id"] = durum.kbn, ["belge_no"] = "İZL-KBN-2026-1", ["veren_kurum"] = "Elazığ Çevre, Şehircilik ve İklim Değişikliği İl Müdürlüğü", ["baslangic"] = Gun(-160, ref bag), ["sonraki_teslim"] = Gun(21, ref bag), ["periyot_ay"] = 6, ["kapsam"] = "Su kolonu ve sediment izleme raporu (akredite laboratuvar)" }, ref bag);
        BelgeEkle(new() { ["belge_turu"] = "tarsim", ["tesis_id"] = hazar, ["belge_no"] = "TRS-SU-2025-448812", ["veren_kurum"] = "TARSİM", ["baslangic"] = Gun(-320, ref bag), ["bitis"] = Gun(45, ref bag), ["teminat_tutari"] = 9500000, ["prim_tutari"] = 182000, ["kapsam"] = "Su ürünleri hayat sigortası (devlet prim destekli)" }, ref bag);
        BelgeEkle(new() { ["belge_turu"] = "tarsim", ["tesis_id"] = durum.kbn, ["belge_no"] = "TRS-SU-2026-115930", ["veren_kurum"] = "TARSİM", ["baslangic"] = Gun(-150, ref bag), ["bitis"] = Gun(215, ref bag), ["teminat_tutari"] = 28000000, ["prim_tutari"] = 420000, ["kapsam"] = "Kafes balıkçılığı: hastalık, oksijen yetersizliği, fırtına, predatör" }, ref bag);
        BelgeEkle(new() { ["belge_turu"] = "globalgap", ["tesis_id"] = durum.kbn, ["belge_no"] = "GGN 4052852000371", ["veren_kurum"] = "Akredite belgelendirme kuruluşu", ["baslangic"] = Gun(-290, ref bag), ["bitis"] = Gun(75, ref bag), ["sonraki_teslim"] = Gun(40, ref bag), ["kapsam"] = "GlobalG.A.P. Aquaculture IFA v6 – alabalık" }, ref bag);
        // Its number repeats the day −44 transfer's nakil_belge_no, and it starts on the day of
        // that transfer.
        BelgeEkle(new() { ["belge_turu"] = "veteriner_saglik", ["tesis_id"] = hazar, ["belge_no"] = "VSR-23/2026-0912", ["veren_kurum"] = "Sivrice İlçe Tarım ve Orman Müdürlüğü", ["baslangic"] = Gun(-44, ref bag), ["kapsam"] = "HZR → KBN canlı balık nakli (8.000 adet)" }, ref bag);
        }
        finally
        {
            // Runs whether or not the seeding above threw, flushing work deferred since the last
            // Yenile.
            Akd.ErtelenenleriYenile(bag.app);
        }
        // Reached only when the try block finished without an exception. It sets the production
        // user, bound as a parameter, as approver on every gunluk_kayit row with onay_durumu
        // onaylandi.
        bag.app.Db.Sorgu("UPDATE `gunluk_kayit` SET `onaylayan` = ? WHERE `onay_durumu` = 'onaylandi'", new object[] { bag.uUretim });
        // As the last step, stores today's date text under akd_son_gorev.
        bag.app.AyarYaz("akd_son_gorev", bag.bugun);
    }
}
