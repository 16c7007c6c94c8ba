/*
 * Renders three printable PDF documents into a BelgeYazici: a harvest lot sheet with crate labels,
 * a shipment and e-invoice preparation dump, and a batch traceability card. Each public method
 * takes the record being printed, looks up related rows through Akd helpers and the Uygulama
 * instance, and then writes to the BelgeYazici in a fixed order. That order is summary boxes in
 * two columns, an item table, totals, optional sections and signatures, and it sets the page
 * layout. Text taken from stored records is mostly passed through K before insertion, because
 * values are wrapped in ** markers for bold.
 */
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace AkuaDefter;

/// <summary>Basılabilir PDF belgeleri: hasat lotu, e-İrsaliye / e-Fatura hazırlık dökümü, parti kartı.
/// Bunlar resmî belgenin yerini tutmaz — entegratör ve resmî portal hazırlık çıktılarıdır.</summary>
public static class AkdBelgeler
{
    /// <summary>
    /// Escapes text through BelgeBicim.Kacis and turns null into an empty string, so nullable Metin
    /// results can be passed straight in.
    /// </summary>
    private static string K(string s) => BelgeBicim.Kacis(s ?? string.Empty);

    /// <summary>
    /// Builds the species label as name plus Latin name in parentheses, e.g. "Levrek (Dicentrarchus
    /// labrax)". The parenthesised part is added only when latince_ad is not empty. The result is
    /// not escaped, so callers wrap it in K.
    /// </summary>
    private static string TurAdi(Kayit? tur) =>
        (tur?.Metin("ad") ?? string.Empty) + (Cevir.Bos(tur?["latince_ad"]) ? string.Empty : " (" + tur!.Metin("latince_ad") + ")");

    // --- Hasat lotu ------------------------------------------------------

