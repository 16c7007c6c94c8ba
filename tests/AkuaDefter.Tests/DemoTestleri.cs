/*
 * Checks the demo company that the shared DemoOrtam fixture loads: its seeded counts and derived
 * fields, the screen scenarios the sector offers, the once-a-day task, and the texts and CSV
 * export written from its records. xUnit builds the fixture once, and every test here reads the
 * same App, so a test that changes data, as the daily-task test does, must put it back before it
 * ends. Documents are printed to a file and read back as text. Assertions look for values
 * formatted with the Tr helpers.
 */
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace AkuaDefter.Tests;

/// <summary>The demo company, its screen scenarios, the daily task, and the documents and exports on its records.</summary>
public class DemoTestleri(DemoOrtam o) : IClassFixture<DemoOrtam>
{
    Uygulama App => o.App;

    /// <summary>
    /// Prints document ad for the record and reads back the whole file at the path
    /// BelgeServisi.Yazdir returns.
    /// </summary>
    string Belge(string tablo, long id, string ad) => File.ReadAllText(BelgeServisi.Yazdir(App, tablo, id, ad));

    [Fact]
    public void DemoSirketiKurgusuylaYuklenir()
    {
        // 46 simulated days at two facilities, Keban not logged today.
        Assert.Equal(91, App.Db.DegerTam("SELECT COUNT(*) FROM `gunluk_kayit`"));
        var partiler = App.Db.Satirlar("SELECT * FROM `balik_parti`");
        Assert.Equal(10, partiler.Count);
        // Only active batches are checked: each stored count must equal what Akd.PartiAdetTarihte
        // gives for today.
        foreach (var p in partiler.Where(p => p.Metin("durum") == "aktif"))
            Assert.Equal(Akd.PartiAdetTarihte(App, p, Tr.Bugun()), p.Tam("mevcut_adet"));
        // Assert.Single fails on none as well as on two, so exactly one batch is harvested out to
        // zero fish, and exactly one each carries the ihbar and arinma locks.
        Assert.Single(partiler, p => p.Metin("durum") == "hasat_edildi" && p.Tam("mevcut_adet") == 0);
        Assert.Single(partiler, p => p.Metin("hasat_kilidi") == "ihbar");
        Assert.Single(partiler, p => p.Metin("hasat_kilidi") == "arinma");

        // A shipment still waiting for the market price has no net amount yet but a positive
        // estimate; the null-forgiving mark relies on the demo holding such a row.
        var bekleyen = App.Db.Satir("SELECT * FROM `sevkiyat` WHERE `fiyat_durum` = 'hal_bekliyor'")!;
        Assert.Null(bekleyen["net_tutar"]);
        Assert.True(Akd.F(bekleyen["tahmini_tutar"]) > 0);

        var lotlar = App.Db.Satirlar("SELECT * FROM `hasat`");
        Assert.Equal(3, lotlar.Count);
        // Every lot's remaining kg is checked against total less shipped, compared to one decimal
        // place.
        Assert.All(lotlar, h => Assert.Equal(Akd.R(Akd.F(h["toplam_kg"]) - Akd.F(h["sevk_edilen_kg"]), 1), Akd.F(h["lot_kalan_kg"]), 1));

        // Every shipment's payment state follows its collections.
        foreach (var s in App.Db.Satirlar("SELECT * FROM `sevkiyat`"))
        {
            // COALESCE gives 0 rather than null for a shipment with no collections, which then
            // selects the acik case below.
            var tahsil = Akd.F(App.Db.Deger("SELECT COALESCE(SUM(`tutar`), 0) FROM `finans_hareket` WHERE `sevkiyat_id` = ? AND `hareket_turu` = 'tahsilat'", s.Id));
            Assert.Equal(tahsil, Akd.F(s["tahsil_edilen"]), 2);
            // The rule traced: nothing collected gives acik; something collected with at most 0.01
            // left gives kapandi; more left gives kismi.
            Assert.Equal(tahsil <= 0 ? "acik" : Akd.F(s["kalan_alacak"]) <= 0.01 ? "kapandi" : "kismi", s.Metin("odeme_durum"));
        }
        // The demo must hold at least one partly paid shipment, so the kismi branch above is met
        // at least once.
        Assert.Contains(App.Db.Satirlar("SELECT `odeme_durum` FROM `sevkiyat`"), s => s.Metin("odeme_durum") == "kismi");
    }

