using ElbeVio.Pos.Printing.Document;
using ElbeVio.Pos.Printing.Rendering;

namespace ElbeVio.Pos.Printing.EscPos;

/// <summary>
/// Compone un ticket enteramente como mapa de bits: imagen raster ESC/POS intercalada con los cortes y
/// pulsos de cajón marcados en la imagen.
/// <para>
/// Un ticket por mapa de bits describe cada punto y sale igual por USB y por red.
/// </para>
/// </summary>
public static class EscPosRasterRenderer
{
    /// <summary>Filas por bloque. Cabe con holgura en los <c>uint16</c> del byte de alto.</summary>
    public const int BandHeight = 128;

    public static byte[] Render(TicketDocument document, TicketImage image, bool cancelKanji = false)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentNullException.ThrowIfNull(image);

        var output = new List<byte>(image.Stride * image.Height + 256);
        // ESC @ resets the printer first. No code page is selected, because everything after it is
        // bitmap data.
        output.AddRange([EscPosBuilder.Esc, 0x40]);
        if (cancelKanji) output.AddRange([EscPosBuilder.Fs, 0x2E]);

        var cursor = 0;
        foreach (var mark in image.Marks)
        {
            // Image rows up to each mark are printed before that mark's cut or pulse, so it
            // happens at that height on the paper. Marks must come in ascending Row order; an
            // earlier one is emitted at the current cursor.
            if (mark.Row > cursor)
            {
                AppendRaster(output, image, cursor, mark.Row);
                cursor = mark.Row;
            }
            switch (mark.Block)
            {
                case DrawerBlock d:
                    output.AddRange(EscPosTextRenderer.DrawerPulse(new DrawerOp(d.Pin, d.OnTime, d.OffTime)));
                    break;
                case CutBlock c:
                    output.AddRange(c.Mode switch
                    {
                        CutMode.Partial => [EscPosBuilder.Gs, (byte)'V', 0x01],
                        CutMode.Full => [EscPosBuilder.Gs, (byte)'V', 0x00],
                        _ => new byte[] { EscPosBuilder.Gs, (byte)'V', 0x42, 0x00 },
                    });
                    break;
            }
        }
        // Rows after the last mark, or the whole image when there are no marks.
        if (cursor < image.Height) AppendRaster(output, image, cursor, image.Height);
        return output.ToArray();
    }

    /// <summary>GS v 0 troceada en bloques. Bit a 1 = tinta = <b>punto negro</b> en la cabeza térmica.</summary>
    internal static void AppendRaster(List<byte> o, TicketImage image, int from, int to)
    {
        var stride = image.Stride;
        ReadOnlySpan<byte> bits = image.Bits;
        for (var row = from; row < to; row += BandHeight)
        {
            // The last band may be shorter. For example, 300 rows give bands of 128, 128 and 44.
            var rows = Math.Min(BandHeight, to - row);
            // GS v 0 m=0 with the width in bytes (stride) and the rows as little-endian 16-bit
            // values.
            o.AddRange([EscPosBuilder.Gs, (byte)'v', 0x30, 0x00, (byte)(stride & 0xFF), (byte)(stride >> 8), (byte)(rows & 0xFF), (byte)(rows >> 8)]);
            o.AddRange(bits.Slice(row * stride, rows * stride).ToArray());
        }
    }
}
