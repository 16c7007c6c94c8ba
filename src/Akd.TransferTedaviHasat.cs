/*
 * Keeps transfer, tedavi and hasat records consistent with the balik_parti and unite rows they
 * affect, around the save and delete of those records. The Once methods check the incoming record
 * k and fill its derived fields, throwing Hata to reject it. The Sonra methods then update the
 * related rows, mostly through PartiYenile and UniteGuncelle. TedaviOnce and HasatOnce put the
 * previous ilac or batch id into Hafiza under an id-based key, and TedaviSonra and HasatSonra read
 * that same key. Each Sonra therefore depends on the matching Once having run first for the same
 * record.
 */
using CY.Veri;

namespace AkuaDefter;

/// <summary>Sektöre özel iş davranışları: transfer, tedavi, hasat, lot, kapasite.</summary>
public static partial class Akd
{
    // =========================================================================
    // Transfer
    // =========================================================================

    private static void TransferSonraYeniParti(Kayit k, Kayit kaynak, Kayit hedefUnite, string tarih, Uygulama app)
    {
        // kaynak_adet_once is held to at least 1 so the cost share below never divides by zero.
        // Example: a source cost of 1000, a moved adet of 200 and kaynak_adet_once of 1000 give
        // 1000*200/1000 = 200 for devir_maliyet, passed to R with 2 and kept at 0 or above.
        double kaynakAdet = Math.Max(Cevir.Tam(k["kaynak_adet_once"]), 1);
        double kaynakMaliyet = PartiMaliyeti(app, kaynak).Toplam;
        var satir = new Kayit
        {
            ["stoklama_tarihi"] = tarih,
            ["stoklama_adet"] = Cevir.Tam(k["adet"]),
            ["stoklama_ort_g"] = F(k["ort_g"]),
            ["devir_maliyet"] = Math.Max(R(kaynakMaliyet * Cevir.Tam(k["adet"]) / kaynakAdet, 2), 0),
        };
        // A transfer that already created its batch, as when the record is edited, only has its
        // stocking fields rewritten on that row. The lineage fields further down are written only
        // when the row is first created.
        var hedef = Satir(app, "balik_parti", k["hedef_parti_id"]);
        if (hedef != null)
        {
            app.Kaydet("balik_parti", satir, hedef.Id, null, KaydetSecenek.SessizSecenek);
            return;
        }
        double tgc = F(kaynak["model_tgc"]);
        string nakil = Metin(k["nakil_belge_no"]);
        satir["unite_id"] = hedefUnite.Id;
        satir["tesis_id"] = Cevir.Tam(hedefUnite["tesis_id"]);
        satir["balik_turu_id"] = Cevir.Tam(kaynak["balik_turu_id"]);
        satir["kaynak"] = "transfer_bolme";
        satir["ust_parti_id"] = kaynak.Id;
        satir["tedarikci_id"] = I(kaynak["tedarikci_id"]);
        satir["yavru_lot_no"] = kaynak["yavru_lot_no"];
        // A non-empty nakil_belge_no on the transfer replaces the source batch's saglik_belge_no.
        satir["saglik_belge_no"] = nakil.Length > 0 ? nakil : kaynak["saglik_belge_no"];
        satir["yem_malzeme_id"] = I(kaynak["yem_malzeme_id"]);
        // The source's model_tgc is used when it is non-zero; otherwise its parti_tgc is copied.
        satir["parti_tgc"] = tgc != 0 ? tgc : N(kaynak["parti_tgc"]);
        satir["hedef_hasat_g"] = I(kaynak["hedef_hasat_g"]);
        satir["durum"] = "aktif";
        satir["notlar"] = (k.MetinVeyaNull("transfer_no") ?? "Transfer") + " ile " + kaynak.Metin("parti_no")
                          + " partisinden ayrıldı (" + (k.MetinVeyaNull("boy_grubu") ?? "karma") + ").";
        // The new id is written straight back into the transfer row. A later save of the same
        // transfer then finds this batch at the hedef lookup and updates it instead of inserting a
        // second one.
        long hedefId = app.Kaydet("balik_parti", satir, null, null, KaydetSecenek.SessizSecenek);
        app.Db.Guncelle("transfer", new Kayit { ["hedef_parti_id"] = hedefId }, k.Id);
    }

