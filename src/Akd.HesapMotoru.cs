/*
 * Rebuilds the derived figures of fish batches and feed or medicine stock from the daily, harvest,
 * transfer, weighing and lot tables, and validates daily records before they are saved.
 * PartiYenile writes the batch summary, including mevcut_adet and tahmini_ort_g, which OnerilenYem
 * later reads for today's recommendation, so the batch should be refreshed first for current
 * figures. StokYenile spreads all recorded outflow over the entry lots in expiry-then-date order
 * and writes kalan_miktar, which FifoLot then uses to pick the next lot. GunlukOnce runs before a
 * daily record is stored and keeps the old record's batch–feed pairs in Hafiza for a later
 * recalculation.
 */
namespace AkuaDefter;

using CY.Veri;

/// <summary>Hesap motoru: parti özeti, biyokütle-yem-FCR zinciri, besleme önerisi, stok/FIFO, günlük kayıt denetimi.
/// Her hesap türetilmiş alandır; parti satırına yazılan özet alanlar (kg, adet, kilit) bu çağrılarla yeniden kurulur.</summary>
public static partial class Akd
{
    // -------- Hesap motoru --------
    /// <summary>Partinin özet alanlarını yeniden kurar: mevcut adet, model ağırlığı, biyokütle, yoğunluk, kümülatif yem/ölü/hasat,
    /// ekonomik FCR, yaşama oranı, tartım takvimi, hasat kilidi ve tahmini hasat tarihi.</summary>
    public static void PartiYenile(Uygulama app, long id, bool denetle = true)
    {
        var d = app.Db;
        // A missing batch row ends the refresh silently, with nothing written.
        var p = Satir(app, "balik_parti", id);
        if (p is null) return;
        var tur = Tur(app, p["balik_turu_id"]);
        // Dead fish are summed over every daily item of the batch, with no date limit.
        long olu = d.DegerTam("SELECT COALESCE(SUM(`olu_adet`), 0) FROM `gunluk_kalem` WHERE `balik_parti_id` = ?", id);
        var yem = d.Satir("SELECT COALESCE(SUM(`verilen_kg`), 0) AS kg, COALESCE(SUM(`yem_maliyet`), 0) AS tl FROM `gunluk_kalem` WHERE `balik_parti_id` = ?", id);
        var hasat = d.Satir("SELECT COALESCE(SUM(`toplam_adet`), 0) AS adet, COALESCE(SUM(`toplam_kg`), 0) AS kg, COALESCE(SUM(`sayim_farki_adet`), 0) AS fark FROM `hasat` WHERE `balik_parti_id` = ?", id);
        var cikis = d.Satir("SELECT COALESCE(SUM(`adet`), 0) AS adet, COALESCE(SUM(`tasima_olumu`), 0) AS olum, COALESCE(SUM(`kg`), 0) AS kg FROM `transfer` WHERE `kaynak_parti_id` = ?", id);
        // Only transfers whose target operation is 'birlestir' add fish to this batch; other
        // incoming transfers are not counted.
        var giris = d.Satir("SELECT COALESCE(SUM(`adet`), 0) AS adet, COALESCE(SUM(`kg`), 0) AS kg FROM `transfer` WHERE `hedef_parti_id` = ? AND `hedef_islem` = 'birlestir'", id);
        long stoklama = Cevir.Tam(p["stoklama_adet"]);
        // Example: 10000 stocked + 500 merged − 1000 transferred out − 20 transport deaths − 300
        // dead − 2000 harvested − 50 count difference = 7130.
        long adet = stoklama + Cevir.Tam(giris["adet"]) - Cevir.Tam(cikis["adet"]) - Cevir.Tam(cikis["olum"]) - olu - Cevir.Tam(hasat["adet"]) - Cevir.Tam(hasat["fark"]);
        if (adet < 0 && denetle)
            throw new Hata((p.MetinVeyaNull("parti_no") ?? "Parti") + " partisinde mevcut adet eksiye düşüyor (" + Tr.SayiBicim(adet, 0) + "). Ölü ve hasat adetlerini kontrol edin; sayım farkı varsa tam hasatta \"sayım farkı\" kaydı girin.");
        // With denetle false, a negative count is stored as 0 instead of throwing.
        adet = Math.Max(adet, 0);
        bool kapali = KapaliDurumlar.Contains(p.Metin("durum"));
        string bugun = Tr.Bugun();
        // Kapalı partide model ağırlığı kapanış tarihine göre hesaplanır.
        string tarih = kapali && !Cevir.Bos(p["kapanis_tarihi"]) ? T(p["kapanis_tarihi"]) : bugun;
        var model = ModelGram(app, p, tarih, tur);
        // A model weight of zero or less falls back to the stocking average weight.
        double ortG = model.G > 0 ? model.G : F(p["stoklama_ort_g"]);
        // Biomass in kg is count × grams / 1000; for example 7130 fish at 250 g gives 1782.5 kg.
        double bkt = R(adet * ortG / 1000.0, 1);
        double hacim = F(Satir(app, "unite", p["unite_id"])?["hacim_m3"]);
        double ilkBkt = stoklama * F(p["stoklama_ort_g"]) / 1000.0;
        // Gain counts harvested and transferred-out kg as produced weight and removes merged-in
        // kg. Example: 1782.5 − 50 (10000 × 5 g) + 400 − 20 + 150 = 2262.5 kg, so 2700 kg of feed
        // gives an FCR of 1.19.
        double artis = bkt - ilkBkt + Cevir.Double(hasat["kg"]) + Cevir.Double(cikis["kg"]) - Cevir.Double(giris["kg"]);
        double yemKg = Cevir.Double(yem["kg"]);
        // The survival base is the stocked count plus merged-in fish.
        long baslangic = stoklama + Cevir.Tam(giris["adet"]);
        // Only weighings flagged biyokutle_guncelle count, and the latest one wins, with the
        // higher id breaking a date tie.
        var tartim = d.Satir("SELECT `tarih`, `ort_g` FROM `ornek_tartim` WHERE `balik_parti_id` = ? AND `biyokutle_guncelle` = 1 ORDER BY `tarih` DESC, `id` DESC LIMIT 1", id);
        int aralik = tur is null ? 21 : (int)F(tur["tartim_araligi_gun"]);
        // A missing species gives 21 days, and a zero interval from the species also falls back to
        // 21 days.
        if (aralik == 0) { aralik = 21; }
        // Closed batches get an empty lock, so their hasat_kilidi and arinma_bitis come from a
        // default KilitDurumu.
        var kilit = kapali ? new KilitDurumu() : PartiKilit(app, p);
        TedaviArinmaYenile(app, p);
        double hedef = F(p["hedef_hasat_g"]);
        // The target harvest weight from the batch wins, and the species value is used only when
        // the batch value is zero.
        if (hedef == 0) { hedef = F(tur?["hedef_hasat_g"]); }
        string sonTartim = tartim?.MetinVeyaNull("tarih");
        // The next weighing counts from the last flagged weighing, else from the stocking date,
        // else from today.
        string stoklamaTarihi = Cevir.Bos(p["stoklama_tarihi"]) ? bugun : p.Metin("stoklama_tarihi");
        // Survival is (current + harvested + transferred out) / base × 100, so deaths and
        // transport deaths are the loss. Example: (7130 + 2000 + 1000) / 10500 = 96.5%. FCR is
        // null unless both gain and feed are positive, and density is null without a positive unit
        // volume.
        d.Guncelle("balik_parti", new Kayit
        {
            ["mevcut_adet"] = adet,
            ["tahmini_ort_g"] = R(ortG, 1),
            ["model_tgc"] = R(model.Tgc, 3),
            ["biyokutle_kg"] = bkt,
            ["yogunluk_kg_m3"] = hacim > 0 ? R(bkt / hacim, 2) : null,
            ["kum_yem_kg"] = R(yemKg, 1),
            ["kum_yem_maliyet"] = R(Cevir.Double(yem["tl"]), 2),
            ["kum_olu_adet"] = olu,
            ["kum_hasat_kg"] = R(Cevir.Double(hasat["kg"]), 1),
            ["kum_hasat_adet"] = Cevir.Tam(hasat["adet"]),
            ["ekonomik_fcr"] = artis > 0 && yemKg > 0 ? R(yemKg / artis, 2) : null,
            ["surv_yuzde"] = baslangic > 0 ? R((double)(adet + Cevir.Tam(hasat["adet"]) + Cevir.Tam(cikis["adet"])) / baslangic * 100, 1) : null,
            ["son_tartim_tarihi"] = sonTartim,
            ["son_tartim_ort_g"] = tartim?["ort_g"],
            ["sonraki_tartim"] = kapali ? null : Tr.TarihEkle(sonTartim ?? stoklamaTarihi, aralik, "day"),
            ["hasat_kilidi"] = kilit.Tur,
            ["arinma_bitis"] = kilit.Bitis,
            ["tahmini_hasat_tarihi"] = !kapali && hedef > 0 ? HasatTarihiTahmin(app, p, tur, ortG, model.Tgc, hedef) : null
        }, id);
    }

