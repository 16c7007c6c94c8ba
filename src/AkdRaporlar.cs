/*
 * Builds four report pages for a fish-farm ledger: batch performance, mortality analysis, live
 * stock valuation and a medication register. Each public method reads its filters (facility,
 * status, date range) from the page context, runs SQL queries with positional `?` parameters
 * through `app.Db`, turns the rows into table cells, chart points and totals, and returns a
 * vertical stack of filter bar, cards and a closing note. The methods share no state except the
 * invariant culture field. In every table, the row index passed to the click handler points back
 * into the same list that produced the rows, so row order and list order must stay in step.
 */
using CY.Arayuz;
using CY.Veri;
using System; using System.Collections.Generic; using System.Globalization; using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AkuaDefter;

public static class AkdRaporlar
{
    /// <summary>
    /// Used when formatting day counts and chart labels, so that output does not depend on the
    /// machine's regional settings.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Lists batches with stocking data, survival, eFCR, growth rate, TGC, age and cost per kg,
    /// marks the best and worst eFCR, totals count and biomass, and opens the batch analysis page
    /// when a row is clicked.
    /// </summary>
    public static object PartiPerformans(Uygulama app, SayfaBaglami b)
    {
        long tesisId = AkdArayuz.SayiParametresi(b, "tesis");
        // Any status value other than "tumu" falls back to "aktif", so an unknown or missing
        // parameter shows only active batches.
        string durum = Akd.Metin(b.Al("durum", "aktif")) == "tumu" ? "tumu" : "aktif";
        // The always-true condition lets each optional filter be appended with " AND" without
        // tracking whether it is the first condition.
        string sql = "SELECT * FROM `balik_parti` WHERE 1 = 1";
        List<object?> ps = new();
        // A facility id of zero or less means all facilities; the id is added to the parameter
        // list in the same order as its placeholder.
        if (tesisId > 0)
        {
            sql += " AND `tesis_id` = ?";
            ps.Add(tesisId);
        }
        if (durum == "aktif")
        {
            sql += " AND `durum` = 'aktif'";
        }

        // Sorted by facility, species and stocking date; this order is also the index order the
        // row click handler uses.
        List<Kayit> partiler = app.Db.Satirlar(sql + " ORDER BY `tesis_id`, `balik_turu_id`, `stoklama_tarihi`", ps.ToArray());

        var durumSec = Ui.Secim(null, new[]
        {
            new SecimOgesi("aktif", "Aktif partiler"),
            new SecimOgesi("tumu", "Tüm partiler (kapananlar dahil)"),
        }, durum);
        durumSec.Width = 260;
        // Changing the status writes it into the page parameters and reloads, so this method runs
        // again with the new value.
        durumSec.Degisti += (_, _) =>
        {
            // Picking the value that is already in effect does not trigger a reload.
            if (durumSec.SeciliDeger == durum)
            {
                return;
            }
            b.Parametreler["durum"] = durumSec.SeciliDeger;
            b.Yenile();
        };

        var filtre = AkdArayuz.FiltreCubugu(AkdArayuz.TesisSecimi(app, b, tesisId, "Tüm tesisler", "durum"), durumSec);
        if (partiler.Count == 0)
        {
            return Ui.Dikey(16, filtre, Ui.Kart(Ui.Bos("Seçime uyan parti yok.", "balik")));
        }

        // Only positive eFCR values take part in the ranking; null, zero and negative values are
        // left out.
        List<double> eFcrler = partiler.Select(p => Akd.N(p["ekonomik_fcr"])).Where(x => x is > 0).Select(x => x!.Value).ToList();
        // The lowest eFCR is best. The worst is set only when at least two values exist, so a
        // single ranked batch gets just "En iyi". For values 1.2, 1.5 and 1.2, both 1.2 batches
        // are marked best and the 1.5 batch worst.
        double? enIyi = eFcrler.Count > 0 ? eFcrler.Min() : null;
        double? enKotu = eFcrler.Count > 1 ? eFcrler.Max() : null;

