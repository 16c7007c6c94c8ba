/*
 * Provides the save and delete hooks for shipment and finance records, and the lock checks on fish
 * batches that shipments depend on. SevkOnce fills defaults, validates lot quantities and HKS tag
 * state, and computes the shipment amounts through SevkTutarlar. It also stores the ids of the old
 * lots with Hafiza. SevkSonra reads those ids back under the same key, refreshes every affected
 * lot, sets the estimated amount and then updates the collection summary through SevkOdemeYenile.
 * FinansOnce and FinansSonra use the same Hafiza handoff so that a payment moved between shipments
 * updates both. PartiKilit walks a batch's lineage with PartiSoy and asks TedaviArinma whether any
 * treatment still blocks the batch.
 */
using System.Linq;
using CY.Veri;

namespace AkuaDefter;

/// <summary>Uygulamanın iş kuralı yardımcıları: sevkiyat, finans ve lot hesapları.</summary>
public static partial class Akd
{
    // ====================================================================
    // sevkiyat
    // ====================================================================
    /// <summary>Boy sınıfı filtresiyle son N günün ortalama birim fiyatı (kg başına). Fiyatlar sadece kesin fiyatlı sevkiyatlardan alınır; boy sınıfında veri yoksa tüm boylar kullanılır.</summary>
    public static double OrtalamaFiyat(Uygulama app, string boy, int gun = 30)
    {
        var bas = Tr.TarihEkle(Tr.Bugun(), -gun) + " 00:00:00";
        // The price is first averaged within the size class, and the query is repeated without the
        // size filter only when that class has no kg. For example, lines of 100 kg at 3000 TL and
        // 50 kg at 1750 TL give 4750 / 150 ≈ 31.67 per kg.
        if (!string.IsNullOrEmpty(boy))
        {
            var f = app.Db.Satir("SELECT COALESCE(SUM(sk.`tutar`), 0) AS tl, COALESCE(SUM(sk.`kg`), 0) AS kg FROM `sevkiyat_kalem` sk JOIN `sevkiyat` s ON s.`id` = sk.`sevkiyat_id` WHERE s.`fiyat_durum` = 'kesin' AND s.`durum` <> 'iptal' AND sk.`birim_fiyat` > 0 AND s.`tarih` >= ? AND sk.`boy_sinifi` = ?", bas, boy);
            if (f != null && Cevir.Double(f["kg"]) > 0)
                return Cevir.Double(f["tl"]) / Cevir.Double(f["kg"]);
        }
        var v = app.Db.Satir("SELECT COALESCE(SUM(sk.`tutar`), 0) AS tl, COALESCE(SUM(sk.`kg`), 0) AS kg FROM `sevkiyat_kalem` sk JOIN `sevkiyat` s ON s.`id` = sk.`sevkiyat_id` WHERE s.`fiyat_durum` = 'kesin' AND s.`durum` <> 'iptal' AND sk.`birim_fiyat` > 0 AND s.`tarih` >= ?", bas);
        // Returns 0 when no priced kg exists in the window at all, so callers that multiply by
        // this value then contribute nothing.
        return v != null && Cevir.Double(v["kg"]) > 0 ? Cevir.Double(v["tl"]) / Cevir.Double(v["kg"]) : 0;
    }

    /// <summary>Bir sevkiyat kaydından fiyat/komisyon/kesinti alanlarını hesaplar (satır birim fiyatına dokunmaz).</summary>
    public static SevkTutarlari SevkTutarlar(Kayit k, double ara)
    {
        // An e-müstahsil invoice carries no KDV and has stopaj withheld instead; other invoice
        // types get KDV and no stopaj.
        var mus = k.Metin("fatura_turu") == "e_mustahsil";
        var kdv = mus ? 0 : R(ara * F(k["kdv_orani"]) / 100.0, 2);
        var kom = R(ara * F(k["komisyon_yuzde"]) / 100.0, 2);
        var rus = R(ara * F(k["rusum_yuzde"]) / 100.0, 2);
        var stp = mus ? R(ara * F(k["stopaj_yuzde"]) / 100.0, 2) : 0;
        // The deduction is commission, rusum and stopaj plus the freight amount. Example, not
        // müstahsil: ara 1000, KDV 1%, commission 8%, rusum 2%, freight 50 gives kdv 10, kes
        // 80+20+0+50 = 150, net 1000+10−150 = 860.
        var kes = R(kom + rus + stp + F(k["nakliye_tutar"]), 2);
        return new SevkTutarlari(kdv, kom, rus, stp, kes, R(ara + kdv - kes, 2));
    }

