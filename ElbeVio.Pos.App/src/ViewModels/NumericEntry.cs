using System.Globalization;
using ElbeVio.Pos.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Entrada numérica por teclado en pantalla: la «calculadora» del TPV.
/// -El teclado de importe guarda céntimos: cada dígito pulsado entra por la derecha.
/// -El teclado de código admite hasta <see cref="MaxLength"/> dígitos.
/// -El teclado de código puede mostrarse enmascarado (<see cref="IsMasked"/>).
/// </summary>
public sealed partial class NumericEntry : ObservableObject
{
    /// <summary>Techo del importe: 999.999,99 €. A partir de aquí el teclado no admite más
    /// dígitos.</summary>
    private const long MaxMoneyCents = 99_999_999;

    private NumericEntry(bool money, int maxLength, bool masked)
    {
        IsMoney = money;
        MaxLength = maxLength;
        IsMasked = masked;
    }

    /// <summary>Entrada de dinero en céntimos.</summary>
    public static NumericEntry ForMoney() => new(money: true, maxLength: 8, masked: false);

    /// <summary>Entrada libre de N dígitos (longitud máxima configurable).</summary>
    public static NumericEntry ForDigits(int maxLength, bool masked = false) =>
        new(money: false, maxLength, masked);

    /// <summary>Cambios en el valor.</summary>
    public event EventHandler? Changed;

    /// <summary>El teclado pulsó OK: enviar el formulario.</summary>
    public event EventHandler? Submitted;

    /// <summary>true en el teclado de importe, false en el de código.</summary>
    public bool IsMoney { get; }

    /// <summary>Longitud máxima aceptada.</summary>
    public int MaxLength { get; }

    /// <summary>Oculta lo tecleado con glifos en display (no aplica a importe).</summary>
    public bool IsMasked { get; }

    /// <summary>Solo dígitos ASCII; en el teclado de importe son los céntimos.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Display), nameof(Cents), nameof(IsEmpty), nameof(Length))]
    public partial string Digits { get; private set; } = string.Empty;

    public bool IsEmpty => Digits.Length == 0;

    public int Length => Digits.Length;

    /// <summary>Importe en céntimos del teclado de importe (0 si no es de importe o está vacío).</summary>
    public long Cents =>
        IsMoney && Digits.Length > 0 ? long.Parse(Digits, CultureInfo.InvariantCulture) : 0;

    /// <summary>Lo que se ve en pantalla: «50,00 €» en el de importe, los dígitos tal
    /// cual en el de código —o los glifos del campo enmascarado—. Vacío = 0,00 €.</summary>
    public string Display => IsMoney
        ? Money.FromCents(Cents).ToDisplayString()
        : IsMasked ? new(GlifoMascara, Digits.Length) : Digits;

    /// <summary>Rellena el campo con los céntimos exactos de un importe, acotado al techo
    /// igual que el teclado.</summary>
    public void SetCents(long cents)
    {
        // Zero or a negative amount empties the field rather than showing a minus sign, and
        // amounts above the ceiling are clamped, for example 150000000 becomes 99999999.
        Digits = cents <= 0
            ? string.Empty
            : Math.Min(cents, MaxMoneyCents).ToString(CultureInfo.InvariantCulture);
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Entero no monetario mostrado como dígitos: se queda con las <see cref="MaxLength"/>
    /// cifras de la derecha si el valor no cabe entero.
    /// </summary>
    public void SetNumber(long value)
    {
        var raw = value <= 0 ? string.Empty : value.ToString(CultureInfo.InvariantCulture);
        // Overflowing values keep their rightmost digits. For example, with MaxLength 4, 123456
        // becomes "3456".
        Digits = raw.Length <= MaxLength ? raw : raw[^MaxLength..];
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Los dígitos tecleados como número (0 si está vacío).</summary>
    public long Number => Digits.Length > 0
        ? long.Parse(Digits, CultureInfo.InvariantCulture)
        : 0;

    public void Clear()
    {
        Digits = string.Empty;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Glifo que enmascara cada dígito en el campo de código.</summary>
    private const char GlifoMascara = '●';

    /// <summary>
    /// Tecla pulsada: «back» borra el último dígito, «clear» vacía el campo, «ok» envía y
    /// los dígitos se añaden por la derecha. Tecla ignorada si el número resultante excede
    /// <see cref="MaxLength"/> o, en el de importe, el techo en céntimos.
    /// </summary>
    [RelayCommand]
    public void Press(string? key)
    {
        switch (key)
        {
            // An empty or null key returns before Changed fires, so listeners see no event.
            case null or "":
                return;
            case "back":
                if (Digits.Length > 0)
                    Digits = Digits[..^1];
                break;
            case "clear":
                Digits = string.Empty;
                break;
            case "ok":
                // OK leaves the digits unchanged and returns before Changed fires, so only
                // Submitted is raised.
                Submitted?.Invoke(this, EventArgs.Empty);
                return;
            default:
                if (!key.All(char.IsAsciiDigit)) return;
                // On the money keypad leading zeros are stripped, so pressing «0» on an empty
                // field leaves it empty and «00» never counts toward the length. Trimming '\0'
                // leaves code digits untouched, which keeps leading zeros in codes.
                var next = (Digits + key).TrimStart(IsMoney ? '0' : '\0');
                // Both limits are checked before Digits changes, so a rejected key leaves the
                // value as it was and raises no Changed event. For example, with 99999999 cents
                // (999.999,99 €) any further digit is ignored.
                if (next.Length > MaxLength
                    || IsMoney && next.Length > 0
                        && long.Parse(next, CultureInfo.InvariantCulture) > MaxMoneyCents)
                    return;
                Digits = next;
                break;
        }
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Texto que llega de fuera se reparte como si cada dígito fuera una tecla: la misma
    /// <see cref="Press"/>, así que cuenta el mismo acotado. Los caracteres que no son
    /// dígitos no entran.
    /// </summary>
    public void TypeText(string text)
    {
        // Each digit goes through Press, so pasted text obeys the same leading-zero, length and
        // ceiling rules, and Changed fires once per accepted digit.
        foreach (var c in text)
            if (char.IsAsciiDigit(c))
                Press(c.ToString());
    }
}