        var satirlar = new List<object[]>();
        double toplamKg = 0;
        long toplamAdet = 0;
        foreach (Kayit p in partiler)
        {
            Akd.PartiMaliyet m = Akd.PartiMaliyeti(app, p);
            // A batch counts as finished only if its status is in the closed set and it has a
            // closing date; otherwise its age runs to today.
            bool bitti = Akd.KapaliDurumlar.Contains(p.Metin("durum")) && !Cevir.Bos(p["kapanis_tarihi"]);
            // Age is clamped to at least one day, so a batch stocked today does not cause a
            // division by zero in the growth rate.
            int gun = Math.Max(Tr.GunFarki(p["stoklama_tarihi"], bitti ? p["kapanis_tarihi"] : Tr.Bugun()), 1);
            // Specific growth rate per day. For example, 10 g growing to 100 g over 100 days gives
            // (ln 100 − ln 10) / 100 × 100 ≈ 2.30. Both weights must be positive because the
            // logarithm of zero is undefined.
            double? gelisimHizi = Akd.F(p["stoklama_ort_g"]) > 0 && Akd.F(p["tahmini_ort_g"]) > 0
                ? (Math.Log(Akd.F(p["tahmini_ort_g"])) - Math.Log(Akd.F(p["stoklama_ort_g"]))) / gun * 100
                : null;
            double? efcr = Akd.N(p["ekonomik_fcr"]);

            UIElement efcrHucre = AkdArayuz.Kalin(efcr is { } ? Tr.SayiBicim(efcr, 2) : "—");
            // Exact equality with the minimum and maximum marks every tied batch. If all values
            // are equal, the else branch never runs, so only "En iyi" appears.
            if (efcr is not null && efcr == enIyi)
            {
                efcrHucre = Ui.Yatay(6, efcrHucre, Ui.Rozet("En iyi", "yesil", true));
            }
            else if (efcr is not null && efcr == enKotu)
            {
                efcrHucre = Ui.Yatay(6, efcrHucre, Ui.Rozet("En zayıf", "kirmizi", true));
            }

            // Only count and biomass are totalled; these are the only non-empty numeric cells in
            // the footer row.
            toplamKg += Akd.F(p["biyokutle_kg"]);
            toplamAdet += Cevir.Tam(p["mevcut_adet"]);
            satirlar.Add(new object[]
            {
                AkdArayuz.Kalin(p.Metin("parti_no")),
                app.GorunumAdi("unite", Cevir.Tam(p["unite_id"])),
                app.GorunumAdi("balik_turu", Cevir.Tam(p["balik_turu_id"])),
                Tr.TarihBicim(p["stoklama_tarihi"]) + " · " + Tr.SayiBicim(p["stoklama_adet"], 0) + " × " + Tr.SayiKisa(p["stoklama_ort_g"], 1) + " g",
                Tr.SayiBicim(p["mevcut_adet"], 0),
                Tr.SayiBicim(p["tahmini_ort_g"], 1),
                Tr.SayiBicim(p["biyokutle_kg"], 0),
                Tr.SayiBicim(p["surv_yuzde"], 1),
                efcrHucre,
                gelisimHizi is { } ? Tr.SayiBicim(gelisimHizi, 2) : "—",
                Tr.SayiBicim(p["model_tgc"], 2),
                gun.ToString(Inv),
                m.KgMaliyet is { } ? Tr.ParaBicim(m.KgMaliyet, "₺") : "—",
                Ui.SecimRozeti(app, "balik_parti", "durum", p["durum"]),
            });
        }

