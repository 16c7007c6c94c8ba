/*
 * Enriches a fish farm's daily records as they are saved or deleted. For a daily feeding record,
 * each line gets a suggested feed amount, deviation, lock note, feed lot and cost; the record gets
 * its suggested total and a count of occupied units without an entry; then StokYenileIste and
 * PartiYenileIste are called for every feed material and party touched, including those of earlier
 * or deleted lines. A water measurement gets oxygen saturation and an alarm state from the
 * thresholds of the species present. A sample weighing gets totals, CV, the growth-model
 * comparison and a calibrated TGC. Lookup tables map stored codes to labels.
 */
using System.Text.Json;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace AkuaDefter;

public static partial class Akd
{
    internal static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    // ── Teşhisler ──
    public static readonly Dictionary<string, string> Tanilar = new()
    {
        ["yersiniosis"] = "Yersiniosis (kırmızı ağız)",
        ["laktokokkozis"] = "Laktokokkozis",
        ["furunkulozis"] = "Furunkulozis",
        ["flavobakteriyoz"] = "Flavobakteriyoz (RTFS)",
        ["vibriyozis"] = "Vibriyozis",
        ["pastorellozis"] = "Pastörellozis",
        ["streptokokkozis"] = "Streptokokkozis",
        ["ipn"] = "IPN (enfeksiyöz pankreatik nekroz)",
        ["vhs"] = "VHS (viral hemorajik septisemi)",
        ["ihn"] = "IHN (enfeksiyöz hematopoietik nekroz)",
        ["ich"] = "Beyaz benek (Ich)",
        ["gyrodactylus"] = "Gyrodactylus",
        ["sparicotyle"] = "Sparicotyle",
        ["saprolegnia"] = "Saprolegnia (mantar)",
        ["cevresel_stres"] = "Çevresel stres",
        ["koruyucu_asi"] = "Koruyucu aşı",
        ["dezenfeksiyon"] = "Dezenfeksiyon",
        ["diger"] = "Diğer",
    };

    /// <summary>
    /// Keys are the codes stored in records and values the labels shown, the same shape as Tanilar.
    /// </summary>
    public static readonly Dictionary<string, string> OlumNedenleri = new()
    {
        ["bilinmiyor"] = "Bilinmiyor",
        ["hastalik"] = "Hastalık şüphesi",
        ["oksijen"] = "Düşük oksijen",
        ["sicaklik"] = "Yüksek sıcaklık",
        ["predator"] = "Predatör / kuş",
        ["ellecleme"] = "Elleçleme stresi",
        ["boylama"] = "Boylama / transfer",
        ["kacis"] = "Kaçış / ağ yırtığı",
        ["deformasyon"] = "Deformasyon",
        ["parazit"] = "Parazit",
        ["ayiklama"] = "Ayıklama",
    };

    public static readonly Dictionary<string, string> BoySiniflari = new()
    {
        ["kucuk"] = "Küçük",
        ["porsiyon"] = "Porsiyon",
        ["orta"] = "Orta",
        ["iri"] = "İri",
        ["ekstra_iri"] = "Ekstra iri / somon",
    };

    public static readonly string[] KapaliDurumlar = ["hasat_edildi", "transfer_edildi", "kapandi", "imha"];

    public static readonly double[] VarsayilanAylik =
        [6, 6, 8, 10, 13, 16, 19, 20, 18, 15, 11, 8]; // Ocak..Aralık

    public static readonly string[] GirisHareketleri = ["alis", "acilis_devri", "sayim_fazla"];
    public static readonly string[] CikisHareketleri = ["fire", "iade", "sayim_eksik"];
    public static readonly string[] KunyeTurleri = ["hal_komisyoncu", "toptanci", "isleme_tesisi", "ihracatci"];

    // ── Hesaplar ──
    public sealed record Capa(string Tarih, double G, double? Tgc, int Sira, long Id, string Tur);