    /// <summary>Hasat lotu: gıda güvenliği ve izlenebilirlik belgesi, kasa etiketleriyle birlikte.</summary>
    public static void HasatLot(BelgeYazici b, Kayit kayit, Uygulama app)
    {
        // Any of these lookups can return null. Later code uses ?. and fallbacks so a harvest with
        // a missing batch still prints.
        var p = Akd.Satir(app, "balik_parti", kayit["balik_parti_id"]);
        var tesis = Akd.Satir(app, "tesis", kayit["tesis_id"]);
        var tur = Akd.Tur(app, p?["balik_turu_id"]);
        var kalemler = app.Kalemler("hasat", kayit.Id);
        // Traceability is only computed when the batch exists, so every later use of iz checks for
        // null first.
        var iz = p != null ? Akd.PartiIzlenebilirlik(app, p) : null;
        Kayit? koken = p;
        // Takes the last entry of iz.Ust, the head of the ancestor chain. With no ancestors it
        // stays as the batch itself. Supplier, fry lot and health certificate in the food safety
        // box are read from this root batch.
        if (iz != null) foreach (var u in iz.Ust) koken = u;       // zincirin başı — yavru kökeni
        var firma = Cevir.Metin(app.Ayar("firma_adi"));

        // Fasting text shows actual hours with one decimal and the species minimum. For example,
        // 36 and 24 give "36 saat (en az 24 saat)". A justification, if present, goes on a new
        // line. With no fasting value the cell is "—".
        string aclik = kayit["aclik_saat"] != null
            ? Tr.SayiKisa(kayit["aclik_saat"], 1) + " saat (en az "
              + Tr.SayiKisa(tur?["min_aclik_saat"] ?? 0, 4) + " saat)"
              + (Cevir.Bos(kayit["aclik_gerekcesi"]) ? string.Empty : "\n" + K(kayit.Metin("aclik_gerekcesi")))
            : "—";
        // True only when traceability exists and lists at least one treatment. It controls both
        // the withdrawal wording below and whether section 3's treatment table is printed.
        bool tedavili = iz != null && iz.Tedaviler.Count > 0;
        // When the lock was overridden (kilit_asildi equals 1), the bold warning and the escaped
        // reason replace the normal text. Otherwise the text says whether treatments follow
        // further down.
        var arinma = Cevir.Tam(kayit["kilit_asildi"]) == 1
            ? "**Kilit yönetici gerekçesiyle aşıldı** (insan tüketimine sevk edilmez): " + K(kayit.Metin("kilit_asim_gerekcesi"))
            : "Hasat anında arınma ve ihbar kilidi yok" + (tedavili ? " (tedaviler aşağıda)" : "; tedavi kaydı yok");
        // Escaped once here and reused in the summary box and in every crate label.
        var lotNo = K(kayit.Metin("lot_no"));
        var tarih = Tr.TarihSaatBicim(kayit["hasat_tarihi"]);

        // 1) İzlenebilirlik özeti — iç evrak
        b.IkiSutun(sol =>
        {
            // The left box holds lot identity. The certificate line is trimmed only of whitespace,
            // so the fixed labels still print when the facility numbers are empty.
            sol.Kutu("Hasat lotu", k =>
                k.TanimTablosu([
                    ("Lot no", "**" + lotNo + "**"),
                    ("Hasat", tarih + " · " + app.Goster("hasat", "hasat_turu", kayit["hasat_turu"])),
                    ("Yöntem", app.Goster("hasat", "hasat_yontemi", kayit["hasat_yontemi"])),
                    ("Tür", K(TurAdi(tur))),
                    ("Tesis / ünite", K((tesis?.Metin("ad") ?? string.Empty) + " · " + app.GorunumAdi("unite", Cevir.Tam(kayit["unite_id"])))),
                    ("Belge no", K(("Yetiştiricilik " + tesis?.Metin("yetistiricilik_belge_no") + " · İşletme kayıt " + tesis?.Metin("isletme_kayit_no"))
                        .Trim()))]));
        }, sag =>
        {
            // The right box holds food safety data. Each part of the origin line falls back to "—"
            // on its own when the root batch or its field is missing.
            sag.Kutu("Gıda güvenliği", k =>
                k.TanimTablosu([
                    ("Parti", K((p?.Metin("parti_no") ?? string.Empty) + " · stoklama " + Tr.TarihBicim(p?["stoklama_tarihi"]))),
                    ("Son yemleme", Tr.TarihSaatBicim(kayit["son_yemleme"])),
                    ("Aç bırakma", aclik),
                    ("İlaç arınması", arinma),
                    ("Yavru kökeni", K(((koken != null && !Cevir.Bos(koken["tedarikci_id"]) ? app.GorunumAdi("cari", Cevir.Tam(koken["tedarikci_id"])) : "—")
                        + " · lot " + (koken?.MetinVeyaNull("yavru_lot_no") ?? "—")
                        + " · sağlık belgesi " + (koken?.MetinVeyaNull("saglik_belge_no") ?? "—")).Trim()))]));
        });

        // 2) Kalemler ve kasa etiketi kaynağı
        double toplamKg = 0; long toplamAdet = 0, toplamKasa = 0;
        var satirlar = new List<IReadOnlyList<string>>();
        foreach (var k in kalemler)
        {
            // Totals are built up in the same pass that builds the rows, so they always match the
            // printed items.
            toplamKg += Akd.F(k["kg"]); toplamAdet += Cevir.Tam(k["adet"]); toplamKasa += Cevir.Tam(k["kasa_adet"]);
            // An unknown size class code gives an empty cell instead of the raw code.
            satirlar.Add([Akd.BoySiniflari.GetValueOrDefault(k.Metin("boy_sinifi")) ?? string.Empty,
                app.Goster("hasat_kalem", "kalite", k["kalite"]), Tr.SayiBicim(k["adet"], 0), Tr.SayiBicim(k["ort_g"], 1),
                Tr.SayiBicim(k["kg"], 1), app.Goster("hasat_kalem", "kasa_tipi", k["kasa_tipi"]),
                Tr.SayiBicim(k["kasa_adet"], 0), Tr.SayiBicim(k["buz_kg"], 0)]);
        }
        // Columns 2, 3, 4, 6 and 7 are numeric and right-aligned. Column 5 (crate type) is text.
        b.Tablo(["Boy sınıfı", "Kalite", "Adet", "Ort. g", "Kg", "Kasa", "Kasa adedi", "Buz (kg)"], satirlar, sagSutunlar: [2, 3, 4, 6, 7]);
        var toplamlar = new List<(string, string)>
        {
            ("Toplam", Tr.SayiBicim(toplamKg, 1) + " kg"), ("Adet", Tr.SayiBicim(toplamAdet, 0)), ("Kasa", Tr.SayiBicim(toplamKasa, 0))
        };
        // The count difference is only meaningful for a full harvest ("tam"), so partial harvests
        // omit that line.
        if (kayit.Metin("hasat_turu") == "tam")
            toplamlar.Add(("Sayım farkı", Tr.SayiBicim(kayit["sayim_farki_adet"], 0) + " adet (%" + Tr.SayiKisa(kayit["sayim_farki_yuzde"]) + ")"));
        b.Toplamlar(toplamlar);

        // 3) İzlenebilirlik dökümü — tedaviler (ataları dahil) + yem lotları
        if (tedavili)
        {
            // The treatment list comes from the traceability chain, so it includes ancestor
            // batches' treatments as the heading says.
            b.Bolum("Tedavi ve arınma kayıtları (atalar dahil)");
            b.Tablo(["No", "Tarih", "Tanı", "İlaç", "Arınma", "Durum"],
                iz!.Tedaviler.Select(t => new[]
                {
                    K(t.Metin("tedavi_no")), Tr.TarihBicim(t["baslangic"]) + " – " + Tr.TarihBicim(t["bitis"]),
                    Akd.Tanilar.GetValueOrDefault(t.Metin("tani")) ?? t.Metin("tani"),
                    K(app.GorunumAdi("malzeme", Cevir.Tam(t["ilac_id"]))),
                    Cevir.Bool(t["arinma_derece_gun"]) ? Tr.SayiBicim(t["arinma_toplam_dg"], 0) + " / " + Tr.SayiBicim(t["arinma_derece_gun"], 0) + " °C-gün" : "—",
                    app.Goster("tedavi", "arinma_durumu", t["arinma_durumu"])
                }));
        }
        if (iz != null && iz.YemLotlari.Count > 0)
        {
            // Only the last eight feed lots in list order are shown. For example, with 11 lots
            // Skip(3) keeps items 4 to 11, and with 5 lots Skip(0) keeps all.
            b.Bolum("Verilen yem lotları (son 8)");
            b.Tablo(["Yem", "Lot", "SKT", "Dönem", "Kg"],
                iz.YemLotlari.Skip(Math.Max(iz.YemLotlari.Count - 8, 0)).Select(l => new[]
                {
                    K(l.Metin("malzeme")), K(l.Metin("lot_no")), Tr.TarihBicim(l["skt"]), Tr.TarihBicim(l["ilk"]) + " – " + Tr.TarihBicim(l["son"]), Tr.SayiBicim(l["kg"], 0)
                }), sagSutunlar: [4]);
        }

        // 4) Kasa etiketi ızgarası
        var kasalar = kalemler.Take(12).Select(k =>
        {
            // Labels are made for at most the first 12 items, since the query above uses Take(12).
            var kasaAdet = Cevir.Tam(k["kasa_adet"]);
            // Average kg per crate. For example, 120 kg over 6 crates gives ~20 kg. When the crate
            // count is zero, the whole item weight is shown as if it were one crate, which avoids
            // dividing by zero.
            var ortKasa = kasaAdet > 0 ? Akd.F(k["kg"]) / kasaAdet : Akd.F(k["kg"]);
            // The label title is the species name, or "Balık" when the species or its name is
            // missing. The place line trims spaces and slashes so a missing district or province
            // does not leave a dangling "/".
            return new KutuIcerigi(tur?.MetinVeyaNull("ad") ?? "Balık",
            [
                K((Akd.BoySiniflari.GetValueOrDefault(k.Metin("boy_sinifi")) ?? string.Empty) + " · " + app.Goster("hasat_kalem", "kalite", k["kalite"]) + " · ~" + Tr.SayiKisa(ortKasa, 1) + " kg / kasa"),
                "Lot: **" + lotNo + "**", "Hasat: " + Tr.TarihBicim(kayit["hasat_tarihi"]) + " · Üretim yöntemi: Yetiştiricilik",
                K(firma), K((tesis?.Metin("ilce") + " / " + tesis?.Metin("il")).Trim(' ', '/') + " · Türkiye"),
                "0–4 °C'de buzlu muhafaza ediniz."
            ]);
        }).ToList();
        // The label section is skipped entirely for a harvest with no items.
        if (kasalar.Count > 0)
        {
            b.Bolum("Kasa etiketleri");
            // Labels are printed in rows of three. For example, 7 labels give rows of 3, 3 and 1.
            for (int i = 0; i < kasalar.Count; i += 3) b.Kutular(kasalar.Skip(i).Take(3).ToArray());
        }
        b.Imzalar("Hasat sorumlusu", "Teslim alan");
    }