    /// <summary>Partinin verilen tarihteki mevcut adedi: stoklama + birleştirme girişleri
    /// − transfer çıkışları (taşıma ölümü dahil) − tüm ölüler (gunluk_kalem) − hasat çıkışı (sayım farkı dahil).</summary>
    public static long PartiAdetTarihte(Uygulama app, Kayit p, string tarih)
    {
        var d = app.Db;
        long pid = Id(p["id"]);
        // Dates are compared as ordinal strings, so they must share one sortable format; a batch
        // stocked after the given date has 0 fish.
        if (string.CompareOrdinal(T(p["stoklama_tarihi"]), tarih) > 0) return 0;
        // Deaths are dated by the parent daily record and are included up to and including the
        // given day.
        long olum = d.DegerTam("SELECT COALESCE(SUM(k.`olu_adet`), 0) FROM `gunluk_kalem` k JOIN `gunluk_kayit` g ON g.`id` = k.`gunluk_kayit_id` WHERE k.`balik_parti_id` = ? AND g.`tarih` <= ?", pid, tarih);
        // " 23:59:59" is appended so harvests stamped with a time on the given day still count.
        long hasat = d.DegerTam("SELECT COALESCE(SUM(COALESCE(`toplam_adet`, 0) + COALESCE(`sayim_farki_adet`, 0)), 0) FROM `hasat` WHERE `balik_parti_id` = ? AND `hasat_tarihi` <= ?", pid, tarih + " 23:59:59");
        long cikis = d.DegerTam("SELECT COALESCE(SUM(COALESCE(`adet`, 0) + COALESCE(`tasima_olumu`, 0)), 0) FROM `transfer` WHERE `kaynak_parti_id` = ? AND `tarih` <= ?", pid, tarih);
        long giris = d.DegerTam("SELECT COALESCE(SUM(`adet`), 0) FROM `transfer` WHERE `hedef_parti_id` = ? AND `hedef_islem` = 'birlestir' AND `tarih` <= ?", pid, tarih);
        // Unlike PartiYenile, this never throws on a negative count; it only clamps to 0.
        return Math.Max(Cevir.Tam(p["stoklama_adet"]) + giris - cikis - olum - hasat, 0);
    }