    /// <summary>
    /// Runs after a transfer is saved. If the source batch or the target unite cannot be found,
    /// nothing happens. A missing tarih falls back to Tr.Bugun().
    /// </summary>
    public static void TransferSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        var kaynak = Satir(app, "balik_parti", k["kaynak_parti_id"]);
        var hedef = Satir(app, "unite", k["hedef_unite_id"]);
        if (kaynak == null || hedef == null) return;
        string tarih = T(k["tarih"]);
        if (tarih.Length == 0) tarih = Tr.Bugun();
        // Only "yeni_parti" creates or updates a batch. Any other hedef_islem value just
        // recomputes the existing batch in hedef_parti_id.
        if (k.Metin("hedef_islem") == "yeni_parti")
            TransferSonraYeniParti(k, kaynak, hedef, tarih, app);
        else
            PartiYenile(app, Cevir.Tam(k["hedef_parti_id"]), false);
        // The source is recomputed after the target and then read again. The in-memory kaynak
        // still holds the values from before PartiYenile, so the mevcut_adet test needs the fresh
        // row.
        PartiYenile(app, kaynak.Id, true);
        kaynak = Satir(app, "balik_parti", kaynak.Id)!;
        // A source left with zero fish that is still aktif is closed as transfer_edildi, with the
        // transfer date as kapanis_tarihi. It is then recomputed and its unite updated with that
        // date.
        if (Cevir.Tam(kaynak["mevcut_adet"]) == 0 && kaynak.Metin("durum") == "aktif")
        {
            app.Db.Guncelle("balik_parti", new Kayit { ["durum"] = "transfer_edildi", ["kapanis_tarihi"] = tarih }, kaynak.Id);
            PartiYenile(app, kaynak.Id, false);
            UniteGuncelle(app, kaynak["unite_id"], tarih);
        }
        // An edit that leaves fish in a source emptied by a move opens it again, as a delete does.
        else if (eski != null && Cevir.Tam(kaynak["mevcut_adet"]) > 0 && kaynak.Metin("durum") == "transfer_edildi")
        {
            app.Db.Guncelle("balik_parti", new Kayit { ["durum"] = "aktif", ["kapanis_tarihi"] = null }, kaynak.Id);
            PartiYenile(app, kaynak.Id, false);
            UniteGuncelle(app, kaynak["unite_id"], null);
        }
    }

    /// <summary>
    /// Runs before a transfer is deleted. A batch opened by this transfer is deleted with it only
    /// when no gunluk_kalem, ornek_tartim, hasat, tedavi, outgoing transfer or child batch refers
    /// to it. A single reference in any of the six counts blocks the whole delete.
    /// </summary>
    public static void TransferSilOnce(Kayit k, Uygulama app)
    {
        if (k.Metin("hedef_islem") == "yeni_parti" && !Cevir.Bos(k["hedef_parti_id"]))
        {
            long hedefId = Cevir.Tam(k["hedef_parti_id"]);
            var db = app.Db;
            long bag = db.DegerTam("SELECT COUNT(*) FROM `gunluk_kalem` WHERE `balik_parti_id` = ?", hedefId)
                     + db.DegerTam("SELECT COUNT(*) FROM `ornek_tartim` WHERE `balik_parti_id` = ?", hedefId)
                     + db.DegerTam("SELECT COUNT(*) FROM `hasat` WHERE `balik_parti_id` = ?", hedefId)
                     + db.DegerTam("SELECT COUNT(*) FROM `tedavi` WHERE `balik_parti_id` = ?", hedefId)
                     + db.DegerTam("SELECT COUNT(*) FROM `transfer` WHERE `kaynak_parti_id` = ?", hedefId)
                     + db.DegerTam("SELECT COUNT(*) FROM `balik_parti` WHERE `ust_parti_id` = ?", hedefId);
            if (bag > 0) throw new Hata("Bu transferle açılan partide sonradan kayıt var (günlük kayıt, tartım, tedavi, hasat…); transfer silinemez.");
            var hedef = Satir(app, "balik_parti", hedefId);
            if (hedef != null)
            {
                // The unite pointer and the transfer's own hedef_parti_id are cleared before the
                // batch row is removed, so no row is left pointing at a deleted id. The unite_id
                // comes from hedef, which was read before the delete.
                db.Sorgu("UPDATE `unite` SET `aktif_parti_id` = NULL WHERE `aktif_parti_id` = ?", hedefId);
                db.Sorgu("UPDATE `transfer` SET `hedef_parti_id` = NULL WHERE `id` = ?", k.Id);
                db.SilId("balik_parti", hedefId);
                UniteGuncelle(app, hedef["unite_id"], null);
            }
        }
        // The source is reopened whatever hedef_islem was. Its counts are recomputed afterwards in
        // TransferSilSonra, once the transfer row is gone.
        var kaynak = Satir(app, "balik_parti", k["kaynak_parti_id"]);
        if (kaynak != null && kaynak.Metin("durum") == "transfer_edildi")
            app.Db.Guncelle("balik_parti", new Kayit { ["durum"] = "aktif", ["kapanis_tarihi"] = null }, kaynak.Id);
    }

    /// <summary>
    /// Runs after the delete, so PartiYenile sees the batch without this transfer. For "birlestir"
    /// the merged-into batch is recomputed too.
    /// </summary>
    public static void TransferSilSonra(Kayit k, Uygulama app)
    {
        var kaynak = Satir(app, "balik_parti", k["kaynak_parti_id"]);
        if (kaynak != null)
        {
            PartiYenile(app, kaynak.Id, false);
            UniteGuncelle(app, kaynak["unite_id"], null);
        }
        if (k.Metin("hedef_islem") == "birlestir")
            PartiYenile(app, Cevir.Tam(k["hedef_parti_id"]), false);
    }

    // =========================================================================
    // Tedavi
    // =========================================================================

    /// <summary>Doz birimine göre ilaç miktarı (ilacın birimi kg / lt ise gramdan çevrilir).</summary>
    public static double IlacMiktari(Uygulama app, Kayit t)
    {
        // bolen is 1000 when the malzeme birim is kg or lt, and also when the malzeme row or its
        // birim is missing, because the fallback is "kg".
        double biyokutle = F(t["biyokutle_kg"]), doz = F(t["doz"]);
        // A null gun_sayisi counts as 1 day, and any value below 1 is raised to 1.
        int gun = Math.Max((int)(t["gun_sayisi"] != null ? F(t["gun_sayisi"]) : 1), 1);
        double bolen = (Satir(app, "malzeme", t["ilac_id"])?.MetinVeyaNull("birim") ?? "kg") is "kg" or "lt" ? 1000 : 1;
        string birim = t.Metin("doz_birimi");
        switch (birim)
        {
            // Example: biyokutle 500 kg, doz 10, 5 days, kg unit gives 500*10*5/1000/1000 = 0.025,
            // passed to R with 3.
            case "mg_kg_balik_gun":
                return R(biyokutle * doz * gun / 1000 / bolen, 3);
            case "g_kg_yem":
                // The sector setting defaults to 1, and a stored 0 is also treated as 1. Example:
                // 500 kg at oran 1 gives 5, times 5 days is 25, times doz 10 is 250, and with the
                // kg divisor that is 0.25.
                double oran = (double)app.SektorAyarOndalik("ilacli_yem_orani", 1m);
                if (oran == 0) oran = 1;
                return R(biyokutle * oran / 100 * gun * doz / bolen, 3);
            case "ppm_g_m3":
                var u = Satir(app, "unite", t["unite_id"]);
                // A missing unite passes null for hacim_m3 into F.
                return R(F(u?["hacim_m3"]) * doz * gun / bolen, 3);
            case "doz_1000_balik":
                // This case ignores both gun and bolen. Example: adet 20000 at doz 2 gives
                // 20000/1000*2 = 40.
                return R(Cevir.Tam(t["adet"]) / 1000.0 * doz, 3);
            default:
                return 0;
        }
    }

    /// <summary>
    /// Runs before a tedavi is saved. It validates the record and fills k, and it throws Hata for a
    /// missing reçete, reversed dates or a disallowed ihbar unlock.
    /// </summary>
    public static Kayit TedaviOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        var parti = Satir(app, "balik_parti", k["balik_parti_id"]);
        if (parti != null)
        {
            k["tesis_id"] = I(parti["tesis_id"]);
            k["unite_id"] = I(parti["unite_id"]);
            // The biyokutle and adet snapshot is taken for a new record, when the batch changes or
            // when biyokutle_kg is empty. Otherwise an edit keeps the values stored earlier.
            if (eski == null || Cevir.Tam(eski["balik_parti_id"]) != parti.Id || k["biyokutle_kg"] == null)
            {
                k["biyokutle_kg"] = F(parti["biyokutle_kg"]);
                k["adet"] = Cevir.Tam(parti["mevcut_adet"]);
            }
        }
        var ilac = Satir(app, "malzeme", k["ilac_id"]);
        if (ilac != null)
        {
            // The arinma values from the ilac are defaults only; any value already on the record
            // is kept.
            if (k["arinma_derece_gun"] == null) k["arinma_derece_gun"] = I(ilac["arinma_derece_gun"]);
            if (k["arinma_gun_min"] == null) k["arinma_gun_min"] = I(ilac["arinma_gun_min"]);
            if (Cevir.Tam(ilac["recete_zorunlu"]) == 1 && Metin(k["recete_no"]).Length == 0)
                throw new Hata(ilac.Metin("ad") + " reçeteli bir veteriner ilacıdır: veteriner hekimin e-reçete numarasını girin.");
        }
        string baslangic = T(k["baslangic"]), bitis = T(k["bitis"]);
        // The dates are compared as text with CompareOrdinal.
        if (baslangic.Length > 0 && bitis.Length > 0 && string.CompareOrdinal(bitis, baslangic) < 0)
            throw new Hata("Tedavi bitişi başlangıçtan önce olamaz.");
        // gun_sayisi is one more than Tr.GunFarki of the two dates, and 1 unless both are given.
        // It must be set before IlacMiktari, which reads gun_sayisi from k.
        k["gun_sayisi"] = baslangic.Length > 0 && bitis.Length > 0 ? Tr.GunFarki(baslangic, bitis) + 1 : 1;
        double miktar = IlacMiktari(app, k);
        k["ilac_miktari"] = miktar;
        // With no ilac row, null is passed to F for the price.
        k["ilac_maliyeti"] = R(miktar * F(ilac?["son_alis_fiyati"]), 2);
        var tur = parti != null ? Tur(app, parti["balik_turu_id"]) : null;
        string mecburi = Cevir.Metin(tur?["ihbari_mecburi"]);
        // ihbari_mecburi is split on commas, and empty and "0" entries are dropped. tani must then
        // match one entry exactly to set ihbar_gerekli.
        var mecburiListe = mecburi.Split(',').Where(x => x.Length > 0 && x != "0").ToList();
        int ihbar = mecburiListe.Contains(k.Metin("tani")) ? 1 : 0;
        k["ihbar_gerekli"] = ihbar;
        // The unlock checks run only when ihbar_kilidi_kaldirildi turns to 1, on a new record or a
        // change from the stored value. Re-saving an already unlocked record skips them.
        if (Cevir.Tam(k["ihbar_kilidi_kaldirildi"]) == 1 && (eski == null || Cevir.Tam(eski["ihbar_kilidi_kaldirildi"]) != 1))
        {
            if (!app.Kimlik.Yonetici)
                throw new Hata("İhbar kilidini yalnızca yönetici kaldırabilir.");
            if (ihbar == 1 && Cevir.Bos(k["ihbar_tarihi"]))
                throw new Hata("İhbar kilidini kaldırmadan önce il / ilçe müdürlüğüne ihbar tarihini girin.");
        }
        var arinma = TedaviArinma(app, k, parti);
        k["arinma_toplam_dg"] = R(arinma.Dg, 1);
        k["arinma_bitis_tahmini"] = arinma.Var ? arinma.Bitis : null;
        k["arinma_durumu"] = !arinma.Var ? "yok" : arinma.Tamam ? "tamamlandi" : "suruyor";
        // The previous ilac id is remembered only when it changed, so TedaviSonra can request a
        // stock refresh for both the old and the new ilac.
        if (eski != null && Cevir.Tam(eski["ilac_id"]) != Cevir.Tam(k["ilac_id"]))
            Hafiza("td_eski_ilac_" + eski.Id, Cevir.Tam(eski["ilac_id"]), false);
        return k;
    }

    public static void TedaviSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        StokYenileIste(app, k["ilac_id"]);
        if (Hafiza("td_eski_ilac_" + k.Id, null, true) is long eskiIlac && eskiIlac != 0) StokYenileIste(app, eskiIlac);
        PartiYenileIste(app, k["balik_parti_id"]);
        if (eski != null && Cevir.Tam(eski["balik_parti_id"]) != Cevir.Tam(k["balik_parti_id"]))
            PartiYenileIste(app, eski["balik_parti_id"]);
        // The notice is sent only when ihbar_gerekli first becomes 1 and the lock was not lifted.
        // Re-saving a record that already required ihbar stays silent.
        if (Cevir.Tam(k["ihbar_gerekli"]) == 1 && Cevir.Tam(k["ihbar_kilidi_kaldirildi"]) != 1
            && (eski == null || Cevir.Tam(eski["ihbar_gerekli"]) != 1))
        {
            string tan = k.Metin("tani");
            // A tani code without an entry in Tanilar is shown as the raw code.
            string hastalik = Tanilar.TryGetValue(tan, out string? a) ? a : tan;
            app.Bildir("hata", hastalik + " ihbarı mecburi bir hastalıktır: il / ilçe tarım ve orman müdürlüğüne ihbar zorunludur. Partinin transferi, hasadı ve canlı satışı kilitlendi.");
        }
    }

    // =========================================================================
    // Lot, hasat, kapasite
    // =========================================================================

    public static double TesisUretim(Uygulama app, long tesisId, string yil)
    {
        // The year's bounds are built as text from yil, so the hasat_tarihi comparison covers that
        // calendar year by string order.
        double uretim = Cevir.Double(app.Db.Deger(@"SELECT COALESCE(SUM(`toplam_kg`), 0) FROM `hasat`
            WHERE `tesis_id` = ? AND `hasat_tarihi` >= ? AND `hasat_tarihi` <= ?",
            tesisId, yil + "-01-01 00:00:00", yil + "-12-31 23:59:59"));
        var tesis = Satir(app, "tesis", tesisId);
        // devir_uretim_kg is added only when the tesis devir_yili, written as a whole number,
        // equals yil.
        if (tesis != null && ((long)F(tesis["devir_yili"])).ToString(Inv) == yil)
            uretim += F(tesis["devir_uretim_kg"]);
        return uretim;
    }

    /// <summary>Gerçekleşen ve artık-dahil üretim; belge kapasitesine göre yüzde.</summary>
    public static KapasiteDurumu Kapasite(Uygulama app, Kayit t)
    {
        // Capacity is always measured for the current year of Saat.Simdi.
        string yil = Saat.Simdi.Year.ToString(Inv);
        long tesisId = Id(t["id"]);
        double uretim = TesisUretim(app, tesisId, yil);
        // kapasite_ton_yil is multiplied by 1000 to match uretim in kg.
        double kapasite = F(t["kapasite_ton_yil"]) * 1000;
        // Artık dahil: hasadı bu yıla düşen aktif partilerin hedef ağırlıktaki biyokütlesi.
        double artik = uretim;
        foreach (var p in app.Db.Satirlar(@"SELECT p.`mevcut_adet`, p.`hedef_hasat_g`, p.`tahmini_hasat_tarihi`,
                p.`planli_hasat_tarihi`, t.`hedef_hasat_g` AS tur_hedef
            FROM `balik_parti` p LEFT JOIN `balik_turu` t ON t.`id` = p.`balik_turu_id`
            WHERE p.`tesis_id` = ? AND p.`durum` = 'aktif'", tesisId))
        {
            // The planned harvest date wins over the estimated one. Dates shorter than four
            // characters, or in another year, are skipped.
            string h = T(Cevir.Bos(p["planli_hasat_tarihi"]) ? p["tahmini_hasat_tarihi"] : p["planli_hasat_tarihi"]);
            if (h.Length < 4 || h[..4] != yil) continue;
            double hedef = F(p["hedef_hasat_g"]);
            // A batch hedef_hasat_g of 0 falls back to the tur value. Example: 10000 fish at 400 g
            // add 10000*400/1000 = 4000 kg to artik.
            if (hedef == 0) hedef = F(p["tur_hedef"]);
            artik += Cevir.Tam(p["mevcut_adet"]) * hedef / 1000;
        }
        // Both percentages are null when no capacity is set.
        return new KapasiteDurumu(uretim, kapasite, kapasite > 0 ? uretim / kapasite * 100 : null, artik,
            kapasite > 0 ? artik / kapasite * 100 : null);
    }

    /// <summary>Hasattan önceki son yemleme zamanı (hasat 17:00'den önceyse aynı günün yemlemesi sayılmaz).</summary>
    public static string? SonYemleme(Uygulama app, long partiId, string zaman)
    {
        string gun = T(zaman);
        string? son = app.Db.DegerMetin(@"SELECT MAX(g.`tarih`) FROM `gunluk_kalem` k
            JOIN `gunluk_kayit` g ON g.`id` = k.`gunluk_kayit_id`
            WHERE k.`balik_parti_id` = ? AND k.`verilen_kg` > 0 AND g.`tarih` <= ?", partiId, gun);
        // saat is the five characters after position 11, the time part, when present. A date-only
        // zaman gives an empty saat, which still sorts before "17:00", so same-day feeding is
        // excluded then as well.
        string saat = zaman.Length > 11 ? zaman.Substring(11, Math.Min(5, zaman.Length - 11)) : string.Empty;
        // When the latest feeding falls on the harvest day before 17:00, the query is repeated
        // with a strict < to take the previous feeding day.
        if (!string.IsNullOrEmpty(son) && T(son) == gun && string.CompareOrdinal(saat, "17:00") < 0)
            son = app.Db.DegerMetin(@"SELECT MAX(g.`tarih`) FROM `gunluk_kalem` k
                JOIN `gunluk_kayit` g ON g.`id` = k.`gunluk_kayit_id`
                WHERE k.`balik_parti_id` = ? AND k.`verilen_kg` > 0 AND g.`tarih` < ?", partiId, gun);
        // The returned time is always the feeding date with " 17:00:00" appended.
        return string.IsNullOrEmpty(son) ? null : T(son) + " 17:00:00";
    }

    /// <summary>{tesis_kodu}-{YYMMDD}-{NN}, NN o gün için sıradaki numara.</summary>
    public static string LotNo(Uygulama app, Kayit? tesis, string zaman)
    {
        string kod = tesis?.MetinVeyaNull("kod") ?? "LOT";
        // Without a tesis kod the prefix starts with "LOT", and an unparseable zaman uses today's
        // date.
        string onek = kod + "-" + (Cevir.Tarih(zaman) ?? Saat.Simdi).ToString("yyMMdd", Inv) + "-";
        long enBuyuk = 0;
        foreach (object? d in app.Db.Kolon("SELECT `lot_no` FROM `hasat` WHERE `lot_no` LIKE ?", onek + "%"))
        {
            string ek = Cevir.Metin(d);
            // The highest numeric suffix after the prefix wins. Example: with -01 and -02 already
            // stored, the next is -03. Past 99 the "00" format just gives three digits.
            enBuyuk = Math.Max(enBuyuk, ek.Length > onek.Length ? Cevir.Tam(ek[onek.Length..]) : 0);
        }
        return onek + (enBuyuk + 1).ToString("00", Inv);
    }

    /// <summary>Hasat kalemlerinden toplamları, açlık süresini, sayım farkını ve lot numarasını hesaplar.</summary>
    public static Kayit HasatOnce(Kayit k, Kayit? eski, Uygulama app,
        List<Kayit>? kalemler)
    {
        var parti = Satir(app, "balik_parti", k["balik_parti_id"]);
        // Without a batch, k is returned unchanged and none of the checks below run.
        if (parti == null) return k;
        var tur = Tur(app, parti["balik_turu_id"]);
        var tesis = Satir(app, "tesis", parti["tesis_id"]);
        k["tesis_id"] = I(parti["tesis_id"]);
        k["unite_id"] = I(parti["unite_id"]);
        string hasatTarih = k.Metin("hasat_tarihi");
        if (hasatTarih.Length == 0) hasatTarih = Tr.Simdi();
        // ayniParti is true only for an edit that keeps the same batch. That case skips the
        // closed-batch, lock and aclik checks.
        bool ayniParti = eski != null && Cevir.Tam(eski["balik_parti_id"]) == parti.Id;
        // Kapalı partiye hasat girilemez; kilitli partide kilidi yalnızca yönetici gerekçeyle aşabilir.
        if (!ayniParti)
        {
            if (KapaliDurumlar.Contains(parti.Metin("durum")))
                throw new Hata((parti.MetinVeyaNull("parti_no") ?? "Parti") + " partisi aktif değil; hasat girilemez.");
            var kilit = PartiKilit(app, parti);
            if (kilit.Tur != "yok")
            {
                // Passing the lock needs all three: a reason, a yonetici user and hasat_yontemi
                // "diger".
                bool asim = Metin(k["kilit_asim_gerekcesi"]).Length > 0 && app.Kimlik.Yonetici
                            && k.Metin("hasat_yontemi") == "diger";
                if (!asim)
                    throw new Hata("Hasat kilitli — " + kilit.Mesaj
                        + " Kilidi yalnızca yönetici, hasat yöntemini \"Diğer (imha / işleme dışı)\" seçip gerekçe yazarak aşabilir.");
                k["kilit_asildi"] = 1;
                app.Bildir("uyari", "Hasat kilidi yönetici gerekçesiyle aşıldı; işlem kaydına yazıldı.");
            }
        }
        string? son = SonYemleme(app, parti.Id, hasatTarih);
        k["son_yemleme"] = son;
        k["aclik_saat"] = null;
        if (son != null && Cevir.Tarih(hasatTarih) is DateTime h1 && Cevir.Tarih(son) is DateTime s1)
        {
            // Example: last feeding at 17:00 one day and harvest at 08:00 the next gives 15 hours.
            double saat = R((h1 - s1).TotalSeconds / 3600, 1);
            k["aclik_saat"] = saat;
            // Aç bırakma süresi türün en az süresinin altındaysa gerekçe istenir.
            double min = F(tur?["min_aclik_saat"]);
            if (min > 0 && saat < min && Metin(k["aclik_gerekcesi"]).Length == 0 && !ayniParti)
                throw new Hata("Aç bırakma süresi " + Tr.SayiKisa(saat, 1) + " saat; "
                               + (tur?.MetinVeyaNull("ad") ?? "bu tür") + " için en az " + Tr.SayiKisa(min, 4)
                               + " saat olmalı. Hasadı erteleyin ya da aç bırakma gerekçesini yazın.");
        }
        // When no kalemler are passed, an edit reuses the stored lines of the old record and a new
        // record has none.
        var satirlar = kalemler ?? (eski != null ? app.Kalemler("hasat", eski.Id) : new List<Kayit>());
        double ortG = F(parti["tahmini_ort_g"]);
        if (ortG == 0) ortG = 1;
        double topKg = 0;
        long topAdet = 0;
        foreach (var kalem in satirlar)
        {
            double kgA = F(kalem["kg"]);
            long adetA = (long)F(kalem["adet"]);
            // A line with kg but no adet gets an estimate from the batch average. Example: 12 kg
            // at 400 g gives 12*1000/400 = 30 fish.
            if (adetA <= 0 && kgA > 0) adetA = (long)R(kgA * 1000 / ortG, 0);
            topKg += kgA;
            topAdet += adetA;
        }
        k["toplam_kg"] = R(topKg, 1);
        k["toplam_adet"] = topAdet;
        k["ort_g"] = topAdet > 0 ? R(topKg * 1000 / topAdet, 1) : null;
        // On a same-batch edit, this record's earlier toplam_adet and sayim_farki_adet are added
        // back to mevcut_adet, so the record is not measured against itself.
        long mevcut = Cevir.Tam(parti["mevcut_adet"]) + (ayniParti ? Cevir.Tam(eski!["toplam_adet"]) + Cevir.Tam(eski["sayim_farki_adet"]) : 0);
        k["sayim_oncesi_adet"] = mevcut;
        if ((k.MetinVeyaNull("hasat_turu") ?? "kismi") == "tam")
        {
            // Example: mevcut 10000 and topAdet 9600 give fark 400, or 4%. That is above 3%, so a
            // sayim_farki_nedeni other than empty or "yok" is required.
            long fark = mevcut - topAdet;
            double farkYuzde = mevcut > 0 ? R((double)fark / mevcut * 100, 2) : 0;
            k["sayim_farki_adet"] = fark;
            k["sayim_farki_yuzde"] = farkYuzde;
            if (Math.Abs(farkYuzde) > 3 && k.Metin("sayim_farki_nedeni") is "" or "yok")
                throw new Hata("Sayım farkı %" + Tr.SayiKisa(farkYuzde, 2) + " (" + Tr.SayiBicim(fark, 0) + " adet): %3'ü aşan farkta neden seçilmelidir (kaçış, predatör, sayım hatası…). Fark ölüm analizine \"açıklanamayan kayıp\" olarak girer.");
        }
        else
        {
            k["sayim_farki_adet"] = 0;
            k["sayim_farki_yuzde"] = null;
            // A kismi harvest may not take more fish than the batch holds; any surplus must go
            // through a tam harvest.
            if (topAdet > mevcut)
                throw new Hata("Hasat adedi (" + Tr.SayiBicim(topAdet, 0) + ") partideki mevcut adedi (" + Tr.SayiBicim(mevcut, 0) + ") aşıyor. \"Tam hasat\" seçip sayım farkını kaydedin.");
        }
        // Yıllık üretim kapasitesi (yetiştiricilik belgesindeki kapasite).
        if (tesis != null && F(tesis["kapasite_ton_yil"]) > 0)
        {
            string yil = hasatTarih.Length >= 4 ? hasatTarih[..4] : hasatTarih;
            // This record's earlier toplam_kg is subtracted only if it fell in the same year and
            // tesis, so an edit does not count its weight twice.
            double eskiKg = eski != null && eski.Metin("hasat_tarihi").StartsWith(yil, StringComparison.Ordinal)
                                         && Cevir.Tam(eski["tesis_id"]) == tesis.Id ? F(eski["toplam_kg"]) : 0;
            // Example: 90000 kg already harvested, 5000 new and a 100 t capacity give 95%. That
            // passes, but it warns at the default threshold of 90.
            double yeniOran = (TesisUretim(app, tesis.Id, yil) - eskiKg + topKg) / (F(tesis["kapasite_ton_yil"]) * 1000) * 100;
            if (yeniOran > 100 && !app.Kimlik.Yonetici)
                throw new Hata(tesis.Metin("ad") + " için yıllık üretim yetiştiricilik belgesi kapasitesini aşıyor (%" + Tr.SayiKisa(yeniOran, 1) + "); hasadı yönetici onaylamalıdır.");
            double uyari = (double)app.SektorAyarOndalik("kapasite_uyari", 90m);
            if (uyari == 0) uyari = 90;
            if (yeniOran >= uyari)
                app.Bildir("uyari", tesis.Metin("ad") + " yıllık üretimi belge kapasitesinin %" + Tr.SayiKisa(yeniOran, 1) + "'ine ulaştı.");
        }
        // An edit keeps its lot_no; only a record without one gets a new number.
        k["lot_no"] = eski != null && !Cevir.Bos(eski["lot_no"]) ? eski["lot_no"] : LotNo(app, tesis, hasatTarih);
        k["lot_kalan_kg"] = R(R(topKg, 1) - F(k["sevk_edilen_kg"]), 1);
        // When the batch changed, the old batch id is left for HasatSonra to reopen.
        if (eski != null && !ayniParti)
            Hafiza("hs_eski_" + eski.Id, Cevir.Tam(eski["balik_parti_id"]), false);
        return k;
    }

    /// <summary>Adedi girilmemiş kalemlere ortalamadan adet yazar; partiyi, üniteyi ve lotu günceller.</summary>
    public static void HasatSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        var parti = Satir(app, "balik_parti", k["balik_parti_id"]);
        if (parti == null) return;
        double ortG = F(parti["tahmini_ort_g"]);
        if (ortG == 0) ortG = 1;
        // Lines saved with kg but no adet get the same estimate HasatOnce used, now written to the
        // hasat_kalem rows along with their ort_g.
        foreach (var kalem in app.Db.Satirlar("SELECT `id`, `adet`, `kg` FROM `hasat_kalem` WHERE `hasat_id` = ?", k.Id))
        {
            if (Cevir.Tam(kalem["adet"]) <= 0 && F(kalem["kg"]) > 0)
            {
                long adet = (long)R(F(kalem["kg"]) * 1000 / ortG, 0);
                app.Db.Guncelle("hasat_kalem", new Kayit { ["adet"] = adet, ["ort_g"] = adet > 0 ? R(F(kalem["kg"]) * 1000 / adet, 1) : null }, kalem.Id);
            }
        }
        string tarih = T(k["hasat_tarihi"]);
        if (tarih.Length == 0) tarih = Tr.Bugun();
        // The old batch is reopened excluding this hasat, so only its other tam harvests can keep
        // it closed.
        if (Hafiza("hs_eski_" + k.Id, null, true) is long eskiPartiId and not 0)
            HasatPartiAc(app, eskiPartiId, k.Id);
        // The status is set before PartiYenile runs. A kismi harvest on a batch marked
        // hasat_edildi reopens it unless another tam harvest exists.
        if (k.Metin("hasat_turu") == "tam")
            app.Db.Guncelle("balik_parti", new Kayit { ["durum"] = "hasat_edildi", ["kapanis_tarihi"] = tarih }, parti.Id);
        else if (parti.Metin("durum") == "hasat_edildi")
            HasatPartiAc(app, parti.Id, 0);
        PartiYenile(app, parti.Id, true);
        UniteGuncelle(app, parti["unite_id"], tarih);
        // The lot totals are refreshed last, from the stored toplam_kg.
        HasatLotYenile(app, k.Id);
    }

    /// <summary>Tam hasadı silinirse / farklı partiye kaydırılırsa eski partiyi canlı duruma döndürür.</summary>
    public static void HasatPartiAc(Uygulama app, long partiId, long haricHasat)
    {
        var parti = Satir(app, "balik_parti", partiId);
        if (parti == null || parti.Metin("durum") != "hasat_edildi") return;
        // The batch goes back to aktif only when no other tam harvest still exists for it.
        // haricHasat names the one to leave out.
        long tamSayisi = app.Db.DegerTam("SELECT COUNT(*) FROM `hasat` WHERE `balik_parti_id` = ? AND `hasat_turu` = 'tam' AND `id` <> ?", partiId, haricHasat);
        if (tamSayisi == 0)
        {
            app.Db.Guncelle("balik_parti", new Kayit { ["durum"] = "aktif", ["kapanis_tarihi"] = null }, partiId);
            PartiYenile(app, partiId, false);
            UniteGuncelle(app, parti["unite_id"], null);
        }
    }

    public static void HasatSilSonra(Kayit k, Uygulama app)
    {
        // k.Id is excluded so the record being deleted does not keep the batch closed.
        HasatPartiAc(app, Cevir.Tam(k["balik_parti_id"]), k.Id);
        PartiYenile(app, Cevir.Tam(k["balik_parti_id"]), false);
    }

    public static void HasatLotYenile(Uygulama app, long hasatId)
    {
        var hasat = Satir(app, "hasat", hasatId);
        if (hasat == null) return;
        // Shipped kg counts only sevkiyat rows whose durum is not iptal.
        double sevk = Cevir.Double(app.Db.Deger(@"SELECT COALESCE(SUM(sk.`kg`), 0) FROM `sevkiyat_kalem` sk
            JOIN `sevkiyat` s ON s.`id` = sk.`sevkiyat_id` WHERE sk.`hasat_id` = ? AND s.`durum` <> 'iptal'", hasatId));
        double kalan = R(F(hasat["toplam_kg"]) - sevk, 1);
        // A remainder of 0.05 kg or less marks the lot sevk_edildi; anything more leaves it acik.
        app.Db.Guncelle("hasat", new Kayit { ["sevk_edilen_kg"] = R(sevk, 1), ["lot_kalan_kg"] = kalan,
            ["lot_durum"] = kalan <= 0.05 ? "sevk_edildi" : "acik" }, hasatId);
    }
}