        // There are 14 columns, and each data row and the footer row also carry 14 cells in the
        // same order.
        TabloGorunumu tablo = Ui.Tablo(
            new[]
            {
                new TabloSutunu("Parti", false),
                new TabloSutunu("Ünite", false, "*", 110),
                new TabloSutunu("Tür", false, "*", 90),
                new TabloSutunu("Stoklama"),
                new TabloSutunu("Mevcut adet", true),
                new TabloSutunu("Ort. g", true),
                new TabloSutunu("Biyokütle (kg)", true),
                new TabloSutunu("Sürvi %", true),
                new TabloSutunu("eFCR", true),
                new TabloSutunu("SGR %/gün", true),
                new TabloSutunu("TGC", true),
                new TabloSutunu("Gün", true),
                new TabloSutunu("Maliyet / kg", true),
                new TabloSutunu("Durum"),
            },
            satirlar,
            new object[] { AkdArayuz.Kalin("Toplam"), null, null, null, AkdArayuz.Kalin(Tr.SayiBicim(toplamAdet, 0)), null, AkdArayuz.Kalin(Tr.SayiBicim(toplamKg, 0)), null, null, null, null, null, null, null },
            i => Gezgin.Sayfa("parti-analiz", new { parti = partiler[i].Id }));

        // When there are no matching batches, the method returns earlier with only the filter bar
        // and an empty-state card.
        return Ui.Dikey(
            16,
            filtre,
            Ui.Kart(tablo),
            AkdArayuz.Not("eFCR = verilen yem / (biyokütle artışı + hasat + transfer çıkışı − transfer girişi). SGR = (ln son gram − ln stoklama gramı) / gün × 100. Maliyet / kg: yavru + yem + ilaç + doğrudan gider + genel gider payı, hasat edilen + canlı kilogram başına."));
    }

    /// <summary>
    /// Groups deaths by cause for a date range (default: the last 90 days up to today), adds
    /// unexplained harvest count losses, and shows a Pareto chart, a daily chart, a cause table and
    /// the ten units with the most deaths.
    /// </summary>
    public static object OlumAnalizi(Uygulama app, SayfaBaglami b)
    {
        string bas = AkdArayuz.TarihParametresi(b, "bas") ?? Tr.TarihEkle(Tr.Bugun(), -90);
        string bit = AkdArayuz.TarihParametresi(b, "bit") ?? Tr.Bugun();
        long tesisId = AkdArayuz.SayiParametresi(b, "tesis");
        // The facility condition and this parameter array are shared by the cause and unit
        // queries. Their order (start, end, facility) matches the placeholders.
        string tesisKosulu = tesisId > 0 ? " AND g.`tesis_id` = ?" : string.Empty;
        var donemParametreleri = new object?[] { bas, bit };
        if (tesisId > 0)
        {
            donemParametreleri = new object?[] { bas, bit, tesisId };
        }

        var nedenler = new List<(string Neden, long Adet, double EtG)>();
        // The estimated weight uses each batch's current model gram. Through the LEFT JOIN and
        // COALESCE, entries without a batch or a gram add deaths but no weight.
        foreach (Kayit r in app.Db.Satirlar("SELECT k.`olum_nedeni` AS n, SUM(k.`olu_adet`) AS adet, SUM(k.`olu_adet` * COALESCE(p.`tahmini_ort_g`, 0)) AS g FROM `gunluk_kalem` k JOIN `gunluk_kayit` g ON g.`id` = k.`gunluk_kayit_id` LEFT JOIN `balik_parti` p ON p.`id` = k.`balik_parti_id` WHERE k.`olu_adet` > 0 AND g.`tarih` >= ? AND g.`tarih` <= ?" + tesisKosulu + " GROUP BY k.`olum_nedeni`", donemParametreleri))
        {
            string kod = r.Metin("n");
            // Known cause codes are mapped to their names, unknown non-empty codes are shown as
            // stored, and an empty code becomes "Belirtilmemiş". Grams are divided by 1000 to give
            // kg.
            nedenler.Add((Akd.OlumNedenleri.TryGetValue(kod, out string? ad) ? ad : (kod.Length > 0 ? kod : "Belirtilmemiş"), Cevir.Tam(r["adet"]), Akd.F(r["g"]) / 1000.0));
        }