    /// <summary>Besleme satırı: yemin tablosunda ağırlık ve sıcaklığa uyan satır; uyan yoksa en yakın satır, tablo dışında işaretiyle.</summary>
    public static (Kayit satir, bool disinda) BeslemeSatiri(Uygulama app, long yemId, double g, double t)
    {
        var satirlar = app.Db.Satirlar("SELECT * FROM `besleme_satir` WHERE `malzeme_id` = ?", yemId);
        // No table at all returns (null, false), which the caller reports differently from an
        // out-of-range match.
        if (satirlar.Count == 0) return (null, false);
        Kayit enYakin = null;
        double enKucuk = double.PositiveInfinity;
        foreach (var s in satirlar)
        {
            // Missing bounds are open. Lower bounds are inclusive and upper bounds exclusive, so
            // touching rows never both match.
            double gMin = N(s["agirlik_min_g"]) ?? 0, gMax = N(s["agirlik_max_g"]) ?? double.PositiveInfinity;
            double tMin = N(s["sicaklik_min"]) ?? double.NegativeInfinity, tMax = N(s["sicaklik_max"]) ?? double.PositiveInfinity;
            // The first matching row in query order is returned at once.
            if (g >= gMin && g < gMax && t >= tMin && t < tMax) return (s, false);
            // The weight gap is relative to the crossed bound, while the temperature gap is in
            // degrees. For example, g = 40 against gMin = 50 gives 0.2, weighted ×10 to 2, which
            // equals a 2 °C gap; on a tie the earlier row is kept.
            double uzakG = g < gMin ? (gMin - g) / Math.Max(gMin, 1) : g >= gMax ? (g - gMax) / Math.Max(gMax, 1) : 0;
            double uzakT = t < tMin ? tMin - t : t >= tMax ? t - tMax : 0;
            double uzaklik = uzakG * 10 + uzakT;
            if (uzaklik < enKucuk) { enKucuk = uzaklik; enYakin = s; }
        }
        return (enYakin, true);
    }