    /// <summary>
    /// Before-save hook for a shipment. It mutates and returns k, and throws Hata to reject the
    /// save. When kalemler is null, the lines are taken from the stored record, or an empty list
    /// for a new one.
    /// </summary>
    public static Kayit SevkOnce(Kayit k, Kayit eski, Uygulama app, List<Kayit> kalemler)
    {
        var cari = Satir(app, "cari", k["cari_id"]);
        var tur = k.Metin("satis_turu");
        if (cari != null)
        {
            // Fields are defaulted only when still null, so an explicitly entered rate wins.
            // Otherwise the customer's own rate is used, and failing that the sector setting with
            // fallback 8 or 2.
            if (tur == "hal_komisyoncu") { if (k["komisyon_yuzde"] == null) k["komisyon_yuzde"] = N(cari["komisyon_yuzde"]) ?? (double)app.SektorAyarOndalik("hal_komisyon", 8); if (k["rusum_yuzde"] == null) k["rusum_yuzde"] = N(cari["rusum_yuzde"]) ?? (double)app.SektorAyarOndalik("hal_rusum", 2); }
            if (Cevir.Bos(k["fatura_turu"]) && Cevir.Tam(cari["mustahsil_duzenler"]) == 1) k["fatura_turu"] = "e_mustahsil";
            // The due date is derived only when it is empty and a shipment date exists, offset by
            // the customer's vade_gun.
            if (Cevir.Bos(k["vade_tarihi"]) && !Cevir.Bos(k["tarih"])) k["vade_tarihi"] = Tr.TarihEkle(T(k["tarih"]), (int)F(cari["vade_gun"]));
        }
        if (k.Metin("fatura_turu") == "e_mustahsil" && k["stopaj_yuzde"] == null) k["stopaj_yuzde"] = (double)app.SektorAyarOndalik("mustahsil_stopaj", 2m);
        // HKS: zorunluluk ayarı açık ve satış türü künyeli ise künye numarası girilene kadar bekliyor
        bool kunyeyeMecburMu = app.SektorAyarBool("hks_zorunlu", false) && KunyeTurleri.Contains(tur);
        // A tag number always counts as "girildi". Without one, the shipment is "bekliyor" only
        // when the HKS setting is on and the sale type is in KunyeTurleri; otherwise it is
        // "gerekmez".
        var kunyeDurum = k.Metin("kunye_no").Length > 0 ? "girildi" : (kunyeyeMecburMu ? "bekliyor" : "gerekmez");
        k["kunye_durum"] = kunyeDurum;
        // This check runs after kunye_durum is assigned, so the stored state matches the reason
        // for the rejection.
        if (k.Metin("durum") == "teslim_edildi" && kunyeDurum == "bekliyor")
            throw new Hata("HKS künye numarası girilmeden sevkiyat \"Teslim edildi\" yapılamaz. Künyeyi Hal Kayıt Sistemi'nde oluşturup numarasını yazın.");
        var liste = kalemler ?? (eski != null ? app.Kalemler("sevkiyat", eski.Id) : new List<Kayit>());
        // lot bazında yazılan kg toplamı ve birim fiyatı girilmemiş satır sayısı
        var hasatKg = new Dictionary<long, double>();
        int fiyatsizSatir = 0;
        foreach (var kl in liste)
        {
            // Quantities are summed per lot so that several lines drawing on the same lot are
            // checked together against its remaining kg.
            if (!Cevir.Bos(kl["hasat_id"])) { var h = Cevir.Tam(kl["hasat_id"]); hasatKg[h] = (hasatKg.TryGetValue(h, out var v0) ? v0 : 0.0) + F(kl["kg"]); }
            if (F(kl["birim_fiyat"]) <= 0) fiyatsizSatir++;
        }
        // Cancelled shipments skip the lot checks because they consume no stock.
        if (k.Metin("durum") != "iptal") foreach (var (hid, secilen) in hasatKg)
            {
                var lot = Satir(app, "hasat", hid);
                if (lot == null) continue;
                // The shipment's own saved lines are excluded, so editing a shipment does not
                // count its previous quantities against itself. A new record uses id 0.
                var sevkEdilen = Cevir.Double(app.Db.Deger("SELECT COALESCE(SUM(sk.`kg`), 0) FROM `sevkiyat_kalem` sk JOIN `sevkiyat` s ON s.`id` = sk.`sevkiyat_id` WHERE sk.`hasat_id` = ? AND s.`durum` <> 'iptal' AND sk.`sevkiyat_id` <> ?", hid, eski?.Id ?? 0));
                var kalan = F(lot["toplam_kg"]) - sevkEdilen;
                // A 0.05 kg tolerance absorbs rounding. With toplam 1000 and 900 already shipped,
                // kalan is 100: writing 100.04 passes and 100.06 throws.
                if (secilen > kalan + 0.05) throw new Hata($"{lot.Metin("lot_no")} lotunda kalan {Tr.SayiBicim(kalan, 1)} kg; bu sevkiyatta {Tr.SayiBicim(secilen, 1)} kg yazıldı.");
                if (tur == "canli_balik")
                {
                    var parti = Satir(app, "balik_parti", lot["balik_parti_id"]);
                    var kilit = parti != null ? PartiKilit(app, parti) : new KilitDurumu();
                    // Any lock type other than "yok" (notification or withdrawal) blocks live
                    // sales. A lot with no batch gets a default KilitDurumu.
                    if (kilit.Tur != "yok") throw new Hata("Canlı satış kilitli — " + kilit.Mesaj);
                }
            }
        var fiyatDurum = k.MetinVeyaNull("fiyat_durum") ?? "kesin";
        // Applied only when the caller supplied lines, so saves that reload lines from the
        // database are not rejected for unpriced rows.
        if (fiyatDurum == "kesin" && fiyatsizSatir > 0 && kalemler != null) throw new Hata("Fiyatı kesin sevkiyatta tüm satırlara birim fiyat girin; hal satışında fiyat sonradan belli olacaksa \"Hal satışı – fiyat bekliyor\" seçin.");
        // When the hall price is pending, the computed amounts stay null; SevkSonra fills
        // tahmini_tutar instead.
        if (fiyatDurum == "hal_bekliyor")
            foreach (var alan in new[] { "kdv_toplam", "komisyon_tutar", "rusum_tutar", "stopaj_tutar", "kesinti_toplam", "net_tutar" })
                k[alan] = null;
        else
        {
            var t = SevkTutarlar(k, F(k["ara_toplam"]));
            k["kdv_toplam"] = t.Kdv; k["komisyon_tutar"] = t.Komisyon; k["rusum_tutar"] = t.Rusum; k["stopaj_tutar"] = t.Stopaj; k["kesinti_toplam"] = t.Kesinti; k["net_tutar"] = t.Net;
        }
        // The old lot ids are captured before the lines are rewritten, so lots removed from the
        // shipment are still refreshed by SevkSonra.
        if (eski != null)
            Hafiza("sv_eski_" + eski.Id, app.Db.KolonTam("SELECT DISTINCT `hasat_id` FROM `sevkiyat_kalem` WHERE `sevkiyat_id` = ? AND `hasat_id` IS NOT NULL", eski.Id), false);
        return k;
    }

