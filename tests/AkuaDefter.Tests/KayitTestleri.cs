/*
 * Tries the record rules one at a time, each test on a fresh Ortam that it creates and disposes,
 * so no test sees another's data. Records are saved with o.K, which returns the id and takes line
 * items through kalemler and an id for edits; they are read back with o.Bul. Rejected saves are
 * run through Ortam.Red, and the tests match a fragment of the message it returns. o.Kur sets up a
 * facility, a unit, a stocked batch and a feed, and the ids it returns tie the later records
 * together. Expected numbers are worked out by hand from the inputs.
 */
using CY.Veri;

namespace AkuaDefter.Tests;

/// <summary>The record jobs, each through app.Kaydet / app.Sil / app.Bul as the program joins them.</summary>
public class KayitTestleri
{
    /// <summary>
    /// A date n days from today as yyyy-MM-dd; negative n goes back. F hands a value to Akd.F and
    /// yields a double for the comparisons.
    /// </summary>
    static string Gun(int n) => Tr.TarihEkle(Tr.Bugun(), n);
    static double F(object? d) => Akd.F(d);

    [Fact]
    public void TesisKoduAylikSicaklikVeSanalAlanlar()
    {
        using var o = new Ortam();
        // çağlayan folds to CAGLAYAN and, cut to five letters, gives CAGLA; three monthly
        // temperatures instead of twelve are dropped with a warning, not refused.
        var t = o.K("tesis", new Kayit { ["kod"] = "çağlayan-1", ["ad"] = "Çağlayan", ["aylik_sicaklik"] = "8;9;10" });
        var k = o.Bul("tesis", t);
        Assert.Equal("CAGLA", k.Metin("kod"));
        Assert.Null(k["aylik_sicaklik"]);
        Assert.Contains(o.App.Bildirimler, b => b.Tur == "uyari" && b.Mesaj.Contains("12 değer"));
        // A code that cleans to one letter keeps the stored code on edit; a new record gets T + 3 hex.
        o.K("tesis", new Kayit { ["kod"] = "ş" }, t);
        Assert.Equal("CAGLA", o.Bul("tesis", t).Metin("kod"));
        Assert.Matches("^T[0-9A-F]{3}$", o.Bul("tesis", o.K("tesis", new Kayit { ["kod"] = "ı1", ["ad"] = "B" })).Metin("kod"));

        var kur = o.Kur("SNL");
        // A capacity of 5 t a year and a carry-over of 2,500 kg for this year: yearly production
        // 2,500 kg, usage 2,500 / 5,000 = 50 %.
        o.K("tesis", new Kayit { ["kapasite_ton_yil"] = 5, ["devir_yili"] = Saat.Simdi.Year, ["devir_uretim_kg"] = 2500 }, kur.Tesis);
        k = o.Bul("tesis", kur.Tesis);
        Assert.Equal(2500, F(k["yillik_uretim_kg"]));
        Assert.Equal(50, F(k["kapasite_kullanim"]));
        // The live biomass of the facility equals that of its one batch.
        Assert.Equal(F(o.Bul("balik_parti", kur.Parti)["biyokutle_kg"]), F(k["canli_biyokutle"]));
        Assert.True(F(k["canli_biyokutle"]) > 100);
    }

    [Fact]
    public void UniteHacmiYogunlukVeHacimDegisinceParti()
    {
        using var o = new Ortam();
        var k = o.Kur("UNT");
        // Builds a circular tank 2 m deep with en_m 6, overlaid with whatever v adds, and reads it
        // back.
        Kayit Unite(Kayit v) => o.Bul("unite", o.K("unite", new Kayit { ["kod"] = "D", ["tesis_id"] = k.Tesis, ["unite_tipi"] = "dairesel_tank", ["su_derinligi_m"] = 2, ["en_m"] = 6 }.Birlestir(v)));
        // With a circumference of 31.4 m the radius is 31.4 / 2π ≈ 5 m, the area ≈ 78.5 m² and the
        // volume ≈ 156.9 m³, so the circumference wins over en_m.
        Assert.Equal(156.9, F(Unite(new Kayit { ["cevre_m"] = 31.4 })["hacim_m3"]));
        // Without it, en_m serves as the diameter: radius 3, π × 9 × 2 ≈ 56.55, kept as 56.5.
        Assert.Equal(56.5, F(Unite(new Kayit())["hacim_m3"]));

        var u = o.Bul("unite", k.Unite);
        var bkt = F(o.Bul("balik_parti", k.Parti)["biyokutle_kg"]);
        Assert.Equal(200, F(u["hacim_m3"]));
        Assert.Equal(bkt, F(u["biyokutle"]));
        // Unit density is the batch's biomass over the 200 m³, at one decimal.
        Assert.Equal(Akd.R(bkt / 200, 1), F(u["yogunluk"]));
        // Deeper water doubles the volume to 400 m³, and the batch's own density, kept at two
        // decimals, must follow without the batch being saved.
        o.K("unite", new Kayit { ["su_derinligi_m"] = 2.5 }, k.Unite);
        Assert.Equal(Akd.R(bkt / 400, 2), F(o.Bul("balik_parti", k.Parti)["yogunluk_kg_m3"]));
    }