    /// <summary>Planlı hasattan önceki aç bırakma dönemi: türün en az açlık süresi (yoksa 48 saat) güne yuvarlanır;
    /// sınır gün ve hasat günü dahildir. Yalnız aktif partiler için.</summary>
    public static bool AclikDonemi(Kayit p, Kayit tur, string tarih)
    {
        string hasat = T(p["planli_hasat_tarihi"]);
        // There is no fasting without a planned harvest date; a missing status counts as active.
        if (hasat.Length == 0 || (p.MetinVeyaNull("durum") ?? "aktif") != "aktif") return false;
        double saat = N(tur?["min_aclik_saat"]) ?? 48;
        if (saat == 0) { saat = 48; }
        // Hours round up to whole days: 48 h gives 2 days, and 30 h also gives 2.
        int gun = (int)Math.Ceiling(saat / 24.0);
        // With 2 days and a planned harvest on day D, the days D−2 through D return true.
        return string.CompareOrdinal(tarih, Tr.TarihEkle(hasat, -gun, "day")) >= 0 && string.CompareOrdinal(tarih, hasat) <= 0;
    }

    /// <summary>Verilen tarihte süren en son başlamış tedavi kaydı; yoksa null.</summary>
    public static Kayit TedaviSuruyor(Uygulama app, long partiId, string tarih)
    {
        // An unsaved batch (id ≤ 0) has no treatment. A null end date means the treatment is still
        // open, and the latest start wins.
        return partiId <= 0 ? null : app.Db.Satir("SELECT * FROM `tedavi` WHERE `balik_parti_id` = ? AND `baslangic` <= ? AND (`bitis` IS NULL OR `bitis` >= ?) ORDER BY `baslangic` DESC LIMIT 1", partiId, tarih, tarih);
    }