    /// <summary>
    /// After-save hook. It must run after the lines are stored, because it reads them back from
    /// sevkiyat_kalem.
    /// </summary>
    public static void SevkSonra(Kayit k, Kayit eski, Uygulama app)
    {
        var id = k.Id;
        // The list read back is copied before the current lot ids are appended to it.
        var etkilenen = Hafiza("sv_eski_" + id, null, true) is List<long> l0 ? new List<long>(l0) : new List<long>();
        double brut = 0;
        foreach (var kl in app.Db.Satirlar("SELECT * FROM `sevkiyat_kalem` WHERE `sevkiyat_id` = ?", id))
        {
            if (!Cevir.Bos(kl["hasat_id"])) etkilenen.Add(Cevir.Tam(kl["hasat_id"]));
            // A priced line contributes its tutar. An unpriced line is valued at its kg times the
            // recent average price for its size class; for example, 200 kg at an average of 31.67
            // gives about 6334.
            brut += F(kl["birim_fiyat"]) > 0 ? F(kl["tutar"]) : F(kl["kg"]) * OrtalamaFiyat(app, kl.MetinVeyaNull("boy_sinifi"));
        }
        foreach (var h in etkilenen.Distinct()) HasatLotYenile(app, h);
        // tahmini_tutar is kept only for shipments awaiting a hall price and is cleared otherwise.
        // It is computed through SevkTutarlar, so it is a net figure after deductions.
        app.Db.Guncelle("sevkiyat", new Kayit { ["tahmini_tutar"] = k.Metin("fiyat_durum") == "hal_bekliyor" ? SevkTutarlar(k, brut).Net : null }, id);
        // Called last because the collection summary reads tahmini_tutar, which was just written.
        SevkOdemeYenile(app, id);
    }