        // Only positive count differences count as loss. The dates get start-of-day and end-of-day
        // times, so harvests at any time on the last day fall inside the range.
        Kayit hasatKaybi = app.Db.Satir("SELECT COALESCE(SUM(`sayim_farki_adet`), 0) AS adet, COALESCE(SUM(`sayim_farki_adet` * COALESCE(`ort_g`, 0)), 0) AS g FROM `hasat` WHERE `sayim_farki_adet` > 0 AND `hasat_tarihi` >= ? AND `hasat_tarihi` <= ?" + (tesisId > 0 ? " AND `tesis_id` = ?" : string.Empty),
            tesisId > 0 ? new object?[] { bas + " 00:00:00", bit + " 23:59:59", tesisId } : new object?[] { bas + " 00:00:00", bit + " 23:59:59" });
        // The harvest loss is added as one extra pseudo-cause, only when its total is positive.
        if (Cevir.Tam(hasatKaybi["adet"]) > 0)
        {
            nedenler.Add(("Açıklanamayan kayıp (hasat sayım farkı)", Cevir.Tam(hasatKaybi["adet"]), Akd.F(hasatKaybi["g"]) / 1000.0));
        }

        // Sorting by count in descending order gives the Pareto order that the cumulative
        // percentages below rely on.
        nedenler = nedenler.OrderByDescending(x => x.Adet).ToList();
        long toplam = nedenler.Sum(x => x.Adet);

        Border filtre = AkdArayuz.FiltreCubugu(
            AkdArayuz.DonemGirdileri(b, bas, bit, "Uygula").Append(AkdArayuz.TesisSecimi(app, b, tesisId, "Tüm tesisler", "bas", "bit")).ToArray());

        // The empty check comes after the harvest row is added, so a period with only harvest loss
        // still shows the report.
        if (nedenler.Count == 0)
        {
            return Ui.Dikey(16, filtre, Ui.Kart(Ui.Bos("Bu dönemde ölüm kaydı yok.", "nabiz")));
        }

        var satirlar = new List<object[]>();
        long kumulatifAdet = 0;
        foreach ((string neden, long adet, double etG) in nedenler)
        {
            kumulatifAdet += adet;
            // Math.Max guards a zero total. For counts 60, 30 and 10, the shares are 60, 30 and 10
            // and the cumulative column reads 60, 90 and 100.
            satirlar.Add(new object[] { neden, Tr.SayiBicim(adet, 0), Tr.SayiBicim(etG, 1), Tr.SayiBicim((double)adet / Math.Max(toplam, 1) * 100, 1), Tr.SayiBicim((double)kumulatifAdet / Math.Max(toplam, 1) * 100, 1) });
        }

        // Returns the top ten units by deaths in the period. MAX takes the largest current count
        // among the batches joined into each unit.
        List<Kayit> uniteler = app.Db.Satirlar("SELECT k.`unite_id` AS u, SUM(k.`olu_adet`) AS adet, MAX(p.`mevcut_adet`) AS mevcut FROM `gunluk_kalem` k JOIN `gunluk_kayit` g ON g.`id` = k.`gunluk_kayit_id` LEFT JOIN `balik_parti` p ON p.`id` = k.`balik_parti_id` WHERE k.`olu_adet` > 0 AND g.`tarih` >= ? AND g.`tarih` <= ?" + tesisKosulu + " GROUP BY k.`unite_id` ORDER BY SUM(k.`olu_adet`) DESC LIMIT 10", donemParametreleri);
        // Mortality is deaths / (current + deaths) × 100, treating current plus dead as the
        // starting count. For example, 50 dead and 950 alive give 5.00. Units with no positive
        // current count show "—".
        var uniteSatirlari = uniteler.Select(r => (object[])
        [
            app.GorunumAdi("unite", Cevir.Tam(r["u"])),
            Tr.SayiBicim(r["adet"], 0),
            Cevir.Tam(r["mevcut"]) > 0 ? Tr.SayiBicim((double)Cevir.Tam(r["adet"]) / (Cevir.Tam(r["mevcut"]) + Cevir.Tam(r["adet"])) * 100, 2) : "—",
        ]).ToList();

