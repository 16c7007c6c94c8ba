/*
 * Computes growth and feed analyses for a batch from daily feed records, harvests and transfers
 * held in the database, and prepares transfer records before they are saved. PartiAnaliz fits a
 * requested date range inside the batch's lifetime and takes start and end weights from
 * GramSerisi. It then sums feed, deaths, harvests and transfers to derive FCR, SGR, survival and
 * feeding-rate figures. YemFcrKarsilastirma walks consecutive anchors from Capalar and shares each
 * period's gain among feed materials. PartiIzlenebilirlik collects related batches, feed lots,
 * treatments and harvests. TransferOnce validates a transfer, fixes its target action on first
 * save, and fills derived weight and density fields.
 */
using System.Collections.Generic;
using System.Linq;
using CY.Veri;

namespace AkuaDefter;

/// <summary>
/// Balık partisi analizleri — dönem analizi (gram serisi, kg bilançosu, EFCR/BFCR/SGR/sürvi, yemleme oranı, yem sapması),
/// yem–FCR karşılaştırması (yem malzemesi kırılımı), parti izlenebilirlik zinciri ve transfer kaydı hazırlığı.
/// </summary>
public static partial class Akd
{
    /// <summary>Bir partinin stoklama–hasat aralığı (kapalı partilerde kapanış tarihine kadar) analizi.</summary>
    public static PartiAnalizi PartiAnaliz(Uygulama app, Kayit p, string? bas = null, string? bit = null)
    {
        var db = app.Db;
        var pid = Id(p["id"]);
        var tur = Tur(app, p["balik_turu_id"]);
        var st = T(p["stoklama_tarihi"]);
        // With no stocking date the range starts today, so an unstocked batch is analysed over one
        // day at most.
        if (st.Length == 0) st = Tr.Bugun();
        // The end is the closing date only when the status is one of KapaliDurumlar and a closing
        // date is set; otherwise it is today.
        var sonT = KapaliDurumlar.Contains(p.Metin("durum")) && !Cevir.Bos(p["kapanis_tarihi"]) ? T(p["kapanis_tarihi"]) : Tr.Bugun();
        // Dates are compared as strings with CompareOrdinal, so all of them must share one
        // zero-padded format for the ordering to hold.
        bas = !string.IsNullOrEmpty(bas) && string.CompareOrdinal(bas, st) > 0 ? bas : st;
        bit = !string.IsNullOrEmpty(bit) && string.CompareOrdinal(bit, sonT) < 0 ? bit : sonT;
        // If the requested end falls before the start, the range collapses to the single start
        // day.
        if (string.CompareOrdinal(bit, bas) < 0) bit = bas;
        var gramSonuc = GramSerisi(app, p, bas, bit, tur, null);
        var seri = gramSonuc.Seri;
        var ilkG = seri.Count > 0 ? seri.First().Value : F(p["stoklama_ort_g"]);
        // The start weight comes from the series on bas, then from the first series value, then
        // from the stocking average.
        var g0 = seri.TryGetValue(bas, out var g0x) ? g0x : ilkG;
        var g1 = seri.TryGetValue(bit, out var g1x) ? g1x : (seri.Count > 0 ? seri.Last().Value : g0);
        long n0;
        // A range beginning at stocking uses the stocking count and weight and overrides the
        // series. Any other start takes the count at the end of the previous day, so events on bas
        // fall inside the period.
        if (bas == st) { n0 = Cevir.Tam(p["stoklama_adet"]); g0 = F(p["stoklama_ort_g"]); }
        else n0 = PartiAdetTarihte(app, p, Tr.TarihEkle(bas, -1, "day"));
        var n1 = PartiAdetTarihte(app, p, bit);
        // Biomass in kg is count × grams / 1000, e.g. 10,000 fish at 50 g gives 500 kg.
        var b0 = n0 * g0 / 1000.0;
        var b1 = n1 * g1 / 1000.0;
        // Suggested kg is summed only on rows where feed was actually given, so the deviation
        // compares fed days with fed days.
        var yem = db.Satir("SELECT COALESCE(SUM(k.`verilen_kg`), 0) AS kg, COALESCE(SUM(k.`yem_maliyet`), 0) AS tl, COALESCE(SUM(CASE WHEN k.`verilen_kg` IS NOT NULL THEN k.`onerilen_kg` ELSE 0 END), 0) AS oner FROM `gunluk_kalem` k JOIN `gunluk_kayit` g ON g.`id` = k.`gunluk_kayit_id` WHERE k.`balik_parti_id` = ? AND g.`tarih` >= ? AND g.`tarih` <= ?", pid, bas, bit)!;
        long olu = 0; double oluKg = 0;
        foreach (var r in db.Satirlar("SELECT g.`tarih` AS t, SUM(k.`olu_adet`) AS n FROM `gunluk_kalem` k JOIN `gunluk_kayit` g ON g.`id` = k.`gunluk_kayit_id` WHERE k.`balik_parti_id` = ? AND g.`tarih` >= ? AND g.`tarih` <= ? GROUP BY g.`tarih`", pid, bas, bit))
        {
            var n = Cevir.Tam(r["n"]);
            olu += n;
            // Each day's deaths are weighed at that day's series weight, or at g1 when the day is
            // missing, e.g. 20 dead at 150 g adds 3 kg.
            oluKg += n * (seri.TryGetValue(T(r["t"]), out var gg) ? gg : g1) / 1000.0;
        }
        // Harvest times are compared against start-of-day and end-of-day bounds so that whole days
        // are covered.
        var hasat = db.Satir("SELECT COALESCE(SUM(`toplam_kg`), 0) AS kg, COALESCE(SUM(`toplam_adet`), 0) AS adet, COALESCE(SUM(`sayim_farki_adet`), 0) AS fark FROM `hasat` WHERE `balik_parti_id` = ? AND `hasat_tarihi` >= ? AND `hasat_tarihi` <= ?", pid, bas + " 00:00:00", bit + " 23:59:59")!;
        var cikis = db.Satir("SELECT COALESCE(SUM(`kg`), 0) AS kg, COALESCE(SUM(`adet`), 0) AS adet, COALESCE(SUM(`tasima_olumu`), 0) AS olum FROM `transfer` WHERE `kaynak_parti_id` = ? AND `tarih` >= ? AND `tarih` <= ?", pid, bas, bit)!;
        // Incoming fish count only for transfers merged into this batch; transfers that start a
        // new batch are excluded.
        var giris = db.Satir("SELECT COALESCE(SUM(`kg`), 0) AS kg, COALESCE(SUM(`adet`), 0) AS adet FROM `transfer` WHERE `hedef_parti_id` = ? AND `hedef_islem` = 'birlestir' AND `tarih` >= ? AND `tarih` <= ?", pid, bas, bit)!;

        var yemKg = Cevir.Double(yem["kg"]); var oner = Cevir.Double(yem["oner"]);
        var hasatKg = Cevir.Double(hasat["kg"]); var cikisKg = Cevir.Double(cikis["kg"]); var girisKg = Cevir.Double(giris["kg"]);
        // Gain is end biomass − start biomass + harvested + transferred out − merged in, e.g. 800
        // − 500 + 100 + 50 − 30 = 420 kg.
        var kazanc = b1 - b0 + hasatKg + cikisKg - girisKg;
        // At least one day is used, so a same-day range never divides by zero.
        var gun = Math.Max(Tr.GunFarki(bas, bit), 1);
        // Survival is measured against the starting count plus fish merged in.
        var surviTabani = n0 + Cevir.Tam(giris["adet"]);
        var bOrt = (b0 + b1) / 2.0;

        // eFCR = feed / gain, and bFCR adds dead biomass to the gain; both are null unless the
        // divisor is positive. SGR for 50 g → 100 g over 30 days is ln 2 / 30 × 100 ≈ 2.31 %/day.
        // Survival adds harvested and transferred-out fish to the end count, but transport deaths
        // are not added back.
        return new PartiAnalizi
        {
            Bas = bas, Bit = bit, Gun = gun, N0 = n0, N1 = n1, G0 = g0, G1 = g1, B0 = b0, B1 = b1,
            YemKg = yemKg, YemTl = Cevir.Double(yem["tl"]), OnerKg = oner,
            Efcr = yemKg > 0 && kazanc > 0 ? yemKg / kazanc : null,
            Bfcr = yemKg > 0 && kazanc + oluKg > 0 ? yemKg / (kazanc + oluKg) : null,
            OluAdet = olu, OluKg = oluKg,
            Sgr = g0 > 0 && g1 > 0 ? (Math.Log(g1) - Math.Log(g0)) / gun * 100 : null,
            Surv = surviTabani > 0 ? (n1 + Cevir.Tam(hasat["adet"]) + Cevir.Tam(cikis["adet"])) / (double)surviTabani * 100 : null,
            YemlemeOrani = bOrt > 0 ? yemKg / (bOrt * gun) * 100 : null,
            Sapma = oner > 0 ? (yemKg - oner) / oner * 100 : null,
            HasatKg = hasatKg, HasatAdet = Cevir.Tam(hasat["adet"]), SayimFarki = Cevir.Tam(hasat["fark"]),
            CikisKg = cikisKg, CikisAdet = Cevir.Tam(cikis["adet"]), TasimaOlumu = Cevir.Tam(cikis["olum"]),
            GirisKg = girisKg, GirisAdet = Cevir.Tam(giris["adet"]), Kazanc = kazanc,
            Tgc = gramSonuc.Tgc, Maliyet = PartiMaliyeti(app, p),
        };
    }