    [Fact]
    public void EkranSenaryolariVarOlanSayfaVeKayitlariAcar()
    {
        // Parameters that name a record, mapped to the table their id belongs to; mod and olcut
        // carry no id and are not looked up.
        var tablolar = new Dictionary<string, string> { ["tesis"] = "tesis", ["parti"] = "balik_parti", ["sevk"] = "sevkiyat" };
        var senaryolar = ((ArayuzSektoru)App.Sektor).EkranSenaryolari(App).ToList();
        Assert.Equal(8, senaryolar.Count);
        foreach (var s in senaryolar)
        {
            // A target is a two-character prefix and a name: s: names a page, any other prefix a
            // report, and the name after the prefix must be one the app defines.
            var liste = s.Hedef.StartsWith("s:") ? App.Davranis.Sayfalar : App.Davranis.Raporlar;
            Assert.Contains(s.Hedef[2..], liste.Select(x => x.Ad));
            foreach (var (ad, deger) in new SayfaBaglami(s.Parametreler).Parametreler)
            {
                Assert.Contains(ad, new[] { "tesis", "parti", "sevk", "mod", "olcut" });
                if (tablolar.TryGetValue(ad, out var tablo)) App.Bul(tablo, Cevir.Tam(deger));
            }
        }
        // The ihbar analysis scenario must point at the batch that carries the ihbar lock.
        var ihbar = new SayfaBaglami(senaryolar.Single(s => s.Ad == "sayfa-parti-analiz-ihbar").Parametreler);
        Assert.Equal("ihbar", App.Bul("balik_parti", Cevir.Tam(ihbar.Al("parti"))).Metin("hasat_kilidi"));
    }

    [Fact]
    public void GunlukGorevGundeBirKezCalisirZorlanincaYineCalisir()
    {
        // The lowest-id active batch; its biomass before tampering is the value a run of the task
        // must restore.
        var id = App.Db.DegerTam("SELECT `id` FROM `balik_parti` WHERE `durum` = 'aktif' ORDER BY `id` LIMIT 1");
        var dogru = Akd.F(App.Db.Deger("SELECT `biyokutle_kg` FROM `balik_parti` WHERE `id` = ?", id));
        double Biyokutle() => Akd.F(App.Db.Deger("SELECT `biyokutle_kg` FROM `balik_parti` WHERE `id` = ?", id));
        // Writes -1 so that only a run of the task can bring back the real value.
        void Boz() => App.Db.Sorgu("UPDATE `balik_parti` SET `biyokutle_kg` = -1 WHERE `id` = ?", id);

        Boz();
        // With the last-run mark already set to today the plain call skips and -1 stays; zorla
        // runs it anyway.
        App.AyarYaz("akd_son_gorev", Tr.Bugun());
        Akd.GunlukGorev(App);
        Assert.Equal(-1, Biyokutle());
        Akd.GunlukGorev(App, zorla: true);
        Assert.Equal(dogru, Biyokutle());

        // A mark from yesterday makes the plain call run, restore the value and move the mark to
        // today, which also leaves the shared fixture as it was.
        Boz();
        App.AyarYaz("akd_son_gorev", Tr.TarihEkle(Tr.Bugun(), -1));
        Akd.GunlukGorev(App);
        Assert.Equal(dogru, Biyokutle());
        Assert.Equal(Tr.Bugun(), Cevir.Metin(App.Ayar("akd_son_gorev")));
    }

    [Fact]
    public void HasatLotuBelgesi()
    {
        // A full (tam) harvest lot; its text must show the lot number in bold, the batch number,
        // the fasting hours in short form and the total kg to one decimal.
        var h = App.Bul("hasat", App.Db.DegerTam("SELECT `id` FROM `hasat` WHERE `hasat_turu` = 'tam' LIMIT 1"));
        var metin = Belge("hasat", h.Id, "hasat-lot");
        var parti = App.Bul("balik_parti", h.Tam("balik_parti_id"));
        Assert.Contains("**" + h.Metin("lot_no") + "**", metin);
        Assert.Contains(parti.Metin("parti_no"), metin);
        Assert.Contains(Tr.SayiKisa(h["aclik_saat"], 1) + " saat", metin);
        Assert.Contains(Tr.SayiBicim(h["toplam_kg"], 1) + " kg", metin);
        // Every crate line's kg must appear; below, splitting on the lot marker gives one piece
        // more than there are labels, so three crates give four pieces.
        foreach (var k in App.Kalemler("hasat", h.Id)) Assert.Contains(Tr.SayiBicim(k["kg"], 1), metin);
        // One crate label a line.
        Assert.Equal(App.Kalemler("hasat", h.Id).Count, metin.Split("Lot: **" + h.Metin("lot_no")).Length - 1);
    }