        // The daily chart starts at the later of the period start and 30 days before the end. The
        // ordinal string comparison matches date order for the yyyy-MM-dd form used in this file.
        string gunBas = string.Compare(bas, Tr.TarihEkle(bit, -30), StringComparison.Ordinal) > 0 ? bas : Tr.TarihEkle(bit, -30);
        // Unlike the other two queries, this one has no positive-death filter, so a day with
        // entries but no deaths can still appear.
        var gunlukOlum = app.Db.Satirlar("SELECT g.`tarih` AS t, SUM(k.`olu_adet`) AS adet FROM `gunluk_kalem` k JOIN `gunluk_kayit` g ON g.`id` = k.`gunluk_kayit_id` WHERE g.`tarih` >= ? AND g.`tarih` <= ?" + tesisKosulu + " GROUP BY g.`tarih` ORDER BY g.`tarih`",
            tesisId > 0 ? new object?[] { gunBas, bit, tesisId } : new object?[] { gunBas, bit })
            .Select(r => (Etiket: Cevir.Tarih(Akd.T(r["t"]))?.ToString("dd.MM", Inv) ?? Akd.T(r["t"]), Deger: (double)Cevir.Tam(r["adet"]))).ToList();

        return Ui.Dikey(16,
            filtre,
            Ui.Izgara(new[]
            {
                Ui.Kart(Ui.CubukGrafik(nedenler.Select(n => (n.Neden, (double)n.Adet)), "sayi", 180, "ana"), "Nedenlere göre ölüm (Pareto)"),
                Ui.Kart(Ui.CubukGrafik(gunlukOlum, "sayi", 180, "ana"), "Günlük ölüm (son 30 gün)"),
            }, 2, 16, 380),
            Ui.Kart(Ui.Tablo(
                new[] { new TabloSutunu("Neden", false, "3*"), new TabloSutunu("Adet", true, "*"), new TabloSutunu("Tahmini kg", true, "*"), new TabloSutunu("Pay %", true, "*"), new TabloSutunu("Kümülatif %", true, "*") },
                satirlar,
                new object[] { AkdArayuz.Kalin("Toplam"), AkdArayuz.Kalin(Tr.SayiBicim(toplam, 0)), null, null, null },
                null, "Kayıt bulunamadı.", true, null, false), "Ölüm nedenleri"),
            Ui.Kart(Ui.Tablo(
                new[] { new TabloSutunu("Ünite", false, "3*"), new TabloSutunu("Ölü adet", true, "*"), new TabloSutunu("Dönem mortalitesi %", true, "*") },
                uniteSatirlari,
                null,
                i => Gezgin.Ac("unite", Cevir.Tam(uniteler[i]["u"])), "Kayıt bulunamadı.", true, null, false), "En çok ölüm olan üniteler"),
            AkdArayuz.Not("Tahmini kg, partinin güncel model gramıyla hesaplanır. Hasatta sistem adedi ile sayılan adet arasındaki fark \"açıklanamayan kayıp\" satırında gösterilir. TARSİM hasar dosyası ve veteriner hekim için tarihli döküm olarak yazdırılabilir."));
    }

    /// <summary>
    /// Values active batches, grouped by species, into one table card per species, then adds
    /// overall totals for count, biomass in tons and stock value.
    /// </summary>
    public static object CanliStok(Uygulama app, SayfaBaglami b)
    {
        long tesisId = AkdArayuz.SayiParametresi(b, "tesis");
        // The query sorts by species and average gram. GroupBy keeps that order, both for the
        // groups and for the batches inside each group.
        string sql = "SELECT * FROM `balik_parti` WHERE `durum` = 'aktif'" + (tesisId > 0 ? " AND `tesis_id` = ?" : string.Empty) + " ORDER BY `balik_turu_id`, `tahmini_ort_g`";