    /// <summary>
    /// Captures the lot ids before the lines disappear; SevkSilSonra then refreshes those lots
    /// after deletion.
    /// </summary>
    public static void SevkSilOnce(Kayit k, Uygulama app) => Hafiza("sv_sil_" + k.Id, app.Db.KolonTam("SELECT DISTINCT `hasat_id` FROM `sevkiyat_kalem` WHERE `sevkiyat_id` = ? AND `hasat_id` IS NOT NULL", k.Id), false);

    public static void SevkSilSonra(Kayit k, Uygulama app)
    {
        if (Hafiza("sv_sil_" + k.Id, null, true) is List<long> idler) foreach (var h in idler) HasatLotYenile(app, h);
    }

    /// <summary>Sevkiyata bağlı finans_hareket tahsilatlarından tahsil_edilen/kalan_alacak/odeme_durum değerlerini günceller.</summary>
    public static void SevkOdemeYenile(Uygulama app, object sevkId)
    {
        var s = Satir(app, "sevkiyat", sevkId);
        if (s == null) return;
        var db = app.Db;
        double Topla(string hareketTuru) => Cevir.Double(db.Deger("SELECT COALESCE(SUM(`tutar`), 0) FROM `finans_hareket` WHERE `sevkiyat_id` = ? AND `hareket_turu` = ?", s.Id, hareketTuru));
        var tahsil = Topla("tahsilat");
        // The receivable is the net amount for final-priced shipments and the estimate otherwise.
        var toplam = s.Metin("fiyat_durum") == "kesin" ? F(s["net_tutar"]) : F(s["tahmini_tutar"]);
        // A 0.01 tolerance closes the shipment. With toplam 860, collecting 859.995 gives
        // "kapandi", 500 gives "kismi", and 0 gives "acik".
        var durum = tahsil <= 0 ? "acik" : (tahsil + 0.01 >= toplam ? "kapandi" : "kismi");
        // kalan_alacak is floored at 0, so overpayment never shows as a negative receivable.
        db.Guncelle("sevkiyat", new Kayit { ["tahsil_edilen"] = R(tahsil, 2), ["kalan_alacak"] = R(Math.Max(toplam - tahsil, 0), 2), ["odeme_durum"] = durum }, s.Id);
    }