    [Fact]
    public void LotBaskaMalzemeyeTasinincaIkiStokYenilenir()
    {
        using var o = new Ortam();
        var k = o.Kur("LOT");
        // kalemler: [] saves the material with an empty item list.
        var yem2 = o.K("malzeme", new Kayit { ["ad"] = "Yem 2", ["malzeme_turu"] = "yem", ["birim"] = "kg" }, kalemler: []);
        var lot = o.K("malzeme_lot", new Kayit { ["malzeme_id"] = k.Yem, ["lot_no"] = "L1", ["miktar"] = 500, ["birim_fiyat"] = 40 });
        Assert.Equal(500, F(o.Bul("malzeme", k.Yem)["mevcut_stok"]));
        // Only malzeme_id changes, yet the old material falls to 0 and the new one rises to 500,
        // so both sides are recomputed.
        o.K("malzeme_lot", new Kayit { ["malzeme_id"] = yem2 }, lot);
        Assert.Equal(0, F(o.Bul("malzeme", k.Yem)["mevcut_stok"]));
        Assert.Equal(500, F(o.Bul("malzeme", yem2)["mevcut_stok"]));
    }

    [Fact]
    public void PartiSilinceUniteBosalirKapaliPartiyiYalnizYoneticiDegistirir()
    {
        using var o = new Ortam();
        var k = o.Kur("PRT");
        // Deleting the unit's only batch clears its active batch and puts it to rest.
        o.App.Sil("balik_parti", k.Parti);
        var u = o.Bul("unite", k.Unite);
        Assert.True(Cevir.Bos(u["aktif_parti_id"]));
        Assert.Equal("dinlenmede", u.Metin("durum"));

        // Destroyed today, as the batch analysis page saves it: the unit rests from today, not from stocking.
        var k3 = o.Kur("PRI", -46);
        // The batch is set up well in the past (Kur given -46); a 14-day rest counted from today's
        // closing leaves all 14 days to go.
        o.K("unite", new Kayit { ["dinlenme_gun"] = 14 }, k3.Unite);
        o.K("balik_parti", new Kayit { ["durum"] = "imha", ["kapanis_tarihi"] = Tr.Bugun() }, k3.Parti);
        u = o.Bul("unite", k3.Unite);
        Assert.Equal(("dinlenmede", Tr.Bugun()), (u.Metin("durum"), Akd.T(u["bosaltma_tarihi"])));
        Assert.Equal(14, Akd.DinlenmeKalan(u));

        var k2 = o.Kur("PRK");
        o.K("balik_parti", new Kayit { ["durum"] = "kapandi", ["kapanis_tarihi"] = Tr.Bugun() }, k2.Parti);
        // A user with the uretim role is refused when editing a closed batch.
        o.App.Kimlik.OturumAc(o.App.KullaniciOlustur("Üretim", "uretim@test.local", "x", "uretim"));
        Assert.Contains("Kapanmış parti", Ortam.Red(() => o.K("balik_parti", new Kayit { ["notlar"] = "değişiklik" }, k2.Parti)));
        o.App.Kimlik.OturumKapat();
        // After logout Akd.Yetkili reports false.
        Assert.False(Akd.Yetkili(o.App));
    }

