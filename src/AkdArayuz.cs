/*
 * Builds WPF pieces for AkuaDefter pages: filter bars, record-card sections and dashboard panels.
 * Most of the work is delegated to the shared Ui and KayitIslemleri helpers (aliased A and K),
 * with data read through app.Db and Akd. Filter helpers write string values into a SayfaBaglami's
 * Parametreler and then call Yenile: the facility id goes under "tesis" and the period bounds go
 * under "bas" and "bit" as invariant yyyy-MM-dd. SayiParametresi and TarihParametresi read such
 * values back. Card builders take a Kayit and the Uygulama, run their own queries and return a
 * finished section, and clicks navigate through Gezgin.
 */
using System; using System.Collections.Generic; using System.Globalization; using System.Linq; using System.Windows; using System.Windows.Controls;
using CY.Veri;
using CY.Arayuz;
using A = CY.Arayuz.Ui;
using K = CY.Arayuz.KayitIslemleri;

namespace AkuaDefter {
    /// <summary>AkuaDefter'a özgü ortak arayüz parçaları.</summary>
    public static class AkdArayuz {
        /// <summary>Kalın metin.</summary>
        public static TextBlock Kalin(string metin) => A.Kalin(metin);
        /// <summary>Üst ve alt satırdan oluşan metin.</summary>
        public static StackPanel IkiSatir(string ust, string alt, bool kalin = false, string? altRengi = null) => A.IkiSatir(ust, alt, kalin, altRengi);
        /// <summary>
        /// Passes straight through to K.Dene; the returned bool comes from there unchanged.
        /// </summary>
        public static bool Dene(Uygulama app, Action islem) => K.Dene(app, islem);
        /// <summary>Tablodaki kilit sütunu için rozet: 'arinma' (mor, bitiş tarihiyle) · 'ihbar' (kırmızı).</summary>
        public static UIElement? KilitRozeti(string? kilit, string? bitis = null)
            => kilit switch {
                "arinma" => A.Rozet("Arınmada" + (string.IsNullOrEmpty(bitis) ? "" : " · ~" + Tr.TarihBicim(bitis)), "mor", true),
                "ihbar" => A.Rozet("İhbar kilidi", "kirmizi", true),
                _ => null,
            };
        /// <summary>Sarılı filtre/panel çubuğu (her öğenin sağına ve altına boşluk).</summary>
        public static Border FiltreCubugu(params UIElement?[] ogeler) {
            // Items wrap left to right, and each one gets 10 units of space on the right and 6
            // below.
            var panel = new WrapPanel { Orientation = Orientation.Horizontal };
            // Null items are skipped, so callers can pass optional controls inline, such as a
            // KilitRozeti result that is null.
            foreach (var og in ogeler) if (og != null) {
                // Only FrameworkElement items get the margin and centring; other UIElements are
                // added as they are.
                if (og is FrameworkElement fe) { fe.Margin = new(0, 0, 10, 6); fe.VerticalAlignment = VerticalAlignment.Center; }
                panel.Children.Add(og);
            }
            return A.Kart(panel);
        }
        /// <summary>Tesis seçimi; değişimde yalnızca korunan parametreler tutulur ve tesis parametresi yeniden kurulur.</summary>
        public static SecimAlani TesisSecimi(Uygulama app, SayfaBaglami b, long secili, string bosEtiket, params string[] korunan) {
            // Option values are facility ids as invariant strings. A secili of zero or less passes
            // null, so bosEtiket is shown as the current choice.
            var s = A.Secim(null, Akd.TesisSecenekleri(app).Select(t => new SecimOgesi(t.Id.ToString(Inv), t.Etiket)),
                    secili > 0 ? secili.ToString(Inv) : null, bosEtiket);
            // The selector gets a fixed width of 300 so it sits at a steady size inside a
            // FiltreCubugu wrap panel.
            s.Width = 300;
            s.Degisti += (_, _) => {
                // If the new value parses to the id already shown, the handler stops, so a page is
                // not rebuilt for a no-op change.
                if (Cevir.Tam(s.SeciliDeger) == secili) return;
                // The kept values are captured before Clear, since Clear would wipe them too.
                var korunanlar = korunan.ToDictionary(k => k, k => b.Al(k));
                b.Parametreler.Clear();
                // Kept names whose value is null are dropped, not written back as null entries.
                foreach (var (k, v) in korunanlar) if (v != null) b.Parametreler[k] = v;
                // A selection parsing to 0 means the empty choice, so "tesis" is left out
                // entirely. For example, with korunan {"bas","bit"} and parameters {bas, bit,
                // tesis=3, other=x}, picking 5 leaves {bas, bit, tesis=5}.
                if (Cevir.Tam(s.SeciliDeger) is var tid && tid != 0) b.Parametreler["tesis"] = tid.ToString(Inv);
                b.Yenile();
            };
            return s;
        }
        /// <summary>Dönem filtresi: etiket, iki tarih ve uygulama düğmesi.</summary>
        public static UIElement[] DonemGirdileri(SayfaBaglami b, string bas, string bit, string dugme = "Uygula",
            string simge = "filtre", string etiket = "Dönem") {
            // The four returned elements (label, two dates, button) fit the params array of
            // FiltreCubugu.
            var e = A.Yazi(etiket, kalin: true, boyut: 13);
            // The pickers start from the incoming bas and bit strings as converted by Cevir.Tarih.
            var d1 = A.Tarih(null, Cevir.Tarih(bas));
            var d2 = A.Tarih(null, Cevir.Tarih(bit));
            d1.Width = 150; d2.Width = 150;
            var d = A.Buton(dugme, "ikincil", simge, onTik: () => {
                // If a date box is empty, the incoming date is written back, so the button
                // never clears a bound. Dates go out as invariant yyyy-MM-dd, the same form
                // TarihParametresi reads.
                b.Parametreler["bas"] = d1.Deger?.ToString("yyyy-MM-dd", Inv) ?? bas;
                b.Parametreler["bit"] = d2.Deger?.ToString("yyyy-MM-dd", Inv) ?? bit;
                b.Yenile();
            });
            // The order label, start, end, button is the order the controls appear when laid out
            // in sequence.
            return new UIElement[] { e, d1, d2, d };
        }
        /// <summary>Bağlam parametresindeki "yyyy-MM-dd" tarihi; yoksa ya da ayrıştırılmazsa null.</summary>
        public static string? TarihParametresi(SayfaBaglami b, string ad) {
            // An empty parameter returns null without calling Alan.TarihCoz; any other text is
            // left to TarihCoz to parse or reject.
            var ham = Akd.Metin(b.Al(ad));
            return ham.Length == 0 ? null : Alan.TarihCoz(ham);
        }
        /// <summary>Bağlam parametresindeki id; yoksa ya da sayı değilse 0.</summary>
        public static long SayiParametresi(SayfaBaglami b, string ad) {
            var ham = Akd.Metin(b.Al(ad));
            // Text that is not numeric yields 0, so callers must treat id 0 as "no value".
            return Cevir.SayisalMi(ham) ? Cevir.Tam(ham) : 0;
        }
        public static TextBlock Not(string metin) {
            // Wrapping is switched on so long notes break across lines inside narrow sections.
            var t = A.Ipucu(metin);
            t.TextWrapping = TextWrapping.Wrap;
            return t;
        }
        /// <summary>Sayı ya da "—"; karşılaştırma tablosu için.</summary>
        public static string Bicim(double? x, int b = 2) => x == null ? "—" : Tr.SayiBicim(x, b);

