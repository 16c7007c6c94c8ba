// Stand-in for the missing CY host framework: the sign-in window shown before the main window — the brand and
// the sector's sign-in text, then e-mail and password, or on a database with no users the first-run company setup.
using System.Windows;
using System.Windows.Controls;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>A modal window; its dialog result is true once a user is signed in.</summary>
sealed class GirisPenceresi : Window
{
    readonly Uygulama app;
    readonly ArayuzSektoru sektor;
    readonly TextBlock mesaj = Ui.Yazi("", sec: true);

    public GirisPenceresi(Uygulama app, ArayuzSektoru sektor)
    {
        this.app = app;
        this.sektor = sektor;
        Title = sektor.Marka.Ad + " " + sektor.Marka.Surum;
        Width = 560;
        SizeToContent = SizeToContent.Height;
        ResizeMode = ResizeMode.NoResize;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        SetResourceReference(BackgroundProperty, RenkPaleti.Anahtar("gri", "Zemin"));
        mesaj.SetResourceReference(TextBlock.ForegroundProperty, "DangerBrush");

        var marka = Ui.Yazi(sektor.Marka.Ad, boyut: 22, kalin: true);
        marka.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
        // A point is "icon|text"; icons are not drawn.
        var maddeler = sektor.Marka.GirisMaddeleri.Select(m => (UIElement)Ui.Yazi("• " + m.Split('|')[^1], true, sec: true));
        var form = app.Kimlik.TumKullanicilar().Count > 0 ? GirisFormu() : IlkKurulum();
        var kok = Ui.Dikey(12, marka, Ui.Yazi(sektor.GirisBasligi, sec: true), Ui.Dikey(4, maddeler.ToArray()), Ui.Kart(form), mesaj);
        kok.Margin = new Thickness(24);
        Content = kok;
    }

    static UIElement Sifre(PasswordBox kutu) => Ui.Dikey(3, Ui.Yazi("Şifre", boyut: 12), kutu);

    /// <summary>Runs a step; an error shows in the window, which stays open.</summary>
    void Dene(Action islem)
    {
        try
        {
            islem();
            DialogResult = true;
        }
        catch (Exception e) { mesaj.Text = AnaPencere.HataMetni(e); }
    }

    UIElement GirisFormu()
    {
        var eposta = Ui.Metin("E-posta");
        var sifre = new PasswordBox();
        var gir = Ui.Buton("Giriş", "ana", "giris", () => Dene(() =>
        {
            if (!app.Kimlik.Giris(eposta.Deger.Trim(), sifre.Password)) throw new Hata("E-posta ya da şifre hatalı.");
        }));
        gir.IsDefault = true;
        return Ui.Dikey(8, eposta, Sifre(sifre), gir);
    }

    /// <summary>A fresh database: the company name and the administrator, or the sector's demo company.</summary>
    UIElement IlkKurulum()
    {
        var firma = Ui.Metin(sektor.FirmaEtiketi, yerTutucu: sektor.FirmaOrnegi);
        var ad = Ui.Metin("Yönetici adı");
        var eposta = Ui.Metin("E-posta");
        var sifre = new PasswordBox();
        var kaydet = Ui.Buton("Kaydet ve giriş yap", "ana", "kaydet", () => Dene(() =>
        {
            if (firma.Deger.Trim().Length == 0 || eposta.Deger.Trim().Length == 0 || sifre.Password.Length == 0)
                throw new Hata(sektor.FirmaEtiketi + " adı, e-posta ve şifre boş olamaz.");
            app.Db.Islem(() =>
            {
                app.AyarYaz("firma_adi", firma.Deger.Trim());
                app.Kimlik.OturumAc(app.KullaniciOlustur(ad.Deger.Trim(), eposta.Deger.Trim(), sifre.Password, "yonetici"));
                return 0;
            });
        }));
        kaydet.IsDefault = true;
        var demo = Ui.Buton(sektor.DemoFirmaAdi + " (demo)", "ikincil", "demo", () => Dene(() => Baslat.DemoYukle(app)));
        return Ui.Dikey(8, Ui.UstBaslik("İlk kurulum"), firma, ad, eposta, Sifre(sifre), Ui.Yatay(8, kaydet, demo));
    }
}