    [Fact]
    public void SevkIrsaliyesiKesinVeBekleyenFiyatla()
    {
        // A fixed-price shipment with a commission, so the deduction, the net amount and the net
        // written in words after Yalnız can all be found.
        var kesin = App.Db.Satir("SELECT * FROM `sevkiyat` WHERE `fiyat_durum` = 'kesin' AND `komisyon_tutar` > 0 LIMIT 1")!;
        var metin = Belge("sevkiyat", kesin.Id, "sevk-irsaliyesi");
        Assert.Contains(Tr.ParaBicim(kesin["komisyon_tutar"]), metin);
        Assert.Contains(Tr.ParaBicim(kesin["net_tutar"]), metin);
        Assert.Contains("Yalnız: " + Tr.Yaziyla(kesin.Ondalik("net_tutar")), metin);

        // A shipment awaiting the market price shows its estimate, and its note carries no amount
        // in words.
        var bekleyen = App.Db.Satir("SELECT * FROM `sevkiyat` WHERE `fiyat_durum` = 'hal_bekliyor' LIMIT 1")!;
        metin = Belge("sevkiyat", bekleyen.Id, "sevk-irsaliyesi");
        Assert.Contains(Tr.ParaBicim(bekleyen["tahmini_tutar"]), metin);
        Assert.DoesNotContain("Yalnız", metin);
    }

    [Fact]
    public void PartiKartiAnalizMaliyetVeSoyYazar()
    {
        // An active batch with ust_parti_id set, so the card has a parent to name.
        var p = App.Bul("balik_parti", App.Db.DegerTam("SELECT `id` FROM `balik_parti` WHERE `ust_parti_id` IS NOT NULL AND `durum` = 'aktif' LIMIT 1"));
        var metin = Belge("balik_parti", p.Id, "parti-karti");
        var analiz = Akd.PartiAnaliz(App, p);
        // The card must carry figures from Akd.PartiAnaliz: eFCR to two decimals and the total
        // cost as money.
        Assert.Contains(Tr.SayiBicim(analiz.Efcr, 2), metin);
        Assert.Contains(Tr.ParaBicim(analiz.Maliyet.Toplam), metin);
        // The parent is named by its batch number followed by an opening bracket.
        Assert.Contains(App.Bul("balik_parti", p.Tam("ust_parti_id")).Metin("parti_no") + " (", metin);
    }

    [Fact]
    public void YemlemeCizelgesiDoluUniteBasinaSatir()
    {
        // Feeding chart of facility HZR for today, compared against the rows Akd.SahaSatirlari
        // gives for the same day.
        var tesis = App.Db.DegerTam("SELECT `id` FROM `tesis` WHERE `kod` = 'HZR'");
        var metin = SahaGirisiSayfasi.Cizelge(App, tesis, Tr.Bugun())!.Markdown();
        var (_, satirlar) = Akd.SahaSatirlari(App, tesis, Tr.Bugun());
        Assert.NotEmpty(satirlar);
        // Table rows are the lines that open with a bold cell, one for each row from
        // Akd.SahaSatirlari.
        Assert.Equal(satirlar.Count, metin.Split('\n').Count(l => l.StartsWith("| **")));
        foreach (var s in satirlar) Assert.Contains("| **" + s.Unite.Metin("kod") + "** | " + s.Parti.Metin("parti_no") + " |", metin);
        // The first row's suggested feed is shown in bold, in short form to one decimal.
        Assert.Contains("**" + Tr.SayiKisa(satirlar[0].Oneri.Kg, 1) + "**", metin);
    }

    [Fact]
    public void HksOzetiKunyeBekleyenSatirlari()
    {
        // Writes the HKS export as a CSV named for today into the fixture's folder.
        HalMutabakatSayfasi.HksOzeti(App);
        var satirlar = File.ReadAllLines(Path.Combine(o.Klasor, "hks-kunye-verisi-" + Tr.Bugun() + ".csv"));
        // Counted over items, not shipments, with cancelled shipments left out; the file holds one
        // line more, the header.
        var bekleyen = App.Db.DegerTam("SELECT COUNT(*) FROM `sevkiyat_kalem` k JOIN `sevkiyat` s ON s.`id` = k.`sevkiyat_id` WHERE s.`kunye_durum` = 'bekliyor' AND s.`durum` <> 'iptal'");
        Assert.True(bekleyen > 0);
        Assert.Equal(bekleyen + 1, satirlar.Length);
        // The first data line, with its opening quote stripped, starts with the number of a
        // pending shipment.
        Assert.StartsWith(App.Db.DegerMetin("SELECT `sevk_no` FROM `sevkiyat` WHERE `kunye_durum` = 'bekliyor'"), satirlar[1].TrimStart('"'));
    }
}
