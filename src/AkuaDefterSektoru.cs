/*
 * Registers an aquaculture sector with the host framework: branding, then per-table hooks that run
 * before and after saves and deletes, virtual computed columns, row colours, detail panels,
 * reports, printable documents, pages, demo data, tests and screen scenarios. Most arithmetic and
 * refresh work is handed to Akd helpers; this class mainly decides which helper runs for which
 * table and when. Before-save hooks normalise codes, derive volumes and defaults, and reject
 * invalid states by throwing Hata. When a record moves to another parent, the before-save hook
 * stores the old parent id with Akd.Hafiza under a key built from the record id, and the
 * after-save hook reads it back by that same key to refresh the old parent too.
 */
using CY.Arayuz; using CY.Belge; using CY.Veri;
using System; using System.Collections.Generic; using System.Linq; using System.Text.RegularExpressions;
namespace AkuaDefter
{
    /// <summary>AkuaDefter: su ürünleri yetiştiriciliği. Havuz ve kafeste
    /// yemleme, büyütme (sıcaklığa bağlı büyüme modelli = TGC), ilaçlı arınma ve hasat disiplini, eFCR/sürvi/maliyet,
    /// HAL fiyatı + HKS künyesi/mutabakatı + işletme hesabı.</summary>
    public sealed class AkuaDefterSektoru : ArayuzSektoru
    {
        /// <summary>
        /// Each entry in GirisMaddeleri is a short key, a pipe, and the text shown beside it.
        /// </summary>
        public override Marka Marka { get; } = new()
        {
            Ad = "AkuaDefter", AsciiAd = "AkuaDefter", UrunKodu = "AKD", Sektor = "Su Ürünleri Yetiştiriciliği",
            Slogan = "Havuz ve kafeste yemleme, büyüme, arınma ve hasat takibi", Renk = "#1d4e89", Ikon = "balik", Surum = "1.0.0",
            GirisMaddeleri = new[]
            {
                "yemek|Ünite ünite günlük saha girişi ve besleme tablosundan önerilen yem",
                "artis|Sıcaklığa bağlı büyüme modeli (TGC), örnek tartımla kalibrasyon",
                "kalkan|Derece-gün arınma sayacı, ihbar kilidi ve kilitli hasat",
                "grafik|Parti bazında eFCR, sürvi, maliyet ve yem markası karşılaştırması",
                "terazi|Hasat lotu, kasa etiketi, hal mutabakatı ve HKS künye takibi",
            },
        };

        public override string GirisBasligi => "Havuz ve kafeste yemleme, büyüme, arınma ve hasat tek ekranda.";
        public override string FirmaEtiketi => "İşletme";
        public override string FirmaOrnegi => "Örn. Fırat Kaynak Su Ürünleri Ltd. Şti.";
        public override string DemoFirmaAdi => "Fırat Kaynak Su Ürünleri Ltd. Şti.";

        /// <summary>
        /// Folds Turkish letters to ASCII capitals for TesisOnce; any character not listed passes
        /// through unchanged and is filtered out later if it is not A–Z.
        /// </summary>
        static readonly Dictionary<char, string> TrHarf = new()
        {
            ['ç'] = "C", ['Ç'] = "C", ['ğ'] = "G", ['Ğ'] = "G", ['ı'] = "I", ['İ'] = "I", ['ö'] = "O", ['Ö'] = "O", ['ş'] = "S", ['Ş'] = "S", ['ü'] = "U", ['Ü'] = "U",
        };

        // ============================================================ TESİS — kod en çok 5 harf
        static Kayit TesisOnce(Kayit k, Kayit eski, Uygulama app)
        {
            // Example: "Keban-1" maps to "KEBAN-1" after upper-casing; the regex below strips it
            // to "KEBAN". "Çağ" becomes "CAG".
            string ham = string.Concat(Cevir.Metin(k["kod"]).Select(c => TrHarf.TryGetValue(c, out var t) ? t : c.ToString())).ToUpperInvariant();
            ham = Regex.Replace(ham, "[^A-Z]", "");
            // Codes are capped at five letters, so "HAZARX" is stored as "HAZAR".
            if (ham.Length > 5) ham = ham[..5];
            // If fewer than two letters survive, an edited facility keeps its old code; otherwise
            // a code is generated from "T" plus three hex characters of a new GUID, such as
            // "T3FA". That code skips the letter filter, so it can contain digits.
            k["kod"] = ham.Length >= 2 ? ham : (eski?.MetinVeyaNull("kod") ?? "T" + Guid.NewGuid().ToString("N")[..3].ToUpperInvariant());
            var ay = Akd.Metin(k["aylik_sicaklik"]);
            // The value is cleared only when Akd.AylikCoz rejects it and the text also does not
            // hold exactly 12 runs of digits, dots, commas or minus signs. For example, "5 6 7"
            // has three runs, so it is cleared and a warning is shown.
            if (ay.Length > 0 && Akd.AylikCoz(ay) == null && Regex.Matches(ay, @"[\d.,-]+").Count != 12)
            {
                app.Bildir("uyari", "Aylık sıcaklık 12 değer olmalı; geçersiz değer temizlendi, genel varsayılanlar kullanılacak.");
                k["aylik_sicaklik"] = null;
            }
            return k;
        }

