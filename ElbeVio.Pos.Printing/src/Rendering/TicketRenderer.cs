using System.Numerics;
using ElbeVio.Pos.Printing.Document;
using ElbeVio.Pos.Printing.EscPos;
using SkiaSharp;
namespace ElbeVio.Pos.Printing.Rendering;

/// <summary>
/// Carga las dos familias tipográficas de los tickets.
/// </summary>
internal static class TicketFonts
{
    /// <summary>
    /// Each font is loaded from the embedded resource once, on first use.
    /// </summary>
    private static readonly Lazy<SKTypeface> LazyRegular = new(() => Load("Figtree-Medium.ttf"));
    private static readonly Lazy<SKTypeface> LazyBold = new(() => Load("Figtree-Bold.ttf"));

    public static SKTypeface Regular => LazyRegular.Value;
    public static SKTypeface Bold => LazyBold.Value;

    private static SKTypeface Load(string file)
    {
        var resource = "ElbeVio.Pos.Printing.Fonts." + file;
        using var stream = typeof(TicketFonts).Assembly.GetManifestResourceStream(resource)
            ?? throw new InvalidOperationException($"Falta la fuente embebida {resource}.");
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        // The bytes are copied into SKData, so the streams can be disposed when this method
        // returns.
        using var data = SKData.CreateCopy(memory.ToArray());
        // Font data that cannot be parsed falls back to the default typeface instead of throwing.
        return (SKTypeface.FromData(data)) ?? SKTypeface.Default;
    }
}

/// <summary>
/// Fila del ticket en la que empieza un bloque concreto.
/// </summary>
public sealed record TicketImageMark(int Row, TicketBlock Block);

/// <summary>
/// El ticket como mapa de bits monocromo.
///
/// El mapa de bits se guarda empaquetado, un bit por píxel y cada fila rellenada a bytes.
/// </summary>
public sealed class TicketImage
{
    public const double DotsPerMm = 8d;

    private readonly byte[] _bits;

    public TicketImage(int width, int height, byte[] bits, IReadOnlyList<TicketImageMark>? marks = null)
    {
        // Width must be at least 1. Height may be zero, which gives an empty image with no bytes.
        ArgumentOutOfRangeException.ThrowIfLessThan(width, 1);
        ArgumentOutOfRangeException.ThrowIfNegative(height);
        ArgumentNullException.ThrowIfNull(bits);
        // Each row is rounded up to whole bytes. For example, width 576 gives 72 bytes and width
        // 577 gives 73, with 7 padding bits.
        var stride = (width + 7) / 8;
        if (bits.Length != stride * height)
            throw new ArgumentException($"Se esperaban {stride * height} bytes.", nameof(bits));
        Width = width;
        Height = height;
        _bits = bits;
        Marks = marks ?? Array.Empty<TicketImageMark>();
    }

    public int Width { get; }
    public int Height { get; }

    /// <summary>Bytes por fila.</summary>
    public int Stride => (Width + 7) / 8;

    /// <summary>Un bit por píxel, MSB a la izquierda; 1 es negro.</summary>
    public ReadOnlySpan<byte> Bits => _bits;

    /// <summary>Filas en las que empiezan los bloques marcados.</summary>
    public IReadOnlyList<TicketImageMark> Marks { get; }

    public double HeightMm => Height / DotsPerMm;

    /// <summary>
    /// Coordinates outside the image read as white. The MSB is leftmost, so x=10 reads byte 1 with
    /// mask 0x20.
    /// </summary>
    public bool IsBlack(int x, int y) =>
        x >= 0 && y >= 0 && x < Width && y < Height && (_bits[y * Stride + (x >> 3)] & (0x80 >> (x & 7))) != 0;

    public int CountBlack()
    {
        var count = 0;
        // Padding bits are counted too, so they must stay clear for this to equal the number of
        // black pixels.
        foreach (var value in _bits)
            count += BitOperations.PopCount(value);
        return count;
    }

    public static TicketImage Blank(int width, int height) =>
        new(width, height, new byte[((width + 7) / 8) * height]);