    /// <summary>Cari bakiyesi: kesin fiyatlı sevkiyat net + fiyat bekleyen sevkiyat tahmini − tahsilat + ödeme − veresiye gider
    /// − malzeme alışı + malzeme iadesi − yavru maliyeti.</summary>
    public static decimal CariBakiye(Uygulama app, long cariId)
    {
        var db = app.Db;
        double Deger(string sql) => Cevir.Double(db.Deger(sql, cariId));
        // Cancelled shipments are excluded. A pending shipment without an estimate counts as 0.
        var satislar = Deger("SELECT COALESCE(SUM(CASE WHEN `fiyat_durum` = 'kesin' THEN `net_tutar` ELSE COALESCE(`tahmini_tutar`, 0) END), 0) FROM `sevkiyat` WHERE `cari_id` = ? AND `durum` <> 'iptal'");
        var tahsil = Deger("SELECT COALESCE(SUM(`tutar`), 0) FROM `finans_hareket` WHERE `cari_id` = ? AND `hareket_turu` = 'tahsilat'");
        var odeme = Deger("SELECT COALESCE(SUM(`tutar`), 0) FROM `finans_hareket` WHERE `cari_id` = ? AND `hareket_turu` = 'odeme'");
        var veresiyeGider = Deger("SELECT COALESCE(SUM(`tutar`), 0) FROM `finans_hareket` WHERE `cari_id` = ? AND `hareket_turu` = 'gider' AND `odeme_sekli` = 'veresiye'");
        var alis = Deger("SELECT COALESCE(SUM(`kdvli_tutar`), 0) FROM `malzeme_lot` WHERE `cari_id` = ? AND `hareket_turu` = 'alis'");
        var iade = Deger("SELECT COALESCE(SUM(`kdvli_tutar`), 0) FROM `malzeme_lot` WHERE `cari_id` = ? AND `hareket_turu` = 'iade'");
        var yavru = Deger("SELECT COALESCE(SUM(`yavru_maliyet`), 0) FROM `balik_parti` WHERE `tedarikci_id` = ?");
        // Example: sales 5000, collections 3000, purchases 800, return 100, fry cost 0, credit
        // expense 200 and payments 500 give 5000−3000−800+100−0−200+500 = 1600.
        return Cevir.DoubleOndalik(R(satislar - tahsil - alis + iade - yavru - veresiyeGider + odeme, 2));
    }

    // ====================================================================
    // finans
    // ====================================================================
    public static Kayit FinansOnce(Kayit k, Kayit eski, Uygulama app)
    {
        var tur = k.Metin("hareket_turu");
        var s = Satir(app, "sevkiyat", k["sevkiyat_id"]);
        if (s != null && tur == "tahsilat")
        {
            // For a collection, the customer is copied from the shipment when empty. A different
            // customer is rejected, so a collection cannot settle another customer's shipment.
            if (Cevir.Bos(k["cari_id"])) k["cari_id"] = I(s["cari_id"]);
            else if (Cevir.Tam(k["cari_id"]) != Cevir.Tam(s["cari_id"])) throw new Hata($"Seçilen sevkiyat başka bir cariye ait ({app.GorunumAdi("cari", Cevir.Tam(s["cari_id"]))}).");
        }
        // Collections and payments always need a customer, whether or not a shipment is linked.
        if ((tur == "tahsilat" || tur == "odeme") && Cevir.Bos(k["cari_id"])) throw new Hata("Tahsilat ve ödemede cari seçilmelidir.");
        // sevkiyat değiştiyse eski sevkiyatın özeti de sonradan yenilenir
        if (eski != null && (Cevir.Tam(eski["sevkiyat_id"]) != Cevir.Tam(k["sevkiyat_id"])))
            Hafiza("fh_eski_" + eski.Id, Cevir.Tam(eski["sevkiyat_id"]), false);
        return k;
    }

    public static void FinansSonra(Kayit k, Kayit eski, Uygulama app)
    {
        if (!Cevir.Bos(k["sevkiyat_id"])) SevkOdemeYenile(app, k["sevkiyat_id"]);
        // The previous shipment id is read back from the value FinansOnce stored, so the summary
        // of the shipment the payment left is recomputed too. Zero is ignored.
        if (Hafiza("fh_eski_" + k.Id, null, true) is long evid && evid != 0) SevkOdemeYenile(app, evid);
    }