        // ============================================================ ÜNİTE — hacim m³ ve tesis kodu
        static Kayit UniteOnce(Kayit k, Kayit eski, Uygulama app)
        {
            // The facility code is copied onto the unit; it becomes null if the facility row is
            // not found.
            var tesis = Akd.Satir(app, "tesis", k["tesis_id"]);
            k["tesis_kodu"] = tesis?["kod"];
            double en = Akd.F(k["en_m"]), boy = Akd.F(k["boy_m"]), derin = Akd.F(k["su_derinligi_m"]), cevre = Akd.F(k["cevre_m"]);
            // For circular types the area comes from the perimeter as c²/(4π). Example: perimeter
            // 40 m and depth 5 m give 1600/12.566 × 5 ≈ 636.6 m³. Without a perimeter, en is used
            // as the diameter. Rectangular units use en × boy × depth, so 10 × 4 × 1.5 gives 60.0.
            double hacim = k.Metin("unite_tipi") is "dairesel_kafes" or "dairesel_tank"
                ? (cevre > 0 ? Akd.R(cevre * cevre / (4 * Math.PI) * derin, 1) : Akd.R(Math.PI * Math.Pow(en / 2, 2) * derin, 1))
                : Akd.R(en * boy * derin, 1);
            // A zero or negative result is stored as null, so missing dimensions never show as a
            // volume of 0.
            k["hacim_m3"] = hacim > 0 ? hacim : null;
            return k;
        }

        // ============================================================ PARTİ — önkoşullar, oto alanlar, dinlenme, varsayılanlar
        static Kayit PartiOnce(Kayit k, Kayit eski, Uygulama app)
        {
            // The batch always takes its facility from its unit, so the two cannot disagree.
            var unite = Akd.Satir(app, "unite", k["unite_id"]);
            if (unite != null) k["tesis_id"] = Akd.I(unite["tesis_id"]);
            // The closed-batch guard looks at the stored status, so a non-admin cannot reopen a
            // batch by changing durum in the same save.
            if (eski != null && eski.Metin("durum") == "kapandi" && !app.Kimlik.Yonetici)
                throw new Hata("Kapanmış parti değiştirilemez; yalnızca yönetici Parti analizi ekranından yeniden açabilir.");
            // On insert these fields are set from the stocking data, overwriting anything
            // submitted. The live count is the stocked count truncated to a whole number, and the
            // estimated weight starts at the stocking average.
            if (eski == null)
            {
                k["durum"] = "aktif";
                k["mevcut_adet"] = (long)Akd.F(k["stoklama_adet"]);
                k["tahmini_ort_g"] = k["stoklama_ort_g"];
                k["hasat_kilidi"] = "yok";
                k["kapanis_tarihi"] = null;
            }
            var tur = Akd.Tur(app, k["balik_turu_id"]);
            // TGC and target harvest weight are filled from the species only when left blank, so
            // per-batch values entered by hand survive.
            if (k["parti_tgc"] == null && tur != null) k["parti_tgc"] = Akd.N(tur["varsayilan_tgc"]);
            if (k["hedef_hasat_g"] == null && tur != null) k["hedef_hasat_g"] = Akd.I(tur["hedef_hasat_g"]);
            // A missing status counts as active. The query excludes the batch's own id, and uses 0
            // for a new batch, so saving an existing batch does not clash with itself.
            if (unite != null && (k.MetinVeyaNull("durum") ?? "aktif") == "aktif")
            {
                var cakisan = app.Db.Satir(
                    "SELECT `parti_no` FROM `balik_parti` WHERE `unite_id` = ? AND `durum` = 'aktif' AND `id` <> ? LIMIT 1",
                    unite.Id, eski?.Id ?? 0L);
                if (cakisan != null)
                    throw new Hata(unite.Metin("kod") + " ünitesinde zaten aktif parti var (" + cakisan.Metin("parti_no") + "). Bir ünitede aynı anda tek aktif parti olabilir; birleştirmek için Transfer / boylama kaydı girin.");
                // The rest-period warning fires only when a new batch is stocked, and only if
                // DinlenmeKalan returns a positive number of days.
                if (eski == null && Akd.DinlenmeKalan(unite) is { } dk && dk > 0)
                    app.Bildir("uyari", unite.Metin("kod") + " ünitesinin dinlenmesi bitmeden stoklandı (" + dk + " gün kalmıştı); gerekçeyi nota yazın.");
            }
            var yem = Akd.Satir(app, "malzeme", k["yem_malzeme_id"]);
            // Feed tied to a species is rejected for a batch of another species. Feed with no
            // species set is allowed for any batch.
            if (yem != null && !Cevir.Bos(yem["balik_turu_id"]) && Cevir.Tam(yem["balik_turu_id"]) != Cevir.Tam(k["balik_turu_id"]))
                throw new Hata(yem.Metin("ad") + " bu tür için uygun değil.");
            // The old unit id is kept so the after-save hook can also release the unit the batch
            // left.
            if (eski != null && Cevir.Tam(eski["unite_id"]) != Cevir.Tam(k["unite_id"]))
                Akd.Hafiza("bp_eski_unite_" + eski.Id, Cevir.Tam(eski["unite_id"]), false);
            return k;
        }