    [Fact]
    public void BosUniteyeTransferYeniPartiAcarSilinceGeriAlinir()
    {
        using var o = new Ortam();
        var k = o.Kur("TRN");
        // A source cost of 5,000; the two transfers below empty the batch at 500 each, so there
        // are 1,000 fish and moving 500 carries 500 / 1,000 × 5,000 = 2,500.
        o.K("balik_parti", new Kayit { ["yavru_maliyet"] = 5000 }, k.Parti);
        // An empty 4 × 40 × 1 m pool at the given facility.
        long Unite(string kod, long tesis) => o.K("unite", new Kayit { ["kod"] = kod, ["tesis_id"] = tesis, ["unite_tipi"] = "beton_havuz", ["en_m"] = 4, ["boy_m"] = 40, ["su_derinligi_m"] = 1 });
        long Transfer(long hedef, long adet, string? belge = null) => o.K("transfer", new Kayit
        {
            ["tarih"] = Tr.Bugun(), ["kaynak_parti_id"] = k.Parti, ["hedef_unite_id"] = hedef, ["adet"] = adet, ["ort_g"] = 100, ["nakil_belge_no"] = belge,
        });

        // A transfer into an empty unit opens a new batch there; hedef_islem records that choice.
        var t1 = o.Bul("transfer", Transfer(Unite("U-2", k.Tesis), 500));
        Assert.Equal("yeni_parti", t1.Metin("hedef_islem"));
        var yeni = o.Bul("balik_parti", t1.Tam("hedef_parti_id"));
        Assert.Equal(k.Parti, yeni.Tam("ust_parti_id"));
        Assert.Equal(2500, F(yeni["devir_maliyet"]));
        Assert.Contains(o.Bul("balik_parti", k.Parti).Metin("parti_no"), yeni.Metin("notlar"));
        Assert.Equal(500, yeni.Tam("mevcut_adet"));

        // Moving the rest empties and closes the source; deleting that transfer undoes both.
        var t2 = Transfer(Unite("U-3", k.Tesis), 500);
        // The new batch of the second transfer is kept so that the delete below can be shown to
        // remove it.
        var yeni2 = o.Bul("transfer", t2).Tam("hedef_parti_id");
        Assert.Equal("transfer_edildi", o.Bul("balik_parti", k.Parti).Metin("durum"));
        // Moving fewer on an edit leaves fish in the source, which opens again in its unit.
        o.K("transfer", new Kayit { ["adet"] = 400 }, t2);
        // Editing to 400 leaves 1,000 − 500 − 400 = 100 fish, so the source is active again and
        // its unit full.
        var acik = o.Bul("balik_parti", k.Parti);
        Assert.Equal(("aktif", 100L, "dolu"), (acik.Metin("durum"), acik.Tam("mevcut_adet"), o.Bul("unite", k.Unite).Metin("durum")));
        // Deleting the edited transfer removes the batch it opened and gives back its 400, leaving
        // 500 in the source.
        o.App.Sil("transfer", t2);
        Assert.Equal(0, o.App.Db.DegerTam("SELECT COUNT(*) FROM `balik_parti` WHERE `id` = ?", yeni2));
        var kaynak = o.Bul("balik_parti", k.Parti);
        Assert.Equal("aktif", kaynak.Metin("durum"));
        Assert.Equal(500, kaynak.Tam("mevcut_adet"));

        var baska = o.K("tesis", new Kayit { ["kod"] = "UZK", ["ad"] = "Uzak" });
        // A unit at another facility needs a transport document number, and Transfer passes none
        // by default.
        Assert.Contains("nakil belge", Ortam.Red(() => Transfer(Unite("U-9", baska), 100)));
    }

    [Fact]
    public void HasatAclikKuraliTamHasatSilinincePartiAcilir()
    {
        using var o = new Ortam();
        // 1,000 fish (the third argument), fed 5 kg yesterday.
        var k = o.Kur("HST", -30, 1000, 300);
        o.K("gunluk_kayit", new Kayit { ["tesis_id"] = k.Tesis, ["tarih"] = Gun(-1) },
            kalemler: [new Kayit { ["unite_id"] = k.Unite, ["yem_malzeme_id"] = k.Yem, ["verilen_kg"] = 5, ["olu_adet"] = 0 }]);
        // A harvest at 08:00 today; Kalem puts all fish in one portion-size, grade A line at 0.3
        // kg each.
        Kayit Hasat(string tur) => new() { ["balik_parti_id"] = k.Parti, ["hasat_turu"] = tur, ["hasat_tarihi"] = Tr.Bugun() + " 08:00:00" };
        List<Kayit> Kalem(long adet) => [new Kayit { ["boy_sinifi"] = "porsiyon", ["kalite"] = "a", ["adet"] = adet, ["kg"] = adet * 0.3 }];

        // Fed yesterday until 17:00, so 15 hours of fasting against the species' 48.
        Assert.Contains("Aç bırakma süresi", Ortam.Red(() => o.K("hasat", Hasat("kismi"), kalemler: Kalem(100))));
        // The same time typed as the lists show it.
        var listedeki = new Kayit { ["hasat_tarihi"] = Tr.TarihBicim(Tr.Bugun()) + " 08:00" };
        // The time must be read as the same moment and fail the same fasting check; Hasat builds a
        // fresh record each call, so Birlestir changing it in place does not carry into the next
        // save.
        Assert.Contains("Aç bırakma süresi", Ortam.Red(() => o.K("hasat", Hasat("kismi").Birlestir(listedeki), kalemler: Kalem(100))));
        // With a reason given for the short fast, the full harvest of all 1,000 fish is saved, and
        // its fasting hours are still kept: 17:00 to 08:00 = 15.
        var h = o.K("hasat", Hasat("tam").Birlestir(new Kayit { ["aclik_gerekcesi"] = "Sipariş" }), kalemler: Kalem(1000));
        Assert.Equal(15, F(o.Bul("hasat", h)["aclik_saat"]));
        // A full harvest closes the batch; deleting it reopens the batch with its 1,000 fish.
        Assert.Equal("hasat_edildi", o.Bul("balik_parti", k.Parti).Metin("durum"));
        o.App.Sil("hasat", h);
        var p = o.Bul("balik_parti", k.Parti);
        Assert.Equal("aktif", p.Metin("durum"));
        Assert.Equal(1000, p.Tam("mevcut_adet"));
    }