    /// <summary>
    /// ModelGram returns this and TartimOnce reads it: G is stored as the model estimate, Dg as the
    /// period's degree-days, Capa supplies the earlier date and weight, and Tgc is the coefficient
    /// blended during calibration.
    /// </summary>
    public sealed class GramSonuc
    {
        public SortedDictionary<string, double> Seri { get; } =
            new(StringComparer.Ordinal);
        public double Tgc { get; init; }
        public Capa? Capa { get; init; }
        public double Dg { get; init; }
        public double G { get; init; }
    }

    // ── Olaylar (veri köprüsü) ──

    private static readonly ThreadLocal<Dictionary<string, object>> HafizaDepo = new(() => []);
    private static readonly ThreadLocal<bool> ErtelemeDurum = new(() => false);
    private static readonly ThreadLocal<Dictionary<string, SortedSet<long>>> KirliListe = new(() => []);

    /// <summary>
    /// Matches text such as "porsiyon: 250-350": group 1 is a lowercase key with underscores, and
    /// groups 2 and 3 are bounds that may contain dots or commas.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex BoyDesen =
        new(@"^([a-z_]+)\s*:\s*([\d.,]+)\s*-\s*([\d.,]+)$",
            System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// Each line with a party gets a suggestion from OnerilenYem, and each line that gives feed
    /// gets a lot and cost. The record then gets the suggested total and the missing-unit count.
    /// Finally the touched feeds and parties are refreshed in ascending id order.
    /// </summary>
    public static void GunlukSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        var id = k.Id;
        var tarih = T(k["tarih"]);
        var tesisId = Id(k["tesis_id"]);
        var dun = Tr.TarihEkle(tarih, -1, "day");

        // The sets start with the parties and feeds of the lines stored under gk_eski_ plus the
        // record id. A party or feed dropped from the record is therefore still refreshed.
        var pids = new SortedSet<long>();
        var yids = new SortedSet<long>();
        if (Hafiza("gk_eski_" + id, null, true) is List<Kayit> oncekiler)
            foreach (var o in oncekiler)
            {
                if (!Cevir.Bos(o["balik_parti_id"])) pids.Add(Cevir.Tam(o["balik_parti_id"]));
                if (!Cevir.Bos(o["yem_malzeme_id"])) yids.Add(Cevir.Tam(o["yem_malzeme_id"]));
            }

        var toplam = 0.0;
        var girilen = new HashSet<long>();
        foreach (var kl in app.Db.Satirlar(
                     "SELECT * FROM `gunluk_kalem` WHERE `gunluk_kayit_id` = ? ORDER BY `id`", id))
        {
            var uid = Cevir.Tam(kl["unite_id"]);
            // A line without a unit gets no party, so it gets no suggestion and does not count as
            // an entered unit.
            var parti = uid != 0 ? UnitePartisi(app, uid, tarih) : null;
            var guncelle = new Kayit { ["tarih"] = tarih, ["balik_parti_id"] = parti?.Id };
            var verilen = F(kl["verilen_kg"]);

            if (parti != null)
            {
                // The line's own feed takes precedence, and the party's default feed is the
                // fallback. An id of 0 becomes null for OnerilenYem.
                var yemId = Cevir.Bos(kl["yem_malzeme_id"]) ? Cevir.Tam(parti["yem_malzeme_id"]) : Cevir.Tam(kl["yem_malzeme_id"]);
                // Temperature comes from the line, else from the record's inlet water. Appetite is
                // taken from the same unit's line on the record dated dun.
                var oneri = OnerilenYem(app, parti, yemId == 0 ? null : yemId,
                    N(kl["sicaklik"]) ?? N(k["giris_suyu_sicaklik"]), MinOksijen(kl["oksijen_sabah"], kl["oksijen_aksam"]),
                    app.Db.Deger("SELECT k.`istah` FROM `gunluk_kalem` k JOIN `gunluk_kayit` g ON g.`id` = k.`gunluk_kayit_id` WHERE k.`unite_id` = ? AND g.`tarih` = ? LIMIT 1", uid, dun) as string,
                    tarih);
                guncelle["onerilen_kg"] = oneri.Kg;
                var uyari = Tr.Kisalt(OneriNotu(oneri), 250);
                guncelle["kilit_notu"] = uyari.Length > 0 ? uyari : null;
                // A deviation is computed only when the suggestion is positive and a given amount
                // was entered. For example, 55 kg given against 50 kg suggested gives
                // (55−50)/50×100 = 10.
                guncelle["sapma_yuzde"] = oneri.Kg > 0 && kl["verilen_kg"] is not null ? R((verilen - oneri.Kg) / oneri.Kg * 100, 1) : null;
                // A user with role "saha" may not feed during a lock. That means a lock reason, a
                // suggestion of zero or less and a positive given amount together cause the throw.
                if (Rol(app) == "saha" && !string.IsNullOrEmpty(oneri.Kilit) && oneri.Kg <= 0 && verilen > 0)
                    throw new Hata(OneriNotu(oneri) + " — kilitli dönemde yem verilmesi için üretim sorumlusu onayı gerekir.");
                // The record total sums suggested amounts, not given ones.
                toplam += oneri.Kg;
                pids.Add(parti.Id);
                girilen.Add(uid);
            }

            if (verilen > 0 && !Cevir.Bos(kl["yem_malzeme_id"]))
            {
                var mid = Cevir.Tam(kl["yem_malzeme_id"]);
                var lot = !Cevir.Bos(kl["yem_lot_id"]) ? Satir(app, "malzeme_lot", kl["yem_lot_id"]) : null;
                // A lot that belongs to another material is ignored, and the FIFO lot is used in
                // its place.
                if (lot is null || Cevir.Tam(lot["malzeme_id"]) != mid)
                    lot = FifoLot(app, mid);
                var fiyat = F(lot?["birim_fiyat"]);
                // When there is no lot or its price is zero, the material's last purchase price is
                // used. For example, 12.5 kg at 40 costs 500.
                if (fiyat == 0) fiyat = F(Satir(app, "malzeme", mid)?["son_alis_fiyati"]);
                guncelle["yem_lot_id"] = lot?.Id;
                guncelle["yem_maliyet"] = R(verilen * fiyat, 2);
                yids.Add(mid);
            }
            else
            {
                // Both fields are cleared so that a cost from an earlier save does not remain once
                // feeding is removed.
                guncelle["yem_lot_id"] = null;
                guncelle["yem_maliyet"] = 0;
            }
            app.Db.Guncelle("gunluk_kalem", guncelle, kl.Id);
        }

        // Occupied units on this date with no party-backed line count as missing.
        var eksik = TesisDoluUniteler(app, tesisId, tarih).Count(x => !girilen.Contains(x.Unite.Id));
        app.Db.Guncelle("gunluk_kayit",
            new Kayit { ["toplam_onerilen_kg"] = R(toplam, 1), ["eksik_unite"] = eksik }, id);
        foreach (var mid in yids) StokYenileIste(app, mid);
        foreach (var pid in pids) PartiYenileIste(app, pid);
    }