        /// <summary>Yem × dönem karşılaştırması — ilk ("en ekonomik") satır yeşil rozetle işaretlenir.</summary>
        public static UIElement YemFcrTablosu(Uygulama app, List<Akd.YemFcrSatiri> satirlar) {
            // An empty list returns a placeholder explaining that two sample weighings with daily
            // feed between them are needed.
            if (satirlar.Count == 0) return A.Bos("Karşılaştırma için iki örnek tartım arasında günlük yem kaydı gerekir.", "grafik");
            // The first row gets the "En ekonomik" badge only when there are at least two rows.
            // The method does not sort, so the badge relies on the caller passing the cheapest
            // feed first.
            var rows = satirlar.Select((s, i) => new object?[] {
                i == 0 && satirlar.Count > 1 ? A.Yatay(6, Kalin(s.Malzeme?.Metin("ad") ?? "—"), A.Rozet("En ekonomik", "yesil", true)) : Kalin(s.Malzeme?.Metin("ad") ?? "—"),
                s.Malzeme?.Metin("marka"),
                Tr.SayiKisa(s.Malzeme?["granul_mm"]),
                s.Parti.ToString(Inv),
                Tr.SayiBicim(s.YemKg, 0), Tr.SayiBicim(s.KazancKg, 0),
                Kalin(s.Fcr.HasValue ? Tr.SayiBicim(s.Fcr, 2) : "hesaplanamaz"),
                s.YemKgFiyat == null ? null : Tr.ParaBicim(s.YemKgFiyat), Kalin(s.KgBalikYemMaliyeti == null ? "" : Tr.ParaBicim(s.KgBalikYemMaliyeti)),
            }).ToList();
            // The nine columns line up with the nine cells built per row. A row click opens the
            // material record only when that row has a Malzeme.
            var tablo = A.Tablo(new[] { new TabloSutunu("Yem", Genislik: "2*", AsgariGenislik: 140), new TabloSutunu("Marka", Genislik: "*", AsgariGenislik: 80),
                new TabloSutunu("Granül (mm)", Hizali: true), new TabloSutunu("Parti", Hizali: true), new TabloSutunu("Verilen yem (kg)", Hizali: true),
                new TabloSutunu("Ölçülen kazanç (kg)", Hizali: true), new TabloSutunu("FCR", Hizali: true), new TabloSutunu("Yem fiyatı / kg", Hizali: true),
                new TabloSutunu("Kg balık başına yem maliyeti", Hizali: true) }, rows, null,
                i => { if (satirlar[i].Malzeme != null) Gezgin.Ac("malzeme", satirlar[i].Malzeme!.Id); }, "Kayıt bulunamadı.", true, null, true);
            // The table is stacked with a note that explains how the gain is split across feeds
            // and how to read the cost column.
            return A.Dikey(10, tablo, Not("Yalnızca iki örnek tartım (ya da stoklama ile tartım) arasındaki ölçülmüş dönemler sayılır; dönemin biyokütle kazancı o aralıkta verilen yemlere kilogram payıyla dağıtılır. Daha düşük \"kg balık başına yem maliyeti\" gerçekte daha ucuza büyüten yemdir."));
        }

