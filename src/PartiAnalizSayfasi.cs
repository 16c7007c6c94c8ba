/*
 * Builds the analysis page for a single fish batch, or a batch picker when no batch can be
 * resolved from the page parameters. Ciz resolves the batch, passes it with the chosen period to
 * Akd.PartiAnaliz, and turns the result into cards: stat tiles, a period balance, a cost
 * breakdown, a weekly growth chart, sample weighings, feed FCR tables, a harvest projection,
 * lineage from Izlenebilirlik and closing controls from Kapanis. Every navigation and write ends
 * in b.Yenile, which redraws the page from its parameters through Ciz. Kapanis re-reads the batch
 * before each status change, validates it, saves, and then calls KayitIslemleri.Duyur before
 * refreshing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;
using static AkuaDefter.AkdArayuz;
using static CY.Arayuz.Ui;
using static CY.Veri.Cevir;

namespace AkuaDefter;

/// <summary>Balık partisi analizi: performans, büyüme eğrisi, izlenebilirlik soy ağacı ve maliyet dengesi.</summary>
public static class PartiAnalizSayfasi
{
    /// <summary>
    /// Invariant culture keeps the batch id parameter and the "dd.MM" chart labels independent of
    /// the user's locale.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Returns a plain element for the picker view and a SayfaIcerigi with title, subtitle and
    /// actions for the analysis view.
    /// </summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // The "parti" parameter takes priority over the generic id parameter.
        long id = SayiParametresi(b, "parti");
        // Falls back to the generic "id" parameter only when the page was opened for the
        // "balik_parti" view, so "v=balik_parti&id=42" resolves to batch 42.
        if (id == 0 && Akd.Metin(b.Al("v")) == "balik_parti") id = SayiParametresi(b, "id");
        // A zero or negative id, or an id with no matching row, leaves p null and shows the
        // picker.
        var p = id > 0 ? Akd.Satir(app, "balik_parti", id) : null;
        bool yonetici = app.Kimlik.Yonetici;
        // Administrators count as production users; this flag only decides whether the closing
        // card is built.
        bool uretimci = yonetici || app.Kimlik.RolIzinli("uretim");
        if (p == null)
        {
            // Active batches sort first through the CASE expression, then by facility and batch
            // number, capped at 200 rows.
            var liste = app.Db.Satirlar("SELECT * FROM `balik_parti` ORDER BY CASE WHEN `durum` = 'aktif' THEN 0 ELSE 1 END, `tesis_id`, `parti_no` LIMIT 200");
            // A missing eFCR shows as a dash rather than a formatted zero; each row ends with its
            // status badge and harvest-lock badge.
            var satirlar = liste.Select(x => new object[] { Kalin(x.Metin("parti_no")), app.GorunumAdi("unite", Tam(x["unite_id"])),
                app.GorunumAdi("balik_turu", Tam(x["balik_turu_id"])), Tr.TarihBicim(x["stoklama_tarihi"]), Tr.SayiBicim(x["mevcut_adet"], 0),
                Tr.SayiBicim(x["tahmini_ort_g"], 1), Tr.SayiBicim(x["biyokutle_kg"], 0), x["ekonomik_fcr"] != null ? Tr.SayiBicim(x["ekonomik_fcr"], 2) : "—",
                Yatay(4, Ui.SecimRozeti(app, "balik_parti", "durum", x["durum"]), KilitRozeti(x.Metin("hasat_kilidi"))) }).ToList();
            // onSec indexes into liste, which works because satirlar is projected from liste in
            // the same order.
            return Dikey(16,
                Kart(Tablo(
                    Sutun("Parti", false), Sutun("Ünite", false, "1.4*"), Sutun("Tür", false, "1.2*"), Sutun("Stoklama", false),
                    Sutun("Mevcut adet", true), Sutun("Ort. g", true), Sutun("Biyokütle (kg)", true), Sutun("eFCR", true),
                    Sutun("Durum", false), satirlar: satirlar,
                    onSec: i => PartiyeGit(liste[i].Id), varsayilan: "Henüz parti yok."), baslik: "Analiz için parti seçin"),
                Kart(YemFcrTablosu(app, Akd.YemFcrKarsilastirma(app)), baslik: "Yem markası / granül karşılaştırması (tüm tesisler)"));
        }
        // tur may be null, so later reads of species fields use null-conditional access.
        var tur = Akd.Tur(app, p["balik_turu_id"]);
        // The period start defaults to the stocking date, while the end stays null unless given;
        // the displayed dates come from analiz.Bas and analiz.Bit, which hold the resolved period.
        string bas = TarihParametresi(b, "bas") ?? Akd.T(p["stoklama_tarihi"]);
        string bit = TarihParametresi(b, "bit");
        var analiz = Akd.PartiAnaliz(app, p, bas, bit);
        var m = analiz.Maliyet;
        // Closed batches skip the lock lookup, the harvest projection and the new-weighing button.
        bool kapali = Akd.KapaliDurumlar.Contains(p.Metin("durum"));

        var icerik = Ui.Dikey(16,
            FiltreCubugu(DonemGirdileri(b, analiz.Bas, analiz.Bit, "Hesapla", "hesap", "Dönem")));
        // For a closed batch no lock query is made and a default-constructed lock state is used
        // instead.
        var kilit = kapali ? new Akd.KilitDurumu() : Akd.PartiKilit(app, p);
        // Any lock type other than "yok" shows a banner; "ihbar" uses error styling and every
        // other type uses warning styling.
        if (kilit.Tur != "yok")
            icerik.Children.Add(Uyari("Hasat kilitli — " + kilit.Mesaj, kilit.Tur == "ihbar" ? "hata" : "uyari"));

        // The deviation tile turns red only when the absolute deviation exceeds 10 percent: +12.5
        // gives red, -8 gives grey, and null counts as 0 and gives grey.
        icerik.Children.Add(Ui.DengeliIzgara(
            Ui.Istatistik("Biyokütle kazancı", $"{Tr.SayiBicim(analiz.Kazanc, 0)} kg", "artis", "yesil", $"{Tr.TarihBicim(analiz.Bas)} – {Tr.TarihBicim(analiz.Bit)} · {analiz.Gun} gün"),
            Ui.Istatistik("Ekonomik FCR", Bicim(analiz.Efcr, 2), "grafik", "mor", "verilen yem / net kazanç"),
            Ui.Istatistik("Biyolojik FCR", Bicim(analiz.Bfcr, 2), "grafik", "turkuaz", "ölü balık kazanca eklenerek"),
            Ui.Istatistik("SGR", analiz.Sgr != null ? "%" + Tr.SayiBicim(analiz.Sgr, 3) + " / gün" : "—", "olcu", "mavi", $"{Tr.SayiBicim(analiz.G0, 1)} → {Tr.SayiBicim(analiz.G1, 1)} g"),
            Ui.Istatistik("Sürvi", analiz.Surv != null ? "%" + Tr.SayiBicim(analiz.Surv, 1) : "—", "kalp", "yesil", $"{Tr.SayiBicim(analiz.OluAdet, 0)} ölü · {Tr.SayiBicim(analiz.OluKg, 0)} kg"),
            Ui.Istatistik("Yemleme oranı", analiz.YemlemeOrani != null ? "%" + Tr.SayiBicim(analiz.YemlemeOrani, 2) + " / gün" : "—", "yemek", "turuncu", $"{Tr.SayiBicim(analiz.YemKg, 0)} kg yem"),
            Ui.Istatistik("Öneriden sapma", analiz.Sapma == null ? "—" : (analiz.Sapma > 0 ? "+" : "") + Tr.SayiBicim(analiz.Sapma, 1) + "%", "hedef",
                Math.Abs(analiz.Sapma ?? 0) > 10 ? "kirmizi" : "gri", "önerilen " + Tr.SayiBicim(analiz.OnerKg, 0) + " kg"),
            Ui.Istatistik("Kg başı maliyet", m.KgMaliyet != null ? Tr.ParaBicim(m.KgMaliyet, "₺") : "—", "para", "ana", "TGC " + Tr.SayiBicim(analiz.Tgc, 2))));

        // ------------ Dönem dengesi ve maliyet kırılımı ------------
        var denge = Ui.TanimListesi(
            ("Dönem başı", $"{Tr.SayiBicim(analiz.N0, 0)} adet × {Tr.SayiBicim(analiz.G0, 1)} g = {Tr.SayiBicim(analiz.B0, 0)} kg"),
            ("Dönem sonu (model)", $"{Tr.SayiBicim(analiz.N1, 0)} adet × {Tr.SayiBicim(analiz.G1, 1)} g = {Tr.SayiBicim(analiz.B1, 0)} kg"),
            ("Hasat", $"{Tr.SayiBicim(analiz.HasatKg, 0)} kg · {Tr.SayiBicim(analiz.HasatAdet, 0)} adet"),
            ("Transfer çıkışı / girişi", $"{Tr.SayiBicim(analiz.CikisKg, 0)} kg ({Tr.SayiBicim(analiz.CikisAdet, 0)} adet) / {Tr.SayiBicim(analiz.GirisKg, 0)} kg ({Tr.SayiBicim(analiz.GirisAdet, 0)} adet)"),
            ("Ölü", $"{Tr.SayiBicim(analiz.OluAdet, 0)} adet · taşıma ölümü {Tr.SayiBicim(analiz.TasimaOlumu, 0)}"),
            ("Hasat sayım farkı", analiz.SayimFarki != 0 ? $"{Tr.SayiBicim(analiz.SayimFarki, 0)} adet (açıklanamayan kayıp)" : ""),
            ("Verilen / önerilen yem", $"{Tr.SayiBicim(analiz.YemKg, 0)} / {Tr.SayiBicim(analiz.OnerKg, 0)} kg · {Tr.ParaBicim(analiz.YemTl, "₺")}"));
        // The transferred-out cost is negated because it leaves this batch; items whose absolute
        // amount is 0.004 or less are dropped so empty cost lines do not appear.
        var kirilim = new List<(string, double)>
        {
            ("Yavru / devralınan maliyet", m.Yavru), ("Yem", m.Yem), ("İlaç ve aşı", m.Ilac),
            ("Doğrudan gider", m.Dogrudan), ("Genel gider payı (tesis gideri × yem payı)", m.Genel), ("Alt partilere devredilen (−)", -m.Devredilen),
        }.Where(r => Math.Abs(r.Item2) > 0.004).ToList();
        // Share is item / total × 100, so feed of 6000 against a total of 15000 shows %40.0; it is
        // left blank when the total is not positive, which avoids dividing by zero.
        var kirilimKutusu = Ui.Dikey(10,
            Tablo(Sutun("Kalem", false, "3*"), Sutun("Tutar", true), Sutun("Pay", true),
                satirlar: kirilim.Select(r => (object[])[r.Item1, Tr.ParaBicim(r.Item2, "₺"),
                    m.Toplam > 0 ? "%" + Tr.SayiBicim(r.Item2 / m.Toplam * 100, 1) : ""]).ToList(),
                son: [Kalin("Toplam"), Kalin(Tr.ParaBicim(m.Toplam, "₺")), null], varsayilan: "Kayıt bulunamadı."),
            ZenginYazi("Üretim (hasat + canlı): ", ($"{Tr.SayiBicim(m.UretimKg, 0)} kg", true),
                " · Kilogram başı maliyet: ", (m.KgMaliyet != null ? $"{Tr.ParaBicim(m.KgMaliyet, "₺")}" : "—", true)));
        // The balance and the cost breakdown sit side by side in one grid row.
        icerik.Children.Add(Ui.Izgara(Kart(denge, baslik: "Dönem dengesi"),
            Kart(kirilimKutusu, baslik: "Maliyet kırılımı (parti ömrü)")));

        // ------------ Büyüme eğrisi ------------
        var seri = Akd.GramSerisi(app, p, analiz.Bas, analiz.Bit, tur).Seri.ToList();
        // The growth chart uses a thinned copy of the model series rather than every point.
        var gunluk = new List<(string, double)>();
        // Every 7th point plus the last one is kept, so 20 points keep indices 0, 7, 14 and 19. A
        // key that parses as a date is labelled "dd.MM", otherwise the raw key is shown, and
        // values are rounded to one decimal.
        for (int j = 0; j < seri.Count; j++)
            if (j % 7 == 0 || j == seri.Count - 1) gunluk.Add((Cevir.Tarih(seri[j].Key)?.ToString("dd.MM", Inv) ?? seri[j].Key, Akd.R(seri[j].Value, 1)));
        icerik.Children.Add(Kart(CubukGrafik(gunluk, "sayi", 150, "ana"), baslik: "Büyüme eğrisi — model ortalama gram (haftalık)"));

        // ------------ Örnek tartımlar ------------
        var tartimlar = app.Db.Satirlar("SELECT * FROM `ornek_tartim` WHERE `balik_parti_id` = ? ORDER BY `tarih`", p.Id);
        // Rows follow the date order of tartimlar, so the row index used by onSec maps straight
        // back to the record.
        var tartimSatirlari = tartimlar.Select(o => (object[])[
            Tr.TarihBicim(o["tarih"]), Tr.SayiBicim(o["toplam_adet"], 0), Kalin(Tr.SayiBicim(o["ort_g"], 1)),
            Tr.SayiBicim(o["model_tahmini_g"], 1), o["sapma_yuzde"] != null ? Tr.SayiBicim(o["sapma_yuzde"], 1) + "%" : "—",
            o["cv_yuzde"] != null ? "%" + Tr.SayiBicim(o["cv_yuzde"], 1) : "—", Bicim(Akd.N(o["gercek_tgc"]), 3), Bicim(Akd.N(o["sgr"]), 3),
            (Tam(o["biyokutle_guncelle"]) == 1 ? Rozet("Kalibre", "yesil") : Rozet("Onay bekliyor", "sari")) ]).ToList();
        // The "new weighing" action appears only with write permission on ornek_tartim and only
        // for an open batch; the new record is pre-filled with this batch's id.
        icerik.Children.Add(Kart(
            Tablo(Sutun("Tarih"), Sutun("Örnek", true, "*"), Sutun("Ort. g", true, "*"), Sutun("Model tahmini", true, "*"),
                Sutun("Sapma", true, "*"), Sutun("CV", true, "*"), Sutun("Gerçek TGC", true, "*"), Sutun("SGR", true, "*"), Sutun("Model"),
                satirlar: tartimSatirlari,
                onSec: i => Gezgin.Ac("ornek_tartim", tartimlar[i].Id),
                varsayilan: "Örnek tartım yok; model stoklama gramından başlıyor."),
            baslik: "Örnek tartımlar ve model sapması", aksiyon: app.Kimlik.Izin("ornek_tartim", "yaz") && !kapali ? Buton("Yeni tartım", "ikincil", "terazi", () =>
            {
                // The page refreshes only when the editor returns a saved record id, so a
                // cancelled dialog leaves the page as it is.
                if (Gezgin.YeniKayit("ornek_tartim", new { balik_parti_id = p.Id }).HasValue) b.Yenile();
            }) : null));

        // ------------ Bu partinin yemlere göre ölçülmüş FCR'ı ------------
        icerik.Children.Add(Kart(YemFcrTablosu(app, Akd.YemFcrKarsilastirma(app, partiId: p.Id)),
            baslik: "Bu partide yemlere göre ölçülmüş FCR"));
        // The same comparison table is built three ways: all facilities in the picker, this batch
        // only, and this batch's facility.
        icerik.Children.Add(Kart(YemFcrTablosu(app, Akd.YemFcrKarsilastirma(app, tesisId: Tam(p["tesis_id"]))),
            baslik: "Tesiste yem markası / granül karşılaştırması"));

        // ------------ Üretim planı / hasat projeksiyonu ------------
        double hedef = Akd.F(p["hedef_hasat_g"]);
        // A batch without its own target weight falls back to the species target.
        if (hedef == 0) hedef = Akd.F(tur?["hedef_hasat_g"]);
        // The projection card is shown only while the batch is open.
        if (!kapali)
        {
            // Size class is derived from the batch's current model average gram.
            string boy = Akd.BoySinifi(tur, Akd.F(p["tahmini_ort_g"]));
            string hedefTarih = p.MetinVeyaNull("tahmini_hasat_tarihi");
            // Remaining days are clamped at 0, so a target date already passed shows 0 days.
            // Expected biomass is current count × target g / 1000, e.g. 10000 fish × 350 g gives
            // 3500 kg.
            icerik.Children.Add(Kart(Ui.TanimListesi(
                ("Bugünkü model gramı", $"{Tr.SayiBicim(p["tahmini_ort_g"], 1)} g · {Akd.BoyEtiket(boy)}"),
                ("Hedef hasat ağırlığı", hedef > 0 ? $"{Tr.SayiBicim(hedef, 0)} g" : "Girilmemiş"),
                ("Hedefe ulaşma (tahmini)", !string.IsNullOrEmpty(hedefTarih) ? $"{Tr.TarihBicim(hedefTarih)} ({Math.Max(Tr.GunFarki(Tr.Bugun(), hedefTarih), 0)} gün; tesisin aylık varsayılan sıcaklıklarıyla)" : "—"),
                ("Planlı hasat", Tr.TarihBicim(p["planli_hasat_tarihi"])),
                ("Hedefte beklenen biyokütle", hedef > 0 ? $"{Tr.SayiBicim(Tam(p["mevcut_adet"]) * hedef / 1000.0, 0)} kg (bugünkü adetle)" : ""),
                ("Hasat kilidi", kilit.Tur == "yok" ? Rozet("Yok", "yesil") : KilitRozeti(kilit.Tur, kilit.Bitis))),
                baslik: "Hasat projeksiyonu"));
        }

        // ------------ Parti ağacı — atalar, birleşenler, devredilenler ------------
        icerik.Children.Add(Kart(Izlenebilirlik(app, p, PartiyeGit), baslik: "Soy ağacı ve izlenebilirlik"));

        // Kapanis re-checks the role inside each action, so this flag only hides the card.
        if (uretimci)
        {
            var kapanis = Kapanis(app, p, yonetici, b);
            // Kapanis returns null when no closing action fits the current status, and then the
            // card is left out.
            if (kapanis != null) icerik.Children.Add(Kart(kapanis, baslik: "Parti kapanışı"));
        }
        // States the FCR formulas the stat tiles rely on, and that biomass values are model
        // estimates.
        icerik.Children.Add(Not("eFCR = verilen yem / (dönem sonu − dönem başı biyokütle + hasat + transfer çıkışı − transfer girişi). bFCR ölü balığın ağırlığını kazanca ekler. Biyokütle örnek tartımlar arasında sıcaklığa bağlı büyüme modeliyle (TGC) tahmin edilir; değerler tahmindir."));

        // The title uses the batch number, and the subtitle joins unit, species name and status
        // display text.
        var sayfa = new SayfaIcerigi(icerik, "Parti analizi · " + p.Metin("parti_no"));
        sayfa.AltBaslik = app.GorunumAdi("unite", Tam(p["unite_id"])) + " · " + tur?.Metin("ad") + " · " + app.Goster("balik_parti", "durum", p["durum"]);
        sayfa.Aksiyonlar.Add(Buton("Parti kartı", "hayalet", "balik", () => Gezgin.Ac("balik_parti", p.Id)));
        sayfa.Aksiyonlar.Add(Buton("Yazdır", "hayalet", "yazdir", () => Gezgin.Yazdir("balik_parti", p.Id, "parti-karti")));
        return sayfa;

        // Clears every parameter before setting "parti", so a custom period is dropped and the new
        // batch starts from its own stocking date.
        void PartiyeGit(long partiId)
        {
            b.Parametreler.Clear();
            b.Parametreler["parti"] = partiId.ToString(Inv);
            b.Yenile();
        }
    }

    /// <summary>Atalar + partinin kendisi + birleşenler + alt partilerden dağılım.</summary>
    static UIElement Izlenebilirlik(Uygulama app, Kayit p, Action<long> ac)
    {
        // Lineage rows come from a single Akd.PartiIzlenebilirlik call; each batch link calls ac,
        // which the page wires to PartiyeGit.
        var iz = Akd.PartiIzlenebilirlik(app, p);
        var agac = Ui.Dikey(4);
        // Ancestors are reversed before listing, so the last entry of iz.Ust is drawn first, above
        // the current batch.
        foreach (var x in Enumerable.Reverse(iz.Ust))
            agac.Children.Add(Satir("↑", x, OlayEki(x, false)));
        // Only the current batch is marked with a dot and may show its fry lot number.
        agac.Children.Add(Satir("●", p, OlayEki(p, true)));
        // Merged-in batches and child batches are listed without a prefix or supplier suffix.
        foreach (var x in iz.Birlesen) agac.Children.Add(Satir("", x));
        foreach (var x in iz.Alt) agac.Children.Add(Satir("", x));

        // Draws one lineage line: an optional prefix symbol, a link to the batch, then unit,
        // stocking date and stocking count.
        UIElement Satir(string onEk, Kayit x, string ek = null)
        {
            var panel = new WrapPanel();
            // An empty prefix adds no element, so the link is not indented by an empty margin.
            if (onEk.Length > 0)
            {
                var onEkYazi = Ui.Yazi(onEk, true, 13, false, false);
                onEkYazi.Margin = new Thickness(0, 0, 6, 0);
                onEkYazi.VerticalAlignment = VerticalAlignment.Center;
                panel.Children.Add(onEkYazi);
            }
            var baglanti = Ui.Baglanti(x.Metin("parti_no"), () => ac(x.Id));
            baglanti.Margin = new Thickness(0, 0, 6, 0);
            panel.Children.Add(baglanti);
            // A null suffix is concatenated as an empty string in C#, so rows without ek simply
            // end after the count.
            var bilgi = Ui.Yazi(app.GorunumAdi("unite", Tam(x["unite_id"])) + " · " + Tr.TarihBicim(x["stoklama_tarihi"]) + " · " +
                Tr.SayiBicim(x["stoklama_adet"], 0) + " adet" + ek, true, 12, false, false);
            bilgi.VerticalAlignment = VerticalAlignment.Center;
            panel.Children.Add(bilgi);
            return panel;
        }
        // Adds the supplier only when one is set, and the lot number only when lot is true and a
        // lot number exists.
        string OlayEki(Kayit x, bool lot) =>
            !Bos(x["tedarikci_id"]) ? " · yavru: " + app.GorunumAdi("cari", Tam(x["tedarikci_id"])) + (lot && !Bos(x["yavru_lot_no"]) ? " lot " + x.Metin("yavru_lot_no") : "") : "";

        // Each feed lot row shows its first and last feeding dates as a range; these rows have no
        // click action.
        var yemTablo = Tablo(Sutun("Yem", false, "2*"), Sutun("Lot", false, "*"), Sutun("SKT"), Sutun("Verildiği dönem"), Sutun("Kg", true),
            satirlar: iz.YemLotlari.Select(r => (object[])[r.Metin("malzeme"), r.Metin("lot_no"), Tr.TarihBicim(r["skt"]),
                Tr.TarihBicim(r["ilk"]) + " – " + Tr.TarihBicim(r["son"]), Tr.SayiBicim(r["kg"], 0)]).ToList(), varsayilan: "Yem lotu kaydı yok.");
        // Diagnosis codes are replaced by their labels from Akd.Tanilar, and an unknown code is
        // shown unchanged.
        var tedaviTablo = Tablo(Sutun("No"), Sutun("Tarih"), Sutun("Tanı", false, "2*"), Sutun("İlaç", false, "2*"), Sutun("Arınma"),
            satirlar: iz.Tedaviler.Select(r => (object[])[r.Metin("tedavi_no"), Tr.TarihBicim(r["baslangic"]) + " – " + Tr.TarihBicim(r["bitis"]),
                Akd.Tanilar.TryGetValue(r.Metin("tani"), out var t) ? t : r.Metin("tani"), app.GorunumAdi("malzeme", Tam(r["ilac_id"])), Ui.SecimRozeti(app, "tedavi", "arinma_durumu", r["arinma_durumu"])]).ToList(),
            onSec: i => Gezgin.Ac("tedavi", iz.Tedaviler[i].Id), varsayilan: "Tedavi kaydı yok.");
        // An empty count difference shows as blank rather than 0; clicking a row opens the harvest
        // record.
        var hasatTablo = Tablo(Sutun("Lot"), Sutun("Tarih"), Sutun("Tür"), Sutun("Kg", true, "*"),
            Sutun("Adet", true, "*"), Sutun("Sayım farkı", true, "*"), satirlar: iz.Hasatlar.Select(r => (object[])[r.Metin("lot_no"), Tr.TarihSaatBicim(r["hasat_tarihi"]),
                Ui.SecimRozeti(app, "hasat", "hasat_turu", r["hasat_turu"]), Tr.SayiBicim(r["toplam_kg"], 1), Tr.SayiBicim(r["toplam_adet"], 0), Bos(r["sayim_farki_adet"]) ? "" : Tr.SayiBicim(r["sayim_farki_adet"], 0)]).ToList(),
            onSec: i => Gezgin.Ac("hasat", iz.Hasatlar[i].Id), varsayilan: "Henüz hasat yok.");
        // The lineage tree comes first, followed by the feed lot, treatment and harvest tables.
        return Ui.Dikey(12, agac, Ui.UstBaslik("Verilen yem lotları"), yemTablo, Ui.UstBaslik("Tedaviler (atalar dahil)"), tedaviTablo,
            Ui.UstBaslik("Hasat lotları"), hasatTablo);
    }

    /// <summary>Parti kapanışı (yalnız yönetici): başarılı tamamlama veya imha işareti;
    /// kapalı partinin yeniden açılması da yöneticiye özel.</summary>
    static UIElement Kapanis(Uygulama app, Kayit p, bool yonetici, SayfaBaglami b)
    {
        // Status and count read when the page was drawn decide which buttons appear; Uygula
        // validates against a fresh read.
        string durum = p.Metin("durum");
        long mevcut = Tam(p["mevcut_adet"]);
        var kutu = Ui.Dikey(14);
        // Runs one closing action by name with the trimmed note text; on success it announces the
        // change and refreshes the page.
        void Uygula(string islem, string gerekce)
        {
            // Re-reading the row means the checks and the appended notes use the current status
            // and notes, even if the batch changed after the page was drawn.
            var guncel = Akd.Satir(app, "balik_parti", p.Id);
            // When Dene reports failure, the method returns without announcing or refreshing, so
            // the page keeps its current state.
            if (!AkdArayuz.Dene(app, () =>
            {
                // Same role rule as the page flag, enforced again at the moment of writing.
                if (!yonetici && !app.Kimlik.RolIzinli("uretim")) throw new Hata("Parti kapanışı için üretim sorumlusu ya da yönetici yetkisi gerekir.");
                // Existing notes are kept, and each action appends a dated line after them.
                var not = guncel.Metin("notlar").Trim();
                string dt = Saat.Simdi.ToString("dd.MM.yyyy", Inv);
                string guncelDurum = guncel.Metin("durum");
                switch (islem)
                {
                    case "kapat":
                        // Allowed when the batch is fully harvested, fully transferred, or active
                        // with a count of zero or less.
                        if (guncelDurum != "hasat_edildi" && guncelDurum != "transfer_edildi" && !(guncelDurum == "aktif" && Tam(guncel["mevcut_adet"]) <= 0))
                            throw new Hata("Yalnızca hasadı / transferi tamamlanmış ya da mevcut adedi sıfır olan parti kapatılabilir.");
                        // An existing closing date is kept; today's date is used only when none is
                        // set.
                        app.Kaydet("balik_parti", new Kayit { ["durum"] = "kapandi", ["kapanis_tarihi"] = Bos(guncel["kapanis_tarihi"]) ? Tr.Bugun() : guncel["kapanis_tarihi"],
                            ["notlar"] = (not + "\n" + dt + " parti kapatıldı (maliyet ve FCR kesinleşti)." + (gerekce.Length > 0 ? " " + gerekce : "")).Trim() }, p.Id);
                        app.Bildir("basari", guncel.Metin("parti_no") + " kapatıldı; maliyet ve FCR kesinleşti.");
                        break;
                    case "imha":
                        // Destruction applies only to active batches and requires a written
                        // reason.
                        if (guncelDurum != "aktif") throw new Hata("Yalnızca aktif parti imha edilerek kapatılabilir.");
                        if (gerekce.Length == 0) throw new Hata("İmha / zorunlu kapanış için gerekçe yazın (ör. toplu ölüm, hastalık, imha tutanağı no).");
                        app.Kaydet("balik_parti", new Kayit { ["durum"] = "imha", ["kapanis_tarihi"] = Tr.Bugun(),
                            ["notlar"] = (not + "\n" + dt + " imha edildi: " + gerekce).Trim() }, p.Id);
                        app.Bildir("uyari", guncel.Metin("parti_no") + " imha edildi olarak kapatıldı; ünite dinlenmeye geçti.");
                        break;
                    case "ac":
                        // Reopening checks the live identity, not the yonetici argument.
                        if (!app.Kimlik.Yonetici) throw new Hata("Kapanmış partiyi yalnızca yönetici yeniden açabilir.");
                        if (guncelDurum != "kapandi" && guncelDurum != "imha") throw new Hata("Parti kapalı değil.");
                        // Remaining fish give "aktif"; otherwise any harvested count gives
                        // "hasat_edildi", else "transfer_edildi". So a count of 0 with 500
                        // harvested becomes "hasat_edildi".
                        string yeni = Tam(guncel["mevcut_adet"]) > 0 ? "aktif" : Tam(guncel["kum_hasat_adet"]) > 0 ? "hasat_edildi" : "transfer_edildi";
                        // The closing date is cleared only when the batch returns to "aktif".
                        app.Kaydet("balik_parti", new Kayit { ["durum"] = yeni, ["kapanis_tarihi"] = yeni == "aktif" ? null : guncel["kapanis_tarihi"],
                            ["notlar"] = (not + "\n" + dt + " yönetici tarafından yeniden açıldı." + (gerekce.Length > 0 ? " " + gerekce : "")).Trim() }, p.Id);
                        app.Bildir("basari", guncel.Metin("parti_no") + " yeniden açıldı.");
                        break;
                }
            })) return;
            // Announces the change to the batch table before the page redraws.
            KayitIslemleri.Duyur("balik_parti");
            b.Yenile();
        }
        if (durum == "hasat_edildi" || durum == "transfer_edildi" || (durum == "aktif" && mevcut == 0))
        {
            var g = Ui.Metin("Not (isteğe bağlı)");
            kutu.Children.Add(Ui.Dikey(8, Ui.Form((g, AlanGenisligi.Genis)), Ui.Buton("Partiyi kapat (maliyet ve FCR kesinleşir)", "basari", "onay", () => Uygula("kapat", g.Deger.Trim()))));
        }
        // Destruction asks for confirmation first, and Uygula runs only after the user accepts.
        if (durum == "aktif")
        {
            var g = Ui.Metin("İmha / zorunlu kapanış gerekçesi", cok: true);
            kutu.Children.Add(Ui.Dikey(8, Ui.Form((g, AlanGenisligi.Genis)), Ui.Buton("İmha edildi olarak kapat", "tehlike", "sil", () =>
            { if (Ileti.Sor("Parti imha edildi olarak kapatılacak. Emin misiniz?", "Parti kapanışı", "İmha edildi olarak kapat", "Vazgeç")) Uygula("imha", g.Deger.Trim()); })));
        }
        // The reopen form appears only for administrators and only on closed or destroyed batches.
        if (yonetici && (durum == "kapandi" || durum == "imha"))
        {
            var g = Ui.Metin("Yeniden açma gerekçesi");
            kutu.Children.Add(Ui.Dikey(8, Ui.Form((g, AlanGenisligi.Genis)), Ui.Buton("Partiyi yeniden aç", "ikincil", "yenile", () => Uygula("ac", g.Deger.Trim()))));
        }
        // Buttons inside each stacked child are left-aligned so they do not stretch across the
        // card.
        foreach (var yigin in kutu.Children.OfType<Yigin>())
            foreach (var dugme in yigin.Children.OfType<Button>()) dugme.HorizontalAlignment = HorizontalAlignment.Left;
        // Returns null when no form was added, and the caller then omits the card.
        return kutu.Children.Count > 0 ? kutu : null;
    }
}
