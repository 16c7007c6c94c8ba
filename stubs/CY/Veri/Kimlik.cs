// Stand-in for the missing CY host framework: plain sign-in — users in a table, each with one role,
// checked by e-mail and password.
using System.Security.Cryptography;
using System.Text;

namespace CY.Veri;

public sealed class Kimlik
{
    readonly Veritabani db;
    internal Kimlik(Veritabani db) => this.db = db;

    public Kayit? Kullanici { get; private set; }
    public long? KullaniciId => Kullanici?.Id;
    public string? Rol => Kullanici?.MetinVeyaNull("rol");
    public bool Yonetici => Rol == "yonetici";

    /// <summary>The stand-in grants every operation; the sector's own rules check roles where they matter.</summary>
    public bool Izin(string tablo, string islem) => true;

    /// <summary>True for a signed-in administrator or a user of the given role.</summary>
    public bool RolIzinli(string rol) => Yonetici || Rol == rol;

    public List<Kayit> TumKullanicilar() => db.Satirlar("SELECT `id`, `ad`, `eposta`, `rol` FROM `kullanici` ORDER BY `id`");

    public void OturumAc(long id)
        => Kullanici = db.Satir("SELECT `id`, `ad`, `eposta`, `rol` FROM `kullanici` WHERE `id` = ?", id) ?? throw new Hata("Kullanıcı bulunamadı.");

    public void OturumAc(Kayit kullanici) => OturumAc(kullanici.Id);

    public void OturumKapat() => Kullanici = null;

    /// <summary>Signs in when the e-mail and password match a stored user; false when they do not.</summary>
    public bool Giris(string eposta, string sifre)
    {
        var id = db.Deger("SELECT `id` FROM `kullanici` WHERE `eposta` = ? AND `sifre` = ?", eposta, Ozet(eposta, sifre));
        if (id is null) return false;
        OturumAc(Cevir.Tam(id));
        return true;
    }

    /// <summary>What is stored for a password: SHA-256 of e-mail:password, in hex.</summary>
    static string Ozet(string eposta, string sifre) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(eposta + ":" + sifre)));

    internal long Olustur(string ad, string eposta, string sifre, string rol)
    {
        if (db.Deger("SELECT `id` FROM `kullanici` WHERE `eposta` = ?", eposta) is not null)
            throw new Hata(eposta + " adresiyle bir kullanıcı zaten var.");
        db.Sorgu("INSERT INTO `kullanici` (`ad`, `eposta`, `sifre`, `rol`) VALUES (?, ?, ?, ?)", ad, eposta, Ozet(eposta, sifre), rol);
        return db.DegerTam("SELECT last_insert_rowid()");
    }
}