    /// <summary>A harvest lot of 500 kg, a market agent (8 % commission, 2 % fee) and one fixed-price sale at 150/kg.</summary>
    static (long Hasat, long Cari) SatisKur(Ortam o)
    {
        // 2,000 fish; the harvest takes 1,600 of them, weighing 500 kg.
        var k = o.Kur("SVK", -30, 2000, 300);
        var h = o.K("hasat", new Kayit { ["balik_parti_id"] = k.Parti, ["hasat_turu"] = "kismi", ["hasat_tarihi"] = Tr.Bugun() + " 07:00:00" },
            kalemler: [new Kayit { ["boy_sinifi"] = "porsiyon", ["kalite"] = "a", ["adet"] = 1600, ["kg"] = 500 }]);
        var cari = o.K("cari", new Kayit { ["unvan"] = "Komisyoncu", ["cari_turu"] = "hal_komisyoncusu", ["komisyon_yuzde"] = 8, ["rusum_yuzde"] = 2 });
        // A fixed sale of 20 kg at 150 with a tag number; the next test's estimate uses its price.
        o.K("sevkiyat", new Kayit { ["cari_id"] = cari, ["satis_turu"] = "hal_komisyoncu", ["kdv_orani"] = 0, ["kunye_no"] = "2600000000000001" },
            kalemler: [new Kayit { ["hasat_id"] = h, ["boy_sinifi"] = "porsiyon", ["kalite"] = "a", ["kg"] = 20, ["birim_fiyat"] = 150 }]);
        return (h, cari);
    }

    [Fact]
    public void HalFiyatiBekleyenSevkiyatKesinlesirKunyeBosOlamazMustahsilStopajli()
    {
        using var o = new Ortam();
        var (h, cari) = SatisKur(o);
        // Same agent and lot, 100 kg with no unit price and the price marked as awaited.
        var s = o.K("sevkiyat", new Kayit { ["cari_id"] = cari, ["satis_turu"] = "hal_komisyoncu", ["fiyat_durum"] = "hal_bekliyor", ["kdv_orani"] = 0 },
            kalemler: [new Kayit { ["hasat_id"] = h, ["boy_sinifi"] = "porsiyon", ["kalite"] = "a", ["kg"] = 100 }]);
        var sk = o.Bul("sevkiyat", s);
        Assert.Null(sk["net_tutar"]);
        Assert.Null(sk["komisyon_tutar"]);
        // 100 kg at the 30-day average of 150: 15,000 less 10 % deductions.
        Assert.Equal(13500, F(sk["tahmini_tutar"]), 2);

        var kalem = o.App.Kalemler("sevkiyat", s).Single();
        // Settles the item at 160 a kg: 100 × 160 = 16,000, less 8 % and 2 % = 14,400, and the
        // estimate is cleared.
        HalMutabakatSayfasi.FiyatKesinlestir(o.App, s, new Dictionary<long, decimal?> { [kalem.Id] = 160 }, null, null, null, null);
        sk = o.Bul("sevkiyat", s);
        Assert.Equal("kesin", sk.Metin("fiyat_durum"));
        Assert.Equal(16000, F(sk["ara_toplam"]));
        Assert.Equal(14400, F(sk["net_tutar"]));
        Assert.Null(sk["tahmini_tutar"]);

        // A blank tag number is refused with an error notice, and the tag state stays pending.
        Assert.False(HalMutabakatSayfasi.KunyeKaydet(o.App, s, "  "));
        Assert.Equal(("hata", "Künye numarasını yazın."), o.App.Bildirimler[^1]);
        Assert.Equal("bekliyor", o.Bul("sevkiyat", s).Metin("kunye_durum"));

        // E-producer invoice: a VAT rate of 1 is given but the VAT comes out 0, and 2 %
        // withholding is taken: 10 kg × 100 = 1,000 less 80 commission, 20 fee and 20 withholding
        // = 880.
        var m = o.Bul("sevkiyat", o.K("sevkiyat", new Kayit { ["cari_id"] = cari, ["satis_turu"] = "hal_komisyoncu", ["fatura_turu"] = "e_mustahsil", ["kdv_orani"] = 1 },
            kalemler: [new Kayit { ["hasat_id"] = h, ["boy_sinifi"] = "porsiyon", ["kalite"] = "a", ["kg"] = 10, ["birim_fiyat"] = 100 }]));
        Assert.Equal(0, F(m["kdv_toplam"]));
        Assert.Equal(20, F(m["stopaj_tutar"]));
        Assert.Equal(1000 - 80 - 20 - 20, F(m["net_tutar"]));
    }