        Border filtre = AkdArayuz.FiltreCubugu(AkdArayuz.TesisSecimi(app, b, tesisId, "Tüm tesisler"));
        List<IGrouping<long, Kayit>> gruplar = app.Db.Satirlar(sql, tesisId > 0 ? new object?[] { tesisId } : Array.Empty<object?>())
            .GroupBy(p => Cevir.Tam(p["balik_turu_id"])).ToList();
        if (gruplar.Count == 0)
        {
            return Ui.Dikey(16, filtre, Ui.Kart(Ui.Bos("Aktif parti yok.", "balik")));
        }

        // Değerleme (ayar) — maliyet | dusuk (maliyet ile son 30 günün ort. satış fiyatının düşüğü).
        bool dusuk = Akd.Metin(app.SektorAyar("stok_degerleme", "maliyet")) == "dusuk";
        Yigin govde = Ui.Dikey(16, filtre);
        long toplamAdet = 0;
        double toplamKg = 0, toplamTutar = 0;
        foreach (IGrouping<long, Kayit> grup in gruplar)
        {
            Kayit? tur = Akd.Tur(app, grup.Key);
            List<Kayit> partiler = grup.ToList();
            long adet = 0;
            double kg = 0, tutar = 0;
            var satirlar = new List<object[]>();
            foreach (Kayit p in partiler)
            {
                // A batch without a computed cost per kg is valued at zero.
                double kgMaliyet = Akd.PartiMaliyeti(app, p).KgMaliyet ?? 0;
                if (dusuk)
                {
                    // The 30-day average sale price lowers the cost only when it is positive. It
                    // is fetched with the same arguments for every batch, so each batch gets the
                    // same price.
                    double satis = Akd.OrtalamaFiyat(app, null, 30);
                    if (satis > 0)
                    {
                        kgMaliyet = Math.Min(kgMaliyet, satis);
                    }
                }
                // Value is biomass times cost per kg; for example, 2000 kg at 45 ₺ gives 90000 ₺.
                double deger = Akd.F(p["biyokutle_kg"]) * kgMaliyet;
                adet += Cevir.Tam(p["mevcut_adet"]);
                kg += Akd.F(p["biyokutle_kg"]);
                tutar += deger;
                satirlar.Add(new object[]
                {
                    app.GorunumAdi("unite", Cevir.Tam(p["unite_id"])), p.Metin("parti_no"), Akd.BoyEtiket(Akd.BoySinifi(tur, Akd.F(p["tahmini_ort_g"]))),
                    Tr.SayiBicim(p["mevcut_adet"], 0), Tr.SayiBicim(p["tahmini_ort_g"], 1), Tr.SayiBicim(p["biyokutle_kg"], 0),
                    Tr.ParaBicim(kgMaliyet, "₺"), Tr.ParaBicim(deger, "₺"),
                });
            }

            toplamAdet += adet;
            toplamKg += kg;
            toplamTutar += tutar;
            // The card title is the species name (or "Tür" when missing), followed by the Latin
            // name in parentheses when one is stored.
            string ad = (tur?.MetinVeyaNull("ad") ?? "Tür") + (Cevir.Bos(tur?["latince_ad"]) ? string.Empty : " (" + tur!.Metin("latince_ad") + ")");
            // The click index refers to this species' own batch list, not to the whole query
            // result.
            govde.Children.Add(Ui.Kart(Ui.Tablo(
                new[] { new TabloSutunu("Ünite", false, "2*", 120), new TabloSutunu("Parti", false), new TabloSutunu("Boy sınıfı", false), new TabloSutunu("Adet", true), new TabloSutunu("Ort. g", true), new TabloSutunu("Kg", true), new TabloSutunu("Maliyet / kg", true), new TabloSutunu("Stok değeri", true) },
                satirlar,
                new object[] { AkdArayuz.Kalin((tur?.Metin("ad") ?? string.Empty) + " toplamı"), null, null, AkdArayuz.Kalin(Tr.SayiBicim(adet, 0)), null, AkdArayuz.Kalin(Tr.SayiBicim(kg, 0)), null, AkdArayuz.Kalin(Tr.ParaBicim(tutar, "₺")) },
                i => Gezgin.Ac("balik_parti", partiler[i].Id)), ad));
        }

