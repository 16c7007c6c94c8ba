using CY.Arayuz;

namespace AkuaDefter.Tests;

/// <summary>Each of the sector's own tests (d.Test), on its own scratch database, joined as the host joins.</summary>
public class SektorTestleri
{
    public static TheoryData<string> Adlar() => new(Baslat.TestAdlari(new AkuaDefterSektoru()));

    [Theory]
    [MemberData(nameof(Adlar))]
    public void SektorTesti(string ad) => Baslat.TestCalistir(new AkuaDefterSektoru(), ad);
}