    [Fact]
    public void TahsilatBaskaCarininSevkiyatinaYazilamazCarisizTahsilatOdemeYok()
    {
        using var o = new Ortam();
        var (_, cari) = SatisKur(o);
        var s = o.App.Db.DegerTam("SELECT `id` FROM `sevkiyat` LIMIT 1");
        var baska = o.K("cari", new Kayit { ["unvan"] = "Başka" });
        // A collection against a shipment may not name another account, and a payment with no
        // shipment needs an account chosen.
        Assert.Contains("başka bir cariye", Ortam.Red(() => o.K("finans_hareket", new Kayit { ["hareket_turu"] = "tahsilat", ["sevkiyat_id"] = s, ["cari_id"] = baska, ["tutar"] = 10 })));
        Assert.Contains("cari seçilmelidir", Ortam.Red(() => o.K("finans_hareket", new Kayit { ["hareket_turu"] = "odeme", ["tutar"] = 10 })));
        // With no account given, the collection takes the shipment's account, and 1,000 against
        // the 20 kg × 150 sale leaves it partly paid.
        o.K("finans_hareket", new Kayit { ["hareket_turu"] = "tahsilat", ["sevkiyat_id"] = s, ["tutar"] = 1000 });
        Assert.Equal(cari, o.App.Db.DegerTam("SELECT `cari_id` FROM `finans_hareket` LIMIT 1"));
        Assert.Equal("kismi", o.Bul("sevkiyat", s).Metin("odeme_durum"));
    }

    [Fact]
    public void BelgeIzinDurumuVeYetistiricilikBelgesiKapasitesi()
    {
        using var o = new Ortam();
        var t = o.K("tesis", new Kayit { ["kod"] = "IZN", ["ad"] = "İzin" });
        // End dates around the 60-day edge: none is open-ended, yesterday expired, 60 days ahead
        // approaching, 61 valid; the cast gives the tuples a string? item so null fits.
        foreach (var (bitis, durum) in new[] { ((string?)null, "suresiz"), (Gun(-1), "suresi_doldu"), (Gun(60), "yaklasan"), (Gun(61), "gecerli") })
            Assert.Equal(durum, o.Bul("belge_izin", o.K("belge_izin", new Kayit { ["tesis_id"] = t, ["belge_turu"] = "su_tahsis_izni", ["bitis"] = bitis })).Metin("durum"));
        // A farming licence copies its capacity, number and start date onto the facility.
        o.K("belge_izin", new Kayit { ["tesis_id"] = t, ["belge_turu"] = "yetistiricilik_belgesi", ["belge_no"] = "YB-1", ["kapasite_ton_yil"] = 25, ["baslangic"] = "2026-01-05" });
        var tesis = o.Bul("tesis", t);
        Assert.Equal(25, F(tesis["kapasite_ton_yil"]));
        Assert.Equal("YB-1", tesis.Metin("yetistiricilik_belge_no"));
        Assert.Equal("2026-01-05", tesis.Metin("belge_tarihi"));
    }

