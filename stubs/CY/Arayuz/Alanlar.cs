// Stand-in for the missing CY host framework: input fields (number, choice, text, date, check box) and form widths.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace CY.Arayuz;

/// <summary>How much of a form row a field takes.</summary>
public enum AlanGenisligi { Genis, Yarim, Ucte, Ceyrek }

public sealed record SecimOgesi(string Deger, string Etiket);

/// <summary>A field: its label (when given) above its input. Width and ToolTip apply to the whole field.</summary>
public abstract class EtiketliAlan : StackPanel
{
    protected void Kur(string? etiket, UIElement girdi)
    {
        if (!string.IsNullOrEmpty(etiket)) Children.Add(new TextBlock { Text = etiket, FontSize = 12, Margin = new Thickness(0, 0, 0, 3) });
        Children.Add(girdi);
    }
}

public sealed class SayiAlani : EtiketliAlan
{
    static readonly CultureInfo TrKultur = CultureInfo.GetCultureInfo("tr-TR");
    readonly TextBox kutu = new();
    readonly int basamak;
    bool sabitBasamak = true;

    public SayiAlani(string? etiket, decimal? deger, int basamak, string? birim)
    {
        this.basamak = basamak;
        kutu.Text = Bicimle(deger);
        kutu.HorizontalContentAlignment = HorizontalAlignment.Right;
        if (string.IsNullOrEmpty(birim)) Kur(etiket, kutu);
        else
        {
            var satir = new DockPanel();
            var b = new TextBlock { Text = birim, Margin = new Thickness(4, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(b, Dock.Right);
            satir.Children.Add(b);
            satir.Children.Add(kutu);
            Kur(etiket, satir);
        }
    }

    /// <summary>True: the value is shown with all its decimals (12,0); false: without trailing zeros (12).</summary>
    public bool SabitBasamak
    {
        get => sabitBasamak;
        set { var d = Deger; sabitBasamak = value; kutu.Text = Bicimle(d); }
    }

    /// <summary>The typed number ("12,5" or "12.5"); null when empty or unreadable.</summary>
    public decimal? Deger
    {
        get
        {
            var s = kutu.Text.Trim().Replace(" ", "");
            if (s.Length == 0) return null;
            // With a comma the Turkish form is meant (1.234,5); otherwise the dot is the decimal point.
            var kultur = s.Contains(',') ? TrKultur : CultureInfo.InvariantCulture;
            return decimal.TryParse(s, NumberStyles.Number, kultur, out var d) ? d : null;
        }
    }

    string Bicimle(decimal? d) => d is { } x ? x.ToString(sabitBasamak ? "F" + basamak : "0" + (basamak > 0 ? "." + new string('#', basamak) : ""), TrKultur) : "";
}

public sealed class SecimAlani : EtiketliAlan
{
    readonly ComboBox kutu = new() { DisplayMemberPath = nameof(SecimOgesi.Etiket) };

    /// <summary>Raised when the user picks another entry.</summary>
    public event EventHandler? Degisti;

    /// <param name="bosEtiket">When given, a first entry with this label stands for "no value".</param>
    public SecimAlani(string? etiket, IEnumerable<SecimOgesi> ogeler, string? secili, string? bosEtiket)
    {
        if (bosEtiket is not null) kutu.Items.Add(new SecimOgesi("", bosEtiket));
        foreach (var o in ogeler) kutu.Items.Add(o);
        kutu.SelectedItem = kutu.Items.OfType<SecimOgesi>().FirstOrDefault(o => o.Deger == (secili ?? ""));
        // Subscribed after the first selection, so building the field raises nothing.
        kutu.SelectionChanged += (_, _) => Degisti?.Invoke(this, EventArgs.Empty);
        Kur(etiket, kutu);
    }

    /// <summary>The picked value; null for the empty entry or no pick.</summary>
    public string? SeciliDeger => kutu.SelectedItem is SecimOgesi { Deger.Length: > 0 } o ? o.Deger : null;
}

public sealed class MetinAlani : EtiketliAlan
{
    readonly TextBox kutu = new();

    /// <param name="yerTutucu">A hint for what to type, shown as the field's tooltip.</param>
    /// <param name="cok">Several lines.</param>
    public MetinAlani(string? etiket, string? deger, string? yerTutucu, bool cok)
    {
        kutu.Text = deger ?? "";
        if (!string.IsNullOrEmpty(yerTutucu)) kutu.ToolTip = yerTutucu;
        if (cok) { kutu.AcceptsReturn = true; kutu.TextWrapping = TextWrapping.Wrap; kutu.MinHeight = 60; }
        Kur(etiket, kutu);
    }

    public string Deger => kutu.Text;
}

public sealed class TarihAlani : EtiketliAlan
{
    readonly DatePicker kutu = new();

    public TarihAlani(string? etiket, DateTime? deger)
    {
        kutu.SelectedDate = deger?.Date;
        Kur(etiket, kutu);
    }

    public DateTime? Deger => kutu.SelectedDate?.Date;
}

public sealed class OnayAlani : CheckBox
{
    public OnayAlani(string etiket, bool secili)
    {
        Content = etiket;
        IsChecked = secili;
        VerticalAlignment = VerticalAlignment.Center;
    }

    public bool Deger => IsChecked == true;
}