    // --- e-İrsaliye / e-Fatura hazırlık dökümü ---------------------------

    /// <summary>Sevk irsaliyesi / e-Fatura hazırlık dökümü. Resmî e-İrsaliye / e-Fatura YERİNE GEÇMEZ;
    /// resmî belge entegratör veya GİB portalı üzerinden düzenlenir. Tutar varsa "Yalnız:" yazısıyla biter.</summary>
    public static void SevkIrsaliyesi(BelgeYazici b, Kayit kayit, Uygulama app)
    {
        var cari = Akd.Satir(app, "cari", kayit["cari_id"]);
        var kalemler = app.Kalemler("sevkiyat", kayit.Id);
        // A wholesale-market sale with a pending price switches the totals to an estimate and
        // suppresses the amount-in-words note.
        bool halKaydi = kayit.Metin("fiyat_durum") == "hal_bekliyor";

        var alici = new List<(string, string)>
        {
            ("Ünvan", "**" + K(cari?.Metin("unvan")) + "**"),
            ("VKN / TCKN", K((cari?.Metin("vkn_tckn") + " · " + cari?.Metin("vergi_dairesi")).Trim(' ', '·'))),
            ("Adres", K((cari?.Metin("adres") + " " + cari?.Metin("ilce") + " / " + cari?.Metin("il")).Trim(' ', '/'))),
            ("Telefon", Tr.TelefonBicim(cari?.Metin("telefon") ?? string.Empty))
        };
        // The market row is added only when the customer has a market name.
        if (!Cevir.Bos(cari?["hal_adi"])) alici.Add(("Hal", K(cari!.Metin("hal_adi"))));
        var sevk = new List<(string, string)>
        {
            ("Sevk no", "**" + K(kayit.Metin("sevk_no")) + "**"), ("Sevk zamanı", Tr.TarihSaatBicim(kayit["tarih"])),
            ("Satış türü", app.Goster("sevkiyat", "satis_turu", kayit["satis_turu"])),
            ("Araç / şoför", K((kayit.Metin("arac_plaka") + " · " + kayit.Metin("sofor") + " " + Tr.TelefonBicim(kayit.Metin("sofor_telefon"))).Trim(' ', '·'))),
            ("Varış", K(kayit.Metin("varis_yeri"))),
            ("HKS künye no", Cevir.Bos(kayit["kunye_no"]) ? app.Goster("sevkiyat", "kunye_durum", kayit["kunye_durum"]) : K(kayit.Metin("kunye_no"))),
            ("İrsaliye / ETTN", K((kayit.Metin("irsaliye_no") + " " + kayit.Metin("e_irsaliye_ettn")).Trim()))
        };
        b.IkiSutun(sol => sol.Kutu("Alıcı", k => k.TanimTablosu(alici)),
                   sag => sag.Kutu("Sevk", k => k.TanimTablosu(sevk)));

        // Items are numbered from 1 using Akd.Inv. Each item resolves its harvest and then that
        // harvest's batch to name the product. If the chain breaks, the product reads "Taze
        // balık".
        var satirlar = kalemler.Select((k, i) =>
        {
            var hasat = Akd.Satir(app, "hasat", k["hasat_id"]);
            var parti = hasat != null ? Akd.Satir(app, "balik_parti", hasat["balik_parti_id"]) : null;
            return new[]
            {
                (i + 1).ToString(Akd.Inv),
                parti != null ? K(app.GorunumAdi("balik_turu", Cevir.Tam(parti["balik_turu_id"]))) : "Taze balık",
                K(hasat?.Metin("lot_no") ?? "—"),
                Akd.BoySiniflari.GetValueOrDefault(k.Metin("boy_sinifi")) ?? string.Empty,
                app.Goster("sevkiyat_kalem", "kalite", k["kalite"]),
                Tr.SayiBicim(k["kasa_adet"], 0), Tr.SayiBicim(k["kg"], 1),
                Akd.F(k["birim_fiyat"]) > 0 ? Tr.ParaBicim(k["birim_fiyat"]) : "Hal fiyatı",
                Akd.F(k["tutar"]) > 0 ? Tr.ParaBicim(k["tutar"]) : "—"
            };
        }).ToList();
        // Columns 5 to 8 (crates, kg, unit price, amount) are right-aligned.
        b.Tablo(["#", "Ürün", "Hasat lotu", "Boy", "Kalite", "Kasa", "Kg", "Birim fiyat", "Tutar"], satirlar, sagSutunlar: [5, 6, 7, 8]);

        var toplamlar = new List<(string, string)>
        {
            ("Toplam miktar", Tr.SayiBicim(kayit["toplam_kg"], 1) + " kg · " + Tr.SayiBicim(kayit["toplam_kasa"], 0) + " kasa")
        };
        if (halKaydi)
        {
            toplamlar.Add(("Fiyat", "Hal satışında sonradan kesinleşecek"));
            // A missing estimated amount prints as zero.
            toplamlar.Add(("Tahmini net", Tr.ParaBicim(kayit["tahmini_tutar"] ?? 0)));
        }
        else
        {
            toplamlar.Add(("Brüt satış", Tr.ParaBicim(kayit["ara_toplam"] ?? 0)));
            // The VAT line appears only when VAT is positive, with the rate in the label.
            if (Akd.F(kayit["kdv_toplam"]) > 0) toplamlar.Add(("KDV (%" + Tr.SayiKisa(kayit["kdv_orani"]) + ")", Tr.ParaBicim(kayit["kdv_toplam"])));
            // Each deduction (commission, market fee, withholding, freight) is listed with a minus
            // sign only when its amount is positive. Percentages are shown in the labels, freight
            // has none.
            foreach (var (f, et) in new[]
            {
                ("komisyon_tutar", "Komisyon (%" + Tr.SayiKisa(kayit["komisyon_yuzde"]) + ")"),
                ("rusum_tutar", "Rüsum (%" + Tr.SayiKisa(kayit["rusum_yuzde"]) + ")"),
                ("stopaj_tutar", "Stopaj (%" + Tr.SayiKisa(kayit["stopaj_yuzde"]) + ")"),
                ("nakliye_tutar", "Nakliye")
            })
                if (Akd.F(kayit[f]) > 0) toplamlar.Add(("− " + et, Tr.ParaBicim(kayit[f])));
            // The net receivable is printed after the deductions. A missing value prints as zero.
            toplamlar.Add(("Net alacak", Tr.ParaBicim(kayit["net_tutar"] ?? 0)));
        }
        b.Toplamlar(toplamlar);

        // The amount in words is written only for a priced sale with a positive net amount. An
        // e-Müstahsil sale gets the receipt wording. Other sales get the invoice type and number.
        // The due date is appended in both cases.
        if (!halKaydi && Akd.F(kayit["net_tutar"]) > 0)
            b.Not("Yalnız: " + Tr.Yaziyla(kayit.Ondalik("net_tutar")) + ". "
                  + (kayit.Metin("fatura_turu") == "e_mustahsil"
                      ? "e-Müstahsil makbuzu alıcı tarafından düzenlenir; KDV uygulanmaz, gelir vergisi stopajı kesilir."
                      : "Fatura: " + app.Goster("sevkiyat", "fatura_turu", kayit["fatura_turu"]) + " " + K(kayit.Metin("fatura_no")))
                  + " Vade: " + Tr.TarihBicim(kayit["vade_tarihi"]) + ".");
        // This note is printed on every shipment dump, priced or not.
        b.Not("Taze / soğutulmuş su ürünü, 0–4 °C. Ürün izlenebilirliği hasat lot numarasıyla sağlanır. "
              + "Bu belge e-İrsaliye / e-Fatura için hazırlanmış veri dökümüdür; resmî belge entegratör ya da GİB portalı üzerinden düzenlenir.");
        b.Imzalar("Teslim eden", "Teslim alan");
    }

