/*
 * Registers business-rule tests for the aquaculture records: growth modelling, recommended feed,
 * withdrawal locks, FIFO feed lots, harvests, market sales, transfers, water alarms, notifiable
 * disease locks, field-staff limits and capacity use. Each test starts from `Kur`, which saves a
 * facility, species, unit, feed material and one stocked batch through the same save path the
 * application uses. The test then writes further records with `K` and reads the stored fields back
 * with `app.Bul`. Expected figures are worked out in the test and compared with `Yakin`
 * tolerances. Rejections are caught by `HataMetni` and matched on a fragment of the error text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CY.Veri;

namespace AkuaDefter;

// Akuakültür yönetimi — iş kuralı testleri.
//
// Her test kendi kurulumunu kayıt katmanı üzerinden yapar; iddialar kayıt
// sonrası okunan alanlardır.
public static class AkdTestler
{
    /// <summary>
    /// Invariant culture keeps decimal points as "." when numbers are turned into stored text, such
    /// as the monthly temperature list, and in assertion messages.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // Test kurulumu: bir tesis/tür/ünite/yem ve aktif parti.
    sealed record Kurulum(long Tesis, long Tur, long Unite, long Yem, long Parti);

    /// <summary>
    /// Setup options. `Gun` is the stocking-date offset in days from today, so -10 means ten days
    /// ago. `Adet` and `G` are the stocked count and mean grams, and `Tgc` is the batch growth
    /// coefficient. `Aylik` is the temperature repeated for all 12 months, and `Besleme` holds
    /// optional feeding-table rows for the feed material.
    /// </summary>
    sealed record KurAyar(int Gun = 0, long Adet = 1000, double G = 100,
        double Tgc = 2, double Aylik = 10, List<Kayit>? Besleme = null);

    /// <summary>
    /// Saves a record of kind `v` quietly and returns its id. With `id` null a new record is
    /// created. With an id, the given fields are written onto that existing record, which is how
    /// later tests change only a few fields. `kalemler` carries child line items.
    /// </summary>
    static long K(Uygulama app, string v, Kayit veri, long? id = null,
        List<Kayit>? kalemler = null)
        => app.Kaydet(v, veri, id, kalemler, KaydetSecenek.SessizSecenek);

    /// <summary>
    /// Builds the standard fixture in dependency order, because each record needs the ids saved
    /// before it: facility, species, unit (needs facility), feed, then batch (needs unit, species
    /// and feed). `kod` keeps names and codes distinct across tests, and it also appears as the
    /// lot-number prefix checked in the withdrawal test.
    /// </summary>
    static Kurulum Kur(Uygulama app, string kod, KurAyar? o = null)
    {
        // With no options given, the defaults apply: stocked today, 1000 fish at 100 g, TGC 2, 10
        // °C every month.
        o ??= new KurAyar();
        // Read once so that the stocking date below is offset from a single "today".
        var bugun = Tr.Bugun();
        // The monthly temperature is stored as 12 values joined by ";", one per month. With the
        // default that is "10;10;…;10".
        var tesis = K(app, "tesis", new Kayit
        {
            ["kod"] = kod, ["ad"] = "Deneme tesisi " + kod, ["tesis_tipi"] = "ic_su_beton",
            ["aylik_sicaklik"] = string.Join(";", Enumerable.Repeat(o.Aylik.ToString(Inv), 12)),
            ["aktif"] = 1
        });
        // These species thresholds drive later tests. Oxygen below 7 lowers feed and below 5 stops
        // it; 6 is the alarm level. Feeding stops above 21 °C. A 48-hour fast is required before
        // harvest, and "vhs" counts as notifiable.
        var tur = K(app, "balik_turu", new Kayit
        {
            ["ad"] = "Deneme alabalığı " + kod, ["varsayilan_tgc"] = 2m, ["hedef_hasat_g"] = 350,
            ["min_buyume_sicaklik"] = 3, ["max_yem_sicaklik"] = 21,
            ["o2_azalt_esik"] = 7, ["o2_alarm"] = 6, ["o2_durdur_esik"] = 5,
            ["min_aclik_saat"] = 48, ["min_ornek_adet"] = 50, ["tartim_araligi_gun"] = 21,
            ["ihbari_mecburi"] = new[] { "vhs" }, ["aktif"] = 1
        });
        // A concrete pond of 4 × 40 m at 1.2 m depth, which is 192 m³. At 35 kg/m³ the density
        // limit works out to 6,720 kg.
        var unite = K(app, "unite", new Kayit
        {
            ["kod"] = "T-01", ["tesis_id"] = tesis, ["unite_tipi"] = "beton_havuz",
            ["en_m"] = 4, ["boy_m"] = 40, ["su_derinligi_m"] = 1.2m, ["max_yogunluk_kg_m3"] = 35
        });
        // The feeding table travels as the feed material's line items, so recommended-feed lookups
        // depend on what `Besleme` supplies. An empty list is passed when none is given.
        var yem = K(app, "malzeme", new Kayit
        {
            ["ad"] = "Deneme yemi " + kod, ["malzeme_turu"] = "yem", ["birim"] = "kg",
            ["granul_mm"] = 3, ["aktif"] = 1
        }, kalemler: o.Besleme ?? new List<Kayit>());
        // The stocking date is today plus `o.Gun` days. The batch is linked to the unit, species
        // and feed saved above.
        var parti = K(app, "balik_parti", new Kayit
        {
            ["unite_id"] = unite, ["balik_turu_id"] = tur,
            ["stoklama_tarihi"] = Tr.TarihEkle(bugun, o.Gun, "day"),
            ["stoklama_adet"] = o.Adet, ["stoklama_ort_g"] = o.G,
            ["parti_tgc"] = o.Tgc, ["yem_malzeme_id"] = yem
        });
        // Only ids are returned; tests re-read the stored records with `app.Bul` when they need
        // field values.
        return new Kurulum(tesis, tur, unite, yem, parti);
    }

    /// <summary>
    /// Absolute-tolerance comparison after converting the stored value with `Cevir.Double`. With
    /// the default 0.01, 3.005 passes against 3 and 3.02 fails.
    /// </summary>
    static bool Yakin(object? a, double b, double tol = 0.01)
        => Math.Abs(Cevir.Double(a) - b) <= tol;

    /// <summary>
    /// Runs `fn` and returns null on success, or the message of a thrown `Hata`. Other exception
    /// types are not caught and propagate out of the test.
    /// </summary>
    static string? HataMetni(Action fn)
    {
        try { fn(); return null; } catch (Hata h) { return h.Message; }
    }

    /// <summary>
    /// Text form of a stored value, used only to build readable assertion messages.
    /// </summary>
    static string M(object? x) => Cevir.Metin(x);

    /// <summary>
    /// Adds each scenario to `d` through `d.Test`. Each lambda receives an `app` and builds its own
    /// fixture with a distinct code, so the scenarios share no records.
    /// </summary>
    public static void Kaydet(Davranis d)
    {
        // ── TGC büyüme modeli — derece-gün / örnek tartımla kalibrasyon ─────
        d.Test("TGC büyüme modeli: derece-günle gram tahmini ve örnek tartımla kalibrasyon",
            app =>
        {
            // Son 10 gün 10 °C, parti 100 g/balık, TGC 2 ile stoklandı. Model:
            // W(10) = (∛100 + 2·10·10/1000)³ ≈ 113,5 g. Sonra örnek tartım
            // 120 g gösterdi (50 adet / 6.000 g brüt): gerçek TGC ve α=0,6
            // kalibrasyonu hesaplanır; parti 120 g'e ve kalibre TGC'ye çekilir.
            var k = Kur(app, "TGA", new KurAyar(Gun: -10)); // 10 gün önce stoklandı
            // Ten daily logs for days -9 through 0, each with 1.5 kg feed, no deaths and 10 °C.
            // Together they give 10 days × 10 °C = 100 degree-days since stocking at day -10.
            for (int i = -9; i <= 0; i++)
                K(app, "gunluk_kayit", new Kayit
                {
                    ["tesis_id"] = k.Tesis, ["tarih"] = Tr.TarihEkle(Tr.Bugun(), i, "day")
                }, kalemler: new List<Kayit> { new()
                {
                    ["unite_id"] = k.Unite, ["yem_malzeme_id"] = k.Yem,
                    ["verilen_kg"] = 1.5m, ["olu_adet"] = 0, ["sicaklik"] = 10
                } });
            var pt = app.Bul("balik_parti", k.Parti);
            // Cube root of 100 is about 4.6416. Adding 2 × 100 / 1000 = 0.2 gives about 4.8416,
            // and cubing that gives about 113.5 g.
            var beklenen = Math.Pow(Math.Pow(100, 1.0 / 3.0) + 2.0 * 10 * 10 / 1000.0, 3);
            app.Dogrula(Yakin(pt["tahmini_ort_g"], beklenen, 0.2),
                "Model gramı " + Akd.R(beklenen, 1).ToString(Inv) + " olmalı, bulunan: " + M(pt["tahmini_ort_g"]));
            // Biomass is read straight from the `balik_parti` table column rather than through
            // `Bul`. The expected value is 1000 fish × 113.5 g / 1000, about 113.5 kg.
            var biyokutle = app.Db.Deger("SELECT `biyokutle_kg` FROM `balik_parti` WHERE `id` = ?", k.Parti)!;
            app.Dogrula(Yakin(biyokutle, 1000 * beklenen / 1000.0, 0.3),
                "Biyokütle adet × gram olmalı, bulunan: " + M(biyokutle));

            // Sample weighing of 50 fish at 6,000 g gross and 0 tare gives a 120 g mean.
            // `biyokutle_guncelle` = 1 is set so that the batch itself is updated as well as the
            // weighing record.
            var t = K(app, "ornek_tartim", new Kayit
            {
                ["balik_parti_id"] = k.Parti, ["yontem"] = "kova_toplu", ["biyokutle_guncelle"] = 1
            }, kalemler: new List<Kayit> { new() { ["adet"] = 50, ["brut_g"] = 6000, ["dara_g"] = 0 } });
            var tart = app.Bul("ornek_tartim", t);
            // Observed TGC over the same 100 degree-days: (4.9324 − 4.6416) / 100 × 1000 ≈ 2.908.
            var gercekTgc = (Math.Pow(120, 1.0 / 3.0) - Math.Pow(100, 1.0 / 3.0)) / 100 * 1000;
            app.Dogrula(Yakin(tart["ort_g"], 120) && Yakin(tart["model_tahmini_g"], beklenen, 0.2),
                "Tartım ortalaması 120 g, model tahmini " + Akd.R(beklenen, 1).ToString(Inv) + " g olmalı: "
                + M(tart["ort_g"]) + " / " + M(tart["model_tahmini_g"]));
            app.Dogrula(Yakin(tart["gercek_tgc"], gercekTgc, 0.005),
                "Gerçek TGC " + Akd.R(gercekTgc, 3).ToString(Inv) + " olmalı, bulunan: " + M(tart["gercek_tgc"]));
            // The expected calibrated value is 0.6 × observed + 0.8, where 0.8 is 0.4 × the
            // stocked TGC of 2. That gives 0.6 × 2.908 + 0.8 ≈ 2.545.
            app.Dogrula(Yakin(tart["kalibre_tgc"], 0.6 * gercekTgc + 0.8, 0.005),
                "Kalibre TGC α=0,6 ile " + Akd.R(0.6 * gercekTgc + 0.8, 3).ToString(Inv) + " olmalı, bulunan: " + M(tart["kalibre_tgc"]));
            pt = app.Bul("balik_parti", k.Parti);
            // The batch is re-read after the weighing. Its estimated grams must now be the weighed
            // 120, and its model TGC must equal the weighing's calibrated value.
            app.Dogrula(Yakin(pt["tahmini_ort_g"], 120, 0.05) && Yakin(pt["model_tgc"], Cevir.Double(tart["kalibre_tgc"]), 0.001),
                "Tartım sonrası parti 120 g ve kalibre TGC ile devam etmeli: " + M(pt["tahmini_ort_g"])
                + " g, TGC " + M(pt["model_tgc"]));
        });

        // ── Önerilen yem ────────────────────────────────────────────────────
        d.Test("Önerilen yem: besleme tablosu × biyokütle; oksijen, sıcaklık, iştah ve aç bırakma düzeltmeleri",
            app =>
        {
            // 2.000 balık × 100 g = 200 kg biyokütle. Öneri = tablodaki
            // oran × biyokütle.
            var tablo = new List<Kayit> { new()
            {
                // One table row covering 1–1000 g and 0–30 °C at 1.5%, so every case below hits
                // the same rate and differs only in the adjustments.
                ["agirlik_min_g"] = 1, ["agirlik_max_g"] = 1000, ["sicaklik_min"] = 0,
                ["sicaklik_max"] = 30, ["oran_yuzde"] = 1.5m, ["granul_mm"] = 3
            } };
            // 2,000 fish × 100 g = 200 kg of biomass for the base recommendation.
            var k = Kur(app, "TGB", new KurAyar(Adet: 2000, G: 100, Besleme: tablo));
            var pt = app.Bul("balik_parti", k.Parti);
            var bugun = Tr.Bugun();
            // Fixes water temperature at 12 °C, inside the feeding range, and varies only oxygen
            // and yesterday's appetite.
            Akd.YemOnerisi Hesapla(double? o2, string? dunIstah) =>
                Akd.OnerilenYem(app, pt, k.Yem, 12.0, o2, dunIstah, bugun);
            var oneri = Hesapla(9.0, null);
            app.Dogrula(Math.Abs(oneri.Kg - 3.0) <= 0.01,
                "Normal koşulda 200 kg × %1,5 = 3 kg olmalı, bulunan: " + oneri.Kg.ToString(Inv));
            // oksijen — azaltma eşiğinin altı: yarı oran
            oneri = Hesapla(6.5, null);
            // 6.5 mg/L lies between the stop level of 5 and the reduce level of 7, so 3 kg is
            // halved to 1.5.
            app.Dogrula(Math.Abs(oneri.Kg - 1.5) <= 0.01,
                "Oksijen azaltma eşiğinin altında öneri yarıya inmeli, bulunan: " + oneri.Kg.ToString(Inv));
            // oksijen — durdurma eşiğinin altı: sıfır
            oneri = Hesapla(4.5, null);
            // 4.5 mg/L is below the stop level of 5, so zero feed is expected, with the lock
            // reason "oksijen".
            app.Dogrula(oneri.Kg == 0 && oneri.Kilit == "oksijen",
                "Oksijen durdurma eşiğinin altında öneri sıfır olmalı, bulunan: " + oneri.Kg.ToString(Inv));
            // sıcaklık — en üst yemleme sıcaklığının üstü: sıfır
            oneri = Akd.OnerilenYem(app, pt, k.Yem, 23.0, 9.0, null, bugun);
            // 23 °C is above the species' 21 °C feeding limit. Oxygen is held at 9 so that only
            // temperature can cause the "sicaklik" lock.
            app.Dogrula(oneri.Kg == 0 && oneri.Kilit == "sicaklik",
                "Su en yüksek yemleme sıcaklığının üstündeyken öneri sıfır olmalı, bulunan: " + oneri.Kg.ToString(Inv));
            // iştah — dün yemediyse ×0,7
            oneri = Hesapla(9.0, "yemedi");
            // An appetite of "yemedi" yesterday scales 3 kg by 0.7, giving 2.1 kg.
            app.Dogrula(Math.Abs(oneri.Kg - 2.1) <= 0.01,
                "Dün \"yemedi\" ise öneri ×0,7 olmalı, bulunan: " + oneri.Kg.ToString(Inv));
            // aç bırakma — planlı hasattan önceki günlerde: sıfır
            var ptYakin = pt.Kopya();
            ptYakin["planli_hasat_tarihi"] = Tr.TarihEkle(bugun, 1, "day");
            oneri = Akd.OnerilenYem(app, ptYakin, k.Yem, 12.0, 9.0, null, bugun);
            // Zero feed with lock reason "aclik" is expected because of the upcoming harvest.
            app.Dogrula(oneri.Kg == 0 && oneri.Kilit == "aclik",
                "Planlı hasattan önceki aç bırakma günlerinde öneri sıfır olmalı, bulunan: " + oneri.Kg.ToString(Inv));
        });

        // ── Derece-gün arınma sayacı ────────────────────────────────────────
        d.Test("Derece-gün arınma sayacı dolmadan hasat kilitlenir; dolunca açılır", app =>
        {
            // 2,000 fish at 300 g, stocked 20 days ago, so the treatment window of days -6 to -3
            // lies inside the batch's life.
            var k = Kur(app, "TGC", new KurAyar(Gun: -20, Adet: 2000, G: 300));
            // The drug requires 300 degree-days and at least 5 days of withdrawal. The treatment
            // below cannot meet either, so the lock must hold.
            var ilac = K(app, "malzeme", new Kayit
            {
                ["ad"] = "Deneme antibiyotiği", ["malzeme_turu"] = "ilac", ["birim"] = "kg",
                ["antibiyotik"] = 1, ["arinma_derece_gun"] = 300, ["arinma_gun_min"] = 5, ["aktif"] = 1
            }, kalemler: new List<Kayit>());
            var bugun = Tr.Bugun();
            // The treatment ends 3 days ago, so the withdrawal count covers days -3 to 0. No water
            // measurements are saved in this test, and the facility's months are all 10 °C.
            var tk = K(app, "tedavi", new Kayit
            {
                // 3–6 gün önce, 10 °C ölçülen tesis → 30 derece-gün
                ["balik_parti_id"] = k.Parti, ["tani"] = "yersiniosis",
                ["tedavi_turu"] = "yem_ici", ["ilac_id"] = ilac, ["doz"] = 50, ["doz_birimi"] = "mg_kg_balik_gun",
                ["baslangic"] = Tr.TarihEkle(bugun, -6, "day"), ["bitis"] = Tr.TarihEkle(bugun, -3, "day"),
                ["sonuc"] = "iyilesti"
            });
            var pt = app.Bul("balik_parti", k.Parti);
            var tdk = app.Bul("tedavi", tk);
            // The batch must carry the "arinma" lock and an end date for withdrawal.
            app.Dogrula(pt.Metin("hasat_kilidi") == "arinma" && !Cevir.Bos(pt["arinma_bitis"]),
                "Arınma sürerken parti hasada kilitli olmalı, kilit: " + pt.Metin("hasat_kilidi"));
            // 30 collected degree-days is well short of the 300 required, so the status stays
            // "suruyor".
            app.Dogrula(tdk.Metin("arinma_durumu") == "suruyor"
                && Math.Abs(Cevir.Double(tdk["arinma_toplam_dg"]) - 30) < 0.5,
                "3 gün × 10 °C = 30 derece-gün toplanmalı (ölçümsüz günlerde ihtiyatlı varsayılan), bulunan: " + M(tdk["arinma_toplam_dg"]));
            var hasatKalem = new List<Kayit> { new()
            {
                ["boy_sinifi"] = "porsiyon", ["kalite"] = "a", ["adet"] = 100, ["kg"] = 30
            } };
            // A partial harvest of 100 fish must be refused with a message mentioning withdrawal
            // while the lock is active.
            var red = HataMetni(() => K(app, "hasat", new Kayit
            {
                ["balik_parti_id"] = k.Parti, ["hasat_turu"] = "kismi", ["hasat_tarihi"] = bugun + " 08:00"
            }, kalemler: hasatKalem));
            app.Dogrula(red != null && red.Contains("arınma", StringComparison.Ordinal),
                "Arınma dolmadan hasat engellenmeliydi: " + (red ?? "hasat kaydedildi"));
            // Arınma sınırı tedavi kaydında düşürülür (derece-gün · gün)
            K(app, "tedavi", new Kayit { ["arinma_derece_gun"] = 25, ["arinma_gun_min"] = 2 }, tk);
            // Lowering the treatment's limits to 25 degree-days and 2 days is enough to lift the
            // lock. The batch is re-read because the lock is stored on it.
            pt = app.Bul("balik_parti", k.Parti);
            // 30 ≥ 25 degree-days and 3 ≥ 2 days, so the lock value must become "yok".
            app.Dogrula(pt.Metin("hasat_kilidi") == "yok",
                "30 ≥ 25 derece-gün ve 3 ≥ 2 gün dolunca kilit kalkmalı, kilit: " + pt.Metin("hasat_kilidi"));
            // The same harvest items that were refused earlier are now saved.
            var hk = K(app, "hasat", new Kayit
            {
                ["balik_parti_id"] = k.Parti, ["hasat_turu"] = "kismi", ["hasat_tarihi"] = bugun + " 08:00"
            }, kalemler: hasatKalem);
            var hdk = app.Bul("hasat", hk);
            // The lot number begins with the facility code "TGC", then today as yyMMdd, then a
            // dash.
            app.Dogrula(hdk.Metin("lot_no").StartsWith("TGC-" + Saat.Simdi.ToString("yyMMdd", Inv) + "-", StringComparison.Ordinal),
                "Hasat lot numarası tesis kodu-YYAAGG-sıra olmalı: " + hdk.Metin("lot_no"));
            pt = app.Bul("balik_parti", k.Parti);
            // 2,000 − 100 harvested = 1,900 fish left.
            app.Dogrula(pt.Tam("mevcut_adet") == 1900,
                "Kısmi hasatta mevcut adet 1900 olmalı, bulunan: " + M(pt["mevcut_adet"]));
        });

        // ── FIFO yem lotu + maliyet ─────────────────────────────────────────
        d.Test("FIFO: yemleme son kullanma tarihi en yakın lottan düşer, stok ve maliyet güncellenir", app =>
        {
            // The batch was stocked 5 days ago, so today's daily log falls within its life.
            var k = Kur(app, "TGD", new KurAyar(Gun: -5));
            var bugun = Tr.Bugun();
            // Lot A: 500 kg at 40, expiring in 90 days, bought 3 days ago.
            var lotUzak = K(app, "malzeme_lot", new Kayit
            {
                ["tarih"] = Tr.TarihEkle(bugun, -3, "day"), ["hareket_turu"] = "alis", ["malzeme_id"] = k.Yem,
                ["lot_no"] = "A", ["skt"] = Tr.TarihEkle(bugun, 90, "day"), ["miktar"] = 500, ["birim_fiyat"] = 40
            });
            // Lot B: 300 kg at 50, expiring in 30 days, bought later than A but expiring sooner.
            // This ordering separates "earliest expiry" from "earliest purchase".
            var lotYakin = K(app, "malzeme_lot", new Kayit
            {
                ["tarih"] = Tr.TarihEkle(bugun, -2, "day"), ["hareket_turu"] = "alis", ["malzeme_id"] = k.Yem,
                ["lot_no"] = "B", ["skt"] = Tr.TarihEkle(bugun, 30, "day"), ["miktar"] = 300, ["birim_fiyat"] = 50
            });
            // 120 kg yem: SKT'si daha yakın olan B lotundan düşülmeli.
            var gk = K(app, "gunluk_kayit", new Kayit
            {
                ["tesis_id"] = k.Tesis, ["tarih"] = bugun
            }, kalemler: new List<Kayit> { new()
            {
                ["unite_id"] = k.Unite, ["yem_malzeme_id"] = k.Yem,
                ["verilen_kg"] = 120, ["olu_adet"] = 3, ["olum_nedeni"] = "bilinmiyor"
            } });
            // The first line item is taken. The fallback to an empty `Kayit` makes a missing item
            // fail the assertions below instead of throwing.
            var kal = app.Kalemler("gunluk_kayit", gk).FirstOrDefault() ?? new Kayit();
            var lotA = app.Bul("malzeme_lot", lotUzak);
            var lotB = app.Bul("malzeme_lot", lotYakin);
            var malz = app.Bul("malzeme", k.Yem);
            // The chosen lot must be B, the nearer expiry, even though A was bought first.
            app.Dogrula(Cevir.Tam(kal["yem_lot_id"]) == lotYakin,
                "Yem, son kullanma tarihi daha yakın B lotundan verilmeli; seçilen lot: "
                + (kal["yem_lot_id"] == null ? "—" : M(kal["yem_lot_id"])));
            // B: 300 − 120 = 180 kg. A is untouched at 500 kg.
            app.Dogrula(Yakin(lotB["kalan_miktar"], 180) && Yakin(lotA["kalan_miktar"], 500),
                "B lotunda 180, A lotunda 500 kg kalmalı: " + M(lotB["kalan_miktar"]) + " / " + M(lotA["kalan_miktar"]));
            // Total stock 500 + 180 = 680 kg, the two purchases minus the 120 kg fed.
            app.Dogrula(Yakin(malz["mevcut_stok"], 680), "Mevcut stok 680 kg olmalı, bulunan: " + M(malz["mevcut_stok"]));
            // The cost is priced at lot B's 50 per kg: 120 × 50 = 6,000.
            app.Dogrula(Yakin(kal["yem_maliyet"], 6000), "Yem maliyeti 120 kg × 50 ₺ = 6.000 ₺ olmalı, bulunan: "
                + (kal["yem_maliyet"] == null ? "—" : M(kal["yem_maliyet"])));
            var pt = app.Bul("balik_parti", k.Parti);
            // The 3 deaths reduce 1,000 to 997, and the batch's cumulative feed becomes 120 kg.
            app.Dogrula(pt.Tam("mevcut_adet") == 997 && Yakin(pt["kum_yem_kg"], 120),
                "Partide 997 balık ve 120 kg toplam yem olmalı: " + M(pt["mevcut_adet"]) + " / " + M(pt["kum_yem_kg"]));
        });

        // ── Tam hasat + sayım farkı + ünite dinlenme ────────────────────────
        d.Test("Tam hasat: sayım farkı nedensiz kaydedilmez; kaydedilince parti kapanır, ünite dinlenmeye geçer",
            app =>
        {
            // 1,000 fish at 300 g, stocked 30 days ago, for a full harvest.
            var k = Kur(app, "TGE", new KurAyar(Gun: -30, G: 300));
            // 1.000'lik partiden 950 adet hasat: %5 sayım farkı, neden istenir.
            var tek = new List<Kayit> { new()
            {
                ["boy_sinifi"] = "porsiyon", ["kalite"] = "a", ["adet"] = 950, ["kg"] = 300
            } };
            var bugun = Tr.Bugun();
            // A full harvest of 950 out of 1,000 leaves a 50-fish (5%) difference. It must be
            // refused while no reason is given.
            var red = HataMetni(() => K(app, "hasat", new Kayit
            {
                ["balik_parti_id"] = k.Parti, ["hasat_turu"] = "tam",
                ["hasat_tarihi"] = bugun + " 08:00"
            }, kalemler: tek));
            app.Dogrula(red != null && red.Contains("Sayım farkı", StringComparison.Ordinal),
                "%5 sayım farkında neden seçilmeden tam hasat engellenmeliydi: " + (red ?? "kaydedildi"));
            // The same harvest with a difference reason supplied must save.
            var hk = K(app, "hasat", new Kayit
            {
                ["balik_parti_id"] = k.Parti, ["hasat_turu"] = "tam",
                ["hasat_tarihi"] = bugun + " 08:00",
                ["sayim_farki_nedeni"] = "predator"
            }, kalemler: tek);
            var h = app.Bul("hasat", hk);
            var pt = app.Bul("balik_parti", k.Parti);
            var un = app.Bul("unite", k.Unite);
            // The difference is stored as 50 fish and 5%.
            app.Dogrula(h.Tam("sayim_farki_adet") == 50 && Math.Abs(Cevir.Double(h["sayim_farki_yuzde"]) - 5) < 0.01,
                "Sayım farkı 50 adet (%5) olmalı: " + M(h["sayim_farki_adet"]));
            // A full harvest closes the batch: its status becomes "hasat_edildi" and its count 0.
            app.Dogrula(pt.Metin("durum") == "hasat_edildi" && pt.Tam("mevcut_adet") == 0,
                "Parti \"hasat edildi\" ve mevcut adet 0 olmalı: " + pt.Metin("durum") + " / " + M(pt["mevcut_adet"]));
            // The unit is freed and resting: it has no active batch and an emptying date is set.
            app.Dogrula(un.Metin("durum") == "dinlenmede" && Cevir.Bos(un["aktif_parti_id"])
                && !Cevir.Bos(un["bosaltma_tarihi"]),
                "Ünite dinlenmeye geçmeli: " + un.Metin("durum"));
            // Aynı ünitede ikinci bir aktif parti açılamaz
            red = HataMetni(() =>
            {
                // On the now-empty unit, the first new batch may be accepted. The second must then
                // collide with it. The check only requires that one of the two saves is refused
                // with the single-active-batch message.
                K(app, "balik_parti", new Kayit
                {
                    ["unite_id"] = k.Unite, ["balik_turu_id"] = k.Tur,
                    ["stoklama_adet"] = 500, ["stoklama_ort_g"] = 50
                });
                K(app, "balik_parti", new Kayit
                {
                    ["unite_id"] = k.Unite, ["balik_turu_id"] = k.Tur,
                    ["stoklama_adet"] = 500, ["stoklama_ort_g"] = 50
                });
            });
            app.Dogrula(red != null && red.Contains("tek aktif parti", StringComparison.Ordinal),
                "Bir ünitede aynı anda ikinci aktif parti açılamamalı: " + (red ?? "açıldı"));
        });

        // ── Hal satışı + komisyon/rüsum + künye ─────────────────────────────
        d.Test("Hal satışı: komisyon, rüsum, nakliye kesintisi ve net alacak; künyesiz teslim ve lot aşımı engellenir",
            app =>
        {
            // 2,000 fish stocked so that a 1,600-fish, 500 kg partial harvest is possible.
            var k = Kur(app, "TGF", new KurAyar(Gun: -30, Adet: 2000, G: 300));
            var bugun = Tr.Bugun();
            // 500 kg kısmi hasat: 400 kg satılır, 100 kg kalır.
            var h = K(app, "hasat", new Kayit
            {
                ["balik_parti_id"] = k.Parti, ["hasat_turu"] = "kismi", ["hasat_tarihi"] = bugun + " 07:00"
            }, kalemler: new List<Kayit> { new()
            {
                ["boy_sinifi"] = "porsiyon", ["kalite"] = "a", ["adet"] = 1600, ["kg"] = 500
            } });
            // Commission 8% and market levy 2% are stored on the party. Both are applied to the
            // shipment's gross amount.
            var cari = K(app, "cari", new Kayit
            {
                ["unvan"] = "Deneme Hal Komisyoncusu", ["cari_turu"] = "hal_komisyoncusu",
                ["komisyon_yuzde"] = 8, ["rusum_yuzde"] = 2, ["vade_gun"] = 10
            });
            // Komisyon + rüsum + nakliye kesilir; net tutar KDV dahildir.
            Kayit HalSevkiyati() => new Kayit
            {
                ["cari_id"] = cari, ["satis_turu"] = "hal_komisyoncu", ["durum"] = "yolda",
                ["fiyat_durum"] = "kesin", ["kdv_orani"] = 1, ["nakliye_tutar"] = 1000
            };
            // 400 kg × 150 = 60,000 gross, taken from the harvest lot of 500 kg.
            var s = K(app, "sevkiyat", HalSevkiyati(), kalemler: new List<Kayit> { new()
            {
                ["hasat_id"] = h, ["boy_sinifi"] = "porsiyon", ["kalite"] = "a",
                ["kg"] = 400, ["birim_fiyat"] = 150
            } });
            var sk = app.Bul("sevkiyat", s);
            // Commission 60,000 × 8% = 4,800. Levy 60,000 × 2% = 1,200.
            app.Dogrula(Yakin(sk["ara_toplam"], 60000) && Yakin(sk["komisyon_tutar"], 4800)
                && Yakin(sk["rusum_tutar"], 1200),
                "Brüt 60.000, komisyon 4.800, rüsum 1.200 olmalı: " + M(sk["ara_toplam"])
                + " / " + M(sk["komisyon_tutar"]) + " / " + M(sk["rusum_tutar"]));
            // Deductions 4,800 + 1,200 + 1,000 freight = 7,000. Net is 60,000 − 7,000 + 600 (1%
            // VAT on 60,000) = 53,600.
            app.Dogrula(Yakin(sk["kesinti_toplam"], 7000) && Yakin(sk["net_tutar"], 53600),
                "Kesinti 7.000, net (KDV %1 dahil) 53.600 olmalı: " + M(sk["kesinti_toplam"]) + " / " + M(sk["net_tutar"]));
            app.Dogrula(sk.Metin("kunye_durum") == "bekliyor", "Hal satışında künye bekliyor olmalı: " + sk.Metin("kunye_durum"));
            // Lottan 400 kg düştü, 100 kg kaldı
            var hdk = app.Bul("hasat", h);
            // The harvest lot keeps 500 − 400 = 100 kg and stays open.
            app.Dogrula(Yakin(hdk["lot_kalan_kg"], 100) && hdk.Metin("lot_durum") == "acik",
                "Lotta 100 kg kalmalı: " + M(hdk["lot_kalan_kg"]));
            var red = HataMetni(() => K(app, "sevkiyat", new Kayit { ["durum"] = "teslim_edildi" }, s));
            app.Dogrula(red != null && red.Contains("künye", StringComparison.Ordinal),
                "Künye no girilmeden \"Teslim edildi\" yapılamamalı: " + (red ?? "yapıldı"));
            // A second shipment of 200 kg exceeds the remaining 100 kg, so it must be refused with
            // a message mentioning the remainder.
            red = HataMetni(() => K(app, "sevkiyat", HalSevkiyati(),
                kalemler: new List<Kayit> { new() { ["hasat_id"] = h, ["boy_sinifi"] = "porsiyon", ["kalite"] = "a",
                    ["kg"] = 200, ["birim_fiyat"] = 150 } }));
            // The refused shipment must not consume the lot. The later balance of 33,600 assumes
            // only the first shipment exists.
            app.Dogrula(red != null && red.Contains("kalan", StringComparison.Ordinal),
                "Lot bakiyesini aşan sevkiyat engellenmeli: " + (red ?? "kaydedildi"));
            // Künye + tahsilat → ödeme "kismi", cari bakiyesi netleşir
            K(app, "sevkiyat", new Kayit { ["kunye_no"] = "2612345678901234", ["durum"] = "teslim_edildi" }, s);
            // A collection of 20,000 against the shipment leaves 53,600 − 20,000 = 33,600 owed.
            K(app, "finans_hareket", new Kayit
            {
                ["hareket_turu"] = "tahsilat", ["sevkiyat_id"] = s, ["tutar"] = 20000
            });
            sk = app.Bul("sevkiyat", s);
            // A label number was entered with delivery, so the label status becomes "girildi", and
            // a partial payment gives "kismi".
            app.Dogrula(sk.Metin("kunye_durum") == "girildi" && Yakin(sk["kalan_alacak"], 33600)
                && sk.Metin("odeme_durum") == "kismi",
                "Künye girildi, kalan alacak 33.600 ve ödeme \"kısmi\" olmalı: " + sk.Metin("kunye_durum")
                + " / " + M(sk["kalan_alacak"]) + " / " + sk.Metin("odeme_durum"));
            // The party balance is computed separately and must match the shipment's remaining
            // 33,600.
            var bak = Akd.CariBakiye(app, cari);
            app.Dogrula(Math.Abs(bak - 33600) <= 0.01m, "Cari bakiyesi 33.600 olmalı, bulunan: " + bak.ToString(Inv));
        });

        // ── Transfer, birleştirme ───────────────────────────────────────────
        d.Test("Transfer: aynı türden aktif partiye birleştirme ağırlıklı ortalama gram verir, adetler dengelenir",
            app =>
        {
            // Source batch: 1,000 fish at 100 g, stocked 10 days ago with TGC 2.
            var k = Kur(app, "TGG", new KurAyar(Gun: -10, Adet: 1000, G: 100, Tgc: 2.0));
            // A second unit in the same facility, receiving a batch of the same species so that
            // the transfer merges instead of opening a new batch.
            var u2 = K(app, "unite", new Kayit
            {
                ["kod"] = "T-02", ["tesis_id"] = k.Tesis, ["unite_tipi"] = "beton_havuz",
                ["en_m"] = 4, ["boy_m"] = 40, ["su_derinligi_m"] = 1.2m, ["max_yogunluk_kg_m3"] = 35
            });
            // Target batch of 500 fish at 200 g, also stocked 10 days ago.
            var pt2 = K(app, "balik_parti", new Kayit
            {
                ["unite_id"] = u2, ["balik_turu_id"] = k.Tur,
                ["stoklama_tarihi"] = Tr.TarihEkle(Tr.Bugun(), -10, "day"),
                ["stoklama_adet"] = 500, ["stoklama_ort_g"] = 200, ["parti_tgc"] = 2.0
            });
            // Hedef partinin model ağırlığı birleşim ortalamasına girer.
            var hedef = app.Bul("balik_parti", pt2);
            // The source count is read before the transfer so the decrease can be checked.
            var kaynakOnce = app.Bul("balik_parti", k.Parti);
            // Moves 300 fish at 100 g with 10 transport deaths, as a merge into the target unit.
            var t = K(app, "transfer", new Kayit
            {
                ["tarih"] = Tr.Bugun(), ["islem_turu"] = "birlestirme",
                ["kaynak_parti_id"] = k.Parti, ["hedef_unite_id"] = u2, ["adet"] = 300, ["ort_g"] = 100, ["tasima_olumu"] = 10
            });
            var transfer = app.Bul("transfer", t);
            // Weighted mean from the target's model grams read before the transfer: (300 × 100 +
            // 500 × target g) / 800, rounded to 1 decimal.
            var beklenenG = Akd.R((300 * 100.0 + 500 * Cevir.Double(hedef["tahmini_ort_g"])) / 800.0, 1);
            app.Dogrula(transfer.Metin("hedef_islem") == "birlestir" && Cevir.Tam(transfer["hedef_parti_id"]) == pt2,
                "Hedef ünitedeki aynı türden partiye birleştirme yapılmalı: " + transfer.Metin("hedef_islem"));
            app.Dogrula(Yakin(transfer["birlesim_ort_g"], beklenenG, 0.05),
                "Birleşim gramı ağırlıklı ortalama " + beklenenG.ToString(Inv) + " olmalı, bulunan: " + M(transfer["birlesim_ort_g"]));
            var kaynakSonra = app.Bul("balik_parti", k.Parti);
            var hedefSonra = app.Bul("balik_parti", pt2);
            // The source loses 300 moved + 10 dead = 310. The target becomes 500 + 300 = 800.
            app.Dogrula(kaynakSonra.Tam("mevcut_adet") == kaynakOnce.Tam("mevcut_adet") - 310
                && hedefSonra.Tam("mevcut_adet") == 800,
                "Kaynakta 310 (300 + 10 taşıma ölümü) eksilmeli, hedef 800 olmalı: " + M(kaynakSonra["mevcut_adet"])
                + " / " + M(hedefSonra["mevcut_adet"]));
            // 5,000 fish is more than the source holds, so the transfer must be refused with a
            // message saying it exceeds the count.
            var red = HataMetni(() => K(app, "transfer", new Kayit
            {
                ["tarih"] = Tr.Bugun(), ["kaynak_parti_id"] = k.Parti, ["hedef_unite_id"] = u2, ["adet"] = 5000
            }));
            app.Dogrula(red != null && red.Contains("aşıyor", StringComparison.Ordinal),
                "Mevcut adedi aşan transfer engellenmeli: " + (red ?? "kaydedildi"));
        });

        // ── Su ölçümü + alarm ───────────────────────────────────────────────
        d.Test("Su ölçümü: oksijen doygunluğu hesaplanır, tür eşiğinin altında alarm verilir", app =>
        {
            // Default fixture; only the species' oxygen thresholds of 6 and 7 matter here.
            var k = Kur(app, "TGH");
            // 5.5 mg/L at 10 °C at the inlet is below the alarm level of 6.
            var s = K(app, "su_olcum", new Kayit
            {
                ["olcum_zamani"] = Tr.Simdi(), ["unite_id"] = k.Unite, ["olcum_noktasi"] = "giris_suyu",
                ["sicaklik"] = 10, ["oksijen_mg_l"] = 5.5m
            });
            var sk = app.Bul("su_olcum", s);
            // The expected saturation comes from the same `Akd.O2Doygunluk` calculation, compared
            // with a 0.15 tolerance.
            var doyBeklenen = Akd.O2Doygunluk(10, 5.5)!.Value;
            app.Dogrula(sk.Metin("alarm_durumu") == "alarm"
                && sk.Metin("alarm_nedeni").Contains("alarm eşiği", StringComparison.Ordinal),
                "5,5 mg/L < 6 alarm eşiği: alarm olmalı, bulunan: " + sk.Metin("alarm_durumu"));
            // The facility id is not supplied on the measurement. It must be filled in from the
            // unit.
            app.Dogrula(Yakin(sk["oksijen_doygunluk"], doyBeklenen, 0.15)
                && Cevir.Tam(sk["tesis_id"]) == k.Tesis,
                "Doygunluk %" + doyBeklenen.ToString(Inv) + " ve tesis üniteden gelmeli: " + M(sk["oksijen_doygunluk"]));
            // 6.5 mg/L lies between 6 and 7, above the alarm level but below the reduce level, so
            // it is a warning.
            var s2 = K(app, "su_olcum", new Kayit
            {
                ["olcum_zamani"] = Tr.Simdi(), ["unite_id"] = k.Unite, ["sicaklik"] = 10, ["oksijen_mg_l"] = 6.5m
            });
            app.Dogrula(app.Bul("su_olcum", s2).Metin("alarm_durumu") == "uyari",
                "6,5 mg/L (6–7 arası) uyarı olmalı.");
        });

        // ── İhbarı mecburi hastalık transferi kilitleme ─────────────────────
        d.Test("İhbarı mecburi hastalık transferi ve hasadı kilitler; kilidi yalnız yönetici ihbar tarihiyle kaldırır",
            app =>
        {
            // Batch of 1,000 fish at 300 g, stocked 20 days ago.
            var k = Kur(app, "TGI", new KurAyar(Gun: -20, G: 300));
            // A "vhs" diagnosis matches the species' notifiable list set in `Kur`, so the
            // treatment must require a report and lock the batch.
            var td = K(app, "tedavi", new Kayit
            {
                ["balik_parti_id"] = k.Parti, ["tani"] = "vhs",
                ["tedavi_turu"] = "dezenfeksiyon", ["baslangic"] = Tr.TarihEkle(Tr.Bugun(), -2, "day"),
                ["sonuc"] = "devam"
            });
            // Both the treatment and the batch are read back, to check the report flag and the
            // lock on each.
            var tdk = app.Bul("tedavi", td);
            var parti = app.Bul("balik_parti", k.Parti);
            // VHS tür kartında ihbarı mecburi olarak işaretli (`ihbari_mecburi`)
            app.Dogrula(tdk.Tam("ihbar_gerekli") == 1 && parti.Metin("hasat_kilidi") == "ihbar",
                "VHS ihbarı mecburi: parti ihbar kilidinde olmalı, kilit: " + parti.Metin("hasat_kilidi"));
            // A target unit exists only so that a transfer can be attempted.
            var u2 = K(app, "unite", new Kayit
            {
                ["kod"] = "T-03", ["tesis_id"] = k.Tesis, ["unite_tipi"] = "beton_havuz",
                ["en_m"] = 4, ["boy_m"] = 40, ["su_derinligi_m"] = 1.2m
            });
            // A transfer of 100 fish from the locked batch must be refused with the
            // notifiable-disease message.
            var red = HataMetni(() => K(app, "transfer", new Kayit
            {
                ["tarih"] = Tr.Bugun(), ["kaynak_parti_id"] = k.Parti, ["hedef_unite_id"] = u2, ["adet"] = 100
            }));
            app.Dogrula(red != null && red.Contains("İhbarı mecburi", StringComparison.Ordinal),
                "İhbar kilidinde transfer engellenmeli: " + (red ?? "kaydedildi"));
            // Kilit yalnız ihbar tarihiyle kaldırılır.
            red = HataMetni(() => K(app, "tedavi", new Kayit { ["ihbar_kilidi_kaldirildi"] = 1 }, td));
            // Setting the lift flag without a report date must be refused.
            app.Dogrula(red != null && red.Contains("ihbar tarihini", StringComparison.Ordinal),
                "İhbar tarihi girilmeden kilit kaldırılamamalı: " + (red ?? "kaldırıldı"));
            // The lift is accepted when a report date and an institution are given.
            K(app, "tedavi", new Kayit
            {
                ["ihbar_kilidi_kaldirildi"] = 1, ["ihbar_tarihi"] = Tr.Bugun(),
                ["ihbar_kurumu"] = "İlçe Tarım ve Orman Müdürlüğü"
            }, td);
            parti = app.Bul("balik_parti", k.Parti);
            // After the lift, the batch's lock returns to "yok".
            app.Dogrula(parti.Metin("hasat_kilidi") == "yok", "Kilit kaldırılınca parti hasada açılmalı, kilit: "
                + parti.Metin("hasat_kilidi"));
        });

        // ── Saha personelinin günlük kayıt penceresi ────────────────────────
        d.Test("Saha personeli yalnız bugün ve dün için günlük kayıt girer, kayıt silemez", app =>
        {
            // Batch stocked 10 days ago so that a -5 day log would otherwise be within its life.
            var k = Kur(app, "TGJ", new KurAyar(Gun: -10));
            // Uses an existing user with role "saha" if there is one, otherwise creates one.
            var saha = app.Kimlik.TumKullanicilar().FirstOrDefault(x => x.Metin("rol") == "saha")?.Id ?? 0;
            if (saha == 0)
                saha = app.KullaniciOlustur("Deneme Saha", "saha-test@demo.local", "Demo1234", "saha");
            // The current user is kept so that the session can be restored in `finally` even when
            // an assertion throws.
            var onceki = app.Kimlik.Kullanici;
            var satir = new List<Kayit> { new()
            {
                ["unite_id"] = k.Unite, ["yem_malzeme_id"] = k.Yem,
                ["verilen_kg"] = 2, ["olu_adet"] = 0
            } };
            // Everything up to `finally` runs as the field user.
            app.Kimlik.OturumAc(saha);
            try
            {
                // A log dated 5 days ago is outside the today-or-yesterday window, so it must be
                // refused.
                var red = HataMetni(() => K(app, "gunluk_kayit", new Kayit
                {
                    ["tesis_id"] = k.Tesis, ["tarih"] = Tr.TarihEkle(Tr.Bugun(), -5, "day")
                }, kalemler: satir));
                app.Dogrula(red != null && red.Contains("bugünün ve dünün", StringComparison.Ordinal),
                    "Saha personeli 5 gün öncesine kayıt girememeli: " + (red ?? "kaydedildi"));
                // A log for today is accepted. Its id is then used for the delete and approval
                // attempts.
                var gkId = K(app, "gunluk_kayit", new Kayit { ["tesis_id"] = k.Tesis, ["tarih"] = Tr.Bugun() }, kalemler: satir);
                // Deleting must be refused for this role.
                red = HataMetni(() => app.Sil("gunluk_kayit", gkId));
                app.Dogrula(red != null && red.Contains("silemez", StringComparison.Ordinal),
                    "Saha personeli günlük kaydı silememeli: " + (red ?? "silindi"));
                // Onay yalnız üretim sorumlusuna açıktır.
                red = HataMetni(() => K(app, "gunluk_kayit", new Kayit { ["onay_durumu"] = "onaylandi" }, gkId));
                // Setting approval must be refused with a message naming the production manager
                // role.
                app.Dogrula(red != null && red.Contains("üretim sorumlusu", StringComparison.Ordinal),
                    "Saha personeli günlük kaydı onaylayamamalı: " + (red ?? "onaylandı"));
            }
            finally
            {
                // The previous session is restored only if there was one. With no previous user,
                // the field session stays open.
                if (onceki != null) app.Kimlik.OturumAc(onceki);
            }
        });

        // ── Kapasite kullanımı ──────────────────────────────────────────────
        d.Test("Kapasite kullanımı: yıl içi hasat ve devir üretimi belge kapasitesine oranlanır", app =>
        {
            // 2,000 fish at 300 g, stocked 30 days ago, for a 1,000 kg partial harvest.
            var k = Kur(app, "TGK", new KurAyar(Gun: -30, Adet: 2000, G: 300));
            // The carry-over year is the current year, so the 4,000 kg counts toward this year's
            // production.
            var yil = Saat.Simdi.Year.ToString(Inv);
            // Capacity is 10 t/yr = 10,000 kg, with 4,000 kg carried over. These fields are
            // written onto the existing facility.
            K(app, "tesis", new Kayit
            {
                ["kapasite_ton_yil"] = 10, ["devir_yili"] = yil, ["devir_uretim_kg"] = 4000
            }, k.Tesis);
            // This 1,000 kg harvest dated today adds to the year's production.
            K(app, "hasat", new Kayit
            {
                ["balik_parti_id"] = k.Parti, ["hasat_turu"] = "kismi", ["hasat_tarihi"] = Tr.Bugun() + " 08:00"
            }, kalemler: new List<Kayit> { new()
            {
                ["boy_sinifi"] = "porsiyon", ["kalite"] = "a", ["adet"] = 1000, ["kg"] = 1000
            } });
            var tesis = app.Bul("tesis", k.Tesis);
            var kap = Akd.Kapasite(app, tesis);
            // Production is 4,000 + 1,000 = 5,000 kg, which is 50% of 10,000. A missing percentage
            // is treated as 0, which fails the check.
            app.Dogrula(Math.Abs(kap.Uretim - 5000) < 0.01 && Math.Abs((kap.Yuzde ?? 0) - 50) < 0.01,
                "Üretim 4.000 devir + 1.000 hasat = 5.000 kg, kapasite %50 olmalı: " + kap.Uretim.ToString(Inv)
                + " / " + (kap.Yuzde ?? 0).ToString(Inv));
            // The facility record, read after the harvest, must also hold the 50% usage figure.
            app.Dogrula(Yakin(tesis["kapasite_kullanim"], 50, 0.05),
                "Tesis kartındaki kapasite kullanımı %50 olmalı, bulunan: " + M(tesis["kapasite_kullanim"]));
        });
    }
}