        /// <summary>Tesis kartı özeti: biyokütle, üretim, kapasite ve aylık su sıcaklığı.</summary>
        public static UIElement TesisOzeti(Kayit k, Uygulama app) {
            // Akd.Kapasite supplies the production and capacity figures used in the third tile.
            var kap = Akd.Kapasite(app, k);
            // Counts only batches of this facility whose status is 'aktif'; the count appears as
            // the subtitle of the biomass tile.
            var aktifAdet = app.Db.DegerTam("SELECT COUNT(*) FROM `balik_parti` WHERE `tesis_id` = ? AND `durum` = 'aktif'", k.Id);
            // Biomass and production are divided by 1000 and labelled "ton". For example, 12 500
            // shows as 12,5 ton in a culture with a decimal comma. The capacity tile turns orange
            // at a projection of 90 or more. A null projection compares false, so it stays
            // turquoise.
            var ist = new UIElement[]{
                A.Istatistik("Canlı biyokütle", Tr.SayiBicim(Akd.F(k["canli_biyokutle"]) / 1000, 1) + " ton", "balik", "mavi", aktifAdet + " aktif parti"),
                A.Istatistik("Bu yıl üretim", Tr.SayiBicim(kap.Uretim / 1000, 1) + " ton", "artis", "yesil"),
                A.Istatistik("Kapasite kullanımı", kap.Yuzde != null ? "%" + Tr.SayiBicim(kap.Yuzde, 1) : "—", "sertifika", kap.ProjYuzde >= 90 ? "turuncu" : "turkuaz",
                    kap.ProjYuzde != null ? "Yıl sonu projeksiyonu %" + Tr.SayiBicim(kap.ProjYuzde, 1) : "Kapasite girilmemiş"),
            };
            // Index i maps to month i+1, so the temperature list is read as starting in January.
            // Month names longer than three characters are cut to three for the chart labels.
            var aylik = Akd.AylikSicaklik(k).Select((t, i) => { var ay = Tr.AyAdi(i + 1); return (ay.Length > 3 ? ay[..3] : ay, t); }).ToList();
            return A.Dikey(14,
                A.Bolum("Özet", A.Dikey(10, A.Izgara(ist, 2, 10), A.Yatay(8,
                    A.Buton("Günlük saha girişi", "ana", "yemek", onTik: () => Gezgin.Sayfa("saha-girisi", new { tesis = k.Id })),
                    A.Buton("Çiftlik haritası", "ikincil", "izgara", onTik: () => Gezgin.Sayfa("ciftlik-haritasi", new { tesis = k.Id })))
                )),
                A.Bolum("Aylık varsayılan su sıcaklığı (°C)", A.CubukGrafik(aylik, "sayi", 140))
            );
        }