    [Fact]
    public void PartiAnaliziYemFcrVeIzlenebilirlik()
    {
        using var o = new Ortam();
        var k = o.Kur("ANZ");
        // A 100 kg feed lot at 40, dated before the feeding, so the feed has a price and a lot to
        // trace.
        o.K("malzeme_lot", new Kayit { ["malzeme_id"] = k.Yem, ["lot_no"] = "L-ANZ", ["tarih"] = Gun(-15), ["miktar"] = 100, ["birim_fiyat"] = 40 });
        // Ten days, −9 through 0, of 1.5 kg each: 15 kg of feed in all, with one death on day −5.
        for (var i = -9; i <= 0; i++)
            o.K("gunluk_kayit", new Kayit { ["tesis_id"] = k.Tesis, ["tarih"] = Gun(i) },
                kalemler: [new Kayit { ["unite_id"] = k.Unite, ["yem_malzeme_id"] = k.Yem, ["verilen_kg"] = 1.5, ["olu_adet"] = i == -5 ? 1 : 0, ["sicaklik"] = 10 }]);
        // Today's weighing: 50 fish at 120 g.
        o.K("ornek_tartim", new Kayit { ["balik_parti_id"] = k.Parti, ["tarih"] = Tr.Bugun() }, kalemler: [new Kayit { ["adet"] = 50, ["brut_g"] = 6000, ["dara_g"] = 0 }]);

        var a = Akd.PartiAnaliz(o.App, o.Bul("balik_parti", k.Parti));
        // 999 fish after the one death; 6,000 g over 50 fish = 120 g.
        Assert.Equal(999, a.N1);
        Assert.Equal(120, a.G1, 3);
        Assert.Equal(15, a.YemKg, 3);
        // Gain = 999 × 0.12 kg − 100 kg = 19.88 kg; eFCR = 15 / 19.88 ≈ 0.755, and bFCR adds the
        // dead fish's weight to the gain.
        var kazanc = 999 * 0.12 - 100;
        Assert.Equal(kazanc, a.Kazanc, 3);
        Assert.Equal(15 / kazanc, a.Efcr!.Value, 3);
        Assert.Equal(15 / (kazanc + a.OluKg), a.Bfcr!.Value, 3);
        // 100 g to 120 g over 10 days gives ln 1.2 / 10 × 100 ≈ 1.82 % a day; survival 999 of
        // 1,000 = 99.9 %; feed cost 15 kg × 40 = 600.
        Assert.Equal(Math.Log(1.2) / 10 * 100, a.Sgr!.Value, 3);
        Assert.Equal(99.9, a.Surv!.Value, 3);
        Assert.Equal(600, a.Maliyet.Yem, 2);

        // One feed is used at the facility, so there is one comparison row, at the lot's price of
        // 40 a kg.
        var fcr = Assert.Single(Akd.YemFcrKarsilastirma(o.App, k.Tesis));
        Assert.Equal(k.Yem, fcr.Malzeme.Id);
        Assert.Equal(15 / kazanc, fcr.Fcr!.Value, 3);
        Assert.Equal(40, fcr.YemKgFiyat!.Value, 3);

        var u2 = o.K("unite", new Kayit { ["kod"] = "U-2", ["tesis_id"] = k.Tesis, ["unite_tipi"] = "beton_havuz", ["en_m"] = 4, ["boy_m"] = 10, ["su_derinligi_m"] = 1 });
        // Moving 300 fish to the empty U-2 opens a child batch; its trace leads back to the source
        // and the feed lot, with no harvests.
        var t = o.K("transfer", new Kayit { ["tarih"] = Tr.Bugun(), ["kaynak_parti_id"] = k.Parti, ["hedef_unite_id"] = u2, ["adet"] = 300 });
        var iz = Akd.PartiIzlenebilirlik(o.App, o.Bul("balik_parti", o.Bul("transfer", t).Tam("hedef_parti_id")));
        Assert.Equal(k.Parti, Assert.Single(iz.Ust).Id);
        Assert.Equal("L-ANZ", Assert.Single(iz.YemLotlari).Metin("lot_no"));
        Assert.Empty(iz.Hasatlar);
    }
}

static class KayitUzantisi
{
    /// <summary>This record with the fields of <paramref name="ek"/> set over it.</summary>
    public static Kayit Birlestir(this Kayit k, Kayit ek)
    {
        // Changes k in place and returns it, so the record passed in is altered too; fields of ek
        // replace those already there.
        foreach (var (alan, deger) in ek) k[alan] = deger;
        return k;
    }
}
