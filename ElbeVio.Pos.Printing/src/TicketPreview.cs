using ElbeVio.Pos.Printing.EscPos;
using ElbeVio.Pos.Printing.Rendering;

namespace ElbeVio.Pos.Printing;

/// <summary>
/// A ticket in its final, printable form — what the preview window shows, with the text it was
/// built from and the profile it was rendered with.
/// </summary>
public sealed record TicketPreview(string Name, TicketImage Image, string Text, PrintProfile Profile)
{
    /// <summary>PNG bytes for the preview window.</summary>
    public byte[] ToPng(int scale = 1) => Image.ToPng(scale);
}