        /// <summary>Yem lotu kartında lot izi tablosu: bu lotun verildiği partiler.</summary>
        public static UIElement LotIzi(Kayit k, Uygulama app) {
            // Groups this lot's feed lines by batch and returns, for each batch, the first and
            // last daily-record date and the total kilograms given.
            var satirlar = app.Db.Satirlar(@"SELECT k.`balik_parti_id` AS p, MIN(g.`tarih`) AS ilk, MAX(g.`tarih`) AS son, SUM(k.`verilen_kg`) AS kg FROM `gunluk_kalem` k JOIN `gunluk_kayit` g ON g.`id` = k.`gunluk_kayit_id` WHERE k.`yem_lot_id` = ? GROUP BY k.`balik_parti_id`", k.Id);
            var tablo = A.Tablo(new[] {
                new TabloSutunu("Parti / ünite", Genislik: "2*"),
                new TabloSutunu("Verildiği tarihler", Genislik: "2*"),
                new TabloSutunu("Kg", Hizali: true)},
                satirlar.Select(r => new object?[] { app.GorunumAdi("balik_parti", Cevir.Tam(r["p"])),
                    Tr.TarihBicim(r["ilk"]) + " – " + Tr.TarihBicim(r["son"]), Tr.SayiBicim(r["kg"], 1) }).ToList(),
                satir: i => Gezgin.Ac("balik_parti", Cevir.Tam(satirlar[i]["p"])),
                bos: "Bu lottan henüz yemleme kaydı yok.");
            // The section title says the table serves recall: it lists every batch that received
            // this lot.
            return A.Bolum("Lot izi (geri çağırma için: bu lotun verildiği partiler)", tablo);
        }

