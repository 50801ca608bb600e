using System.Globalization;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.Printing;

namespace ElbeVio.Pos.App.ViewModels;

// Visor del ticket que se va a imprimir: muestra la cinta como se imprimirá
// y permite imprimirla o cancelar.
public sealed partial class TicketPreviewDialogViewModel : DialogViewModel<bool>
{
    public TicketPreviewDialogViewModel(string title, TicketPreview preview, string printText)
    {
        // Only the preview is checked, because its image and height are read right away. Title and
        // print text may be null.
        ArgumentNullException.ThrowIfNull(preview);

        Title = title;
        Image = TicketPreviewImages.ToBitmap(preview);
        Caption = TicketPreviewImages.Caption(preview, null);
        PrintText = printText;
        HeightMm = preview.Image.HeightMm;
    }

    public override string Title { get; }

    public override double PanelWidth => 480;

    public Bitmap Image { get; }

    public string Caption { get; }

    public string PrintText { get; }

    // Largo aproximado del ticket en milímetros.
    public double HeightMm { get; }

    /// <summary>
    /// Rounds centimetres to one decimal and drops a trailing zero. The culture is fixed, so the
    /// comma separator does not depend on the machine: 123.4 mm gives "12,3 cm" and 120 mm gives
    /// "12 cm".
    /// </summary>
    public string LengthText =>
        "Largo aproximado: " +
        Math.Round(HeightMm / 10.0, 1).ToString("0.#", CultureInfo.GetCultureInfo("es-ES")) + " cm";

    /// <summary>
    /// Closing with true is the signal to print.
    /// </summary>
    [RelayCommand]
    private void Print() => Close(true);
}