    public static void GunlukSilOnce(Kayit k, Uygulama app)
    {
        // Users with role "saha" cannot delete. Throwing here stops the delete before anything is
        // removed.
        if (Rol(app) == "saha") throw new Hata("Saha personeli günlük kayıt silemez.");
        // The lines' party and feed ids are kept under gk_sil_ plus the record id while the lines
        // still exist; GunlukSilSonra reads the same key.
        Hafiza("gk_sil_" + k.Id, app.Db.Satirlar(
            "SELECT `balik_parti_id`, `yem_malzeme_id` FROM `gunluk_kalem` WHERE `gunluk_kayit_id` = ?", k.Id), false);
    }

    public static void GunlukSilSonra(Kayit k, Uygulama app)
    {
        var pids = new SortedSet<long>();
        var yids = new SortedSet<long>();
        if (Hafiza("gk_sil_" + k.Id, null, true) is List<Kayit> eskiler)
            foreach (var o in eskiler)
            {
                if (!Cevir.Bos(o["balik_parti_id"])) pids.Add(Cevir.Tam(o["balik_parti_id"]));
                if (!Cevir.Bos(o["yem_malzeme_id"])) yids.Add(Cevir.Tam(o["yem_malzeme_id"]));
            }
        foreach (var mid in yids) StokYenileIste(app, mid);
        foreach (var pid in pids) PartiYenileIste(app, pid);
    }