        /// <summary>Parti kartı: durum, tahmin, kilit ve büyüme grafiği.</summary>
        public static UIElement PartiDurumu(Kayit k, Uygulama app) {
            var tur = Akd.Tur(app, k["balik_turu_id"]);
            var unite = Akd.Satir(app, "unite", k["unite_id"]);
            var uniteMax = Akd.F(unite?["max_yogunluk_kg_m3"]);
            var yog = Akd.F(k["yogunluk_kg_m3"]);
            // A batch target of 0 falls back to the species' hedef_hasat_g. If both are 0, the
            // weight tile shows no target line.
            var hedefG = Akd.F(k["hedef_hasat_g"]); if (hedefG == 0) hedefG = Akd.F(tur?["hedef_hasat_g"]);
            // The biomass colour compares density to the unit's maximum. At or above the maximum
            // it is red, from 90% it is yellow, and otherwise green. With a maximum of 40, a
            // density of 37 is yellow and 40 is red. A missing maximum (0) always gives green.
            var ist = new[] {
                A.Istatistik("Mevcut adet", Tr.SayiBicim(k["mevcut_adet"], 0), "balik", "mavi", "Sürvi %" + Tr.SayiBicim(k["surv_yuzde"], 1)),
                A.Istatistik("Ort. ağırlık (model)", Tr.SayiBicim(k["tahmini_ort_g"], 1) + " g", "olcu", "turkuaz",
                    hedefG > 0 ? "Hedef " + Tr.SayiBicim(hedefG, 0) + " g · " + Tr.TarihBicim(k["tahmini_hasat_tarihi"]) : null),
                A.Istatistik("Biyokütle", Tr.SayiBicim(k["biyokutle_kg"], 0) + " kg", "terazi",
                    uniteMax > 0 && yog >= uniteMax ? "kirmizi" : uniteMax > 0 && yog >= uniteMax * 0.9 ? "sari" : "yesil",
                    "Yoğunluk " + Tr.SayiBicim(yog, 1) + (uniteMax > 0 ? " / " + Tr.SayiBicim(uniteMax, 1) : "") + " kg/m³"),
                A.Istatistik("Ekonomik FCR", k["ekonomik_fcr"] != null ? Tr.SayiBicim(k["ekonomik_fcr"], 2) : "—", "grafik", "mor",
                    Tr.SayiBicim(k["kum_yem_kg"], 0) + " kg yem"),
            };
            // govde is kept as a panel so warnings and buttons can be appended below the stats
            // grid.
            var govde = A.Dikey(10, A.Izgara(ist, 2, 10));
            // Lock and overdue warnings and the action buttons appear only for batches whose
            // status is "aktif".
            if (k.Metin("durum") == "aktif") {
                var kilit = Akd.PartiKilit(app, k);
                // Any lock type other than "yok" adds a warning. "ihbar" uses error styling, and
                // other lock types use warning styling.
                if (kilit.Tur != "yok") govde.Children.Add(A.Uyari("Hasat kilitli — " + kilit.Mesaj, kilit.Tur == "ihbar" ? "hata" : "uyari"));
                // The ordinal comparison orders dates correctly only when both strings share a
                // zero-padded, year-first form.
                if (!Cevir.Bos(k["sonraki_tartim"]) && string.CompareOrdinal(k.Metin("sonraki_tartim"), Tr.Bugun()) < 0)
                    govde.Children.Add(A.Uyari("Örnek tartım gecikti (planlanan " + Tr.TarihBicim(k["sonraki_tartim"]) + "). Model, son tartımdan bu yana derece-günle tahmin ediyor.", "bilgi"));
                var dugmeler = new WrapPanel();
                // Each button opens a new-record form for the given table, prefilled from doldur.
                // Transfer fills kaynak_parti_id, while the others fill balik_parti_id.
                void Ekle(string etiket, string simge, string tablo, object doldur) {
                    var d = A.Buton(etiket, "ikincil", simge, onTik: () => Gezgin.YeniKayit(tablo, doldur));
                    d.Margin = new(0, 0, 6, 6);
                    dugmeler.Children.Add(d);
                }
                Ekle("Örnek tartım", "terazi", "ornek_tartim", new { balik_parti_id = k.Id });
                Ekle("Tedavi", "saglik", "tedavi", new { balik_parti_id = k.Id });
                Ekle("Transfer / boylama", "ileri", "transfer", new { kaynak_parti_id = k.Id });
                Ekle("Hasat", "sepet", "hasat", new { balik_parti_id = k.Id });
                govde.Children.Add(dugmeler);
            }
            // The growth series starts with the stocking weight. Weighings with ort_g above zero
            // follow in date order, and the model's current weight comes last. All values are
            // rounded to one decimal.
            var grafik = new List<(string, double)> { (Tr.TarihBicim(k["stoklama_tarihi"]) + " (stok)", Akd.R(Akd.F(k["stoklama_ort_g"]), 1)) };
            foreach (var tartim in app.Db.Satirlar("SELECT `tarih`, `ort_g` FROM `ornek_tartim` WHERE `balik_parti_id` = ? AND `ort_g` > 0 ORDER BY `tarih`", k.Id))
                grafik.Add((Tr.TarihBicim(tartim["tarih"]), Akd.R(Akd.F(tartim["ort_g"]), 1)));
            grafik.Add(("Bugün (model)", Akd.R(Akd.F(k["tahmini_ort_g"]), 1)));
            return A.Dikey(14, A.Bolum("Parti durumu", govde), A.Bolum("Büyüme: stoklama, örnek tartımlar ve bugünkü model gramı", A.CubukGrafik(grafik, "sayi", 150)));
        }