    /// <summary>Yem – FCR karşılaştırması: yem malzemesi bazında gerçekleşen yem / biyokütle kazancı
    /// — çapalar arası her dönemin kazancı, malzemelerin o dönemdeki yem payına göre dağıtılır.</summary>
    public static List<YemFcrSatiri> YemFcrKarsilastirma(Uygulama app, long? tesisId = null, long? partiId = null)
    {
        var db = app.Db;
        // The constant condition lets the optional filters below be appended with AND.
        var sql = "SELECT * FROM `balik_parti` WHERE 1 = 1";
        var prm = new List<object?>();
        // A filter is applied only when the value is positive; null or zero means all facilities
        // or all batches.
        if (tesisId is > 0) { sql += " AND `tesis_id` = ?"; prm.Add(tesisId); }
        if (partiId is > 0) { sql += " AND `id` = ?"; prm.Add(partiId); }
        // Per material id this holds feed kg, cost, the gain allocated to it, and the distinct
        // batches that used it.
        var stat = new Dictionary<long, (double Kg, double Tl, double Yuk, HashSet<long> Parti)>();
        foreach (var p in db.Satirlar(sql, [.. prm]))
        {
            var capalar = Capalar(app, p);
            for (var i = 1; i < capalar.Count; i++)
            {
                var a = capalar[i - 1]; var b = capalar[i];
                // Anchor pairs whose dates do not increase are skipped, so same-day anchors form
                // no period.
                if (string.CompareOrdinal(b.Tarih, a.Tarih) <= 0) continue;
                // Each period is (a, b], so feed on an anchor day belongs to the earlier period.
                // Rows without a material are excluded, so the shares only cover material-tagged
                // feed.
                var malz = db.Satirlar("SELECT k.`yem_malzeme_id` AS m, SUM(k.`verilen_kg`) AS kg, SUM(k.`yem_maliyet`) AS tl FROM `gunluk_kalem` k JOIN `gunluk_kayit` g ON g.`id` = k.`gunluk_kayit_id` WHERE k.`balik_parti_id` = ? AND g.`tarih` > ? AND g.`tarih` <= ? AND k.`yem_malzeme_id` IS NOT NULL GROUP BY k.`yem_malzeme_id`", p.Id, a.Tarih, b.Tarih);
                var yemTop = malz.Sum(m => Cevir.Double(m["kg"]));
                if (yemTop <= 0) continue;
                // A stocking anchor uses the stocking count; any other anchor uses the count at
                // the end of its day, matching the half-open interval.
                var n0d = a.Tur == "stoklama" ? Cevir.Tam(p["stoklama_adet"]) : PartiAdetTarihte(app, p, a.Tarih);
                var n1d = PartiAdetTarihte(app, p, b.Tarih);
                var hasatKg = Cevir.Double(db.Deger("SELECT COALESCE(SUM(`toplam_kg`), 0) FROM `hasat` WHERE `balik_parti_id` = ? AND `hasat_tarihi` > ? AND `hasat_tarihi` <= ?", p.Id, a.Tarih + " 23:59:59", b.Tarih + " 23:59:59"));
                var cikisKg = Cevir.Double(db.Deger("SELECT COALESCE(SUM(`kg`), 0) FROM `transfer` WHERE `kaynak_parti_id` = ? AND `tarih` > ? AND `tarih` <= ?", p.Id, a.Tarih, b.Tarih));
                var girisKg = Cevir.Double(db.Deger("SELECT COALESCE(SUM(`kg`), 0) FROM `transfer` WHERE `hedef_parti_id` = ? AND `hedef_islem` = 'birlestir' AND `tarih` > ? AND `tarih` <= ?", p.Id, a.Tarih, b.Tarih));
                // Gain is computed as in PartiAnaliz, but with the anchor weights in place of the
                // gram series.
                var kazanc = n1d * b.G / 1000.0 - n0d * a.G / 1000.0 + hasatKg + cikisKg - girisKg;
                // Periods without positive gain are dropped together with their feed, so the
                // figures cover growing periods only.
                if (kazanc <= 0) continue;
                foreach (var m in malz)
                {
                    var mid = Cevir.Tam(m["m"]);
                    // With a period gain of 200 kg and 300 of its 400 kg feed from this material,
                    // the share is 0.75 and 150 kg of gain is allocated.
                    var pay = Cevir.Double(m["kg"]) / yemTop;
                    // The tuple is rebuilt and written back for the numeric totals, while the same
                    // HashSet carries the batch ids forward.
                    if (!stat.TryGetValue(mid, out var s)) s = (0, 0, 0, []);
                    s.Parti.Add(p.Id);
                    stat[mid] = (s.Kg + Cevir.Double(m["kg"]), s.Tl + Cevir.Double(m["tl"]), s.Yuk + kazanc * pay, s.Parti);
                }
            }
        }
        // Per material, FCR = kg / allocated gain, unit cost = cost / kg, and cost per kg of fish
        // = cost / gain. Rows without that last figure sort last.
        return stat.Select(kv =>
        {
            var mal = Satir(app, "malzeme", kv.Key)!;
            return new YemFcrSatiri(mal, kv.Value.Kg, kv.Value.Tl, kv.Value.Yuk, kv.Value.Parti.Count,
                kv.Value.Yuk > 0 ? kv.Value.Kg / kv.Value.Yuk : null,
                kv.Value.Kg > 0 ? kv.Value.Tl / kv.Value.Kg : null,
                kv.Value.Yuk > 0 ? kv.Value.Tl / kv.Value.Yuk : null);
        }).OrderBy(s => s.KgBalikYemMaliyeti ?? double.PositiveInfinity).ToList();
    }