    // --- Parti izlenebilirlik kartı --------------------------------------

    /// <summary>Parti izlenebilirlik kartı. Hasat lotlarıyla (lot_no) ilişkisi: parti kartı
    /// parti bazlı, lotlar hasat anı bazlı — soy ağacı bölümünde zincir gösterilir.</summary>
    public static void PartiKarti(BelgeYazici b, Kayit kayit, Uygulama app)
    {
        var tur = Akd.Tur(app, kayit["balik_turu_id"]);
        // The analysis supplies the period, the performance figures and the cost breakdown used in
        // the sections below.
        var an = Akd.PartiAnaliz(app, kayit);
        var maliyet = an.Maliyet;
        var iz = Akd.PartiIzlenebilirlik(app, kayit);

        b.IkiSutun(sol =>
        {
            sol.Kutu("Parti", k => k.TanimTablosu(
            [
                ("Parti no", "**" + K(kayit.Metin("parti_no")) + "** · " + app.Goster("balik_parti", "durum", kayit["durum"])),
                ("Tür", K(TurAdi(tur))),
                ("Tesis / ünite", K(app.GorunumAdi("tesis", Cevir.Tam(kayit["tesis_id"])) + " · " + app.GorunumAdi("unite", Cevir.Tam(kayit["unite_id"])))),
                ("Kaynak", app.Goster("balik_parti", "kaynak", kayit["kaynak"])
                    + (Cevir.Bos(kayit["tedarikci_id"]) ? string.Empty : " · " + K(app.GorunumAdi("cari", Cevir.Tam(kayit["tedarikci_id"]))))),
                ("Yavru lotu / sağlık belgesi", K((kayit.MetinVeyaNull("yavru_lot_no") is { Length: > 0 } yavruLot ? yavruLot : "—") + " / " + (kayit.MetinVeyaNull("saglik_belge_no") is { Length: > 0 } saglikBelge ? saglikBelge : "—"))),
                ("Stoklama", Tr.TarihBicim(kayit["stoklama_tarihi"]) + " · " + Tr.SayiBicim(kayit["stoklama_adet"], 0) + " adet × " + Tr.SayiKisa(kayit["stoklama_ort_g"], 1) + " g = " + Tr.SayiBicim(kayit["stoklama_kg"], 0) + " kg")
            ]));
        }, sag =>
        {
            // The size class is derived from the species and the estimated mean weight, not from a
            // weighing.
            sag.Kutu("Güncel durum (model tahmini)", k => k.TanimTablosu(
            [
                ("Mevcut adet", Tr.SayiBicim(kayit["mevcut_adet"], 0)),
                ("Ortalama ağırlık", Tr.SayiBicim(kayit["tahmini_ort_g"], 1) + " g · " + Akd.BoyEtiket(Akd.BoySinifi(tur, Akd.F(kayit["tahmini_ort_g"])))),
                ("Biyokütle / yoğunluk", Tr.SayiBicim(kayit["biyokutle_kg"], 0) + " kg · " + Tr.SayiBicim(kayit["yogunluk_kg_m3"], 1) + " kg/m³"),
                ("Son tartım", Cevir.Bos(kayit["son_tartim_tarihi"]) ? "—" : Tr.TarihBicim(kayit["son_tartim_tarihi"]) + " · " + Tr.SayiBicim(kayit["son_tartim_ort_g"], 1) + " g"),
                ("Model TGC", AkdArayuz.Bicim(Akd.N(kayit["model_tgc"]), 3)),
                ("Hasat kilidi", app.Goster("balik_parti", "hasat_kilidi", kayit["hasat_kilidi"])
                    + (Cevir.Bos(kayit["arinma_bitis"]) ? string.Empty : " · arınma ~" + Tr.TarihBicim(kayit["arinma_bitis"])))
            ]));
        });

        // The section heading carries the analysis period and its length in days.
        b.Bolum("Performans · " + Tr.TarihBicim(an.Bas) + " – " + Tr.TarihBicim(an.Bit) + " (" + an.Gun + " gün)");
        // A single-row table. All eight columns are numeric and right-aligned, and eFCR is bold.
        b.Tablo(["Biyokütle kazancı (kg)", "Verilen yem (kg)", "eFCR", "bFCR", "SGR %/gün", "Sürvi %", "Ölü", "Hasat (kg)"],
            [[
                Tr.SayiBicim(an.Kazanc, 0), Tr.SayiBicim(an.YemKg, 0), "**" + AkdArayuz.Bicim(an.Efcr) + "**",
                AkdArayuz.Bicim(an.Bfcr), AkdArayuz.Bicim(an.Sgr, 3), AkdArayuz.Bicim(an.Surv, 1), Tr.SayiBicim(an.OluAdet, 0), Tr.SayiBicim(an.HasatKg, 0)
            ]], sagSutunlar: [0, 1, 2, 3, 4, 5, 6, 7]);

        // Direct and general expenses are shown together as one sum.
        var toplamlar = new List<(string, string)>
        {
            ("Yavru / devir", Tr.ParaBicim(maliyet.Yavru)), ("Yem", Tr.ParaBicim(maliyet.Yem)), ("İlaç ve aşı", Tr.ParaBicim(maliyet.Ilac)),
            ("Doğrudan + genel gider", Tr.ParaBicim(maliyet.Dogrudan + maliyet.Genel))
        };
        // Cost passed on to child batches is listed as a deduction only when positive.
        if (maliyet.Devredilen > 0) toplamlar.Add(("− Alt partilere devredilen", Tr.ParaBicim(maliyet.Devredilen)));
        // Cost per kg is "—" when the analysis gives no value.
        toplamlar.Add(("Kg başı maliyet", maliyet.KgMaliyet.HasValue ? Tr.ParaBicim(maliyet.KgMaliyet.Value) : "—"));
        toplamlar.Add(("Toplam maliyet", Tr.ParaBicim(maliyet.Toplam)));
        b.Toplamlar(toplamlar);

        // soy ağacı (üst partiler → bu parti → alt partiler)
        var zincir = Enumerable.Reverse(iz.Ust).Select(u => K(u.Metin("parti_no") + " (" + app.GorunumAdi("unite", Cevir.Tam(u["unite_id"])) + ", " + Tr.TarihBicim(u["stoklama_tarihi"]) + ")")).ToList();
        // Reversing iz.Ust puts the oldest ancestor first, and this batch is appended last in
        // bold. For example, Ust [B, A] for batch C prints "A → B → **C**". Even with no
        // ancestors, the paragraph still shows this batch.
        zincir.Add("**" + K(kayit.Metin("parti_no")) + "**");
        b.Bolum("Soy ağacı");
        b.Paragraf(string.Join(" → ", zincir));
        // Child batches are listed with their unit and stocked count, and only when there are any.
        if (iz.Alt.Count > 0)
            b.Paragraf("Alt partiler: " + K(string.Join(", ", iz.Alt.Select(u =>
                u.Metin("parti_no") + " (" + app.GorunumAdi("unite", Cevir.Tam(u["unite_id"])) + ", " + Tr.SayiBicim(u["stoklama_adet"], 0) + " adet)"))));
        if (iz.Birlesen.Count > 0)
            b.Paragraf("Birleşen partiler: " + K(string.Join(", ", iz.Birlesen.Select(u => u.Metin("parti_no")))));

        // Unlike the harvest sheet, the card lists every feed lot, not just the last eight.
        if (iz.YemLotlari.Count > 0)
        {
            b.Bolum("Verilen yem lotları");
            b.Tablo(["Yem", "Lot", "SKT", "Dönem", "Kg"],
                iz.YemLotlari.Select(l => new[]
                {
                    K(l.Metin("malzeme")), K(l.Metin("lot_no")), Tr.TarihBicim(l["skt"]), Tr.TarihBicim(l["ilk"]) + " – " + Tr.TarihBicim(l["son"]), Tr.SayiBicim(l["kg"], 0)
                }), sagSutunlar: [4]);
        }
        // The card's treatment table shows the e-prescription number instead of the degree-day
        // progress shown on the harvest sheet.
        if (iz.Tedaviler.Count > 0)
        {
            b.Bolum("Tedavi ve aşı kayıtları");
            b.Tablo(["No", "Tarih", "Tanı", "İlaç", "e-Reçete", "Arınma"],
                iz.Tedaviler.Select(t => new[]
                {
                    K(t.Metin("tedavi_no")), Tr.TarihBicim(t["baslangic"]) + " – " + Tr.TarihBicim(t["bitis"]),
                    Akd.Tanilar.GetValueOrDefault(t.Metin("tani")) ?? t.Metin("tani"),
                    K(app.GorunumAdi("malzeme", Cevir.Tam(t["ilac_id"]))), K(t.Metin("recete_no")),
                    app.Goster("tedavi", "arinma_durumu", t["arinma_durumu"])
                }));
        }
        // Harvest lots from this batch. The count difference cell is left blank when no value was
        // recorded.
        if (iz.Hasatlar.Count > 0)
        {
            b.Bolum("Hasat lotları");
            b.Tablo(["Lot", "Tarih", "Tür", "Kg", "Adet", "Sayım farkı"],
                iz.Hasatlar.Select(r => new[]
                {
                    K(r.Metin("lot_no")), Tr.TarihSaatBicim(r["hasat_tarihi"]), app.Goster("hasat", "hasat_turu", r["hasat_turu"]),
                    Tr.SayiBicim(r["toplam_kg"], 1), Tr.SayiBicim(r["toplam_adet"], 0), Cevir.Bos(r["sayim_farki_adet"]) ? string.Empty : Tr.SayiBicim(r["sayim_farki_adet"], 0)
                }), sagSutunlar: [3, 4, 5]);
        }
        // Reminds the reader that weight and biomass figures are model estimates and gives the
        // eFCR formula.
        b.Not("Ağırlık ve biyokütle, örnek tartımlarla kalibre edilen sıcaklığa bağlı büyüme modelinin (TGC) tahminidir. eFCR = verilen yem / net biyokütle kazancı.");
        b.Imzalar("Üretim sorumlusu", "İşletme yetkilisi");
    }
}