        /// <summary>Günlük kayıt kartında saha girişi ekranını açan ve basılı çizelgeyi yazdıran düğmeler.</summary>
        public static UIElement GunlukKayitDugmeleri(Kayit k, Uygulama app) {
            // The facility id and date are captured once and reused by both button handlers. The
            // anonymous object's property names become the page parameters "tesis" and "tarih".
            var tesis = Cevir.Tam(k["tesis_id"]); var tarih = Akd.T(k["tarih"]);
            return A.Bolum("Saha girişi", A.Yatay(8,
                A.Buton("Saha girişi ekranında aç", "ikincil", "yemek", onTik: () => Gezgin.Sayfa("saha-girisi", new { tesis, tarih })),
                A.Buton("Basılı çizelge", "hayalet", "yazdir", onTik: () => SahaGirisiSayfasi.CizelgeYazdir(app, tesis, tarih))));
        }

        /// <summary>Arınma sayacı.</summary>
        public static UIElement? ArinmaSayaci(Kayit k, Uygulama app) {
            var arinma = Akd.TedaviArinma(app, k);
            // With no active purification, the method returns null and the card shows no section.
            if (!arinma.Var) return null;
            // The progress is a percentage capped at 100. For example, Dg 150 with Hedef 400 gives
            // 37,5, drawn as 0,375. A target of 0 counts as already full.
            var oran = arinma.Hedef > 0 ? Math.Min(arinma.Dg / arinma.Hedef * 100, 100) : 100;
            var panel = new WrapPanel();
            var yazi = A.Yazi(Tr.SayiBicim(arinma.Dg, 0) + " / " + Tr.SayiBicim(arinma.Hedef, 0) + " derece-gün", boyut: 13);
            yazi.Margin = new(0, 0, 8, 4); yazi.VerticalAlignment = VerticalAlignment.Center;
            panel.Children.Add(yazi);
            // A finished count shows a green "done" badge. Otherwise the badge gives the estimated
            // end date.
            panel.Children.Add(arinma.Tamam ? A.Rozet("Arınma tamamlandı", "yesil", true) : A.Rozet("Tahmini bitiş " + Tr.TarihBicim(arinma.Bitis), "mor", true));
            // The vet-approval badge is added only while approval is pending, with a left margin
            // to keep it apart from the first badge.
            if (arinma.OnayBekliyor) { var r = A.Rozet("Veteriner onayı bekleniyor", "sari", true); r.Margin = new(6, 0, 0, 0); panel.Children.Add(r); }
            return A.Bolum("Derece-gün arınma sayacı", A.Dikey(10, A.IlerlemeCubugu(Akd.R(oran, 1) / 100, arinma.Tamam ? "yesil" : "mor"), panel,
                Not("Tedavi bitişinin ertesi gününden bugüne günlük su sıcaklıkları toplanır; ölçüm olmayan günlerde tesisin bu ay ve komşu aylardaki varsayılanlarından en düşüğü kullanılır.")));
        }