    /// <summary>Bir partinin izlenebilirlik zinciri: üst partiler (en çok 15 seviye), birleştirilen ve alt partiler,
    /// partiye ve üst partilerine verilen yem lotları, tedaviler ve hasatlar.</summary>
    public static Izlenebilirlik PartiIzlenebilirlik(Uygulama app, Kayit p)
    {
        var db = app.Db;
        var ust = new List<Kayit>();
        var cur = p;
        // Parent links are followed at most 15 times, so a chain that loops back on itself still
        // ends.
        for (var i = 0; i < 15 && !Cevir.Bos(cur["ust_parti_id"]); i++)
        {
            var u = Satir(app, "balik_parti", cur["ust_parti_id"]);
            // A missing parent row ends the chain.
            if (u is null) break;
            ust.Add(u); cur = u;
        }
        // Source batches come from merge transfers into this batch; sources whose batch row is not
        // found are dropped.
        var birlestirilen = db.Satirlar("SELECT `kaynak_parti_id` AS id FROM `transfer` WHERE `hedef_parti_id` = ? AND `hedef_islem` = 'birlestir'", Id(p["id"]))
            .Select(r => Satir(app, "balik_parti", r["id"])).Where(r => r is not null).Select(r => r!).ToList();
        var alt = db.Satirlar("SELECT * FROM `balik_parti` WHERE `ust_parti_id` = ? ORDER BY `stoklama_tarihi`", Id(p["id"]));
        var ids = new List<object?> { Id(p["id"]) };
        ids.AddRange(ust.Select(z => (object?)z.Id));
        // One "?" is built per id, so the IN lists stay parameterised for the batch and all of its
        // parents.
        var ph = string.Join(",", ids.Select(_ => "?"));
        // Inner joins keep only feed rows with a lot. Lots are grouped by number, expiry and
        // material, and ordered by first use.
        var lotlar = db.Satirlar("SELECT l.`lot_no`, l.`skt`, m.`ad` AS malzeme, MIN(g.`tarih`) AS ilk, MAX(g.`tarih`) AS son, SUM(k.`verilen_kg`) AS kg FROM `gunluk_kalem` k JOIN `gunluk_kayit` g ON g.`id` = k.`gunluk_kayit_id` JOIN `malzeme_lot` l ON l.`id` = k.`yem_lot_id` JOIN `malzeme` m ON m.`id` = l.`malzeme_id` WHERE k.`balik_parti_id` IN (" + ph + ") GROUP BY l.`lot_no`, l.`skt`, m.`ad` ORDER BY MIN(g.`tarih`)", [.. ids]);
        var tedaviler = db.Satirlar("SELECT * FROM `tedavi` WHERE `balik_parti_id` IN (" + ph + ") ORDER BY `baslangic`", [.. ids]);
        // Harvests are listed for this batch only, not its parents.
        var hasatlar = db.Satirlar("SELECT * FROM `hasat` WHERE `balik_parti_id` = ? ORDER BY `hasat_tarihi`", Id(p["id"]));
        return new Izlenebilirlik(ust, birlestirilen, alt, lotlar, tedaviler, hasatlar);
    }
    /// <summary>Tesis bölümlerini hedef seçimi için listeler.</summary>
    public static List<(long Id, string Etiket)> TesisSecenekleri(Uygulama app) =>
        app.Db.Satirlar("SELECT `id`, `kod`, `ad` FROM `tesis` ORDER BY `kod`").Select(t => (t.Id, t.Metin("kod") + " · " + t.Metin("ad"))).ToList();