    /// <summary>Partiye önerilen günlük yem: biyokütle × besleme tablosu oranı × çarpan. Eksik sıcaklık/oksijen son ölçümden,
    /// sıcaklık hâlâ yoksa aylık varsayılandan alınır; açlık, oksijen ve sıcaklık kilitleri yemi sıfırlar.</summary>
    public static YemOnerisi OnerilenYem(Uygulama app, Kayit p, long? yemId, double? t, double? o2, string dunIstah, string tarih)
    {
        var tur = Tur(app, p["balik_turu_id"]);
        var o = new YemOnerisi { T = t, O2 = o2 };
        // Geçmiş tarihte o tarihteki model ağırlığı; aksi halde partinin tahmini ortalaması, o da yoksa stoklama ağırlığı.
        double ortG;
        // Only a past date on a saved batch uses the model weight; today uses the stored
        // tahmini_ort_g written by PartiYenile.
        if (string.CompareOrdinal(tarih, Tr.Bugun()) < 0 && !Cevir.Bos(p["id"]))
            ortG = ModelGram(app, p, tarih, tur).G;
        else
            ortG = F(p["tahmini_ort_g"]);
        if (ortG == 0) { ortG = F(p["stoklama_ort_g"]); }
        // Biomass always uses the stored current count, even for a past date.
        double bkt = Cevir.Tam(p["mevcut_adet"]) * ortG / 1000.0;
        o.OrtG = ortG; o.Biyokutle = bkt;
        if (t is null || o2 is null)
        {
            // The last measurement is fetched only when a value is missing, and it fills only the
            // missing ones.
            var so = SonOlcum(app, Id(p["unite_id"]), Id(p["tesis_id"]), tarih);
            t ??= so.Sicaklik;
            o2 ??= so.Oksijen;
        }
        if (t is null)
        {
            // The monthly facility default is used only when no measurement exists, and TTahmini
            // marks the temperature as estimated.
            t = VarsayilanSicaklik(AylikSicaklik(Satir(app, "tesis", p["tesis_id"])), tarih, false);
            o.TTahmini = true;
        }
        o.T = t; o.O2 = o2;
        string hk = p.MetinVeyaNull("hasat_kilidi") ?? "yok";
        // Lock notes are only informational; they do not change the multiplier.
        if (hk == "arinma") o.Notlar.Add("Arınmada: hasat kilitli");
        else if (hk == "ihbar") o.Notlar.Add("İhbar kilidi");
        var tedavi = TedaviSuruyor(app, Id(p["id"]), tarih);
        if (tedavi is not null) o.Notlar.Add("Tedavi sürüyor (" + tedavi.Metin("tedavi_no") + ")");
        Kayit yem = yemId is > 0 ? Satir(app, "malzeme", yemId) : null;
        // Without feed, the result returns early with Kg unset and only the warning filled.
        if (yem is null) { o.Uyarilar.Add("Yem seçilmedi; öneri hesaplanamadı."); return o; }
        var (s, disinda) = BeslemeSatiri(app, yem.Id, ortG, t.Value);
        if (s is null) { o.Uyarilar.Add(yem.Metin("ad") + " için besleme tablosu tanımlı değil."); return o; }
        if (disinda) o.Uyarilar.Add("Ağırlık / sıcaklık besleme tablosunun dışında; en yakın satır kullanıldı.");
        double oran = F(s["oran_yuzde"]); o.Oran = oran;
        o.Granul = N(s["granul_mm"]);
        // A granule size differing by more than 0.05 mm only adds a warning.
        if (o.Granul is not null && N(yem["granul_mm"]) is double yemGranul && Math.Abs(o.Granul.Value - yemGranul) > 0.05)
            o.Uyarilar.Add("Granül boyu uygun değil; önerilen " + Tr.SayiKisa(o.Granul, 1) + " mm.");
        double carpan = 1;
        double? durdur = N(tur?["o2_durdur_esik"]), azalt = N(tur?["o2_azalt_esik"]), maxT = N(tur?["max_yem_sicaklik"]), minT = N(tur?["min_buyume_sicaklik"]);
        // Açlık kilidi diğer kilitlerden önce: açken su sıcaksa asıl hâli açlık kilidi — 'sıcaklık' sebebi yanlış yön gösterirdi.
        if (AclikDonemi(p, tur, tarih)) { carpan = 0; o.Kilit = "aclik"; o.Notlar.Add("Aç bırakma (planlı hasat " + Tr.TarihBicim(p["planli_hasat_tarihi"]) + ")"); }
        else if (o2 is not null && durdur is not null && o2 < durdur) { carpan = 0; o.Kilit = "oksijen"; o.Notlar.Add("Oksijen " + Tr.SayiKisa(o2, 1) + " mg/L: yemleme durdurulmalı"); }
        else if (maxT is not null && t > maxT) { carpan = 0; o.Kilit = "sicaklik"; o.Notlar.Add("Su " + Tr.SayiKisa(t, 1) + " °C: yemleme durdurulmalı"); }
        else
        {
            // Low oxygen and cold water do not stack, so at most one halving applies. A poor
            // appetite stacks on top, which gives a lowest multiplier of 0.35.
            if (o2 is not null && azalt is not null && o2 < azalt) { carpan *= 0.5; o.Notlar.Add("Düşük oksijen: öneri yarıya indi"); }
            else if (minT is not null && t < minT) { carpan *= 0.5; o.Notlar.Add("Soğuk su: öneri yarıya indi"); }
            if (dunIstah == "yemedi") { carpan *= 0.7; o.Notlar.Add("Dün yemedi: öneri ×0,7"); }
        }
        o.Carpan = carpan;
        // Example: 1782.5 kg × 1.2% × 0.5 = 10.7 kg.
        o.Kg = R(bkt * oran / 100.0 * carpan, 1);
        return o;
    }