    // ====================================================================
    // lot
    // ====================================================================
    /// <summary>Parti + soyu: üst partiler ve "birlestir" transferiyle katılan kaynak partiler — döngü korumalı, en fazla 40 adım.</summary>
    public static List<(long Id, string Ust)> PartiSoy(Uygulama app, Kayit p)
    {
        // Each entry is a batch id paired with the date bound carried down to it; the starting
        // batch has a null bound.
        var sonuc = new List<(long, string)>();
        var gorulen = new HashSet<long>();
        var kuyruk = new Queue<(Kayit, string)>();
        kuyruk.Enqueue((p, null));
        int n = 0;
        // The walk is breadth-first over parent batches and merge-transfer sources. It stops after
        // 40 dequeues even if the queue is not empty.
        while (kuyruk.Count > 0 && n++ < 40)
        {
            var (c, ust) = kuyruk.Dequeue();
            var cid = Id(c["id"]);
            if (cid > 0)
            {
                // An id already seen is skipped, so cyclic parent or transfer links do not loop.
                if (!gorulen.Add(cid)) continue;
                sonuc.Add((cid, ust));
            }
            var ustParti = Satir(app, "balik_parti", c["ust_parti_id"]);
            // The parent inherits the earliest of the current bound and this batch's stocking
            // date, ignoring an empty date. An inherited bound earlier than the stocking date is
            // kept as is.
            if (ustParti != null) { var st = T(c["stoklama_tarihi"]); kuyruk.Enqueue((ustParti, ust != null && (st.Length == 0 || string.CompareOrdinal(ust, st) < 0) ? ust : st.Length > 0 ? st : ust)); }
            if (cid > 0) foreach (var kl in app.Db.Satirlar("SELECT `kaynak_parti_id`, `tarih` FROM `transfer` WHERE `hedef_parti_id` = ? AND `hedef_islem` = 'birlestir'", cid))
                {
                    var kaynak = Satir(app, "balik_parti", kl["kaynak_parti_id"]);
                    // A merge source is bounded by the transfer date unless an earlier bound is
                    // already being carried.
                    if (kaynak != null) { var trh = T(kl["tarih"]); kuyruk.Enqueue((kaynak, ust != null && string.CompareOrdinal(ust, trh) < 0 ? ust : trh)); }
                }
        }
        return sonuc;
    }
    /// <summary>Tedavinin ilaç arınma durumu: bitişten sonraki günlerin sıcaklık serisinden derece-gün toplanır; tedavi sürüyorsa son 7 günün ortalama sıcaklığıyla tahmini bitiş hesaplanır.</summary>
    public static ArinmaDurumu TedaviArinma(Uygulama app, Kayit t, Kayit p = null)
    {
        var hedefDg = F(t["arinma_derece_gun"]); var minG = (int)F(t["arinma_gun_min"]);
        var d = new ArinmaDurumu { Var = hedefDg > 0 || minG > 0, Hedef = hedefDg };
        // A treatment with neither a degree-day target nor a minimum day count has no withdrawal
        // period, and Var stays false.
        if (!d.Var) return d;
        var bugun = Tr.Bugun(); var bit = T(t["bitis"]);
        p ??= Satir(app, "balik_parti", t["balik_parti_id"]);
        var tesis = p != null && p["tesis_id"] != null ? Id(p["tesis_id"]) : Id(t["tesis_id"]);
        var unite = Id(p?["unite_id"]) > 0 ? (long?)Id(p["unite_id"]) : null;
        // A treatment with no end date, or one ending today or later, is still running. Its end is
        // projected from the average of the last seven days, floored at 1 degree. For example,
        // target 500 at an average of 12.5 gives 40 days; with minG 30, 40 days are used.
        if (bit.Length == 0 || string.CompareOrdinal(bit, bugun) >= 0)
        {
            var seri = SicaklikSerisi(app, tesis, unite, Tr.TarihEkle(bugun, -6), bugun, true);
            var ort = Math.Max(seri.Values.Sum(x => x.Derece) / Math.Max(seri.Count, 1), 1.0);
            d.Tamam = false; d.KalanDg = hedefDg;
            d.Bitis = Tr.TarihEkle(bit.Length == 0 ? bugun : bit, Math.Max((int)Math.Ceiling(hedefDg / ort), minG));
            return d;
        }
        var bitistenSonra = SicaklikSerisi(app, tesis, unite, Tr.TarihEkle(bit, 1), bugun, true);
        // Days with negative temperature add zero degree-days instead of reducing the total.
        var fiili = bitistenSonra.Values.Sum(x => Math.Max(x.Derece, 0.0));
        d.Dg = fiili;
        // Completion needs both the degree-day target and at least minG days since the end date.
        d.Tamam = fiili >= hedefDg && !(Tr.GunFarki(bit, bugun) < minG);
        // veteriner onayı modu (sektor_ayar arinma_veteriner_onayi): arınma süresi dolsa bile arinma_onaylayan boşsa tamamlanmış sayılmaz
        if (d.Tamam && app.SektorAyarBool("arinma_veteriner_onayi", false) && Cevir.Bos(t["arinma_onaylayan"])) { d.Tamam = false; d.OnayBekliyor = true; }
        if (!d.Tamam)
        {
            // tahmini bitiş son 7 günün ortalama derece-günüyle hesaplanır
            var son = bitistenSonra.Values.Skip(Math.Max(bitistenSonra.Count - 7, 0)).ToList();
            var sonOrt = Math.Max(son.Count > 0 ? son.Sum(x => x.Derece) / son.Count : 1.0, 1.0);
            d.KalanDg = Math.Max(hedefDg - fiili, 0);
            var dgBitis = Tr.TarihEkle(bugun, (int)Math.Ceiling(d.KalanDg / sonOrt));
            var minBitis = Tr.TarihEkle(bit, minG);
            // While awaiting approval, the estimated end is today. Otherwise the later of the
            // degree-day projection and the minimum-day date is used.
            d.Bitis = d.OnayBekliyor ? bugun : string.CompareOrdinal(dgBitis, minBitis) > 0 ? dgBitis : minBitis;
        }
        return d;
    }
    /// <summary>Partinin arınması süren tedavilerinde toplam derece-gün, tahmini bitiş ve arınma durumunu yeniden hesaplar.</summary>
    public static void TedaviArinmaYenile(Uygulama app, Kayit p)
    {
        // Only treatments still marked "suruyor" are recomputed; finished ones keep their stored
        // values.
        foreach (var td in app.Db.Satirlar("SELECT * FROM `tedavi` WHERE `balik_parti_id` = ? AND `arinma_durumu` = 'suruyor'", Id(p["id"])))
        {
            var ar = TedaviArinma(app, td, p);
            app.Db.Guncelle("tedavi", new Kayit { ["arinma_toplam_dg"] = R(ar.Dg, 1), ["arinma_bitis_tahmini"] = ar.Var ? ar.Bitis : null, ["arinma_durumu"] = !ar.Var ? "yok" : (ar.Tamam ? "tamamlandi" : "suruyor") }, td.Id);
        }
    }
    public static KilitDurumu PartiKilit(Uygulama app, Kayit p)
    {
        var r = new KilitDurumu();
        // Treatments on the batch and on every ancestor found by PartiSoy are checked, each
        // limited by that ancestor's carried date bound.
        foreach (var (pid, ust) in PartiSoy(app, p))
        {
            var sql = "SELECT * FROM `tedavi` WHERE `balik_parti_id` = ?"; var ps = new List<object> { pid };
            // With a bound, only treatments that began on or before the date the material joined
            // this lineage are considered.
            if (!string.IsNullOrEmpty(ust)) { sql += " AND `baslangic` <= ?"; ps.Add(ust); }
            foreach (var td in app.Db.Satirlar(sql, ps.ToArray()))
            {
                // An open notifiable-disease record returns at once and takes priority over any
                // withdrawal lock.
                if (Cevir.Tam(td["ihbar_gerekli"]) == 1 && Cevir.Tam(td["ihbar_kilidi_kaldirildi"]) != 1) { var ta = td.Metin("tani"); return new KilitDurumu { Tur = "ihbar", TedaviNo = td.MetinVeyaNull("tedavi_no"), Mesaj = $"İhbarı mecburi hastalık kaydı açık ({(Tanilar.TryGetValue(ta, out var e) ? e : ta)}, {td.Metin("tedavi_no")}); hasat, transfer ve canlı satış yönetici kilidi kaldırana kadar yapılamaz." }; }
                var ar = TedaviArinma(app, td, p);
                // Among unfinished withdrawals, the one with the latest estimated end is kept, so
                // the message shows the longest remaining wait.
                if (ar.Var && !ar.Tamam && (r.Tur == "yok" || string.CompareOrdinal(ar.Bitis ?? "", r.Bitis ?? "") > 0))
                {
                    var m = ar.OnayBekliyor ? $"{td.Metin("tedavi_no")}: arınma derece-günü doldu, veteriner hekim onayı bekleniyor." : $"{td.Metin("tedavi_no")}: ilaç arınma süresi dolmadı ({Tr.SayiBicim(ar.Dg, 0)} / {Tr.SayiBicim(ar.Hedef, 0)} derece-gün, tahmini bitiş {Tr.TarihBicim(ar.Bitis)}).";
                    r = new KilitDurumu { Tur = "arinma", Bitis = ar.Bitis, KalanDg = ar.KalanDg, TedaviNo = td.MetinVeyaNull("tedavi_no"), Mesaj = m };
                }
            }
        }
        return r;
    }
    public static Kayit UnitePartisi(Uygulama app, long uniteId, string tarih = null)
    {
        // A non-positive unit id yields null without querying.
        if (uniteId <= 0) return null;
        tarih ??= Tr.Bugun();
        // An active batch stocked by the date is preferred. Otherwise the query takes a closed
        // batch still present on that date, with the latest stocking date, then the highest id.
        return app.Db.Satir("SELECT * FROM `balik_parti` WHERE `unite_id` = ? AND `stoklama_tarihi` <= ? AND (`durum` = 'aktif' OR `kapanis_tarihi` >= ?) ORDER BY CASE WHEN `durum` = 'aktif' THEN 0 ELSE 1 END, `stoklama_tarihi` DESC, `id` DESC LIMIT 1", uniteId, tarih, tarih);
    }
    /// <summary>Bir tesisteki ünitelerden verilen tarihte dolu olanlar — (ünite, o ünitedeki parti). Ünitedeki aktif_parti_id alanından bağımsız gerçek durum.</summary>
    public static List<(Kayit Unite, Kayit Parti)> TesisDoluUniteler(Uygulama app, long tesisId, string tarih)
    {
        var liste = new List<(Kayit, Kayit)>();
        foreach (var u in app.Db.Satirlar("SELECT * FROM `unite` WHERE `tesis_id` = ? ORDER BY `sira_no`, `kod`", tesisId))
        { var p = UnitePartisi(app, u.Id, tarih); if (p != null) liste.Add((u, p)); }
        return liste;
    }
    public static void UniteGuncelle(Uygulama app, object uniteId, string tarih = null)
    {
        var u = Satir(app, "unite", uniteId);
        if (u == null) return;
        var aktif = app.Db.Satir("SELECT `id` FROM `balik_parti` WHERE `unite_id` = ? AND `durum` = 'aktif' ORDER BY `stoklama_tarihi` DESC, `id` DESC LIMIT 1", u.Id);
        Kayit y;
        // A maintenance or broken status is never overwritten with "dolu". When no batch is
        // active, a previously occupied unit moves to resting, with its emptying date set to the
        // given date or today.
        if (aktif != null) { y = new Kayit { ["aktif_parti_id"] = aktif.Id }; if (u.Metin("durum") != "bakimda" && u.Metin("durum") != "arizali") y["durum"] = "dolu"; }
        else { y = new Kayit { ["aktif_parti_id"] = null }; if (u.Metin("durum") == "dolu" || !Cevir.Bos(u["aktif_parti_id"])) { y["durum"] = "dinlenmede"; y["bosaltma_tarihi"] = string.IsNullOrEmpty(tarih) ? Tr.Bugun() : tarih; } }
        app.Db.Guncelle("unite", y, u.Id);
    }
    public static int? DinlenmeKalan(Kayit u)
    {
        // Returns null unless the unit is resting and has an emptying date; the result is based on
        // that date plus dinlenme_gun.
        if (u.Metin("durum") != "dinlenmede" || Cevir.Bos(u["bosaltma_tarihi"])) return null;
        return Tr.GunFarki(Tr.Bugun(), Tr.TarihEkle(u["bosaltma_tarihi"], (int)F(u["dinlenme_gun"])));
    }
}
