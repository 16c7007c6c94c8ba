/*
 * Builds the page for reconciling sales made through wholesale-market commission agents
 * (hal_komisyoncu) and handles its writes. Ciz reads three sets of shipments: those whose price is
 * still 'hal_bekliyor', those whose künye is 'bekliyor', and a per-agent summary for the chosen
 * period. It renders one FiyatKarti per unpriced shipment. Its buttons call FiyatKesinlestir,
 * which stores the item prices and deductions, and KunyeKaydet, which stores the HKS number; after
 * either succeeds the page announces the change and reloads. HksOzeti writes the pending-künye
 * items to a spreadsheet.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

namespace AkuaDefter;

/// <summary>
/// Toptancı haline komisyoncu aracılığıyla verilen satışların mutabakatı.
///
/// Fiyatı henüz kesinleşmemiş hal sevkiyatları listelenir, kalemlerin fiyat alanları açılır,
/// kesintiler (komisyon, rüsum, stopaj, nakliye) düzenlenir; "Fiyatı kesinleştir" ile kalemlere
/// fiyat yazılıp sevkiyat kesinleşir. HKS künyesi burada üretilmez; kullanıcı numarasını kaydeder,
/// "HKS veri özeti" künye için gereken bilgileri tek dosyada verir.
/// </summary>
public static class HalMutabakatSayfasi
{
  /// <summary>
  /// Counts are formatted with the invariant culture so the digits do not depend on the machine's
  /// locale.
  /// </summary>
  static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
  /// <summary>
  /// These are the item columns copied into each item record that FiyatKesinlestir sends back to
  /// app.Kaydet; birim_fiyat is then overwritten with the entered price.
  /// </summary>
  static readonly string[] KalemAlanlari = { "id", "hasat_id", "boy_sinifi", "kalite", "kasa_adet", "kg", "birim_fiyat" };

  public static object Ciz(Uygulama app, SayfaBaglami b)
  {
    // A link from a shipment record passes v=sevkiyat and the id in "id"; other links use "sevk".
    // The later checks treat any value of zero or below as no selection.
    long secId = Akd.Metin(b.Al("v")) == "sevkiyat"
      ? AkdArayuz.SayiParametresi(b, "id")
      : AkdArayuz.SayiParametresi(b, "sevk");
    // When no period is given, it starts at the beginning of the month two months back and ends
    // today.
    var bas = AkdArayuz.TarihParametresi(b, "bas") ?? Tr.AyBasi(Tr.SureEkle(Saat.Simdi, -2, "month"));
    var bit = AkdArayuz.TarihParametresi(b, "bit") ?? Tr.Bugun();
    // An end date earlier than the start is swapped with it rather than rejected. The check is an
    // ordinal string comparison on the date strings.
    if (string.CompareOrdinal(bit, bas) < 0) (bas, bit) = (bit, bas);
    // This one permission decides whether price, deduction and künye inputs are rendered at all.
    // The write methods check it again themselves.
    bool yazabilir = app.Kimlik.Izin("sevkiyat", "yaz");

    // Neither list is limited to the period: every non-cancelled shipment still waiting on a price
    // or a künye is shown.
    var hali = app.Db.Satirlar("SELECT * FROM `sevkiyat` WHERE `fiyat_durum` = 'hal_bekliyor' AND `durum` <> 'iptal' ORDER BY `tarih`");
    var kunyesiz = app.Db.Satirlar("SELECT * FROM `sevkiyat` WHERE `kunye_durum` = 'bekliyor' AND `durum` <> 'iptal' ORDER BY `tarih`");
    if (secId > 0)
    {
      // OrderBy is a stable sort, so the selected shipment moves to the top while the rest keep
      // their date order.
      hali = hali.OrderBy(x => x.Id == secId ? 0 : 1).ToList();
      kunyesiz = kunyesiz.OrderBy(x => x.Id == secId ? 0 : 1).ToList();
    }

    // The deduction tile sums only the chosen period. The open-receivable sum below has no date
    // filter and covers all open agent sales.
    double kesinti = Akd.F(app.Db.Deger(
      "SELECT COALESCE(SUM(`kesinti_toplam`), 0) FROM `sevkiyat` WHERE `satis_turu` = 'hal_komisyoncu' AND `durum` <> 'iptal' AND `tarih` >= ? AND `tarih` <= ?",
      bas + " 00:00:00", bit + " 23:59:59"));
    double acik = Akd.F(app.Db.Deger(
      "SELECT COALESCE(SUM(`kalan_alacak`), 0) FROM `sevkiyat` WHERE `satis_turu` = 'hal_komisyoncu' AND `durum` <> 'iptal'"));

    var gorunum = Ui.Dikey(16, AkdArayuz.FiltreCubugu(
      AkdArayuz.DonemGirdileri(b, bas, bit, "Uygula", "filtre", "Mutabakat dönemi")));
    gorunum.Children.Add(Ui.DengeliIzgara(new UIElement[]
    {
      Ui.Istatistik("Fiyatı bekleyen hal sevkiyatı", hali.Count.ToString(Inv), "terazi",
        hali.Count > 0 ? "turuncu" : "gri", "tahmini net " + Tr.ParaBicim(hali.Sum(x => Akd.F(x["tahmini_tutar"])), "₺")),
      Ui.Istatistik("Künyesi girilmemiş", kunyesiz.Count.ToString(Inv),
        "etiket", kunyesiz.Count > 0 ? "sari" : "gri", "HKS künyesi gereken satışlar"),
      Ui.Istatistik("Açık hal alacağı", Tr.ParaBicim(acik, "₺"), "cuzdan", "mavi", "fiyatı bekleyenler tahmini değerle"),
      Ui.Istatistik("Dönem hal kesintisi", Tr.ParaBicim(kesinti, "₺"), "yuzde", "kirmizi", "komisyon + rüsum + stopaj + nakliye")
    }, 4, 16, 200));

    // A shipment that was selected but is in neither list has nothing pending. In that case a
    // success notice shows its künye state and amounts. If no such row exists, nothing is shown.
    if (secId > 0 && hali.Concat(kunyesiz).All(x => x.Id != secId))
    {
      var s = Akd.Satir(app, "sevkiyat", secId);
      if (s is not null)
        gorunum.Children.Add(Ui.Uyari(s.Metin("sevk_no") + ": fiyatı kesin ve künye durumu \"" + app.Goster("sevkiyat", "kunye_durum", s["kunye_durum"]) + "\"; bu sevkiyat için bekleyen mutabakat işlemi yok. Net alacak " + Tr.ParaBicim(s["net_tutar"], "₺") + ", kalan " + Tr.ParaBicim(s["kalan_alacak"], "₺") + ".", "basari"));
    }

    gorunum.Children.Add(Ui.Baslik("Fiyatı kesinleşmeyi bekleyen hal sevkiyatları", 3));
    if (hali.Count == 0)
      gorunum.Children.Add(Ui.Kart(Ui.Bos("Fiyatı bekleyen hal sevkiyatı yok.", "terazi")));
    foreach (var s in hali)
      gorunum.Children.Add(FiyatKarti(app, s, s.Id == secId, yazabilir, () =>
      {
        // The refresh runs only after FiyatKesinlestir reports success, so the card drops off the
        // list once its price becomes 'kesin'.
        KayitIslemleri.Duyur("sevkiyat");
        b.Yenile();
      }));

    var kunyeGovdesi = kunyesiz.Select(s =>
    {
      // For read-only users the künye cell stays null and the column is left empty. Each row's
      // Kaydet button captures its own text box and shipment id.
      UIElement kunyeHucresi = null;
      MetinAlani kutu = null;
      if (yazabilir)
      {
        kutu = Ui.Metin(null, null, "HKS künye no");
        kutu.Width = 170;
        kunyeHucresi = Ui.Yatay(6, kutu, Ui.Buton("Kaydet", "ikincil", "kaydet", () =>
        {
          if (KunyeKaydet(app, s.Id, kutu.Deger))
          {
            KayitIslemleri.Duyur("sevkiyat");
            b.Yenile();
          }
        }));
      }
      return new object[]
      {
        AkdArayuz.Kalin(s.Metin("sevk_no")), Tr.TarihSaatBicim(s["tarih"]),
        app.GorunumAdi("cari", Cevir.Tam(s["cari_id"])), app.Goster("sevkiyat", "satis_turu", s["satis_turu"]),
        Tr.SayiBicim(s["toplam_kg"], 1), s.Metin("arac_plaka"), Ui.SecimRozeti(app, "sevkiyat", "durum", s["durum"]), kunyeHucresi
      };
    }).ToList();
    gorunum.Children.Add(Ui.Kart(Ui.Dikey(10,
      Ui.Tablo(new[]
      {
        new TabloSutunu("Sevk no", false, "Auto", 0, false), new TabloSutunu("Zaman", false, "Auto", 0, false),
        new TabloSutunu("Alıcı", false, "2*", 140, false), new TabloSutunu("Satış türü", false, "Auto", 0, false),
        new TabloSutunu("Kg", true, "Auto", 0, false), new TabloSutunu("Plaka", false, "Auto", 0, false),
        new TabloSutunu("Durum", false, "Auto", 0, false), new TabloSutunu("Künye", false, "Auto", 0, false)
      }, kunyeGovdesi, null, i => Gezgin.Ac("sevkiyat", kunyesiz[i].Id), "Künyesi bekleyen sevkiyat yok."),
      AkdArayuz.Not("Künye, Hal Kayıt Sistemi'nde (HKS) elle oluşturulur; numarası buraya yazılınca sevkiyat \"Teslim edildi\" yapılabilir. \"HKS veri özeti\" düğmesi künyede istenen bilgileri (üretici, ürün, miktar, alıcı, plaka) tek dosyada verir.")),
      "Künyesi girilmemiş sevkiyatlar (HKS)"));

    // Sales in the period are grouped per agent. COALESCE makes a missing stopaj or freight count
    // as zero in "diger", and "bekleyen" counts the rows of each agent still waiting on a price.
    var mutabakat = app.Db.Satirlar(
      "SELECT `cari_id`, COUNT(*) AS adet, SUM(`toplam_kg`) AS kg, SUM(`ara_toplam`) AS brut, "
      + "SUM(`komisyon_tutar`) AS kom, SUM(`rusum_tutar`) AS rus, SUM(COALESCE(`stopaj_tutar`, 0) + COALESCE(`nakliye_tutar`, 0)) AS diger, "
      + "SUM(`net_tutar`) AS net, SUM(`tahsil_edilen`) AS tahsil, SUM(`kalan_alacak`) AS kalan, "
      + "SUM(CASE WHEN `fiyat_durum` = 'hal_bekliyor' THEN 1 ELSE 0 END) AS bekleyen "
      + "FROM `sevkiyat` WHERE `satis_turu` = 'hal_komisyoncu' AND `durum` <> 'iptal' AND `tarih` >= ? AND `tarih` <= ? GROUP BY `cari_id`",
      bas + " 00:00:00", bit + " 23:59:59");
    // The keys match the SQL aliases, so each result row can be added into the totals by name.
    var toplam = new[] { "adet", "kg", "brut", "kom", "rus", "diger", "net", "tahsil", "kalan", "bekleyen" }
      .ToDictionary(a => a, _ => 0d);
    var govde = new List<object[]>();
    foreach (var m in mutabakat)
    {
      // Keys are copied to an array first because changing a dictionary value while enumerating
      // its Keys throws. Example: two agents with net 1000 and 2500 give a footer net of 3500.
      foreach (var a in toplam.Keys.ToArray()) toplam[a] += Akd.F(m[a]);
      govde.Add(new object[]
      {
        app.GorunumAdi("cari", Cevir.Tam(m["cari_id"])), Tr.SayiBicim(m["adet"], 0), Tr.SayiBicim(m["kg"], 1),
        Tr.ParaBicim(m["brut"] ?? 0, "₺"), Tr.ParaBicim(m["kom"] ?? 0, "₺"), Tr.ParaBicim(m["rus"] ?? 0, "₺"),
        Tr.ParaBicim(m["diger"] ?? 0, "₺"), AkdArayuz.Kalin(Tr.ParaBicim(m["net"] ?? 0, "₺")), Tr.ParaBicim(m["tahsil"] ?? 0, "₺"),
        Tr.ParaBicim(m["kalan"] ?? 0, "₺"),
        Cevir.Tam(m["bekleyen"]) > 0
          ? Ui.Rozet(Cevir.Tam(m["bekleyen"]).ToString() + " fiyat bekliyor", "turuncu")
          : Ui.Rozet("Tamam", "yesil")
      });
    }
    // The footer row appears only when there is data. A row click opens the agent at the same
    // index in mutabakat, which matches govde because both were filled in the same order.
    gorunum.Children.Add(Ui.Kart(Ui.Tablo(new[]
    {
      new TabloSutunu("Komisyoncu", false, "2*", 150, false), new TabloSutunu("Sevkiyat", true, "Auto", 0, false),
      new TabloSutunu("Kg", true, "Auto", 0, false), new TabloSutunu("Brüt satış", true, "Auto", 0, false),
      new TabloSutunu("Komisyon", true, "Auto", 0, false), new TabloSutunu("Rüsum", true, "Auto", 0, false),
      new TabloSutunu("Stopaj + nakliye", true, "Auto", 0, false), new TabloSutunu("Net", true, "Auto", 0, false),
      new TabloSutunu("Tahsil edilen", true, "Auto", 0, false), new TabloSutunu("Kalan", true, "Auto", 0, false),
      new TabloSutunu("Durum", false, "Auto", 0, false)
    }, govde, govde.Count > 0
      ? new object[] { AkdArayuz.Kalin("Toplam"), Tr.SayiBicim(toplam["adet"], 0), Tr.SayiBicim(toplam["kg"], 1),
        Tr.ParaBicim(toplam["brut"], "₺"), Tr.ParaBicim(toplam["kom"], "₺"), Tr.ParaBicim(toplam["rus"], "₺"),
        Tr.ParaBicim(toplam["diger"], "₺"), AkdArayuz.Kalin(Tr.ParaBicim(toplam["net"], "₺")), Tr.ParaBicim(toplam["tahsil"], "₺"),
        Tr.ParaBicim(toplam["kalan"], "₺"), null }
      : null, i => Gezgin.Ac("cari", Cevir.Tam(mutabakat[i]["cari_id"])), "Bu dönemde hal komisyoncusu sevkiyatı yok."),
      "Komisyoncu mutabakatı · " + Tr.TarihBicim(bas) + " – " + Tr.TarihBicim(bit)));
    gorunum.Children.Add(AkdArayuz.Not("Net alacak = brüt satış + KDV − (komisyon + rüsum + stopaj + nakliye). e-Müstahsil makbuzunu alıcı düzenler; KDV uygulanmaz, gelir vergisi stopajı kesilir. Oranlar ayarlardan ve cari kartından gelir; mali müşavirinizle teyit edin."));
    // The HKS export sits in the page actions and exports all pending-künye shipments, not only
    // the ones visible.
    return new SayfaIcerigi(gorunum, null)
    { Aksiyonlar = { Ui.Buton("HKS veri özeti (Excel)", "hayalet", "indir", () => HksOzeti(app)) } };
  }

  /// <summary>Bir hal satışının fiyat kesinleşme/mutabakat kartı: kalem fiyatları ve kesintiler girilip sevkiyat kesinleşir.</summary>
  static UIElement FiyatKarti(Uygulama app, Kayit s, bool secili, bool yazabilir, Action sonra)
  {
    // cari can be null, so the header, the defaults and the market name below all read it with
    // null-conditional access.
    var cari = Akd.Satir(app, "cari", s["cari_id"]);
    var kalemler = app.Kalemler("sevkiyat", s.Id);
    var fiyatlar = new Dictionary<long, SayiAlani>();
    double toplam = 0;
    var satirlar = new List<object[]>();
    foreach (var k in kalemler)
    {
      var hasat = Akd.Satir(app, "hasat", k["hasat_id"]);
      // This is the 30-day average price for the item's size class. It appears as a tooltip and a
      // hint only when it is positive.
      double ort = Akd.OrtalamaFiyat(app, k.MetinVeyaNull("boy_sinifi"), 30);
      // toplam adds up weights, not money. It fills the kg cell of the table footer.
      toplam += Akd.F(k["kg"]);
      object fiyat;
      if (yazabilir)
      {
        // A stored price is prefilled only when it is above zero, so an unpriced item shows an
        // empty field.
        var alan = Ui.Sayi(null, Akd.F(k["birim_fiyat"]) > 0 ? k.Ondalik("birim_fiyat") : null, 2, "₺/kg");
        alan.SabitBasamak = false;
        alan.Width = 150;
        alan.ToolTip = ort > 0 ? "Son 30 gün ortalaması " + Tr.SayiKisa(ort) + " ₺/kg" : "₺/kg";
        // Fields are keyed by item id. They are read only when the confirm button is pressed, so
        // edits made until then are used.
        fiyatlar[k.Id] = alan;
        var ipucu = Ui.Ipucu("ort. " + Tr.SayiKisa(ort));
        ipucu.VerticalAlignment = VerticalAlignment.Center;
        fiyat = ort > 0 ? Ui.Yatay(8, alan, ipucu) : alan;
      }
      else fiyat = Tr.ParaBicim(k["birim_fiyat"], "₺");
      satirlar.Add(new object[]
      {
        hasat?.Metin("lot_no") ?? "—",
        Akd.BoySiniflari.TryGetValue(k.Metin("boy_sinifi"), out var bs) ? bs : string.Empty,
        app.Goster("sevkiyat_kalem", "kalite", k["kalite"]), Tr.SayiBicim(k["kasa_adet"], 0), Tr.SayiBicim(k["kg"], 1), fiyat
      });
    }

    UIElement kalemTablosu = Ui.Tablo(new[]
    {
      new TabloSutunu("Hasat lotu", false, "Auto", 0, false), new TabloSutunu("Boy sınıfı", false, "*", 0, false),
      new TabloSutunu("Kalite", false, "*", 0, false), new TabloSutunu("Kasa", true, "Auto", 0, false),
      new TabloSutunu("Kg", true, "Auto", 0, false), new TabloSutunu("Satış fiyatı (₺/kg)", false, "Auto", 0, false)
    }, satirlar, new object[] { AkdArayuz.Kalin("Toplam"), null, null, null, AkdArayuz.Kalin(Tr.SayiBicim(toplam, 1)), null },
      null, "Kayıt bulunamadı.");

    var govde = Ui.Dikey(12, kalemTablosu);
    if (yazabilir)
    {
      // The default comes from the shipment's own rate, then the agent's rate, then the sector
      // setting with fallback 8 for commission and 2 for market fee.
      var kom = Ui.Sayi("Komisyon %", Cevir.OndalikVeyaNull(s["komisyon_yuzde"] ?? cari?["komisyon_yuzde"]) ?? app.SektorAyarOndalik("hal_komisyon", 8));
      var rus = Ui.Sayi("Rüsum %", Cevir.OndalikVeyaNull(s["rusum_yuzde"] ?? cari?["rusum_yuzde"]) ?? app.SektorAyarOndalik("hal_rusum", 2));
      bool eMustahsil = s.Metin("fatura_turu") == "e_mustahsil";
      // A stopaj field exists only for e-Müstahsil invoices. For other invoice types sto?.Deger
      // passes null, and stopaj_yuzde is left untouched.
      var sto = eMustahsil ? Ui.Sayi("Stopaj %", Cevir.OndalikVeyaNull(s["stopaj_yuzde"])) : null;
      var nak = Ui.Sayi("Nakliye kesintisi (₺)", Cevir.OndalikVeyaNull(s["nakliye_tutar"]));
      // sto is null for non-e-Müstahsil shipments, which is why the loop tests each field for
      // null.
      foreach (var alan in new[] { kom, rus, sto!, nak }) if (alan is not null) alan.SabitBasamak = false;
      var alanlar = new List<(UIElement Uye, AlanGenisligi Gen)> { (kom, AlanGenisligi.Ucte), (rus, AlanGenisligi.Ucte) };
      if (sto is not null) alanlar.Add((sto, AlanGenisligi.Ucte));
      alanlar.Add((nak, AlanGenisligi.Ucte));
      var onay = Ui.Buton("Fiyatı kesinleştir ve net alacağı hesapla", "ana", "onay", () =>
      {
        // sonra (the announce-and-refresh callback) runs only when pricing succeeded. A failure
        // leaves the entered values on screen.
        if (FiyatKesinlestir(app, s.Id, fiyatlar, kom.Deger, rus.Deger, sto?.Deger, nak.Deger))
          sonra();
      });
      onay.HorizontalAlignment = HorizontalAlignment.Left;
      govde.Children.Add(Ui.Form(alanlar.ToArray()));
      govde.Children.Add(onay);
    }

    // The title shows the shipment number, the agent's name and the time. The market name is
    // appended only when the agent record has one.
    var kart = Ui.Kart(govde, s.Metin("sevk_no") + " · " + (cari?.Metin("unvan") ?? string.Empty) + " · " + Tr.TarihSaatBicim(s["tarih"])
      + (Cevir.Bos(cari?["hal_adi"]) ? string.Empty : " · " + cari.Metin("hal_adi")),
      Ui.Buton("Sevkiyat", "hayalet", "kamyon", () => Gezgin.Ac("sevkiyat", s.Id)));
    // The shipment reached through a link is marked with a 2-pixel accent border.
    if (secili)
    {
      kart.SetResourceReference(Border.BorderBrushProperty, "AccentBrush");
      kart.BorderThickness = new Thickness(2);
    }
    return kart;
  }

  /// <summary>
  /// Alanlardaki fiyatları okuyup kesinleştirmeyi hata yakalayarak çalıştırır; başarıda true döner.
  /// </summary>
  public static bool FiyatKesinlestir(Uygulama app, long sid, IReadOnlyDictionary<long, SayiAlani> fiyatlar, decimal? kom, decimal? rus, decimal? sto, decimal? nak)
  {
    // The field values are read into a plain dictionary up front, so the core overload works only
    // with decimals and can be called without UI fields.
    var fiyatDegerleri = fiyatlar.ToDictionary(kv => kv.Key, kv => kv.Value.Deger);
    return AkdArayuz.Dene(app, () => FiyatKesinlestir(app, sid, fiyatDegerleri, kom, rus, sto, nak));
  }

  /// <summary>
  /// Every item must have a positive price before anything is written. The save happens after the
  /// loop, so one missing price leaves the shipment and all its items unchanged.
  /// </summary>
  public static void FiyatKesinlestir(Uygulama app, long sid, IReadOnlyDictionary<long, decimal?> fiyatlar, decimal? kom, decimal? rus, decimal? sto, decimal? nak)
  {
    if (!app.Kimlik.Izin("sevkiyat", "yaz")) throw new Hata("Sevkiyat üzerinde değişiklik yetkiniz yok.");
    var s = Akd.Satir(app, "sevkiyat", sid) ?? throw new Hata("Sevkiyat bulunamadı.");
    var kalemler = new List<Kayit>();
    foreach (var k in app.Kalemler("sevkiyat", sid))
    {
      // An item whose id is missing from the dictionary, for example when the card was drawn
      // without input fields, counts as unpriced.
      var fiyat = fiyatlar.TryGetValue(k.Id, out var v) ? v : null;
      // Example: an item of 120 kg with no price stops the save with a message naming "120 kg" and
      // its size class, so the user can find the row.
      if (fiyat is null or <= 0)
        throw new Hata((Cevir.Bool(k["kg"]) ? Tr.SayiKisa(k["kg"], 1) + " kg " : string.Empty)
          + (Akd.BoySiniflari.TryGetValue(k.Metin("boy_sinifi"), out var bs) ? bs : string.Empty) + " satırı için birim fiyat girin.");
      var kalem = k.Sec(KalemAlanlari);
      kalem["birim_fiyat"] = fiyat;
      kalemler.Add(kalem);
    }
    // Setting fiyat_durum to "kesin" removes the shipment from the 'hal_bekliyor' list on the next
    // load.
    var kayit = new Kayit { ["fiyat_durum"] = "kesin" };
    // A null rate or freight value is left out of the record, so the stored value stays as it was
    // instead of being cleared.
    if (kom is not null) kayit["komisyon_yuzde"] = kom;
    if (rus is not null) kayit["rusum_yuzde"] = rus;
    if (sto is not null) kayit["stopaj_yuzde"] = sto;
    if (nak is not null) kayit["nakliye_tutar"] = nak;
    app.Kaydet("sevkiyat", kayit, sid, kalemler);
    // The amounts in the message are read back from the stored row after saving rather than
    // computed here. The row was found just before, hence the non-null assertion.
    var yeni = Akd.Satir(app, "sevkiyat", sid)!;
    app.Bildir("basari", s.Metin("sevk_no") + " fiyatı kesinleşti: brüt " + Tr.ParaBicim(yeni["ara_toplam"], "₺") + ", kesinti " + Tr.ParaBicim(yeni["kesinti_toplam"], "₺") + ", net alacak " + Tr.ParaBicim(yeni["net_tutar"], "₺") + ".");
  }

  /// <summary>HKS künye numarasını sevkiyata kaydeder; boş numara kabul edilmez.</summary>
  public static bool KunyeKaydet(Uygulama app, long sid, string no) => AkdArayuz.Dene(app, () =>
  {
    if (!app.Kimlik.Izin("sevkiyat", "yaz")) throw new Hata("Sevkiyat üzerinde değişiklik yetkiniz yok.");
    var s = Akd.Satir(app, "sevkiyat", sid) ?? throw new Hata("Sevkiyat bulunamadı.");
    // The input goes through Akd.Metin before the empty check.
    string numara = Akd.Metin(no);
    if (numara.Length == 0) throw new Hata("Künye numarasını yazın.");
    // Only kunye_no is written in this record.
    app.Kaydet("sevkiyat", new Kayit { ["kunye_no"] = numara }, sid);
    app.Bildir("basari", s.Metin("sevk_no") + " için künye no kaydedildi.");
  });

  /// <summary>
  /// Künyesi bekleyen sevkiyatların kalemlerini, HKS'de künye oluştururken gereken bilgilerle
  /// (üretici, ürün, boy, kalite, miktar, alıcı, plaka) tek tabloda dışa aktarır.
  /// </summary>
  public static void HksOzeti(Uygulama app)
  {
    // The producer column is always the firm name from settings, since the exporting business is
    // the producer.
    string firma = Cevir.Metin(app.Ayar("firma_adi"));
    var basliklar = new[]
    {
      "Sevk no", "Sevk zamanı", "Üretici", "Ürün (tür)", "Boy sınıfı", "Kalite", "Miktar (kg)", "Kasa",
      "Alıcı", "Alıcı VKN/TCKN", "Alıcı il / ilçe", "Satış türü", "Plaka", "Varış yeri", "Hasat lotu", "Künye durumu"
    };
    var satirlar = new List<IReadOnlyList<object?>>();
    // The export makes one row per shipment item, not per shipment, because the künye needs
    // product, size and quantity for each line.
    var sevkler = app.Db.Satirlar("SELECT * FROM `sevkiyat` WHERE `kunye_durum` = 'bekliyor' AND `durum` <> 'iptal' ORDER BY `tarih`");
    foreach (var s in sevkler)
    {
      var cari = Akd.Satir(app, "cari", s["cari_id"]);
      foreach (var k in app.Kalemler("sevkiyat", s.Id))
      {
        var hasat = Akd.Satir(app, "hasat", k["hasat_id"]);
        // The fish species is reached through hasat, then balik_parti, then balik_turu. If any
        // link is missing the species cell is empty.
        var parti = hasat is not null ? Akd.Satir(app, "balik_parti", hasat["balik_parti_id"]) : null;
        satirlar.Add(new object?[]
        {
          s.Metin("sevk_no"), Tr.TarihSaatBicim(s["tarih"]), firma,
          parti is not null ? app.GorunumAdi("balik_turu", Cevir.Tam(parti["balik_turu_id"])) : string.Empty,
          Akd.BoySiniflari.TryGetValue(k.Metin("boy_sinifi"), out var bs) ? bs : string.Empty,
          app.Goster("sevkiyat_kalem", "kalite", k["kalite"]),
          Akd.R(Akd.F(k["kg"]), 1), Cevir.Tam(k["kasa_adet"]),
          cari?.Metin("unvan") ?? string.Empty, cari?.Metin("vkn_tckn") ?? string.Empty,
          (cari?.Metin("il") + " / " + cari?.Metin("ilce")).Trim(' ', '/'),
          app.Goster("sevkiyat", "satis_turu", s["satis_turu"]), s.Metin("arac_plaka"), s.Metin("varis_yeri"),
          hasat?.Metin("lot_no") ?? string.Empty, "Künye bekliyor"
        });
      }
    }
    // The file name ends with today's date, so exports from different days do not overwrite each
    // other.
    DisaAktar.Tablo(app, "hks-kunye-verisi-" + Tr.Bugun(), "HKS künye verisi", basliklar, satirlar);
  }
}