    /// <summary>Transfer kaydı: hedef işlemini çalışma anındaki duruma göre saptar — hedef ünitede aynı türden aktif parti
    /// varsa birleştirme, yoksa yeni parti. Hedef ünitedeki tahmini yoğunluğu da hesaplar.</summary>
    public static Kayit TransferOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        var kaynak = Satir(app, "balik_parti", k["kaynak_parti_id"]);
        var hedef = Satir(app, "unite", k["hedef_unite_id"]);
        // If the source batch or target unit is not found, the record is returned unchanged
        // without any checks.
        if (kaynak is null || hedef is null) return k;
        // On edit, the target decision and the "before" snapshots are copied from the stored
        // record, so changes in the units since then do not alter them.
        if (eski is not null)
        {
            foreach (var kol in new[] { "kaynak_parti_id", "hedef_unite_id" })
                if (Cevir.Tam(eski[kol]) != Cevir.Tam(k[kol]))
                    throw new Hata("Transferin kaynak partisi ve hedef ünitesi sonradan değiştirilemez; kaydı silip yeniden girin.");
            foreach (var kol in new[] { "hedef_islem", "hedef_parti_id", "hedef_adet_once", "hedef_ort_g_once", "kaynak_adet_once", "kaynak_ort_g_once" })
                k[kol] = eski[kol];
        }
        else
        {
            if (kaynak.Metin("durum") != "aktif")
                throw new Hata((kaynak.MetinVeyaNull("parti_no") ?? "Parti") + " aktif değil; transfer yapılamaz.");
            if (hedef.Id == Cevir.Tam(kaynak["unite_id"]))
                throw new Hata("Hedef ünite, kaynak partinin bulunduğu üniteyle aynı olamaz.");
            // Any other active batch in the target unit turns the transfer into a merge; if there
            // are several, the first row returned is used.
            var hedefParti = app.Db.Satir("SELECT * FROM `balik_parti` WHERE `unite_id` = ? AND `durum` = 'aktif' AND `id` <> ? LIMIT 1", hedef.Id, kaynak.Id);
            if (hedefParti is not null)
            {
                if (Cevir.Tam(hedefParti["balik_turu_id"]) != Cevir.Tam(kaynak["balik_turu_id"]))
                    throw new Hata("Hedef ünitede farklı türden aktif parti var (" + hedefParti.Metin("parti_no") + "); farklı türler birleştirilemez.");
                k["hedef_islem"] = "birlestir";
                k["hedef_parti_id"] = hedefParti.Id;
                // These snapshots of the target's count and weight before the merge feed the
                // merged average and density below.
                k["hedef_adet_once"] = Cevir.Tam(hedefParti["mevcut_adet"]);
                k["hedef_ort_g_once"] = F(hedefParti["tahmini_ort_g"]);
            }
            else
            {
                k["hedef_islem"] = "yeni_parti"; k["hedef_parti_id"] = null; k["hedef_adet_once"] = 0; k["hedef_ort_g_once"] = null;
                // Resting, maintenance or faulty units only raise a warning; remaining rest days
                // are shown when positive.
                if (hedef.Metin("durum") is "dinlenmede" or "bakimda" or "arizali")
                    app.Bildir("uyari", hedef.Metin("kod") + " ünitesi " + (hedef.Metin("durum") == "dinlenmede" ? "dinlenmede" + (DinlenmeKalan(hedef) is > 0 and var kal ? " (" + kal + " gün kaldı)" : "") : "bakımda / arızalı") + "; stoklama gerekçesini nota yazın.");
            }
            k["kaynak_adet_once"] = Cevir.Tam(kaynak["mevcut_adet"]);
            k["kaynak_ort_g_once"] = F(kaynak["tahmini_ort_g"]);
        }
        // A lock of type "ihbar" blocks both new and edited transfers.
        if (PartiKilit(app, kaynak) is var kilit && kilit.Tur == "ihbar") throw new Hata(kilit.Mesaj);
        // A target in another facility forces the inter-facility type, which then requires a
        // transport document number.
        if (Cevir.Tam(hedef["tesis_id"]) != Cevir.Tam(kaynak["tesis_id"])) k["islem_turu"] = "tesisler_arasi";
        if (k.Metin("islem_turu") == "tesisler_arasi" && Metin(k["nakil_belge_no"]).Length == 0)
            throw new Hata("Tesisler arası nakilde veteriner sağlık raporu / nakil belge numarası zorunludur.");
        var adet = (long)F(k["adet"]);
        var olum = (long)F(k["tasima_olumu"]);
        // On edit, the old record's count and deaths are added to the source's current count. For
        // example, 900 + 100 + 5 = 1,005 is available for a new 120 + 3.
        var kullanilabilir = Cevir.Tam(kaynak["mevcut_adet"]) + (eski is not null ? Cevir.Tam(eski["adet"]) + Cevir.Tam(eski["tasima_olumu"]) : 0);
        if (adet + olum > kullanilabilir)
            throw new Hata("Transfer edilen (" + Tr.SayiBicim(adet, 0) + ") + taşıma ölümü (" + Tr.SayiBicim(olum, 0) + ") kaynak partideki mevcut adedi (" + Tr.SayiBicim(kullanilabilir, 0) + ") aşıyor.");
        var ortG = F(k["ort_g"]);
        // A missing or non-positive weight falls back to the source's estimate and is written back
        // rounded.
        if (ortG <= 0) { ortG = F(kaynak["tahmini_ort_g"]); k["ort_g"] = R(ortG, 1); }
        var kgHesap = adet * ortG / 1000.0;
        // Kg is always recomputed from count × weight, e.g. 2,000 × 150 g = 300 kg, replacing any
        // entered value.
        k["kg"] = R(kgHesap, 1);
        double eskiKg = 0;
        if (k.Metin("hedef_islem") == "birlestir")
        {
            var hA = Cevir.Tam(k["hedef_adet_once"]); var hG = F(k["hedef_ort_g_once"]);
            // Weighted average, e.g. 2,000 at 150 g into 8,000 at 200 g: (300,000 + 1,600,000) /
            // 10,000 = 190 g.
            k["birlesim_ort_g"] = adet + hA > 0 ? R((adet * ortG + hA * hG) / (adet + hA), 1) : ortG;
            eskiKg = hA * hG / 1000.0;
        }
        else k["birlesim_ort_g"] = null;
        // hedef yoğunluk = (hedefteki mevcut kg + gelen kg) / hedef ünite hacmi
        var hacim = F(hedef["hacim_m3"]);
        // For example, (1,600 + 300) kg in 100 m³ gives 19 kg/m³; without a positive volume the
        // density is null.
        double? yogunluk = hacim > 0 ? R((eskiKg + kgHesap) / hacim, 1) : null;
        k["hedef_yogunluk"] = yogunluk;
        var max = F(hedef["max_yogunluk_kg_m3"]);
        // Exceeding the maximum density only warns; it does not block the save.
        if (max > 0 && yogunluk is { } y && y > max)
            app.Bildir("uyari", hedef.Metin("kod") + " ünitesinde tahmini yoğunluk " + Tr.SayiKisa(yogunluk, 1) + " kg/m³; azami " + Tr.SayiKisa(max, 1) + " kg/m³ aşılıyor.");
        // This compares the computed kg with the count at the source's snapshot weight, e.g. 2,000
        // at 160 g versus 150 g gives +6.7 %.
        var onBiyo = adet * F(k["kaynak_ort_g_once"]) / 1000.0;
        k["biyokutle_farki_yuzde"] = onBiyo > 0 ? R((kgHesap - onBiyo) / onBiyo * 100, 1) : null;
        // The record's facility is always taken from the source batch.
        k["tesis_id"] = I(kaynak["tesis_id"]);
        return k;
    }
}