        // The summary row comes after all species cards. Biomass is divided by 1000 to show tons.
        govde.Children.Add(Ui.Izgara(new[]
        {
            Ui.Istatistik("Canlı balık", Tr.SayiBicim(toplamAdet, 0) + " adet", "balik", "mavi"),
            Ui.Istatistik("Biyokütle", Tr.SayiBicim(toplamKg / 1000, 1) + " ton", "olcu", "turkuaz"),
            Ui.Istatistik("Stok değeri", Tr.ParaBicim(toplamTutar, "₺"), "para", "yesil", dusuk ? "maliyet ile satış fiyatının düşüğü" : "maliyet bedeliyle"),
        }, 3, 16, 200));
        govde.Children.Add(AkdArayuz.Not("Dönem sonu envanteri, banka kredisi ve TARSİM poliçe bedeli için kullanılır; yazdırılıp sayım tutanağı olarak imzalanabilir."));
        return govde;
    }

    /// <summary>
    /// Lists treatment records whose start date falls in the period (default: from January 1 of the
    /// current year to today). It also totals antibiotic active substance in grams and relates it
    /// to the period's production in tons.
    /// </summary>
    public static object IlacDefteri(Uygulama app, SayfaBaglami b)
    {
        string bas = AkdArayuz.TarihParametresi(b, "bas") ?? new DateTime(Saat.Simdi.Year, 1, 1).ToString("yyyy-MM-dd", Inv);
        string bit = AkdArayuz.TarihParametresi(b, "bit") ?? Tr.Bugun();
        Border filtre = AkdArayuz.FiltreCubugu(AkdArayuz.DonemGirdileri(b, bas, bit, "Uygula"));

        // The period filters on the treatment start date only; there is no facility filter on this
        // page.
        List<Kayit> kayitlar = app.Db.Satirlar("SELECT * FROM `tedavi` WHERE `baslangic` >= ? AND `baslangic` <= ? ORDER BY `baslangic`, `id`", bas, bit);
        if (kayitlar.Count == 0)
        {
            return Ui.Dikey(16, filtre, Ui.Kart(Ui.Bos("Bu dönemde tedavi / aşı kaydı yok.", "saglik")));
        }

        var satirlar = new List<object[]>();
        double toplamEtken = 0;
        foreach (Kayit k in kayitlar)
        {
            Kayit? ilac = Akd.Satir(app, "malzeme", k["ilac_id"]);
            // Only medicines flagged as antibiotics add to the active substance total.
            if (ilac is not null && Cevir.Tam(ilac["antibiyotik"]) == 1)
            {
                string birim = ilac.Metin("birim");
                // Amounts in kg or lt are multiplied by 1000, and other units are used as entered.
                // With an active ratio of 0, the whole amount counts as active substance. For
                // example, 2 kg at 10 % gives 2 × 1000 × 10 / 100 = 200 g.
                int gramCarpani = birim == "kg" || birim == "lt" ? 1000 : 1;
                double oran = Akd.F(ilac["etken_oran_yuzde"]);
                toplamEtken += Akd.F(k["ilac_miktari"]) * gramCarpani * (oran == 0 ? 100 : oran) / 100;
            }

            // Diagnosis codes are mapped to names when known, and shown as stored otherwise.
            string tani = Akd.Tanilar.TryGetValue(k.Metin("tani"), out string? taniAd) ? taniAd : k.Metin("tani");
            satirlar.Add(new object[]
            {
                Tr.TarihBicim(k["baslangic"]) + " – " + Tr.TarihBicim(k["bitis"]),
                app.GorunumAdi("balik_parti", Cevir.Tam(k["balik_parti_id"])),
                Cevir.Tam(k["ihbar_gerekli"]) == 1 ? AkdArayuz.IkiSatir(tani, "İhbarı mecburi", false, "DangerBrush") : tani,
                k.Metin("veteriner_hekim"),
                k.Metin("recete_no"),
                (ilac?.Metin("ad") ?? "—") + (ilac is not null && !Cevir.Bos(ilac["etken_madde"]) ? " (" + ilac.Metin("etken_madde") + ")" : string.Empty),
                Tr.SayiKisa(k["doz"], 2) + " " + app.Goster("tedavi", "doz_birimi", k["doz_birimi"]),
                Tr.SayiBicim(k["biyokutle_kg"], 0),
                Tr.SayiKisa(k["ilac_miktari"], 3) + " " + (ilac?.Metin("birim") ?? string.Empty),
                Tr.SayiBicim(k["arinma_toplam_dg"], 0) + " / " + Tr.SayiBicim(k["arinma_derece_gun"], 0),
                Tr.TarihBicim(k["arinma_bitis_tahmini"]),
                Ui.SecimRozeti(app, "tedavi", "arinma_durumu", k["arinma_durumu"]),
                app.Goster("tedavi", "sonuc", k["sonuc"]),
            });
        }