    public static TicketImage FromBitmap(SKBitmap bitmap, int threshold = 128, IReadOnlyList<TicketImageMark>? marks = null)
    {
        ArgumentNullException.ThrowIfNull(bitmap);
        // Any other pixel format is first drawn onto a white RGBA canvas. The method then recurses
        // once, and that pass takes the RGBA branch.
        if (bitmap.ColorType != SKColorType.Rgba8888)
        {
            using var converted = new SKBitmap(new SKImageInfo(bitmap.Width, bitmap.Height, SKColorType.Rgba8888, SKAlphaType.Premul));
            using (var canvas = new SKCanvas(converted))
            {
                canvas.Clear(SKColors.White);
                canvas.DrawBitmap(bitmap, 0, 0);
            }

            return FromBitmap(converted, threshold, marks);
        }

        var width = bitmap.Width;
        var height = bitmap.Height;
        var stride = (width + 7) / 8;
        var bits = new byte[stride * height];
        var pixels = bitmap.GetPixelSpan();
        var rowBytes = bitmap.RowBytes;
        for (var y = 0; y < height; y++)
        {
            // RowBytes may exceed width*4, so each row starts at y*RowBytes and not at y*width*4.
            var row = pixels.Slice(y * rowBytes, width * 4);
            for (var x = 0; x < width; x++)
            {
                var r = row[x * 4];
                var g = row[x * 4 + 1];
                var b = row[x * 4 + 2];
                var a = row[x * 4 + 3];
                // These are integer luma weights that sum to 1000. Pure white gives 255 and pure
                // black gives 0.
                var luma = (r * 299 + g * 587 + b * 114) / 1000;
                // El píxel se compone sobre papel blanco.
                var composed = luma + (255 - a);
                // Only values strictly below the threshold become black. The default here is 128,
                // while TicketImageOptions defaults to 150.
                if (composed < threshold)
                    bits[y * stride + (x >> 3)] |= (byte)(0x80 >> (x & 7));
            }
        }

        return new TicketImage(width, height, bits, marks);
    }

    /// <summary>
    /// Escala de grises, un byte por píxel: 0 tinta y 255 papel.
    /// </summary>
    public byte[] ToGray8()
    {
        var buffer = new byte[Width * Height];
        for (var y = 0; y < Height; y++)
            for (var x = 0; x < Width; x++)
                buffer[y * Width + x] = IsBlack(x, y) ? (byte)0 : (byte)255;
        return buffer;
    }

    /// <summary>PNG en gris, con cada píxel ampliado <paramref name="scale"/> veces.</summary>
    public byte[] ToPng(int scale = 1)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(scale, 1);
        var w = Width * scale;
        // A zero-height image still encodes as a one-row white PNG, because Skia needs a non-empty
        // bitmap.
        var h = Math.Max(1, Height * scale);
        using var bitmap = new SKBitmap(new SKImageInfo(w, h, SKColorType.Gray8, SKAlphaType.Opaque));
        var gray = new byte[w * h];
        Array.Fill(gray, (byte)255);
        for (var y = 0; y < Height; y++)
        {
            for (var x = 0; x < Width; x++)
            {
                if (!IsBlack(x, y)) continue;
                for (var sy = 0; sy < scale; sy++)
                    Array.Fill(gray, (byte)0, ((y * scale + sy) * w) + (x * scale), scale);
            }
        }

        var pixels = bitmap.GetPixels();
        for (var row = 0; row < h; row++)
            System.Runtime.InteropServices.Marshal.Copy(gray, row * w, pixels + (row * bitmap.RowBytes), w);
        using var image = SKImage.FromBitmap(bitmap);
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }
}

/// <summary>
/// Parámetros del paso del ticket a mapa de bits.
/// </summary>
public sealed record TicketImageOptions
{
    public int WidthDots { get; init; } = EscPosService.DefaultDotsPerLine;

    /// <summary>Umbral de luminancia por debajo del cual un píxel se toma como negro.</summary>
    public int Threshold { get; init; } = 150;
}