        /// <summary>
        /// Hooks are keyed by table name; tables without a given hook fall back to the framework's
        /// default behaviour.
        /// </summary>
        public override void Davranislar(Davranis d)
        {
            // ---------- TESİS
            d.Sanal("tesis", "yillik_uretim_kg", (k, app) => Akd.TesisUretim(app, k.Id, Saat.Simdi.Year.ToString(Akd.Inv)));
            // Capacity is in tonnes per year and production in kg, hence the ×1000. Example:
            // 45,000 kg against 60 t/yr gives 75.0 %. The result is null when no capacity is set.
            d.Sanal("tesis", "kapasite_kullanim", (k, app) => Akd.F(k["kapasite_ton_yil"]) > 0
                ? Akd.R(Akd.TesisUretim(app, k.Id, Saat.Simdi.Year.ToString(Akd.Inv)) / (Akd.F(k["kapasite_ton_yil"]) * 1000) * 100, 1) : null);
            // COALESCE makes a facility with no active batches show 0 instead of null.
            d.Sanal("tesis", "canli_biyokutle", (k, app) => Akd.F(app.Db.Deger("SELECT COALESCE(SUM(`biyokutle_kg`), 0) FROM `balik_parti` WHERE `tesis_id` = ? AND `durum` = 'aktif'", k.Id)));
            d.KaydetOnce("tesis", (k, eski, app, _) => TesisOnce(k, eski, app));
            d.DetayEk("tesis", (k, app) => AkdArayuz.TesisOzeti(k, app));

            // ---------- ÜNİTE
            d.Sanal("unite", "biyokutle", (k, app) => Cevir.Bos(k["aktif_parti_id"]) ? 0d : Akd.F(app.Db.Deger("SELECT `biyokutle_kg` FROM `balik_parti` WHERE `id` = ?", Cevir.Tam(k["aktif_parti_id"]))));
            // Density is kg per m³. Example: 1,200 kg in 60 m³ gives 20.0. It is null when the
            // unit has no batch or no volume.
            d.Sanal("unite", "yogunluk", (k, app) => Cevir.Bos(k["aktif_parti_id"]) || Akd.F(k["hacim_m3"]) <= 0 ? null
                : Akd.R(Akd.F(app.Db.Deger("SELECT `biyokutle_kg` FROM `balik_parti` WHERE `id` = ?", Cevir.Tam(k["aktif_parti_id"]))) / Akd.F(k["hacim_m3"]), 1));
            d.KaydetOnce("unite", (k, eski, app, _) => UniteOnce(k, eski, app));
            d.KaydetSonra("unite", (k, eski, app, _) =>
            {
                // Only a real change in volume on an existing unit with a batch queues that batch
                // for recalculation.
                if (eski != null && Akd.F(eski["hacim_m3"]) != Akd.F(k["hacim_m3"]) && !Cevir.Bos(k["aktif_parti_id"]))
                    Akd.PartiYenileIste(app, k["aktif_parti_id"]);
            });
            d.SatirRengi("unite", (k, _) => k.Metin("durum") is "bakimda" or "arizali" ? "kirmizi" : (k.Metin("durum") == "dinlenmede" ? "sari" : null));

            // ---------- MALZEME + LOT
            d.KaydetSonra("malzeme", (k, _, app, _) => Akd.StokYenileIste(app, k.Id));
            // Red when stock is at or below the critical level, or when the days it will last fall
            // below lead time plus three. Example: lead time 7 and 9 days left gives 9 < 10, so
            // red.
            d.SatirRengi("malzeme", (k, _) => (Akd.F(k["kritik_stok"]) > 0 && Akd.F(k["mevcut_stok"]) <= Akd.F(k["kritik_stok"]))
                || (k["gun_yeter"] != null && Cevir.Tam(k["gun_yeter"]) < Cevir.Tam(k["tedarik_gun"]) + 3) ? "kirmizi" : null);
            d.KaydetOnce("malzeme_lot", (k, eski, app, _) =>
            {
                // A new lot starts full only for incoming movement types, with a missing type
                // treated as "alis"; outgoing lots start at 0. On edit, a change of material
                // stores the old material id.
                if (eski == null) { k["kalan_miktar"] = Akd.GirisHareketleri.Contains(k.MetinVeyaNull("hareket_turu") ?? "alis") ? Akd.F(k["miktar"]) : 0d; k["kullanilan_miktar"] = 0; }
                else if (Cevir.Tam(eski["malzeme_id"]) != Cevir.Tam(k["malzeme_id"])) Akd.Hafiza("ml_eski_" + eski.Id, Cevir.Tam(eski["malzeme_id"]), false);
                return k;
            });
            d.KaydetSonra("malzeme_lot", (k, eski, app, _) =>
            {
                Akd.StokYenileIste(app, k["malzeme_id"]);
                // Both the new material and any material the lot was moved away from get their
                // stock recalculated.
                if (Akd.Hafiza("ml_eski_" + k.Id, null, true) is long e && e != 0) Akd.StokYenileIste(app, e);
            });
            d.SilSonra("malzeme_lot", (k, app) => Akd.StokYenileIste(app, k["malzeme_id"]));
            d.DetayEk("malzeme_lot", (k, app) => AkdArayuz.LotIzi(k, app));
            d.SatirRengi("malzeme_lot", (k, _) => k.Metin("lot_durum") == "skt_gecti" ? "kirmizi" : (k.Metin("lot_durum") is "bitti" or "cikis" ? "gri" : null));

            // ---------- PARTİ
            d.KaydetOnce("balik_parti", (k, eski, app, _) => PartiOnce(k, eski, app));
            // The batch is refreshed immediately rather than queued. Its unit is then updated with
            // the closing date, and any unit the batch left is updated with no date.
            d.KaydetSonra("balik_parti", (k, eski, app, _) =>
            {
                Akd.PartiYenile(app, k.Id, denetle: false);
                Akd.UniteGuncelle(app, k["unite_id"], Akd.T(k["kapanis_tarihi"]));
                if (Akd.Hafiza("bp_eski_unite_" + k.Id, null, true) is long e && e != 0) Akd.UniteGuncelle(app, e, null);
            });
            // The unit's pointer is cleared before the batch row disappears, so no unit is left
            // pointing at a deleted batch.
            d.SilOnce("balik_parti", (k, app) => app.Db.Sorgu("UPDATE `unite` SET `aktif_parti_id` = NULL WHERE `aktif_parti_id` = ?", k.Id));
            d.SilSonra("balik_parti", (k, app) => Akd.UniteGuncelle(app, k["unite_id"], null));
            d.DetayEk("balik_parti", (k, app) => AkdArayuz.PartiDurumu(k, app));
            // Colours follow a priority: a notification lock beats a withdrawal lock, which beats
            // an inactive status.
            d.SatirRengi("balik_parti", (k, _) => k.Metin("hasat_kilidi") == "ihbar" ? "kirmizi" : (k.Metin("hasat_kilidi") == "arinma" ? "mavi" : (k.Metin("durum") != "aktif" ? "gri" : null)));

            // ---------- GÜNLÜK KAYIT
            d.KaydetOnce("gunluk_kayit", (k, eski, app, kalemler) =>
            {
                // The role check runs only on the transition into "onaylandi", so re-saving an
                // already approved record by field staff is not blocked. The approver is null when
                // no user is logged in.
                if (k.Metin("onay_durumu") == "onaylandi" && (eski == null || eski.Metin("onay_durumu") != "onaylandi"))
                {
                    if (Akd.Rol(app) == "saha") throw new Hata("Günlük kaydı yalnızca üretim sorumlusu onaylayabilir.");
                    k["onaylayan"] = app.Kimlik.Kullanici?.Id;
                }
                return Akd.GunlukOnce(k, eski, app, kalemler);
            });
            d.KaydetSonra("gunluk_kayit", (k, eski, app, _) => Akd.GunlukSonra(k, eski, app));
            d.SilOnce("gunluk_kayit", (k, app) => Akd.GunlukSilOnce(k, app));
            d.SilSonra("gunluk_kayit", (k, app) => Akd.GunlukSilSonra(k, app));
            d.DetayEk("gunluk_kayit", (k, app) => AkdArayuz.GunlukKayitDugmeleri(k, app));
            d.SatirRengi("gunluk_kayit", (k, _) => Cevir.Tam(k["eksik_unite"]) > 0 ? "sari" : null);

            // ---------- SU ÖLÇÜM
            d.KaydetOnce("su_olcum", (k, eski, app, _) => Akd.SuOlcumOnce(k, eski, app));
            d.KaydetSonra("su_olcum", (k, eski, app, _) =>
            {
                // The alarm message appears only for a new measurement that already carries an
                // alarm but records no action taken.
                if (eski == null && k.Metin("alarm_durumu") == "alarm" && Cevir.Bos(k["alinan_onlem"]))
                    app.Bildir("hata", "Su kalitesi alarmı: " + k.Metin("alarm_nedeni") + ". Önlem alıp kayda \"alınan önlem\" girin.");
            });
            d.SatirRengi("su_olcum", (k, _) => k.Metin("alarm_durumu") == "alarm" ? "kirmizi" : (k.Metin("alarm_durumu") == "uyari" ? "sari" : null));

            // ---------- ÖRNEK TARTIM
            d.KaydetOnce("ornek_tartim", (k, eski, app, kalemler) =>
            {
                // Field staff cannot make a new weighing overwrite batch biomass; the flag is
                // forced off before TartimOnce runs.
                if (eski == null && Akd.Rol(app) == "saha") k["biyokutle_guncelle"] = 0;
                if (eski != null && Cevir.Tam(eski["balik_parti_id"]) != Cevir.Tam(k["balik_parti_id"])) Akd.Hafiza("ot_eski_" + eski.Id, Cevir.Tam(eski["balik_parti_id"]), false);
                return Akd.TartimOnce(k, eski, app, kalemler);
            });
            d.KaydetSonra("ornek_tartim", (k, eski, app, _) =>
            {
                Akd.PartiYenileIste(app, k["balik_parti_id"]);
                // As with lots, both the current batch and any batch the weighing was moved away
                // from are queued for recalculation.
                if (Akd.Hafiza("ot_eski_" + k.Id, null, true) is long e && e != 0) Akd.PartiYenileIste(app, e);
            });
            d.SilSonra("ornek_tartim", (k, app) => Akd.PartiYenileIste(app, k["balik_parti_id"]));
            // Yellow unless the sample is marked sufficient and the deviation stays within ±10 %.
            // For example, −12 % is yellow.
            d.SatirRengi("ornek_tartim", (k, _) => Cevir.Tam(k["ornek_yeterli"]) == 1 && Math.Abs(Akd.F(k["sapma_yuzde"])) <= 10 ? null : "sari");

            // ---------- TRANSFER
            d.KaydetOnce("transfer", (k, eski, app, _) => Akd.TransferOnce(k, eski, app));
            d.KaydetSonra("transfer", (k, eski, app, _) => Akd.TransferSonra(k, eski, app));
            d.SilOnce("transfer", (k, app) => Akd.TransferSilOnce(k, app));
            d.SilSonra("transfer", (k, app) => Akd.TransferSilSonra(k, app));

            // ---------- TEDAVİ
            d.KaydetOnce("tedavi", (k, eski, app, _) => Akd.TedaviOnce(k, eski, app));
            d.KaydetSonra("tedavi", (k, eski, app, _) => Akd.TedaviSonra(k, eski, app));
            // Deleting a treatment restores the drug's stock picture and recalculates the batch's
            // withdrawal state.
            d.SilSonra("tedavi", (k, app) => { Akd.StokYenileIste(app, k["ilac_id"]); Akd.PartiYenileIste(app, k["balik_parti_id"]); });
            d.DetayEk("tedavi", (k, app) => AkdArayuz.ArinmaSayaci(k, app));
            // An open notification lock shows red ahead of an ongoing withdrawal, which shows
            // blue.
            d.SatirRengi("tedavi", (k, _) => Cevir.Tam(k["ihbar_gerekli"]) == 1 && Cevir.Tam(k["ihbar_kilidi_kaldirildi"]) != 1 ? "kirmizi" : (k.Metin("arinma_durumu") == "suruyor" ? "mavi" : null));

            // ---------- HASAT
            d.KaydetOnce("hasat", (k, eski, app, kalemler) => Akd.HasatOnce(k, eski, app, kalemler));
            d.KaydetSonra("hasat", (k, eski, app, _) => Akd.HasatSonra(k, eski, app));
            d.SilSonra("hasat", (k, app) => Akd.HasatSilSonra(k, app));
            d.SatirRengi("hasat", (k, _) => Cevir.Tam(k["kilit_asildi"]) == 1 ? "kirmizi" : (k.Metin("lot_durum") == "sevk_edildi" ? "gri" : null));

            // ---------- SEVKİYAT
            d.Varsayilan("sevkiyat", "kdv_orani", app => app.SektorAyar("kdv_orani", 1));
            d.KaydetOnce("sevkiyat", (k, eski, app, kalemler) => Akd.SevkOnce(k, eski, app, kalemler));
            d.KaydetSonra("sevkiyat", (k, eski, app, _) => Akd.SevkSonra(k, eski, app));
            d.SilOnce("sevkiyat", (k, app) => Akd.SevkSilOnce(k, app));
            d.SilSonra("sevkiyat", (k, app) => Akd.SevkSilSonra(k, app));
            // Priority order is: cancelled is grey, then pending tag is yellow, then awaiting
            // market price is blue.
            d.SatirRengi("sevkiyat", (k, _) => k.Metin("durum") == "iptal" ? "gri" : (k.Metin("kunye_durum") == "bekliyor" ? "sari" : (k.Metin("fiyat_durum") == "hal_bekliyor" ? "mavi" : null)));

            // ---------- CARİ + FİNANS
            d.Sanal("cari", "bakiye", (k, app) => Akd.CariBakiye(app, k.Id));
            d.DetayEk("cari", (k, app) => AkdArayuz.CariOzeti(k, app));
            d.KaydetOnce("finans_hareket", (k, eski, app, _) => Akd.FinansOnce(k, eski, app));
            d.KaydetSonra("finans_hareket", (k, eski, app, _) => Akd.FinansSonra(k, eski, app));
            // Only payments linked to a shipment trigger a re-sync of that shipment's payment
            // state.
            d.SilSonra("finans_hareket", (k, app) => { if (!Cevir.Bos(k["sevkiyat_id"])) Akd.SevkOdemeYenile(app, k["sevkiyat_id"]); });
            d.SatirRengi("finans_hareket", (k, _) => k.Metin("hareket_turu") == "gider" ? "sari" : (k.Metin("hareket_turu") == "tahsilat" ? "yesil" : null));

            // ---------- BELGE İZİNLERİ — uyarı eşiği 60 gün
            d.Sanal("belge_izin", "durum", (k, _) => Cevir.Bos(k["bitis"]) ? "suresiz"
                : (string.CompareOrdinal(Akd.T(k["bitis"]), Tr.Bugun()) < 0 ? "suresi_doldu" : (string.CompareOrdinal(Akd.T(k["bitis"]), Tr.TarihEkle(Tr.Bugun(), 60, "day")) <= 0 ? "yaklasan" : "gecerli")));
            d.KaydetSonra("belge_izin", (k, eski, app, _) =>
            {
                // A farming licence with a facility and a positive capacity copies its capacity,
                // number and start date onto the facility row.
                if (k.Metin("belge_turu") == "yetistiricilik_belgesi" && !Cevir.Bos(k["tesis_id"]) && Akd.F(k["kapasite_ton_yil"]) > 0)
                    app.Db.Guncelle("tesis", new Kayit { ["kapasite_ton_yil"] = Akd.F(k["kapasite_ton_yil"]), ["yetistiricilik_belge_no"] = k["belge_no"], ["belge_tarihi"] = Cevir.Bos(k["baslangic"]) ? null : k["baslangic"] }, Cevir.Tam(k["tesis_id"]));
            });
            d.SatirRengi("belge_izin", (k, _) => k.Metin("durum") == "suresi_doldu" ? "kirmizi" : (k.Metin("durum") == "yaklasan" ? "sari" : null));

            // ---------- PANO
            d.PanoOzel(6, AkdArayuz.PanoBugun);
            d.PanoOzel(7, AkdArayuz.PanoKapasite);

            // ---------- RAPORLAR + BELGELER + SAYFALAR + TESTLER
            d.Rapor("parti-performans", AkdRaporlar.PartiPerformans);
            d.Rapor("olum-analizi", AkdRaporlar.OlumAnalizi);
            d.Rapor("canli-stok", AkdRaporlar.CanliStok);
            d.Rapor("ilac-defteri", AkdRaporlar.IlacDefteri);
            d.BelgeYaz("hasat-lot", AkdBelgeler.HasatLot);
            d.BelgeYaz("sevk-irsaliyesi", AkdBelgeler.SevkIrsaliyesi);
            d.BelgeYaz("parti-karti", AkdBelgeler.PartiKarti);
            d.Sayfa("saha-girisi", SahaGirisiSayfasi.Ciz);
            d.Sayfa("ciftlik-haritasi", CiftlikHaritasiSayfasi.Ciz);
            d.Sayfa("parti-analiz", PartiAnalizSayfasi.Ciz);
            d.Sayfa("hal-mutabakat", HalMutabakatSayfasi.Ciz);
            d.Demo(AkdDemo.Yukle);
            AkdTestler.Kaydet(d);
        }