    /// <summary>
    /// Notes come first, then warnings, in one line.
    /// </summary>
    public static string OneriNotu(YemOnerisi o) => string.Join(" · ", o.Notlar.Concat(o.Uyarilar));

    /// <summary>Malzemenin lot kalanlarını FIFO ile dağıtır; ambar anlık stoku, son alış fiyatı, 14 günlük tüketimi ve bu stokla kaç gün yeteceği.</summary>
    public static void StokYenile(Uygulama app, long malzemeId)
    {
        var d = app.Db;
        if (Satir(app, "malzeme", malzemeId) is null) return;
        // The total outflow covers all time: feed given in daily items, medicine quantities in
        // treatments, and lot rows with an outflow movement type.
        double cikis = Cevir.Double(d.Deger("SELECT COALESCE(SUM(`verilen_kg`), 0) FROM `gunluk_kalem` WHERE `yem_malzeme_id` = ?", malzemeId))
            + Cevir.Double(d.Deger("SELECT COALESCE(SUM(`ilac_miktari`), 0) FROM `tedavi` WHERE `ilac_id` = ?", malzemeId))
            + Cevir.Double(d.Deger("SELECT COALESCE(SUM(`miktar`), 0) FROM `malzeme_lot` WHERE `malzeme_id` = ? AND `hareket_turu` IN (" + CikisIn + ")", malzemeId));
        string bugun = Tr.Bugun();
        double kalanCikis = cikis;
        double toplam = 0;
        // Lots with an expiry date come first, earliest expiry first, then by date and id; lots
        // without expiry come last.
        foreach (var l in d.Satirlar("SELECT `id`, `miktar`, `skt`, `tarih` FROM `malzeme_lot` WHERE `malzeme_id` = ? AND `hareket_turu` IN (" + GirisIn + ")", malzemeId).OrderBy(l => Cevir.Bos(l["skt"]) ? 1 : 0).ThenBy(l => l.Metin("skt"), StringComparer.Ordinal).ThenBy(l => l.Metin("tarih"), StringComparer.Ordinal).ThenBy(l => l.Id))
        {
            double m = F(l["miktar"]);
            toplam += m;
            // Example: with lots of 100 and 50 and an outflow of 120, the first lot uses 100 and
            // is finished, and the second uses 20 and keeps 30.
            double kullanilan = Math.Min(m, Math.Max(kalanCikis, 0));
            kalanCikis -= kullanilan;
            double kalan = m - kullanilan;
            // Residues up to 0.0005 count as finished. An expired label applies only to lots that
            // still hold stock.
            string durum = kalan <= 0.0005 ? "bitti" : !Cevir.Bos(l["skt"]) && string.CompareOrdinal(T(l["skt"]), bugun) < 0 ? "skt_gecti" : "aktif";
            d.Guncelle("malzeme_lot", new Kayit { ["kullanilan_miktar"] = R(kullanilan, 3), ["kalan_miktar"] = R(kalan, 3), ["lot_durum"] = durum }, l.Id);
        }
        // Outflow lot rows are marked as fully used so they never show a remainder.
        d.Sorgu("UPDATE `malzeme_lot` SET `kullanilan_miktar` = `miktar`, `kalan_miktar` = 0, `lot_durum` = 'cikis' WHERE `malzeme_id` = ? AND `hareket_turu` IN (" + CikisIn + ")", malzemeId);
        // Stock can go negative when outflow exceeds entries; the days-left figure clamps it to 0.
        double stok = toplam - cikis;
        // Son 14 günün ortalama günlük yem tüketimi
        double gunlukTuketim = Cevir.Double(d.Deger("SELECT COALESCE(SUM(k.`verilen_kg`), 0) FROM `gunluk_kalem` k JOIN `gunluk_kayit` g ON g.`id` = k.`gunluk_kayit_id` WHERE k.`yem_malzeme_id` = ? AND g.`tarih` > ?", malzemeId, Tr.TarihEkle(bugun, -14, "day"))) / 14.0;
        object fiyat = d.Deger("SELECT `birim_fiyat` FROM `malzeme_lot` WHERE `malzeme_id` = ? AND `hareket_turu` = 'alis' AND `birim_fiyat` > 0 ORDER BY `tarih` DESC, `id` DESC LIMIT 1", malzemeId);
        // Example: 700 in stock at 35 per day lasts 20 days; with no consumption the field is
        // null.
        var guncel = new Kayit { ["mevcut_stok"] = R(stok, 2), ["gunluk_tuketim"] = R(gunlukTuketim, 2), ["gun_yeter"] = gunlukTuketim > 0 ? (long)Math.Floor(Math.Max(stok, 0) / gunlukTuketim) : null };
        // Without a numeric purchase price, the stored last price is left unchanged.
        if (Cevir.SayisalMi(fiyat)) guncel["son_alis_fiyati"] = Cevir.Double(fiyat);
        d.Guncelle("malzeme", guncel, malzemeId);
    }

