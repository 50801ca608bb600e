using ElbeVio.Pos.Printing.Document;

namespace ElbeVio.Pos.Printing.EscPos;

/// <summary>
/// Compone un ticket en ESC/POS puro: recorre los
/// <see cref="TicketOp"/> y los traduce a bytes de control para la cabeza térmica.
/// </summary>
/// <remarks>
/// <para>
/// El QR se emite con los comandos nativos de la impresora (GS ( k), modelo 2, con el tamaño de módulo
/// y la corrección de errores fijados al construir el ticket: este render solo codifica.
/// </para>
/// <para>
/// Los datos del QR se envían en UTF-8.
/// </para>
/// </remarks>
public static class EscPosTextRenderer
{
    private const byte Esc = 0x1B;
    private const byte Gs = 0x1D;
    private const byte Fs = 0x1C;

    public static byte[] Render(TicketDocument document)
    {
        ArgumentNullException.ThrowIfNull(document);
        return Render(document.Ops);
    }

    /// <summary>Compone una secuencia de operaciones a bytes ESC/POS, sin conocer el documento entero.</summary>
    public static byte[] Render(IEnumerable<TicketOp> ops)
    {
        ArgumentNullException.ThrowIfNull(ops);
        var bytes = new List<byte>(2048);
        foreach (var op in ops)
            Append(bytes, op);
        return [.. bytes];
    }

    private static void Append(List<byte> o, TicketOp op)
    {
        switch (op)
        {
            case InitializeOp init:
                o.AddRange([Esc, 0x40]);
                if (init.CancelKanji) o.AddRange([Fs, 0x2E]);
                // After the reset it sets international set 0 (ESC R), font A (ESC M) and the
                // character table (ESC t), so encoded text matches CP858.
                o.AddRange([Esc, 0x52, 0x00, Esc, 0x4D, 0x00, Esc, 0x74, init.CodePage]);
                break;
            case CodePageOp cp:
                o.AddRange([Esc, 0x74, cp.Table]);
                break;
            case AlignOp a:
                o.AddRange([Esc, 0x61, (byte)a.Align]);
                break;
            case BoldOp b:
                o.AddRange([Esc, 0x45, (byte)(b.On ? 1 : 0)]);
                break;
            case SizeOp s:
                // GS ! places the width multiplier in the high nibble and the height in the low
                // nibble; 0x11 gives double width and double height.
                o.AddRange([Gs, 0x21, (byte)((s.DoubleWidth ? 0x10 : 0) | (s.DoubleHeight ? 0x01 : 0))]);
                break;
            case TextOp t:
                o.AddRange(Cp858.Encode(t.Text));
                break;
            case NewLineOp:
                o.Add(EscPosBuilder.Lf);
                break;
            case SeparatorOp sep:
                // The separator ends its own line, so its char count must not exceed the current
                // columns or it wraps.
                o.AddRange(Cp858.Encode(new string(sep.Char, sep.Count)));
                o.Add(EscPosBuilder.Lf);
                break;
            case FeedOp f:
                o.AddRange([Esc, 0x64, f.Lines]);
                break;
            case QrOp qr:
                AppendQr(o, qr);
                break;
            case ImageOp img:
                EscPosRasterRenderer.AppendRaster(o, img.Image, 0, img.Image.Height);
                break;
            case CutOp cut:
                o.AddRange(cut.Mode switch
                {
                    CutMode.Partial => [Gs, (byte)'V', 0x01],
                    CutMode.Full => [Gs, (byte)'V', 0x00],
                    _ => new byte[] { Gs, (byte)'V', 0x42, 0x00 },
                });
                break;
            case DrawerOp d:
                o.AddRange(DrawerPulse(d));
                break;
            case RawOp r:
                o.AddRange(r.Bytes);
                break;
        }
    }

    /// <summary>Pulso al cajón por el pin 2 ó 5.</summary>
    public static byte[] DrawerPulse(DrawerOp d)
    {
        ArgumentNullException.ThrowIfNull(d);
        // ESC p <pin> <on> <off>.
        return [Esc, (byte)'p', (byte)d.Pin, d.OnTime, d.OffTime];
    }

    private static void AppendQr(List<byte> o, QrOp q)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(q.Data);
        o.AddRange([Gs, 0x28, 0x6B, 0x04, 0x00, 0x31, 0x41, 0x32, 0x00]); // modelo 2
        o.AddRange([Gs, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x43, (byte)q.ModuleSize]);
        o.AddRange([Gs, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x45, (byte)q.ErrorCorrection]);
        // The length field counts cn, fn and m (3 bytes) plus the data, little-endian. For
        // example, 100 bytes of data give 103, that is 0x67 0x00. The 7089-byte limit keeps it
        // within 16 bits.
        var n = bytes.Length + 3;
        o.AddRange([Gs, 0x28, 0x6B, (byte)(n & 0xFF), (byte)(n >> 8), 0x31, 0x50, 0x30]);
        o.AddRange(bytes);
        // Print command: it prints the stored symbol and must come after the store (fn 0x50).
        o.AddRange([Gs, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x51, 0x30]);
    }
}