        /// <summary>
        /// The iterator is lazy, so each query runs only when enumeration reaches it. Scenarios
        /// that need a record are skipped when DegerTam yields 0, while the last two report
        /// scenarios are always returned.
        /// </summary>
        public override IEnumerable<EkranSenaryosu> EkranSenaryolari(Uygulama app)
        {
            // These look up demo facilities by their fixed codes.
            var kbn = app.Db.DegerTam("SELECT `id` FROM `tesis` WHERE `kod` = 'KBN' LIMIT 1");
            var hzr = app.Db.DegerTam("SELECT `id` FROM `tesis` WHERE `kod` = 'HZR' LIMIT 1");
            if (hzr != 0) yield return new EkranSenaryosu("sayfa-saha-girisi-tablo", "s:saha-girisi", new { tesis = hzr, mod = "tablo" });
            if (kbn != 0) yield return new EkranSenaryosu("sayfa-saha-girisi-keban", "s:saha-girisi", new { tesis = kbn });
            if (kbn != 0) yield return new EkranSenaryosu("sayfa-ciftlik-haritasi-kilit", "s:ciftlik-haritasi", new { tesis = kbn, olcut = "kilit" });
            var enBuyukParti = app.Db.DegerTam("SELECT `id` FROM `balik_parti` WHERE `durum` = 'aktif' ORDER BY `biyokutle_kg` DESC LIMIT 1");
            if (enBuyukParti != 0) yield return new EkranSenaryosu("sayfa-parti-analiz-parti", "s:parti-analiz", new { parti = enBuyukParti });
            var ihbarliParti = app.Db.DegerTam("SELECT `id` FROM `balik_parti` WHERE `hasat_kilidi` = 'ihbar' LIMIT 1");
            if (ihbarliParti != 0) yield return new EkranSenaryosu("sayfa-parti-analiz-ihbar", "s:parti-analiz", new { parti = ihbarliParti });
            var halBekleyenSevk = app.Db.DegerTam("SELECT `id` FROM `sevkiyat` WHERE `fiyat_durum` = 'hal_bekliyor' LIMIT 1");
            if (halBekleyenSevk != 0) yield return new EkranSenaryosu("sayfa-hal-mutabakat-sevk", "s:hal-mutabakat", new { sevk = halBekleyenSevk });
            yield return new EkranSenaryosu("rapor-olum-analizi", "r:olum-analizi");
            yield return new EkranSenaryosu("rapor-ilac-defteri", "r:ilac-defteri");
        }
    }
}
