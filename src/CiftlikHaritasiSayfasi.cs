/*
 * Builds the farm map page for one facility. It reads the active facilities, picks one from the
 * page parameters, then loads that facility's units, active batches and last‑7‑day deaths. Each
 * unit is placed on a WPF Grid and gets a colour tone for the chosen metric. Ciz is the entry
 * point, and its local functions HucreDegeri and OlcutDegistir share its locals (olcut, secili,
 * olum7, ortFcr and the turler cache). Hucre builds each clickable cell. Units with an explicit
 * map row and column keep them, and all other units flow into rows below those.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace AkuaDefter;

/// <summary>Çiftlik haritası: bir tesisin ünitelerini hücre olarak dizip, seçilen ölçüte göre renkli ısı haritası çizen.
/// Hücreye tıklamak o partinin kartını açar. Boş ünite gri hücrede durumuyla gösterilir; verisi olmayan ölçüt için
/// "yok" yazılır, tahmin diye uydurulmaz.</summary>
public static class CiftlikHaritasiSayfasi
{
    /// <summary>
    /// Used for the numbers written into page parameters and the unit count, so they carry no
    /// culture‑specific separators.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>Ölçüt anahtarı ve etiketi.</summary>
    private static readonly (string Anahtar, string Etiket)[] Olcutler =
    [
        ("yogunluk", "Yoğunluk"), ("gram", "Ağırlık / hedef"), ("olum", "Son 7 gün ölüm"), ("oksijen", "Son oksijen"), ("kilit", "Arınma / kilit"), ("fcr", "Ekonomik FCR"),
    ];

    /// <summary>Ünite durumlarının kısa adı.</summary>
    private static readonly Dictionary<string, string> DurumAd = new()
    {
        ["bos"] = "Boş", ["dolu"] = "Dolu", ["dinlenmede"] = "Dinlenmede", ["bakimda"] = "Bakımda", ["arizali"] = "Arızalı",
    };

    /// <summary>Renk tonu → kısa anlam, lejant için.</summary>
    private static readonly Dictionary<string, (string Renk, string Anlam)[]> Lejantlar = new()
    {
        ["yogunluk"] = [("yesil", "< %75 azami"), ("sari", "%75–90"), ("turuncu", "%90–100"), ("kirmizi", "Azami yoğunluk aşıldı")],
        ["gram"] = [("mavi", "< %50 hedef"), ("yesil", "%50–90"), ("sari", "%90–100"), ("turuncu", "Hedefe ulaştı (hasada hazır)")],
        ["olum"] = [("yesil", "Normal"), ("sari", "Alarm eşiğinin yarısı"), ("kirmizi", "Tür alarm eşiği (günlük % × 7) aşıldı")],
        ["oksijen"] = [("yesil", "Normal"), ("sari", "Yem azaltma eşiğinin altında"), ("kirmizi", "Alarm eşiğinin altında")],
        ["kilit"] = [("yesil", "Hasada açık"), ("mor", "İlaç arınması sürüyor"), ("kirmizi", "İhbar kilidi")],
        ["fcr"] = [("yesil", "Tesis ortalaması ve altı"), ("sari", "Ortalamanın %10 üstüne kadar"), ("kirmizi", "Ortalamanın %10+ üstü")],
    };

    /// <summary>
    /// Returns an empty‑state card when no active facility exists; otherwise returns a SayfaIcerigi
    /// holding the filter bar, metric selector, summary stats, the map card and notes.
    /// </summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        var bugun = Tr.Bugun();
        var tesisler = app.Db.Satirlar("SELECT * FROM `tesis` WHERE `aktif` = 1 ORDER BY `kod`");
        if (tesisler.Count == 0)
        {
            return Ui.Kart(Ui.Bos("Önce bir tesis ve üniteleri tanımlayın.", "bina"));
        }

        // URL'deki tesis açılır; yoksa seçili ünitenin tesisi, o da yoksa ilk tesis.
        var secili = Akd.Metin(b.Al("v")) == "unite" ? Akd.Satir(app, "unite", Akd.Metin(b.Al("id"))) : null;
        // A zero result means no usable facility parameter was given, so the selected unit's
        // facility is tried next.
        var tesisId = AkdArayuz.SayiParametresi(b, "tesis");
        if (tesisId == 0)
        {
            tesisId = Cevir.Tam(secili?["tesis_id"]);
        }
        // An id that matches no active facility, such as an inactive one, falls back to the first
        // facility by code.
        var tesis = tesisler.FirstOrDefault(t => t.Id == tesisId) ?? tesisler[0];
        var olcut = Akd.Metin(b.Al("olcut"));
        // A missing or unknown metric becomes "yogunluk", which also guarantees the later lookups
        // in Lejantlar and Olcutler.First find a key.
        if (Olcutler.All(o => o.Anahtar != olcut))
        {
            olcut = "yogunluk";
        }

        // --- Veri ---
        var unitelerListesi = app.Db.Satirlar(
            "SELECT * FROM `unite` WHERE `tesis_id` = ? ORDER BY `sira_no`, `kod`", tesis.Id);
        // Keyed by unit id, so each unit maps to one active batch; if two active rows share a
        // unit, the later row overwrites the earlier.
        var partiler = new Dictionary<long, Kayit>();
        foreach (var p in app.Db.Satirlar("SELECT * FROM `balik_parti` WHERE `tesis_id` = ? AND `durum` = 'aktif'", tesis.Id))
        {
            partiler[Cevir.Tam(p["unite_id"])] = p;
        }
        var olum7 = new Dictionary<long, long>();                                                                                     // parti → son 7 gün ölüm
        // Counts deaths on daily records dated strictly after the date seven days back, summed per
        // batch; rows without a batch id are excluded.
        foreach (var s in app.Db.Satirlar(
            "SELECT k.`balik_parti_id` AS p, SUM(k.`olu_adet`) AS n FROM `gunluk_kalem` k JOIN `gunluk_kayit` g ON g.`id` = k.`gunluk_kayit_id` " +
            "WHERE g.`tesis_id` = ? AND g.`tarih` > ? AND k.`balik_parti_id` IS NOT NULL GROUP BY k.`balik_parti_id`",
            tesis.Id, Tr.TarihEkle(bugun, -7)))
        {
            olum7[Cevir.Tam(s["p"])] = Cevir.Tam(s["n"]);
        }
        // Only positive FCR values enter the facility average, e.g. batches with 1.2, 1.4 and none
        // give 1.3; with no positive value the average stays null and every cell shows "FCR yok".
        var fcrlar = partiler.Values.Select(p => Akd.N(p["ekonomik_fcr"])).Where(x => x is > 0).Select(x => x!.Value).ToList();       // tesis ortalaması (kendi son FCR'leri)
        var ortFcr = fcrlar.Count > 0 ? fcrlar.Average() : (double?)null;
        var turler = new Dictionary<long, Kayit>();

        // --- Izgaradaki yerleşim: harita_satir/harita_sutun varsa o; yoksa yerlerini ayırt edecek bir şey olmadığı için sırayla alt satırlara dizilir. ---
        var ilkMaxSutun = 0;
        // The first pass only measures how far the explicit placements reach, so fallback rows can
        // start below the deepest explicit row.
        var ilkMaxSatir = 0;
        foreach (var u in unitelerListesi)
        {
            var rr = (int)Cevir.Tam(u["harita_satir"]);
            var cc = (int)Cevir.Tam(u["harita_sutun"]);
            if (rr > 0 && cc > 0)
            {
                ilkMaxSutun = Math.Max(ilkMaxSutun, cc);
                ilkMaxSatir = Math.Max(ilkMaxSatir, rr);
            }
        }
        // The width is the widest explicit column or, if larger, the unit count capped at 6, and
        // never below 1. For example, 3 unplaced units give 3 columns, and an explicit column 8
        // gives 8. It is at least 1, so the division below is safe.
        var maxSutun = Math.Max(ilkMaxSutun, Math.Min(Math.Max(unitelerListesi.Count, 1), 6));
        var kullanilan = new HashSet<(int, int)>();
        var sira = 0;
        var siraylaYerlesen = 0;
        // Satır/sütunu girilmemiş (ya da başka üniteyle çakışan) ünite, girilmiş yerleşimin altındaki satırlara sırayla akar.
        var izgara = new Grid();
        var maxSatir = 0;
        var ogeler = new List<(FrameworkElement El, int Satir, int Sutun)>();
        foreach (var u in unitelerListesi)
        {
            var rr = (int)Cevir.Tam(u["harita_satir"]);
            var cc = (int)Cevir.Tam(u["harita_sutun"]);
            // A unit with no position, or whose position an earlier unit in the list already took,
            // is sent to the fallback flow.
            if (rr <= 0 || cc <= 0 || kullanilan.Contains((rr, cc)))
            {
                siraylaYerlesen++;
                do
                {
                    // Trace with ilkMaxSatir 2, maxSutun 4 and sira 5: row 2+1+5/4 = 4, column
                    // 5%4+1 = 2. The loop keeps advancing sira past any taken slot.
                    rr = ilkMaxSatir + 1 + sira / maxSutun;
                    cc = sira % maxSutun + 1;
                    sira++;
                }
                while (kullanilan.Contains((rr, cc)));
            }
            kullanilan.Add((rr, cc));
            // The deepest row used decides how many RowDefinitions are created below.
            maxSatir = Math.Max(maxSatir, rr);
            // p stays null for a unit with no active batch, which HucreDegeri and Hucre treat as
            // an empty unit.
            partiler.TryGetValue(u.Id, out var p);
            var (renk, deger, alt) = HucreDegeri(u, p);
            // The unit opened through the URL gets the highlighted border.
            ogeler.Add((Hucre(app, u, p, renk, deger, alt, secili?.Id == u.Id), rr, cc));
        }
        for (var i = 0; i < maxSutun; i++)
        {
            // `*` + MinWidth: küçük ekranda kaydırmalı kalır, geniş ekranda satırı doldurur.
            izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 190 });
        }
        for (var i = 0; i < maxSatir; i++)
        {
            izgara.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }
        foreach (var (el, rr, cc) in ogeler)
        {
            // Stored positions are 1‑based, while Grid rows and columns are 0‑based.
            Grid.SetRow(el, rr - 1);
            Grid.SetColumn(el, cc - 1);
            izgara.Children.Add(el);
        }

        // --- İçerik ---
        var tesisKutusu = AkdArayuz.TesisSecimi(app, b, tesis.Id, null, ["olcut"]);
        // Clicking the segment that is already active does nothing; any other segment reloads the
        // page with the new metric.
        var icerik = Ui.Dikey(16,
            AkdArayuz.FiltreCubugu(tesisKutusu),
            Ui.Segment(Olcutler.Select(o => (o.Etiket, o.Anahtar == olcut, (Action)(() =>
            {
                if (o.Anahtar != olcut)
                {
                    OlcutDegistir(tesis.Id, o.Anahtar);
                }
            })))));

        // Average density divides the total batch biomass by the volume of occupied units only.
        // For example, 12 000 kg in two 400 m³ units gives 15 kg/m³, even if empty units exist.
        var toplamBiyokutle = partiler.Values.Sum(p => Akd.F(p["biyokutle_kg"]));
        var toplamHacim = unitelerListesi.Where(u => partiler.ContainsKey(u.Id)).Sum(u => Akd.F(u["hacim_m3"]));
        icerik.Children.Add(Ui.DengeliIzgara([
            Ui.Istatistik("Ünite", unitelerListesi.Count.ToString(Inv), "izgara", "mavi", $"{partiler.Count} dolu"),
            Ui.Istatistik("Canlı biyokütle", $"{Tr.SayiBicim(toplamBiyokutle / 1000.0, 1)} ton", "balik", "turkuaz", "model tahmini"),
            Ui.Istatistik("Ortalama yoğunluk", toplamHacim > 0 ? $"{Tr.SayiBicim(toplamBiyokutle / toplamHacim, 1)} kg/m³" : "—", "olcu", "mor", "dolu ünitelerde"),
            Ui.Istatistik("Tesis ort. eFCR", ortFcr.HasValue ? Tr.SayiBicim(ortFcr, 2) : "—", "grafik", "yesil"),
        ], 4));

        // --- Lejant + ızgara ---
        UIElement govde;
        if (unitelerListesi.Count > 0)
        {
            var lejantPanel = new WrapPanel();
            // The grey entry is always appended, because empty units and missing data use grey
            // under every metric.
            foreach (var (renk, anlam) in Lejantlar[olcut].Append(("gri", "Boş / dinlenmede / veri yok")))
            {
                var nokta = new Border { Width = 14, Height = 14, CornerRadius = new CornerRadius(3), BorderThickness = new Thickness(1), Margin = new Thickness(0, 0, 6, 0) };
                // Resource references keep the swatches in step with theme brush changes, the same
                // keys the cells use.
                nokta.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(renk, "Zemin"));
                nokta.SetResourceReference(Border.BorderBrushProperty, RenkPaleti.Anahtar(renk));
                var anlamYazi = Ui.Yazi(anlam, degistirme: true, boyut: 12);
                anlamYazi.VerticalAlignment = VerticalAlignment.Center;
                lejantPanel.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 16, 4), Children = { nokta, anlamYazi } });
            }
            govde = Ui.Dikey(14, Ui.YatayKaydirici(izgara), lejantPanel);
        }
        else
        {
            // The create button appears only with write permission on units, and the page
            // refreshes only when the dialog returns a record.
            govde = Ui.Bos("Bu tesiste ünite tanımlı değil.", "izgara",
                app.Kimlik.Izin("unite", "yaz") ? Ui.Buton("Yeni ünite", "ana", "ekle", () => { if (Gezgin.YeniKayit("unite", new { tesis_id = tesis.Id }) is not null) b.Yenile(); }) : null);
        }

        icerik.Children.Add(Ui.Kart(govde, tesis.Metin("ad") + " · " + Olcutler.First(o => o.Anahtar == olcut).Etiket));
        // Tells the user how many units were auto‑placed, counting both units with no position and
        // units whose position was already taken.
        if (siraylaYerlesen > 0)
        {
            icerik.Children.Add(AkdArayuz.Not($"{siraylaYerlesen} ünitenin harita satırı / sütunu girilmemiş; bu üniteler alt satırlara sırayla yerleştirildi. Ünite kartındaki \"Harita\" alanlarından gerçek yerleşimi girin."));
        }
        icerik.Children.Add(AkdArayuz.Not("Hücreye tıklayınca partinin (boş ünitede ünitenin) kartı açılır. Ağırlık ve biyokütle sıcaklığa bağlı büyüme modelinin (TGC) bugünkü tahminidir; son örnek tartımla kalibre edilir."));

        // The subtitle shows facility code and type; the action opens daily field entry for the
        // same facility.
        return new SayfaIcerigi(icerik)
        {
            AltBaslik = tesis.Metin("kod") + " · " + app.Goster("tesis", "tesis_tipi", tesis["tesis_tipi"]),
            Aksiyonlar = { Ui.Buton("Günlük saha girişi", "ikincil", "yemek", () => Gezgin.Sayfa("saha-girisi", new { tesis = tesis.Id })) },
        };

        // Ölçüt değişince sayfa yeni parametrelerle yenilenir; seçili ünite aynı tesisteyse seçim korunur.
        void OlcutDegistir(long tId, string yeniOlcut)
        {
            // v and id are read before Clear, because Clear would erase them.
            var v = b.Al("v");
            var id = b.Al("id");
            b.Parametreler.Clear();
            b.Parametreler["tesis"] = tId.ToString(Inv);
            b.Parametreler["olcut"] = yeniOlcut;
            // The unit selection survives only when the selected unit belongs to the facility
            // being reloaded.
            if (secili is not null && Cevir.Tam(secili["tesis_id"]) == tId)
            {
                b.Parametreler["v"] = v;
                b.Parametreler["id"] = id;
            }
            b.Yenile();
        }

        // Seçili ölçüte göre hücrenin renk tonu, değer yazısı ve adet/biyokütle özeti.
        (string Renk, string Deger, string Alt) HucreDegeri(Kayit u, Kayit? p)
        {
            // An empty unit shows its status name in grey with no summary line; an unmapped status
            // code is shown as stored.
            if (p is null)
            {
                var kalan = Akd.DinlenmeKalan(u);
                var durum = DurumAd.TryGetValue(u.Metin("durum"), out var durumAdi) ? durumAdi : u.Metin("durum");
                if (kalan.HasValue)
                {
                    // A remaining count of 3 gives "Dinlenmede (3 gün)"; zero or less gives
                    // "(hazır)".
                    durum += kalan > 0 ? $" ({kalan} gün)" : " (hazır)";
                }
                return ("gri", durum, string.Empty);
            }

            var turId = Cevir.Tam(p["balik_turu_id"]);
            // Species records are cached per page build, so batches of the same species fetch it
            // once.
            if (!turler.TryGetValue(turId, out var tur))
            {
                turler[turId] = tur = Akd.Tur(app, turId);
            }
            var ozet = Tr.SayiBicim(p["mevcut_adet"], 0) + " adet · " + Tr.SayiBicim(p["biyokutle_kg"], 0) + " kg";

            switch (olcut)
            {
                case "gram":
                {
                    // The batch's own harvest target wins; a zero falls back to the species
                    // target.
                    var hedef = Akd.F(p["hedef_hasat_g"]);
                    if (hedef == 0)
                    {
                        hedef = Akd.F(tur?["hedef_hasat_g"]);
                    }
                    var ortGram = Akd.F(p["tahmini_ort_g"]);
                    // With no usable target, the cell shows plain grams in blue, since no
                    // percentage can be formed.
                    if (hedef <= 0)
                    {
                        return ("mavi", Tr.SayiBicim(ortGram, 1) + " g", ozet);
                    }
                    // Example: 450 g against a 500 g target gives 90, which falls in the yellow
                    // band.
                    var oran = ortGram / hedef * 100;
                    return (oran >= 100 ? "turuncu" : oran >= 90 ? "sari" : oran >= 50 ? "yesil" : "mavi",
                        Tr.SayiBicim(ortGram, 0) + " g · %" + Tr.SayiBicim(oran, 0), ozet);
                }
                case "olum":
                {
                    var olu = olum7.TryGetValue(p.Id, out var sayi) ? sayi : 0;
                    // The denominator is the living count plus the week's deaths, approximating
                    // the count a week ago, and never below 1. For example, 20 dead and 980 alive
                    // give 2 %.
                    var yuzde = (double)olu / Math.Max(Cevir.Tam(p["mevcut_adet"]) + olu, 1L) * 100;
                    var alarm = Akd.F(tur?["gunluk_olum_alarm_yuzde"]);
                    // The species daily alarm percentage is scaled to seven days; a zero or
                    // missing value uses 0.1, giving 0.7 %. With that threshold, the 2 % above is
                    // red and anything from 0.35 % is yellow.
                    var esik = (alarm == 0 ? 0.1 : alarm) * 7;
                    return (yuzde >= esik ? "kirmizi" : yuzde >= esik / 2 ? "sari" : "yesil",
                        "%" + Tr.SayiBicim(yuzde, 2) + " · " + Tr.SayiBicim(olu, 0) + " ölü", ozet);
                }
                case "oksijen":
                {
                    var o2 = Akd.SonOlcum(app, u.Id, tesis.Id, bugun).Oksijen;
                    if (!o2.HasValue)
                    {
                        return ("gri", "Ölçüm yok", ozet);
                    }
                    var o2Alarm = Akd.N(tur?["o2_alarm"]);
                    var o2Azalt = Akd.N(tur?["o2_azalt_esik"]);
                    // The alarm threshold is checked before the reduction threshold; when a
                    // threshold is missing its check is skipped, so a unit with neither threshold
                    // is always green.
                    var ton = o2Alarm.HasValue && o2 < o2Alarm ? "kirmizi" : o2Azalt.HasValue && o2 < o2Azalt ? "sari" : "yesil";
                    return (ton, Tr.SayiKisa(o2, 1) + " mg/L", ozet);
                }
                case "kilit":
                    // Any lock code other than the two shown counts as no lock.
                    return p.Metin("hasat_kilidi") switch
                    {
                        "arinma" => ("mor", "Arınma ~" + Tr.TarihBicim(p["arinma_bitis"]), ozet),
                        "ihbar" => ("kirmizi", "İhbar kilidi", ozet),
                        _ => ("yesil", "Kilit yok", ozet),
                    };
                case "fcr":
                {
                    var fcr = Akd.N(p["ekonomik_fcr"]);
                    if (!fcr.HasValue || !ortFcr.HasValue)
                    {
                        return ("gri", "FCR yok", ozet);
                    }
                    // Example: with a facility average of 1.5, an FCR of 1.6 is at most 1.65, so
                    // it is yellow; 1.7 is red.
                    return (fcr <= ortFcr ? "yesil" : fcr <= ortFcr * 1.1 ? "sari" : "kirmizi", "eFCR " + Tr.SayiBicim(fcr, 2), ozet);
                }
                default:
                {
                    var yogunluk = Akd.F(p["yogunluk_kg_m3"]);
                    var azami = Akd.F(u["max_yogunluk_kg_m3"]);
                    // With no maximum density set on the unit, the raw density is shown in blue
                    // without a ratio.
                    if (azami <= 0)
                    {
                        return ("mavi", Tr.SayiBicim(yogunluk, 1) + " kg/m³", ozet);
                    }
                    // Example: 27 kg/m³ against a 30 kg/m³ maximum is 0.9, which gives orange.
                    var oran = yogunluk / azami;
                    return (oran >= 1 ? "kirmizi" : oran >= 0.9 ? "turuncu" : oran >= 0.75 ? "sari" : "yesil",
                        Tr.SayiBicim(yogunluk, 1) + " / " + Tr.SayiBicim(azami, 0) + " kg/m³", ozet);
                }
            }
        }
    }

    /// <summary>Bir ünite/parti hücresi: üst satır ünite kodu + parti no, orta satır renkli ölçüt değeri, alt satır adet/biyokütle özeti. Tıklayınca parti (boşsa ünite) kartı.</summary>
    private static FrameworkElement Hucre(Uygulama app, Kayit u, Kayit? p, string renk, string deger, string alt, bool secili)
    {
        var stack = new StackPanel();
        stack.Children.Add(Ui.Yazi(u.Metin("kod"), kalin: true, boyut: 14));
        // The second line shows the unit type for an empty unit and the batch number otherwise.
        stack.Children.Add(Ui.Yazi(p is null ? app.Goster("unite", "unite_tipi", u["unite_tipi"]) : p.Metin("parti_no"), degistirme: true, boyut: 11.5));
        var degerYazi = Ui.Yazi(deger, kalin: true, boyut: 12.5, sec: true);
        degerYazi.Margin = new Thickness(0, 6, 0, 2);
        degerYazi.SetResourceReference(TextBlock.ForegroundProperty, RenkPaleti.Anahtar(renk, "Metin"));
        stack.Children.Add(degerYazi);
        // Empty units pass an empty summary, so their cell has no third line.
        if (alt.Length > 0)
        {
            stack.Children.Add(Ui.Yazi(alt, degistirme: true, boyut: 11.5, sec: true));
        }

        var kutu = new Border
        {
            Child = stack, Padding = new Thickness(10, 8, 10, 8), Margin = new Thickness(4), CornerRadius = new CornerRadius(8), MinHeight = 92,
            BorderThickness = new Thickness(secili ? 3 : 1), Cursor = Cursors.Hand,
            ToolTip = u.Metin("kod") + (p is null ? string.Empty : " · " + p.Metin("parti_no")),
        };
        kutu.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(renk, "Zemin"));
        // A selected cell swaps the tone border for the accent brush, with the thicker border set
        // above.
        kutu.SetResourceReference(Border.BorderBrushProperty, secili ? "AccentBrush" : RenkPaleti.Anahtar(renk));
        kutu.MouseLeftButtonUp += (_, e) =>
        {
            // Marking the event handled stops the click from also reaching parent elements.
            e.Handled = true;
            if (p is not null)
            {
                Gezgin.Ac("balik_parti", p.Id);
            }
            else
            {
                Gezgin.Ac("unite", u.Id);
            }
        };
        return kutu;
    }
}