        /// <summary>
        /// Builds four tiles for an account: its balance, its open shipment receivables, the
        /// overdue part of them and its shipments awaiting market prices.
        /// </summary>
        public static UIElement CariOzeti(Kayit k, Uygulama app) {
            // Sums kalan_alacak over this account's shipments that are not cancelled. COALESCE
            // gives 0 when there are no such rows.
            var acik = Akd.F(app.Db.Deger("SELECT COALESCE(SUM(`kalan_alacak`), 0) FROM `sevkiyat` WHERE `cari_id` = ? AND `durum` <> 'iptal'", k.Id));
            // Adds the condition vade_tarihi < today, so only amounts past their due date are
            // summed.
            var vadesiGecen = Akd.F(app.Db.Deger("SELECT COALESCE(SUM(`kalan_alacak`), 0) FROM `sevkiyat` WHERE `cari_id` = ? AND `durum` <> 'iptal' AND `vade_tarihi` < ?", k.Id, Tr.Bugun()));
            // Counts shipments still waiting for a market price, leaving cancelled ones out.
            var halBek = app.Db.DegerTam("SELECT COUNT(*) FROM `sevkiyat` WHERE `cari_id` = ? AND `fiyat_durum` = 'hal_bekliyor' AND `durum` <> 'iptal'", k.Id);
            // A negative balance is shown as "bizim borcumuz" (we owe), a positive one as a
            // receivable.
            var risk = Akd.F(k["risk_limiti"]); var bakiye = k.Ondalik("bakiye");
            // The receivable tile turns red only when a risk limit is set and the open total
            // exceeds it. Without a limit it stays green and shows no subtitle.
            return A.Bolum("Cari özeti", A.Izgara(new[] {
                A.Istatistik("Bakiye", Tr.ParaBicim(bakiye), "cuzdan", bakiye < 0 ? "turuncu" : "mavi", bakiye < 0 ? "bizim borcumuz" : "alacağımız"),
                A.Istatistik("Açık sevkiyat alacağı", Tr.ParaBicim(acik), "kamyon", risk > 0 && acik > risk ? "kirmizi" : "yesil",
                    risk > 0 ? "Risk limiti " + Tr.ParaBicim(risk) : null),
                A.Istatistik("Vadesi geçen", Tr.ParaBicim(vadesiGecen), "saat", vadesiGecen > 0 ? "kirmizi" : "gri"),
                A.Istatistik("Fiyatı bekleyen hal sevkiyatı", halBek.ToString(Inv), "terazi", halBek > 0 ? "turuncu" : "gri"),
            }, 2, 10));
        }

