using CY.Arayuz;
using CY.Veri;

namespace AkuaDefter.Tests;

/// <summary>Each of the sector's own tests (d.Test), on its own scratch database, joined as the host joins.</summary>
public class SektorTestleri
{
    public static TheoryData<string> Adlar()
    {
        var d = new Davranis();
        new AkuaDefterSektoru().Davranislar(d);
        return new TheoryData<string>(d.Testler.Select(t => t.Ad));
    }

    [Theory]
    [MemberData(nameof(Adlar))]
    public void SektorTesti(string ad) => Baslat.TestCalistir(new AkuaDefterSektoru(), ad);
}
