/*
 * Builds the daily fish-feeding entry page for one facility and date, saves what is typed on it,
 * and produces a printable blank sheet for the same rows. Ciz reads the facility, date and mode
 * from the page parameters, then loads one row per unit with SahaSatirlari. It creates one
 * Girdiler set of input controls per unit, keyed by unit id, and lays them out as cards or as a
 * table. The save button hands that same dictionary to Kaydet, which turns the controls into line
 * records and writes them with a header record. Every change of facility, date or mode rewrites
 * the parameters and calls b.Yenile, which runs Ciz again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;
using static AkuaDefter.Akd;
using static AkuaDefter.AkdArayuz;

namespace AkuaDefter;

/// <summary>Balık bölümünün merkezi: tesis + gün için ünite satırları, yem önerisi, kayıtlı girdi. Sahada telefondan girilir (Kartlar modu), ofiste kâğıt çizelgeden toplu aktarılır (Tablo modu).</summary>
public static class SahaGirisiSayfasi
{
    /// <summary>
    /// Invariant culture is used so that ids and dates written into page parameters and selector
    /// values do not depend on the user's culture settings.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
    /// <summary>
    /// Keys are the appetite codes that are stored; values are display labels. Yesterday's appetite
    /// is shown through this map and falls back to the raw code if the code is unknown.
    /// </summary>
    private static readonly Dictionary<string, string> Istahlar = new() { ["iyi"] = "İyi", ["normal"] = "Normal", ["zayif"] = "Zayıf", ["yemedi"] = "Yemedi" };
    private static readonly Dictionary<string, string> Havalar = new() { ["acik"] = "Açık", ["bulutlu"] = "Bulutlu", ["yagmurlu"] = "Yağmurlu", ["firtinali"] = "Fırtınalı", ["karli"] = "Karlı", ["sicak"] = "Sıcak dalga" };

    /// <summary>
    /// Line columns, in the order Kaydet copies them from Girdiler.Deger. Kaydet also uses this
    /// list to pick which columns of kept lines to resend. A new column also needs a case in Deger,
    /// because any unknown name reads as null.
    /// </summary>
    private static readonly string[] Alanlar = ["yem_malzeme_id", "verilen_kg", "olu_adet", "olum_nedeni", "sicaklik", "oksijen_sabah", "oksijen_aksam", "istah", "aciklama"];

    /// <summary>
    /// Holds the input controls for one unit row. The same instance is placed in either layout and
    /// is later read by Kaydet.
    /// </summary>
    private sealed class Girdiler
    {
        public required SayiAlani Verilen { get; init; }
        public required SayiAlani Olu { get; init; }
        public required SecimAlani Neden { get; init; }
        public required SayiAlani Sicaklik { get; init; }
        public required SecimAlani Istah { get; init; }
        public required SayiAlani O2Sabah { get; init; }
        public required SayiAlani O2Aksam { get; init; }
        public required SecimAlani Yem { get; init; }
        public required MetinAlani Not { get; init; }

        /// <summary>
        /// Returns the control value for a line column. Selection and text values go through Bos,
        /// numeric fields pass their value unchanged, and unmatched names give null.
        /// </summary>
        public object? Deger(string alan) => alan switch
        {
            "yem_malzeme_id" => Bos(Yem.SeciliDeger),
            "verilen_kg" => Verilen.Deger,
            "olu_adet" => Olu.Deger,
            "olum_nedeni" => Bos(Neden.SeciliDeger),
            "sicaklik" => Sicaklik.Deger,
            "oksijen_sabah" => O2Sabah.Deger,
            "oksijen_aksam" => O2Aksam.Deger,
            "istah" => Bos(Istah.SeciliDeger),
            "aciklama" => Bos(Not.Deger),
            _ => null
        };

        /// <summary>
        /// Blank or whitespace becomes null, and anything else is trimmed. For example, "  iyi "
        /// becomes "iyi" and "   " becomes null.
        /// </summary>
        private static string? Bos(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
    }

    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        string bugun = Tr.Bugun();
        // Field users are limited to today and yesterday and never see the approval checkbox.
        bool sahaMi = Rol(app) == "saha";
        var tesisler = app.Db.Satirlar("SELECT * FROM `tesis` WHERE `aktif` = 1 ORDER BY `kod`");
        // With no active facility there is nothing to enter. The create button appears only with
        // write permission on tesis, and the page refreshes only if YeniKayit returns a record.
        if (tesisler.Count == 0)
        {
            return Ui.Kart(Ui.Bos("Önce bir tesis ve üniteleri tanımlayın.", "bina",
                app.Kimlik.Izin("tesis", "yaz") ? Ui.Buton("Yeni tesis", "ana", "ekle", () => { if (Gezgin.YeniKayit("tesis") != null) b.Yenile(); }) : null));
        }
        long tesisId = AkdArayuz.SayiParametresi(b, "tesis");
        // A missing or unknown facility id falls back to the first active facility by kod.
        var tesis = tesisler.FirstOrDefault(t => t.Id == tesisId) ?? tesisler[0];
        string tarih = AkdArayuz.TarihParametresi(b, "tarih") ?? bugun;
        // Saha kullanıcısı geçmiş günlerden yalnız dünü düzeltebilir.
        string? enEski = sahaMi ? Tr.TarihEkle(bugun, -1, "day") : null;
        if (string.CompareOrdinal(tarih, bugun) > 0 || (enEski != null && string.CompareOrdinal(tarih, enEski) < 0)) tarih = bugun;
        // Any value other than "tablo", including a missing one, gives card mode.
        string mod = Metin(b.Al("mod")) == "tablo" ? "tablo" : "kart";   // "kart" = telefon tarzı, "tablo" = toplu/yazıcı

        // Feeds are loaded once and filtered per unit by YemSecenekleri.
        var yemler = app.Db.Satirlar("SELECT `id`, `ad`, `granul_mm`, `balik_turu_id` FROM `malzeme` WHERE `malzeme_turu` IN ('yem', 'ilacli_yem') AND `aktif` = 1 ORDER BY `granul_mm`, `ad`");

        // Offers feeds with no fish species set, plus those matching the given species.
        IEnumerable<SecimOgesi> YemSecenekleri(long turId) => yemler
            .Where(y => Cevir.Bos(y["balik_turu_id"]) || Cevir.Tam(y["balik_turu_id"]) == turId)
            .Select(y => new SecimOgesi(y.Id.ToString(Inv), y.Metin("ad")));

        // Clears every parameter before writing back only tesis, tarih and mod, so any other
        // parameter is dropped. Omitted arguments keep the current values.
        void YenidenAc(string? yeniMod = null, long? yeniTesis = null, string? yeniTarih = null)
        {
            b.Parametreler.Clear();
            b.Parametreler["tesis"] = (yeniTesis ?? tesis.Id).ToString(Inv);
            b.Parametreler["tarih"] = yeniTarih ?? tarih;
            b.Parametreler["mod"] = yeniMod ?? mod;
            b.Yenile();
        }

        // gk is the day's header record for this facility, and a null value is treated throughout
        // as "not saved yet". satirlar holds one entry per unit.
        var (gk, satirlar) = SahaSatirlari(app, tesis.Id, tarih);

        var tesisSec = Ui.Secim(null, tesisler.Select(t => new SecimOgesi(t.Id.ToString(Inv), t.Metin("kod") + " · " + t.Metin("ad"))), tesis.Id.ToString(Inv));
        tesisSec.Width = 300;
        var tarihSec = Ui.Tarih(null, Cevir.Tarih(tarih));
        tarihSec.Width = 160;
        // A cleared date selector passes null, so YenidenAc keeps the current date.
        var git = Ui.Buton("Aç", "ikincil", "yenile", () => YenidenAc(null, Cevir.Tam(tesisSec.SeciliDeger), tarihSec.Deger?.ToString("yyyy-MM-dd", Inv)));
        // Picking another facility reopens the page at once and keeps the date and mode. The
        // comparison stops a reload when the same facility is reselected.
        tesisSec.Degisti += (_, _) => { string? yeni = tesisSec.SeciliDeger; if (Cevir.Tam(yeni) != tesis.Id) YenidenAc(yeniTesis: Cevir.Tam(yeni)); };

        var panel = Ui.Dikey(16,
            FiltreCubugu(tesisSec, tarihSec, git),
            Ui.Segment(new (string, bool, Action)[]
            {
                ("Kartlar (sahada telefondan)", mod == "kart", () => { if (mod != "kart") YenidenAc("kart"); }),
                ("Tablo modu (kâğıttan aktarım)", mod == "tablo", () => { if (mod != "tablo") YenidenAc("tablo"); })
            }));

        string altBaslik = tesis.Metin("ad") + " · " + Tr.TarihUzun(tarih, true);
        // When no unit rows exist, the page shows only the filter bar and an empty-state card,
        // with an optional stocking button.
        if (satirlar.Count == 0)
        {
            panel.Children.Add(Ui.Kart(Ui.Bos($"{Tr.TarihBicim(tarih)} tarihinde bu tesiste balık bulunan ünite yok.", "balik",
                app.Kimlik.Izin("balik_parti", "yaz") ? Ui.Buton("Stoklama / yeni parti", "ana", "ekle", () => { if (Gezgin.YeniKayit("balik_parti") != null) b.Yenile(); }) : null)));
            return new SayfaIcerigi(panel) { AltBaslik = altBaslik };
        }

        // girilen counts units that already have a saved line. Given and dead totals come only
        // from those lines, while the suggested total covers every unit.
        int girilen = 0;
        double onerilen = 0, verilen = 0; long olu = 0;
        foreach (var s in satirlar)
        {
            onerilen += s.Oneri.Kg;
            if (s.Kalem != null) { girilen++; verilen += F(s.Kalem["verilen_kg"]); olu += Cevir.Tam(s.Kalem["olu_adet"]); }
        }
        // The ratio is given ÷ max(suggested, 0.1) × 100. For example, 45 kg given against 50 kg
        // suggested shows %90. It is shown only when there is both a suggestion and an entry.
        panel.Children.Add(Ui.DengeliIzgara(new[]
        {
            Ui.Istatistik("Balık bulunan ünite", satirlar.Count.ToString(Inv), icon: "izgara", accent: "mavi", detay: girilen + " ünite girildi"),
            Ui.Istatistik("Önerilen yem", Tr.SayiBicim(onerilen, 1) + " kg", icon: "yemek", accent: "turkuaz", detay: "model biyokütlesiyle (tahmin)"),
            Ui.Istatistik("Verilen yem", Tr.SayiBicim(verilen, 1) + " kg", icon: "onay", accent: "yesil", detay: onerilen > 0 && girilen > 0 ? "öneriye oran %" + Tr.SayiBicim(verilen / Math.Max(onerilen, 0.1) * 100, 0) : null),
            Ui.Istatistik("Ölü", Tr.SayiBicim(olu, 0), icon: "nabiz", accent: olu > 0 ? "turuncu" : "gri")
        }, 4));
        // The approval notice depends only on the stored onay_durumu of the header.
        if (gk != null && gk.Metin("onay_durumu") == "onaylandi")
            panel.Children.Add(Ui.Uyari("Bu günlük kayıt üretim sorumlusu tarafından onaylanmış. Değişiklik işlem kaydına yazılır.", "bilgi"));
        if (satirlar.Count > girilen) panel.Children.Add(Ui.Uyari((satirlar.Count - girilen) + " ünite için bugün henüz değer girilmedi.", "uyari"));

        // Tesis geneli (tek kayıt)
        var girisSic = Sayi("Giriş suyu sıcaklığı (°C)", gk?["giris_suyu_sicaklik"], 1);
        var girisO2 = Sayi("Giriş suyu oksijeni (mg/L)", gk?["giris_suyu_oksijen"], 1);
        var hava = Ui.Secim("Hava", Havalar, gk?.MetinVeyaNull("hava_durumu"), "—");
        var gunNotu = Ui.Metin("Günün notu", gk?.Metin("notlar"));
        panel.Children.Add(Ui.Kart(Ui.Form((girisSic, AlanGenisligi.Ceyrek), (girisO2, AlanGenisligi.Ceyrek), (hava, AlanGenisligi.Ceyrek), (gunNotu, AlanGenisligi.Ceyrek)), "Tesis geneli"));

        // Ünite satırları
        var girdiler = new Dictionary<long, Girdiler>();
        foreach (var s in satirlar)
        {
            Kayit? k = s.Kalem; YemOnerisi o = s.Oneri;
            // Labels are set only in card mode, because table columns carry their own headers. The
            // suggested kg and temperature are shown as tooltips, not as values, so an untouched
            // field stays empty and is not saved.
            var g = new Girdiler
            {
                Verilen = Sayi(mod == "kart" ? "Verilen yem (kg)" : null, k?["verilen_kg"], 1, Tr.SayiKisa(o.Kg, 1)),
                Olu = Sayi(mod == "kart" ? "Ölü (adet)" : null, k?["olu_adet"], 0, "0"),
                Neden = Ui.Secim(mod == "kart" ? "Ölüm nedeni" : null, Akd.OlumNedenleri, k?.MetinVeyaNull("olum_nedeni"), "—"),
                Sicaklik = Sayi(mod == "kart" ? "Sıcaklık (°C)" : null, k?["sicaklik"], 1, o.T != null ? Tr.SayiKisa(o.T, 1) : null),
                Istah = Ui.Secim(mod == "kart" ? "İştah" : null, Istahlar, k?.MetinVeyaNull("istah"), "—"),
                O2Sabah = Sayi(mod == "kart" ? "O₂ sabah (mg/L)" : null, k?["oksijen_sabah"], 1),
                O2Aksam = Sayi(mod == "kart" ? "O₂ akşam (mg/L)" : null, k?["oksijen_aksam"], 1),
                Yem = Ui.Secim(mod == "kart" ? "Yem" : null, YemSecenekleri(Cevir.Tam(s.Parti["balik_turu_id"])),
                    k != null && !Cevir.Bos(k["yem_malzeme_id"]) ? Cevir.Tam(k["yem_malzeme_id"]).ToString(Inv) : (s.YemId != 0 ? s.YemId.ToString(Inv) : null),
                    mod == "kart" ? "Yem seçin…" : "Seçin…"),
                Not = Ui.Metin(mod == "kart" ? "Not" : null, k?.Metin("aciklama"), mod == "kart" ? "Dalgıç, ağ, davranış…" : null),
            };
            // Kaydet looks up each row's controls by this same unit id.
            girdiler[s.Unite.Id] = g;
        }

        if (mod == "kart")
        {
            var kartlar = new List<UIElement>();
            foreach (var s in satirlar)
            {
                var g = girdiler[s.Unite.Id]; YemOnerisi o = s.Oneri; Kayit p = s.Parti; Kayit? dun = s.Dun;
                // A non-empty suggestion note is drawn in the danger colour when o.Kilit is set
                // and in the warning colour otherwise.
                string onerNot = OneriNotu(o);
                var icerik = Ui.Dikey(8);
                var ust = new WrapPanel();
                var partiBaglantisi = Ui.Baglanti(p.Metin("parti_no")!, () => Gezgin.Ac("balik_parti", p.Id)); partiBaglantisi.Margin = new(0, 0, 6, 0);
                ust.Children.Add(partiBaglantisi);
                if (AkdArayuz.KilitRozeti(p.Metin("hasat_kilidi")) is { } kilitR) ust.Children.Add(kilitR);
                if (s.Kalem != null) ust.Children.Add(Ui.Rozet("Girildi", "yesil", yumusak: true));
                icerik.Children.Add(ust);
                icerik.Children.Add(Ui.Yazi(app.GorunumAdi("balik_turu", Cevir.Tam(p["balik_turu_id"])) + " · " + Tr.SayiBicim(p["mevcut_adet"], 0) + " adet · " + Tr.SayiBicim(o.OrtG, 1) + " g · " + Tr.SayiBicim(o.Biyokutle, 0) + " kg", true, 12.5));

                // The percentage is Oran × Carpan with two decimals. For example, Oran 1.5 with
                // Carpan 0.5 shows %0.75. The granule size is appended only when it is present.
                icerik.Children.Add(Ui.ZenginYazi(($"{Tr.SayiKisa(o.Kg, 1)} kg", true), " önerilen",
                    o.Oran is null ? "" : $"  (%{Tr.SayiKisa(o.Oran * o.Carpan, 2)} vücut ağ." + (o.Granul is not null ? $" · {Tr.SayiKisa(o.Granul, 1)} mm" : "") + ")"));
                if (onerNot.Length > 0)
                {
                    var notYazi = Ui.Yazi(onerNot, false, 12.5, false, true);
                    notYazi.SetResourceReference(TextBlock.ForegroundProperty, o.Kilit != null ? "DangerBrush" : "WarnBrush");
                    icerik.Children.Add(notYazi);
                }

                // Yesterday's summary adds appetite and temperature only when those values exist.
                if (dun != null)
                    icerik.Children.Add(Ui.Yazi("Dün: " + Tr.SayiKisa(dun["verilen_kg"], 1) + " kg yem · " + Tr.SayiBicim(dun["olu_adet"], 0) + " ölü"
                        + (Cevir.Bos(dun["istah"]) ? "" : " · iştah " + (Istahlar.TryGetValue(dun.Metin("istah")!, out var istahAdi) ? istahAdi : dun.Metin("istah")))
                        + (dun["sicaklik"] != null ? " · " + Tr.SayiKisa(dun["sicaklik"], 1) + " °C" : ""), true, 12.5));

                icerik.Children.Add(Ui.Form((g.Verilen, AlanGenisligi.Yarim), (g.Olu, AlanGenisligi.Ceyrek), (g.Neden, AlanGenisligi.Ceyrek), (g.Sicaklik, AlanGenisligi.Ceyrek), (g.Istah, AlanGenisligi.Ceyrek), (g.O2Sabah, AlanGenisligi.Ceyrek), (g.O2Aksam, AlanGenisligi.Ceyrek), (g.Yem, AlanGenisligi.Yarim), (g.Not, AlanGenisligi.Yarim)));
                var kart = Ui.Kart(icerik, s.Unite.Metin("kod"));
                // A suggestion lock takes precedence over the "entered" border, so a locked unit
                // stays red even after it is saved.
                if (o.Kilit != null) kart.SetResourceReference(Border.BorderBrushProperty, "DangerBrush");
                else if (s.Kalem != null) kart.SetResourceReference(Border.BorderBrushProperty, "OkBrush");
                kartlar.Add(kart);
            }
            panel.Children.Add(Ui.Izgara(kartlar, 2, 16, 420));
        }
        else
        {
            // Table mode gives the controls fixed widths instead of form widths.
            foreach (var g in girdiler.Values) { g.Verilen.Width = 90; g.Olu.Width = 70; g.Neden.Width = 140; g.Sicaklik.Width = 70; g.O2Sabah.Width = 76; g.O2Aksam.Width = 76; g.Istah.Width = 100; g.Yem.Width = 170; g.Not.Width = 150; }
            var satirList = new List<object?[]>();
            foreach (var s in satirlar)
            {
                var g = girdiler[s.Unite.Id];            YemOnerisi o = s.Oneri;
                string onerNot = OneriNotu(o);
                // The cell order must match the TabloSutunu column order below: unit/batch,
                // suggestion, then the nine inputs.
                satirList.Add(new object?[] { AkdArayuz.IkiSatir(s.Unite.Metin("kod"), s.Parti.Metin("parti_no") + " · " + Tr.SayiBicim(o.OrtG, 1) + " g"), Oneri(o, onerNot), g.Verilen, g.Olu, g.Neden, g.Sicaklik, g.O2Sabah, g.O2Aksam, g.Istah, g.Yem, g.Not });
            }
            panel.Children.Add(Ui.Kart(Ui.Tablo(new[]
            {
                new TabloSutunu("Ünite / parti", false, "Auto"), new TabloSutunu("Önerilen kg", true, "Auto"), new TabloSutunu("Verilen kg", false, "Auto"),
                new TabloSutunu("Ölü", false, "Auto"), new TabloSutunu("Ölüm nedeni", false, "Auto"), new TabloSutunu("°C", false, "Auto"), new TabloSutunu("O₂ sabah", false, "Auto"), new TabloSutunu("O₂ akşam", false, "Auto"),
                new TabloSutunu("İştah", false, "Auto"), new TabloSutunu("Yem", false, "Auto"), new TabloSutunu("Not", false, "*", 150)
            }, satirList), "Ünite satırları"));
        }

        // Shown only to non-field users. It starts checked when the record is already approved.
        var onay = sahaMi ? null : Ui.OnayKutusu("Onayla (üretim sorumlusu)", gk?.Metin("onay_durumu") == "onaylandi");
        var kaydet = Ui.Buton(gk != null ? "Günlük kaydı güncelle" : "Günlük kaydı kaydet", "ana", "kaydet", () =>
        {
            // On success the change is announced and the page is rebuilt from the database. On
            // false the page and its typed values stay as they are.
            if (Kaydet(app, tesis, tarih, gk, satirlar, girdiler, girisSic, girisO2, hava, gunNotu, onay?.Deger == true, sahaMi)) { KayitIslemleri.Duyur("gunluk_kayit"); b.Yenile(); }
        });
        var ipucu = Ui.Ipucu("Boş bırakılan üniteler kaydedilmez. Verilen yem boşsa öneri yazılmaz; 0 yazmak \"yem verilmedi\" demektir.");
        ipucu.VerticalAlignment = VerticalAlignment.Center;
        var eylemler = new WrapPanel();
        // The null approval box of field users is skipped by the FrameworkElement pattern.
        foreach (var c in new UIElement?[] { kaydet, onay, ipucu })
        {
            if (c is not FrameworkElement fe) continue;
            fe.Margin = new(0, 0, 14, 6);
            fe.VerticalAlignment = VerticalAlignment.Center;
            eylemler.Children.Add(fe);
        }
        panel.Children.Add(Ui.Kart(eylemler));

        panel.Children.Add(Not("Önerilen yem = model biyokütlesi × besleme tablosu oranı. Oksijen durdurma eşiğinin altında, su türün en yüksek yemleme sıcaklığının üstünde ya da planlı hasattan önceki aç bırakma günlerinde öneri sıfırlanır; oksijen azaltma eşiğinin altında ya da soğuk suda yarıya iner, dün \"yemedi\" işaretlendiyse ×0,7 uygulanır. Verilen yem, son kullanma tarihi en yakın yem lotundan (FIFO) düşülür."));
        var sayfa = new SayfaIcerigi(panel) { AltBaslik = altBaslik };
        // Printing uses the facility and date currently resolved, not the selector values.
        sayfa.Aksiyonlar.Add(Ui.Buton("Basılı çizelge", "hayalet", "yazdir", () => CizelgeYazdir(app, tesis.Id, tarih)));
        if (gk != null) sayfa.Aksiyonlar.Add(Ui.Buton("Kayıt detayı", "hayalet", "belge", () => Gezgin.Ac("gunluk_kayit", gk.Id)));
        return sayfa;
    }

    /// <summary>Tablo modundaki öneri hücresi: önerilen kg ve varsa kısaltılmış öneri notu.</summary>
    private static UIElement Oneri(YemOnerisi o, string not)
    {
        // Right-aligned cell with the suggested kg. A note is cut to 60 characters, and the full
        // text goes in the tooltip.
        var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Right };
        var kg = Ui.Yazi(Tr.SayiKisa(o.Kg, 1), false, 12.8, true, false);
        kg.TextAlignment = TextAlignment.Right; kg.HorizontalAlignment = HorizontalAlignment.Right;
        panel.Children.Add(kg);
        if (not.Length > 0)
        {
            var notY = Ui.Yazi(Tr.Kisalt(not, 60), false, 11.5, false, false);
            notY.SetResourceReference(TextBlock.ForegroundProperty, "WarnBrush");
            notY.HorizontalAlignment = HorizontalAlignment.Right; notY.ToolTip = not;
            panel.Children.Add(notY);
        }
        return panel;
    }

    /// <summary>
    /// The stored value is converted to a decimal or null. A placeholder is shown only as a
    /// "Öneri:" tooltip and never becomes the field's value.
    /// </summary>
    private static SayiAlani Sayi(string? etiket, object? deger, int basamak, string? yerTutucu = null)
    {
        var sayi = Ui.Sayi(etiket, Cevir.OndalikVeyaNull(deger), basamak);
        sayi.SabitBasamak = false;
        if (!string.IsNullOrEmpty(yerTutucu)) sayi.ToolTip = "Öneri: " + yerTutucu;
        return sayi;
    }

    /// <summary>Kartlı ve tablolu giriş aynı kayıt altına yazar.</summary>
    private static bool Kaydet(Uygulama app, Kayit tesis, string tarih, Kayit? gk, List<SahaSatiri> satirlar, Dictionary<long, Girdiler> girdiler,
        SayiAlani girisSic, SayiAlani girisO2, SecimAlani hava, MetinAlani gunNotu, bool onayla, bool sahaMi)
    {
        // Existing lines are indexed by unit id so that rewritten rows can carry their current
        // line id.
        var mevcut = new Dictionary<long, Kayit>();
        if (gk != null) foreach (var k in app.Kalemler("gunluk_kayit", gk.Id)) mevcut[Cevir.Tam(k["unite_id"])] = k;

        var kalemler = new List<Kayit>();
        var islenen = new HashSet<long>();
        foreach (var s in satirlar)
        {
            long uniteId = s.Unite.Id; islenen.Add(uniteId);
            var g = girdiler[uniteId];
            var k = new Kayit { ["unite_id"] = uniteId };
            bool anlamli = false;
            // A line is saved only if a column other than feed and death cause is non-null. For
            // example, a row with only the preselected feed is skipped, while entering 0 dead
            // makes it count.
            foreach (string alan in Alanlar)
            {
                object? v = g.Deger(alan);
                k[alan] = v;
                if (v != null && alan is not "yem_malzeme_id" and not "olum_nedeni") anlamli = true;
            }
            // The existing line id is copied onto the new values whether or not the row ends up
            // being saved.
            if (mevcut.TryGetValue(uniteId, out var m)) k["id"] = m.Id;
            if (anlamli) kalemler.Add(k);
        }
        // Listede yer almayan ünitelerin mevcut kalemleri korunuyor.
        foreach (var (uniteId, m) in mevcut)
            if (!islenen.Contains(uniteId)) kalemler.Add(m.Sec(new[] { "id", "unite_id" }.Concat(Alanlar)));
        // Nothing was written, so false keeps the page and what was typed on it.
        if (kalemler.Count == 0) { app.Bildir("uyari", "Hiçbir ünite için değer girilmedi; kayıt yapılmadı."); return false; }

        // The header is sent on every save. An empty weather choice becomes null, and notes are
        // trimmed.
        var ust = new Kayit
        {
            ["tesis_id"] = tesis.Id,
            ["tarih"] = tarih,
            ["giris_suyu_sicaklik"] = girisSic.Deger,
            ["giris_suyu_oksijen"] = girisO2.Deger,
            ["hava_durumu"] = string.IsNullOrEmpty(hava.SeciliDeger) ? null : hava.SeciliDeger,
            ["notlar"] = gunNotu.Deger.Trim(),
        };
        // Only a new record gets the recorder and the "tamamlandi" status. An update without
        // approval sends no onay_durumu key at all.
        if (gk == null) { ust["kaydeden"] = app.Kimlik.KullaniciId; ust["onay_durumu"] = "tamamlandi"; }
        // Approval is set only when the user is not a field user and the box is checked.
        if (!sahaMi && onayla) ust["onay_durumu"] = "onaylandi";   // saha kullanıcısı onaylayamaz

        // The method's result is Dene's result for this save action.
        return AkdArayuz.Dene(app, () =>
        {
            long id = app.Kaydet("gunluk_kayit", ust, gk?.Id, kalemler);
            // The saved record is read back to report its totals and missing-unit count. Any
            // missing value is shown as 0.
            Kayit? satir = app.Bul("gunluk_kayit", id);
            long girilmemis = Cevir.Tam(satir?["eksik_unite"]);
            app.Bildir("basari", $"Günlük kayıt kaydedildi: {kalemler.Count} ünite, {Tr.SayiKisa(satir?["toplam_verilen_kg"] ?? 0, 1)} kg yem, {Tr.SayiBicim(satir?["toplam_olu"] ?? 0, 0)} ölü." + (girilmemis > 0 ? $" {girilmemis} ünite henüz girilmedi." : ""));
        });
    }

    /// <summary>Elde doldurulacak çizelge — seçili tesis + tarih, bugünkü öneriyle.</summary>
    public static void CizelgeYazdir(Uygulama app, long tesisId, string tarih)
    {
        // Nothing is exported when the facility cannot be found.
        var cizelge = Cizelge(app, tesisId, tarih);
        if (cizelge == null) return;
        var tesis = Akd.Satir(app, "tesis", tesisId);
        // The file name uses the facility kod, or "tesis" when it is missing.
        DisaAktar.Pdf(app, cizelge, "Yemleme cizelgesi - " + (tesis?.Metin("kod") ?? "tesis") + " - " + tarih);
    }

    /// <summary>Elde doldurulacak günlük yemleme çizelgesi belgesi.</summary>
    public static BelgeYazici? Cizelge(Uygulama app, long tesisId, string tarih)
    {
        var tesis = Akd.Satir(app, "tesis", tesisId);
        if (tesis == null) return null;
        // The same unit rows as the entry page are used. The header record is ignored because the
        // sheet is blank.
        var (_, satirlar) = Akd.SahaSatirlari(app, tesisId, tarih);
        // All materials are mapped by id only for feed names. A row whose YemId is not found gets
        // an empty feed cell.
        var yemler = app.Db.Satirlar("SELECT `id`, `ad` FROM `malzeme`").ToDictionary(y => y.Id, y => y.Metin("ad")!);

        var belge = BelgeServisi.Yazici(app, "Günlük yemleme çizelgesi", tesis.Metin("ad") + " · " + Tr.TarihBicim(tarih), null, Cevir.Tarih(tarih), kendiSablonu: true);
        belge.Kutu(tesis.Metin("kod") + " · " + tesis.Metin("ad"), k =>
        {
            // The dotted strings are blank spaces to be filled in by hand.
            k.TanimTablosu(new[] { ("Tarih", Tr.TarihUzun(tarih, true)), ("Giriş suyu", "…… °C · …… mg/L O₂"), ("Yemci", "…………………………"), ("Hava", "…………………") }, 2);
        });
        var satirList = satirlar.Select(s =>
        {
            YemOnerisi o = s.Oneri;
            string not = Akd.OneriNotu(o);
            // Each row has 14 cells to match the 14 headers. The last seven are left empty for
            // writing. Record text is passed through BelgeBicim.Kacis, while the unit code and
            // suggested kg are wrapped in ** markers.
            return (IReadOnlyList<string>)new[] { "**" + BelgeBicim.Kacis(s.Unite.Metin("kod")!) + "**", BelgeBicim.Kacis(s.Parti.Metin("parti_no")!), Tr.SayiBicim(s.Parti["mevcut_adet"], 0), Tr.SayiBicim(o.OrtG, 1), Tr.SayiBicim(o.Biyokutle, 0),
                BelgeBicim.Kacis(yemler.TryGetValue(s.YemId, out var y) ? y : "") + (o.Granul is { } gr ? "\n" + Tr.SayiKisa(gr, 1) + " mm" : ""),
                "**" + Tr.SayiKisa(o.Kg, 1) + "**" + (not.Length > 0 ? "\n" + BelgeBicim.Kacis(not) : ""), "", "", "", "", "", "", "" };
        }).ToList();
        belge.Tablo(["Ünite", "Parti", "Adet", "Ort. g", "Biyokütle kg", "Yem", "Önerilen kg", "Verilen kg", "Ölü", "Neden", "°C", "O₂ sabah", "O₂ akşam", "İştah"], satirList, [2, 3, 4, 6], null, null, 26);
        belge.Not("Önerilen kilogramlar besleme tablosu ve modelin tahmini biyokütlesiyle hesaplanmıştır (tahmindir). Oksijen düşük, su sıcak ya da aç bırakma döneminde öneri kendiliğinden azaltılır / sıfırlanır. Doldurulan çizelge ofiste \"Tablo modu\" ile aktarılır.");
        // Signature blocks for the feeder and the production manager close the sheet.
        belge.Imzalar("Yemci", "Üretim sorumlusu");
        return belge;
    }
}