    /// <summary>(günlük kayıt, satırlar)</summary>
    public static (Kayit? Kayit, List<SahaSatiri> Satirlar) SahaSatirlari(Uygulama app, long tesisId, string tarih)
    {
        // The record may be null when nothing is entered for that facility and date. In that case
        // every row has no current line.
        var k = app.Db.Satir("SELECT * FROM `gunluk_kayit` WHERE `tesis_id` = ? AND `tarih` = ?", tesisId, tarih);
        Dictionary<long, Kayit> kalemMap = new();
        if (k is not null)
            foreach (var kl in app.Db.Satirlar("SELECT * FROM `gunluk_kalem` WHERE `gunluk_kayit_id` = ?", k.Id))
                kalemMap[Cevir.Tam(kl["unite_id"])] = kl;
        var dun = Tr.TarihEkle(tarih, -1, "day");
        var satirlar = new List<SahaSatiri>();
        // One row is built per occupied unit, whether or not a line exists for it.
        foreach (var (u, p) in TesisDoluUniteler(app, tesisId, tarih))
        {
            kalemMap.TryGetValue(u.Id, out var onceki);
            var dunKl = app.Db.Satir("SELECT k.* FROM `gunluk_kalem` k JOIN `gunluk_kayit` g ON g.`id` = k.`gunluk_kayit_id` WHERE k.`unite_id` = ? AND g.`tarih` = ? LIMIT 1", u.Id, dun);
            // Feed precedence is today's line, then the party default, then yesterday's line. If
            // all are 0, OnerilenYem gets null.
            var mid = Cevir.Tam(onceki?["yem_malzeme_id"]);
            if (mid == 0) mid = Cevir.Tam(p["yem_malzeme_id"]);
            if (mid == 0) mid = Cevir.Tam(dunKl?["yem_malzeme_id"]);
            // Unlike GunlukSonra, temperature comes only from today's line, with no fallback to
            // the record's inlet water.
            var oneri = OnerilenYem(app, p, mid == 0 ? null : mid, N(onceki?["sicaklik"]),
                MinOksijen(onceki?["oksijen_sabah"], onceki?["oksijen_aksam"]), dunKl?.MetinVeyaNull("istah"), tarih);
            satirlar.Add(new SahaSatiri(u, p, onceki, dunKl, mid, oneri));
        }
        return (k, satirlar);
    }

    public static Kayit SuOlcumOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        var unite = Satir(app, "unite", k["unite_id"]);
        // The unit's facility overrides any facility given on the record.
        if (unite is not null) k["tesis_id"] = I(unite["tesis_id"]);
        var tesis = Satir(app, "tesis", k["tesis_id"]);
        var s = N(k["sicaklik"]);
        var o2 = N(k["oksijen_mg_l"]);
        // Salinity comes from the measurement, else from the facility, else 0.
        var tuz = N(k["tuzluluk_ppt"]) ?? N(tesis?["tuzluluk_ppt"]) ?? 0;
        k["oksijen_doygunluk"] = s.HasValue && o2.HasValue ? O2Doygunluk(s.Value, o2.Value, tuz) : null;

        // Oksijen alarmı: türe özel eşikler
        var turler = new List<Kayit?>();
        // With a unit, only the species of its current party is checked. Without one, every
        // distinct species of the facility's active parties is checked.
        if (unite is not null)
        {
            var parti = UnitePartisi(app, unite.Id, null);
            if (parti is not null) turler.Add(Tur(app, parti["balik_turu_id"]));
        }
        else if (tesis is not null)
            foreach (var tid in app.Db.Kolon("SELECT DISTINCT `balik_turu_id` FROM `balik_parti` WHERE `tesis_id` = ? AND `durum` = 'aktif'", tesis.Id))
                turler.Add(Tur(app, tid));

