/*
 * Declares the data shapes nested in the static partial class Akd, and none of them holds any
 * logic. Positional records give value equality and immutable members. PartiAnalizi and
 * KilitDurumu use init-only properties, so they can be set only while the object is being created.
 * YemOnerisi and ArinmaDurumu use settable properties and can change after construction.
 */
using System.Collections.Generic;

namespace AkuaDefter
{
    public static partial class Akd
    {
        /// <summary>
        /// KgMaliyet is the only nullable member, so it can be absent while every other figure in
        /// the record always holds a number.
        /// </summary>
        public sealed record PartiMaliyet(
            double Yavru, double Yem, double Ilac,
            double Dogrudan, double Genel, double Devredilen,
            double Toplam, double UretimKg, double? KgMaliyet);

        /// <summary>
        /// Many figures here are nullable doubles, so a missing value stays null instead of reading
        /// as zero.
        /// </summary>
        public sealed class PartiAnalizi
        {
            public int        Gun          { get; init; }
            public long       N0           { get; init; }
            public long       N1           { get; init; }
            public double     G0           { get; init; }
            public double     G1           { get; init; }
            public double     B0           { get; init; }
            public double     B1           { get; init; }
            public double     YemKg        { get; init; }
            public double     YemTl        { get; init; }
            public double     OnerKg       { get; init; }
            public long       OluAdet      { get; init; }
            public double     OluKg        { get; init; }
            public double     HasatKg      { get; init; }
            public long       HasatAdet    { get; init; }
            public long       SayimFarki   { get; init; }
            public double     CikisKg      { get; init; }
            public long       CikisAdet    { get; init; }
            public long       TasimaOlumu  { get; init; }
            public double     GirisKg      { get; init; }
            public long       GirisAdet    { get; init; }
            public double     Kazanc       { get; init; }
            public double?    Efcr         { get; init; }
            public double?    Bfcr         { get; init; }
            public double?    Sgr          { get; init; }
            public double?    Surv         { get; init; }
            public double?    YemlemeOrani { get; init; }
            public double?    Sapma        { get; init; }
            public double     Tgc          { get; init; }
            /// <summary>
            /// The null! initializer only silences the nullable warning. If an object initializer
            /// leaves Maliyet out, it is still null at runtime.
            /// </summary>
            public PartiMaliyet Maliyet    { get; init; } = null!;
            /// <summary>
            /// Bas and Bit default to an empty string, so they are never null unless someone sets
            /// them to null.
            /// </summary>
            public string     Bas          { get; init; } = "";
            public string     Bit          { get; init; } = "";
        }

        /// <summary>
        /// The last three members are nullable, so a row can carry YemKg, YemTl and KazancKg while
        /// those three stay empty.
        /// </summary>
        public sealed record YemFcrSatiri(
            CY.Veri.Kayit Malzeme, double YemKg, double YemTl, double KazancKg,
            int Parti, double? Fcr, double? YemKgFiyat, double? KgBalikYemMaliyeti);

        /// <summary>
        /// Record equality on List members compares list references, not their contents. Two
        /// instances with equal items but different list objects are therefore not equal.
        /// </summary>
        public sealed record Izlenebilirlik(
            List<CY.Veri.Kayit> Ust, List<CY.Veri.Kayit> Birlesen, List<CY.Veri.Kayit> Alt,
            List<CY.Veri.Kayit> YemLotlari, List<CY.Veri.Kayit> Tedaviler, List<CY.Veri.Kayit> Hasatlar);

        /// <summary>
        /// Uretim, Kapasite and Projeksiyon are always numbers, while Yuzde and ProjYuzde can be
        /// null.
        /// </summary>
        public sealed record KapasiteDurumu(
            double Uretim, double Kapasite, double? Yuzde, double Projeksiyon, double? ProjYuzde);

        public sealed record SevkTutarlari(
            double Kdv, double Komisyon, double Rusum,
            double Stopaj, double Kesinti, double Net);

        /// <summary>Günlük yem önerisi: kullanılan ağırlık, su değerleri, tablo oranı, çarpan, kilit ve notlar.</summary>
        public sealed class YemOnerisi
        {
            public double? T { get; set; }
            public double? O2 { get; set; }
            public bool TTahmini { get; set; }
            public double OrtG { get; set; }
            public double Biyokutle { get; set; }
            public double? Oran { get; set; }
            public double? Granul { get; set; }
            /// <summary>
            /// Carpan defaults to 1 instead of the double default of 0.
            /// </summary>
            public double Carpan { get; set; } = 1;
            public string? Kilit { get; set; }
            public double Kg { get; set; }
            /// <summary>
            /// Both lists are created with the object and are get-only. Callers can add items but
            /// cannot replace or null the lists.
            /// </summary>
            public List<string> Notlar { get; } = [];
            public List<string> Uyarilar { get; } = [];
        }

        /// <summary>Partinin hasat kilidi: "yok", "arinma" ya da "ihbar".</summary>
        public sealed class KilitDurumu
        {
            /// <summary>
            /// Tur starts as "yok". Nothing in this type limits it to the three values named in the
            /// summary.
            /// </summary>
            public string Tur { get; init; } = "yok";
            public string Mesaj { get; init; } = "";
            public string? Bitis { get; init; }
            public double KalanDg { get; init; }
            public string? TedaviNo { get; init; }
        }

        /// <summary>Bir tedavinin ilaç arınma durumu (derece-gün sayacı).</summary>
        public sealed class ArinmaDurumu
        {
            /// <summary>
            /// All members are settable and start as false, 0 or null until assigned.
            /// </summary>
            public bool Var { get; set; }
            public double Hedef { get; set; }
            public double Dg { get; set; }
            public double KalanDg { get; set; }
            public bool Tamam { get; set; }
            public bool OnayBekliyor { get; set; }
            public string? Bitis { get; set; }
        }

        /// <summary>Saha girişinde bir dolu ünite: parti, o günün ve dünün kalemi, seçili yem ve öneri.</summary>
        public sealed record SahaSatiri(
            CY.Veri.Kayit Unite, CY.Veri.Kayit Parti, CY.Veri.Kayit? Kalem, CY.Veri.Kayit? Dun,
            long YemId, YemOnerisi Oneri);
    }
}