        /// <summary>Pano: aktif tesislerin bugünkü saha girişi durumu.</summary>
        public static object PanoBugun(Uygulama app) {
            // Akd.GunlukGorev runs before the facility rows are read.
            Akd.GunlukGorev(app);
            var bugun = Tr.Bugun();
            var tesisler = app.Db.Satirlar("SELECT * FROM `tesis` WHERE `aktif` = 1 ORDER BY `kod`");
            var satirlar = new List<object[]>();
            foreach (var k in tesisler) {
                var doluUniteler = Akd.TesisDoluUniteler(app, k.Id, bugun);
                // When a facility has no daily record for today, gunluk is null: the entry count
                // becomes 0 and the feed and death totals are taken from null.
                var gunluk = app.Db.Satir("SELECT * FROM `gunluk_kayit` WHERE `tesis_id` = ? AND `tarih` = ?", k.Id, bugun);
                var girilen = gunluk != null ? app.Db.DegerTam("SELECT COUNT(*) FROM `gunluk_kalem` WHERE `gunluk_kayit_id` = ?", gunluk.Id) : 0;
                // Missing units are clamped at 0 when there are more entries than occupied units.
                // For example, 8 occupied units and 5 entries give "3 ünite girilmedi".
                var eksik = Math.Max(doluUniteler.Count - girilen, 0);
                satirlar.Add(new object[] { A.ZenginYazi((k.Metin("kod"), true), " " + k.Metin("ad")), girilen + " / " + doluUniteler.Count,
                    Tr.SayiBicim(Akd.F(gunluk?["toplam_verilen_kg"]), 1) + " / " + Tr.SayiBicim(Akd.F(gunluk?["toplam_onerilen_kg"]), 1),
                    Tr.SayiBicim(Cevir.Tam(gunluk?["toplam_olu"]), 0),
                    eksik > 0 ? A.Rozet(eksik + " ünite girilmedi", "sari", true) : A.Rozet("Tamam", "yesil", true) });
            }
            // One row is added per facility in query order, so row index i maps to tesisler[i] in
            // the click handler.
            return A.Tablo(new[] { new TabloSutunu("Tesis", Genislik: "2*"), new TabloSutunu("Girilen ünite"),
                new TabloSutunu("Verilen / önerilen yem (kg)"), new TabloSutunu("Ölü", Hizali: true), new TabloSutunu("Durum") },
                satirlar, satir: i => Gezgin.Sayfa("saha-girisi", new { tesis = tesisler[i].Id }), bos: "Aktif tesis yok.");
        }

        /// <summary>Pano: kapasite kullanım uyarıları.</summary>
        public static object PanoKapasite(Uygulama app) {
            var panel = A.Dikey(14);
            // The warning threshold comes from the sector setting, defaulting to 90; a stored 0 is
            // also treated as 90.
            var esik = (double)app.SektorAyarOndalik("kapasite_uyari", 90m); if (esik == 0) esik = 90;
            // Only active facilities with a capacity above zero are listed.
            foreach (var k in app.Db.Satirlar("SELECT * FROM `tesis` WHERE `aktif` = 1 AND `kapasite_ton_yil` > 0 ORDER BY `kod`")) {
                var kap = Akd.Kapasite(app, k);
                var oran = kap.Yuzde ?? 0; var proj = kap.ProjYuzde ?? 0;
                // The colour follows the year-end projection, not the current ratio. With a
                // threshold of 90, a projection of 95 is yellow and 100 or more is red.
                var renk = proj >= 100 ? "kirmizi" : proj >= esik ? "sari" : "yesil";
                // The value is docked right and added before the name. With LastChildFill, the
                // name then takes the remaining width on the left, so this order matters.
                var baslik = new DockPanel { LastChildFill = true };
                var deger = A.Yazi(Tr.SayiBicim(kap.Uretim / 1000, 1) + " / " + Tr.SayiBicim(kap.Kapasite / 1000, 0) + " ton (%" + Tr.SayiBicim(oran, 1) + ")", kalin: true, boyut: 12.5);
                DockPanel.SetDock(deger, Dock.Right);
                baslik.Children.Add(deger);
                baslik.Children.Add(Kalin(k.Metin("ad")));
                // The bar shows the current ratio capped at 100%, in the colour chosen from the
                // projection.
                panel.Children.Add(A.Dikey(5, baslik, A.IlerlemeCubugu(Math.Min(Akd.R(oran, 1), 100) / 100, renk),
                    A.Ipucu("Yıl sonu projeksiyonu: %" + Tr.SayiBicim(proj, 1) + " (" + Tr.SayiBicim(kap.Projeksiyon / 1000, 1) + " ton)")));
            }
            // When no facility qualifies, the empty panel is replaced by a placeholder message.
            return panel.Children.Count > 0 ? panel : A.Bos("Tesislerde yetiştiricilik belgesi kapasitesi girilmemiş.", "sertifika");
        }

        /// <summary>
        /// The invariant culture keeps ids and dates written into parameters free of local digit or
        /// date formatting.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    }
}