        // "alarm" outranks "uyari". With no species or thresholds, the state stays "normal".
        var neden = "normal";
        var nedenler = new List<string>();
        foreach (var tur in turler)
        {
            if (tur is null) continue;
            var esik = N(tur["o2_alarm"]);
            var azalt = N(tur["o2_azalt_esik"]);
            var maxS = N(tur["max_sicaklik_alarm"]);
            // The alarm and reduce checks are exclusive. With an alarm threshold of 5 and a reduce
            // threshold of 6, oxygen 4.5 raises an alarm and 5.5 only a warning.
            if (o2 != null && esik != null && o2 < esik)
            { neden = "alarm"; nedenler.Add($"Oksijen {Tr.SayiKisa(o2, 1)} mg/L < {Tr.SayiKisa(esik, 1)} ({tur.Metin("ad")} alarm eşiği)"); }
            else if (o2 != null && azalt != null && o2 < azalt)
            { if (neden != "alarm") neden = "uyari"; nedenler.Add($"Oksijen {Tr.SayiKisa(o2, 1)} mg/L < {Tr.SayiKisa(azalt, 1)} (yem azaltma eşiği)"); }
            // The temperature check is independent of oxygen and always raises an alarm.
            if (s != null && maxS != null && s > maxS)
            { neden = "alarm"; nedenler.Add($"Sıcaklık {Tr.SayiKisa(s, 1)} °C > {Tr.SayiKisa(maxS, 1)} °C"); }
        }
        k["alarm_durumu"] = neden;
        // Distinct drops identical messages produced by several species.
        k["alarm_nedeni"] = nedenler.Count > 0 ? string.Join("; ", nedenler.Distinct()) : null;
        return k;
    }

    /// <summary>Örnek + kalemleri tek işlemde: toplamlar, CV (tek tek), model, kalibre TGC, boylama uyarısı.</summary>
    public static Kayit TartimOnce(Kayit k, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        // Without passed lines, an existing record's stored lines are used, and a new record uses
        // none.
        var kl = kalemler ?? (eski is not null ? app.Kalemler("ornek_tartim", eski.Id) : []);
        long adet = 0;
        double net = 0;
        var tekTek = new List<double>();
        foreach (var x in kl)
        {
            var n = (long)F(x["adet"]);
            // A negative net weight counts as 0. Rows with a count of zero or less are skipped.
            var fark = Math.Max(F(x["brut_g"]) - F(x["dara_g"]), 0.0);
            if (n <= 0) continue;
            adet += n;
            net += fark;
            // Only single-fish rows feed the CV. For example, 200, 240 and 280 g give a mean of
            // 240, a sample variance of 1600 and an SD of 40, so the CV is 40/240×100 ≈ 16.7.
            if (n == 1) tekTek.Add(fark);
        }
        // For example, rows of 10 fish weighing 2500 g and 1 fish weighing 260 g give 2760/11 ≈
        // 250.9 g.
        var ort = adet > 0 ? net / adet : 0;
        k["toplam_adet"] = adet;
        k["toplam_net_g"] = R(net, 1);
        k["ort_g"] = adet > 0 ? R(ort, 1) : null;
        k["cv_yuzde"] = null;
        double? cv = null;
        if (k.Metin("yontem") == "tek_tek" && tekTek.Count >= 2)
        {
            var m = tekTek.Sum() / tekTek.Count;
            var varyans = tekTek.Sum(x => (x - m) * (x - m)) / (tekTek.Count - 1);
            cv = m > 0 ? R(Math.Sqrt(varyans) / m * 100, 1) : null;
            k["cv_yuzde"] = cv;
        }

        var parti = Satir(app, "balik_parti", k["balik_parti_id"]);
        // Without a party, only the totals and CV are set.
        if (parti is null) return k;
        var tur = Tur(app, parti["balik_turu_id"]);
        k["unite_id"] = I(parti["unite_id"]);
        // The minimum sample size is 50 when there is no species or when its value is 0.
        var minAdet = tur is null ? 50 : (long)F(tur["min_ornek_adet"]);
        if (minAdet == 0) minAdet = 50;
        k["ornek_yeterli"] = adet >= minAdet ? 1 : 0;
        var tarih = T(k["tarih"]);
        if (tarih.Length == 0) tarih = Tr.Bugun();

        var model = ModelGram(app, parti, tarih, tur, eski?.Id);
        var capa = model.Capa;
        // On update, Kaydet merges the stored row into k. Clearing these fields keeps stale model
        // values when no earlier anchor applies.
        foreach (var alan in new[] { "onceki_tarih", "onceki_ort_g", "model_tahmini_g", "donem_derece_gun", "sapma_yuzde", "gercek_tgc", "sgr", "kalibre_tgc" })
           k[alan] = null;
        // Dates are stored as yyyy-MM-dd before the before-hooks run, so ordinal comparison is
        // date order. The anchor must be strictly earlier.
        if (capa is not null && ort > 0 && string.CompareOrdinal(capa.Tarih, tarih) < 0)
        {
            k["onceki_tarih"] = capa.Tarih;
            k["onceki_ort_g"] = R(capa.G, 1);
            k["model_tahmini_g"] = R(model.G, 1);
            k["donem_derece_gun"] = R(model.Dg, 1);
            var gun = Tr.GunFarki(capa.Tarih, tarih);
            double? sapma = model.G > 0 ? R((ort - model.G) / model.G * 100, 1) : null;
            // For example, growing from 100 g to 216 g over 600 degree-days gives (6 −
            // 4.64)/600×1000 ≈ 2.26.
            double? gercekTgc = model.Dg > 0 ? R((Math.Pow(ort, 1.0 / 3) - Math.Pow(capa.G, 1.0 / 3)) / model.Dg * 1000, 3) : null;
            k["sapma_yuzde"] = sapma;
            k["gercek_tgc"] = gercekTgc;
            // For example, growing from 100 g to 200 g over 50 days gives ln 2/50×100 ≈ 1.39.
            k["sgr"] = gun > 0 && capa.G > 0 ? R((Math.Log(ort) - Math.Log(capa.G)) / gun * 100, 3) : null;

            // The weight is clamped to [0, 1] and defaults to 0.6.
            var alfa = Math.Min(Math.Max((double)app.SektorAyarOndalik("tgc_alfa", 0.6m), 0), 1);
            var tgcVarsayilan = F(tur?["varsayilan_tgc"]);
            if (tgcVarsayilan == 0) tgcVarsayilan = model.Tgc;
            // Calibration happens only when the real TGC lies within 0.3–2.5 times the species
            // default, or the model TGC when the species has none. For example, with alpha 0.6,
            // real 2.0 and model 2.5, the result is 1.2 + 1.0 = 2.2.
            if (gercekTgc != null && gercekTgc >= 0.3 * tgcVarsayilan && gercekTgc <= 2.5 * tgcVarsayilan)
                k["kalibre_tgc"] = R(alfa * gercekTgc.Value + (1 - alfa) * model.Tgc, 3);
            else if (gercekTgc != null)
                app.Bildir("uyari", $"Gerçek TGC ({Tr.SayiKisa(gercekTgc, 2)}) türün olağan aralığının dışında; tartım hatası olabilir, model kalibre edilmedi.");
            // The warning fires when the weighing is more than 10% above or below the model.
            if (sapma != null && Math.Abs(sapma.Value) > 10)
                app.Bildir("uyari", $"Tartım, model tahmininden %{Tr.SayiKisa(sapma, 1)} sapıyor; örneği ve yem kayıtlarını kontrol edin.");
        }
        // A setting of 0 also means 25. When cv is null, the comparison is false and no warning is
        // given.
        var esik = (double)app.SektorAyarOndalik("boylama_cv_esik", 25m);
        if (esik == 0) esik = 25;
        if (cv > esik)
            app.Bildir("uyari", $"Boy varyasyonu (CV) %{Tr.SayiKisa(cv, 1)}: boylama önerilir.");
        return k;
    }

}