        // Production is the harvested kg in the period, with day-bound times on the dates,
        // converted to tons.
        double uretimTon = Akd.F(app.Db.Deger("SELECT COALESCE(SUM(`toplam_kg`), 0) FROM `hasat` WHERE `hasat_tarihi` >= ? AND `hasat_tarihi` <= ?", bas + " 00:00:00", bit + " 23:59:59")) / 1000;
        foreach (Kayit t in app.Db.Satirlar("SELECT `devir_uretim_kg`, `devir_yili` FROM `tesis`"))
        {
            // A facility's carried-over production is added only when the start and end dates
            // share one year that equals its carry-over year, so a period spanning two years never
            // includes it.
            if (((long)Akd.F(t["devir_yili"])).ToString(Inv) == bit[..4] && bas[..4] == bit[..4])
            {
                uretimTon += Akd.F(t["devir_uretim_kg"]) / 1000;
            }
        }

        // The antibiotic intensity in g per ton is shown only when production is positive, which
        // avoids dividing by zero.
        return Ui.Dikey(
            16,
            filtre,
            Ui.Kart(Ui.Tablo(
                new[]
                {
                    new TabloSutunu("Tarih"), new TabloSutunu("Parti", false, "*", 130), new TabloSutunu("Tanı", false, "*", 130), new TabloSutunu("Veteriner hekim", false, "*", 110), new TabloSutunu("e-Reçete no"), new TabloSutunu("İlaç (etken madde)", false, "*", 150), new TabloSutunu("Doz"), new TabloSutunu("Biyokütle (kg)", true), new TabloSutunu("Toplam ilaç", true), new TabloSutunu("Arınma DG (toplanan / hedef)", true), new TabloSutunu("Arınma bitişi"), new TabloSutunu("Arınma"), new TabloSutunu("Sonuç"),
                },
                satirlar,
                onTikla: i => Gezgin.Ac("tedavi", kayitlar[i].Id)), "İlaç ve tedavi kayıt defteri"),
            Ui.Izgara(new[]
            {
                Ui.Istatistik("Antibiyotik etken madde", Tr.SayiBicim(toplamEtken, 0) + " g", "saglik", "mor"),
                Ui.Istatistik("Dönem üretimi", Tr.SayiBicim(uretimTon, 1) + " ton", "balik", "mavi"),
                Ui.Istatistik("Antibiyotik yoğunluğu", uretimTon > 0 ? Tr.SayiBicim(toplamEtken / uretimTon, 1) + " g / ton" : "—", "olcu", "turuncu", "ihracat ve sertifika denetimleri için"),
            }, 3, 16, 200),
            AkdArayuz.Not("Veteriner ilaç takip sistemindeki e-reçete numarası yalnızca kaydedilir; sistemle otomatik bağlantı yoktur. Denetim ve kalıntı izleme için yazdırılır."));
    }
}