    /// <summary>Kalanı olan ve son kullanma tarihi geçmemiş ilk giriş lotunu seçer (önce SKT, sonra tarih — FIFO).</summary>
    public static Kayit FifoLot(Uygulama app, long malzemeId)
    {
        // Uses the same order as StokYenile but skips expired lots, and relies on the kalan_miktar
        // that StokYenile wrote; it returns null when nothing qualifies.
        return app.Db.Satir("SELECT * FROM `malzeme_lot` WHERE `malzeme_id` = ? AND `hareket_turu` IN (" + GirisIn + ") AND `kalan_miktar` > 0 AND (`skt` IS NULL OR `skt` >= ?) ORDER BY CASE WHEN `skt` IS NULL THEN 1 ELSE 0 END, `skt`, `tarih`, `id` LIMIT 1", malzemeId, Tr.Bugun());
    }

    /// <summary>Günlük kaydı doğrular: aynı tesis-tarih en fazla bir kez; gelecek tarih ve saha personelinin geçmiş yetkisi kuralı burada.
    /// Düzenlemede eski kaydın parti–yem çiftleri, sonraki yeniden hesaplama için hafızaya alınır.</summary>
    /// <param name="kalemler">Doğrulanacak kalem satırları; null ise satır denetimi yapılmaz.</param>
    public static Kayit GunlukOnce(Kayit k, Kayit eski, Uygulama app, List<Kayit> kalemler)
    {
        var tesis = Satir(app, "tesis", k["tesis_id"]);
        string tarih = T(k["tarih"]);
        // An empty date is checked as today.
        if (tarih.Length == 0) { tarih = Tr.Bugun(); }
        if (tesis is not null)
        {
            string sorgu = "SELECT `id` FROM `gunluk_kayit` WHERE `tesis_id` = ? AND `tarih` = ?";
            var prm = new List<object> { tesis.Id, tarih };
            // When editing, the record itself is excluded from the duplicate check.
            if (eski is not null) { sorgu += " AND `id` <> ?"; prm.Add(eski.Id); }
            if (Cevir.Bool(app.Db.Deger(sorgu, prm.ToArray()))) throw new Hata(tesis.Metin("ad") + " için " + Tr.TarihBicim(tarih) + " tarihli günlük kayıt zaten var; o kaydı düzenleyin (Günlük saha girişi ekranı bunu kendiliğinden yapar).");
            // The record number is the date without hyphens followed by the facility code.
            k["kayit_no"] = "GK-" + tarih.Replace("-", string.Empty) + "-" + tesis.Metin("kod");
        }
        if (string.CompareOrdinal(tarih, Tr.Bugun()) > 0) throw new Hata("İleri tarihli günlük kayıt girilemez.");
        if (Rol(app) == "saha")
        {
            // Field staff may touch only today and yesterday, and they cannot move an older record
            // to a newer date either.
            string esik = Tr.TarihEkle(Tr.Bugun(), -1, "day");
            if (string.CompareOrdinal(tarih, esik) < 0 || eski is not null && string.CompareOrdinal(T(eski["tarih"]), esik) < 0)
                throw new Hata("Saha personeli yalnızca bugünün ve dünün kayıtlarını girebilir ya da değiştirebilir. Eski kayıt düzeltmesi için üretim sorumlusuna başvurun.");
        }
        // Her satır: ünite bu tesise ait, kayıtta tekrarsız, o tarihte ünitede parti var, yem partinin türüne uygun.
        if (kalemler is not null)
        {
            var goruldu = new HashSet<long>();
            for (int i = 0; i < kalemler.Count; i++)
            {
                var kalem = kalemler[i];
                var unite = Satir(app, "unite", kalem["unite_id"]);
                // Rows with an unknown unit are skipped without error.
                if (unite is null) continue;
                string baglam = (i + 1) + ". satır (" + unite.Metin("kod") + ")";
                if (tesis is not null && Cevir.Tam(unite["tesis_id"]) != tesis.Id) throw new Hata(baglam + ": ünite bu tesise ait değil.");
                if (!goruldu.Add(unite.Id)) throw new Hata(baglam + ": aynı ünite kayıtta iki kez yer alıyor.");
                // Each unit must hold a batch on the record date.
                var pk = UnitePartisi(app, unite.Id, tarih) ?? throw new Hata(baglam + ": " + Tr.TarihBicim(tarih) + " tarihinde ünitede balık partisi yok.");
                var ym = Satir(app, "malzeme", kalem["yem_malzeme_id"]);
                // A feed tied to a species is rejected for a batch of another species; feed with
                // no species is allowed.
                if (ym is not null && !Cevir.Bos(ym["balik_turu_id"]) && Cevir.Tam(ym["balik_turu_id"]) != Cevir.Tam(pk["balik_turu_id"])) throw new Hata(baglam + ": " + ym.Metin("ad") + " bu partinin türü için uygun değil.");
                // A positive feed amount requires a feed type.
                if (F(kalem["verilen_kg"]) > 0 && ym is null) throw new Hata(baglam + ": verilen yem için yem cinsini seçin.");
            }
        }
        // The old pairs are read before the caller replaces the items, keyed by the record id, and
        // only when editing.
        if (eski is not null) Hafiza("gk_eski_" + eski.Id, app.Db.Satirlar("SELECT `balik_parti_id`, `yem_malzeme_id` FROM `gunluk_kalem` WHERE `gunluk_kayit_id` = ?", eski.Id));
        return k;
    }
}
