using SkiaSharp;

namespace ElbeVio.Pos.App.Services;

/// <summary>
/// Reduce la foto grande de un artículo a la miniatura local que la app pinta.
/// Puro: bytes dentro, bytes fuera, sin tocar la caja ni la red. Solo acepta
/// JPEG, PNG y WebP, reconocidos por su cabecera (<see cref="Sniff"/>), así que lo que
/// no sea una imagen de verdad (una página de error, un JSON) se rechaza.
///
/// El recorte es al centro (<c>object-fit: cover</c>) y la salida, WebP
/// a calidad 82. Si el códec WebP no estuviera en el build, vuelve PNG en vez de fallar.
/// </summary>
public static class ImageThumbnailer
{
    /// <summary>
    /// Tope de píxeles de la foto de origen: por encima no se decodifica.
    /// </summary>
    public const long MaxSourcePixels = 40_000_000;

    /// <summary>
    /// Decide por la firma de los primeros bytes (no por la extensión del fichero) si
    /// los datos son un JPEG, un PNG o un WebP.
    /// </summary>
    public static ImageKind Sniff(ReadOnlySpan<byte> head)
    {
        // Every check tests the length first, so empty or short input returns Unknown instead of
        // indexing out of range.
        if (head.Length >= 3 && head[0] == 0xFF && head[1] == 0xD8 && head[2] == 0xFF) return ImageKind.Jpeg;
        if (head.Length >= 8 && head[0] == 0x89 && head[1] == 0x50 && head[2] == 0x4E && head[3] == 0x47
            && head[4] == 0x0D && head[5] == 0x0A && head[6] == 0x1A && head[7] == 0x0A) return ImageKind.Png;
        // Bytes 4 to 7 are not compared here.
        if (head.Length >= 12 && head[0] == 0x52 && head[1] == 0x49 && head[2] == 0x46 && head[3] == 0x46
            && head[8] == 0x57 && head[9] == 0x45 && head[10] == 0x42 && head[11] == 0x50) return ImageKind.Webp;
        return ImageKind.Unknown;
    }

    /// <summary>
    /// La miniatura de como mucho <paramref name="width"/> x <paramref name="height"/>
    /// (tipo "cover", recorte al centro, ya enderezada según la orientación EXIF), codificada
    /// en WebP a calidad 82 (o PNG si no hay WebP), o <c>null</c> si los bytes no son una
    /// imagen que se pueda leer. El fondo queda transparente.
    /// </summary>
    public static byte[]? CreateThumbnail(byte[] source, int width, int height)
    {
        ArgumentNullException.ThrowIfNull(source);
        // These cheap rejects come before any decode. A zero or negative size would otherwise
        // break the ratio division below.
        if (width <= 0 || height <= 0 || Sniff(source) == ImageKind.Unknown) return null;

        using var image = Decode(source, width, height);
        if (image is null) return null;

        // El recorte se calcula sobre las dimensiones YA corregidas por la orientación:
        // lo que se ve en la caja es la foto enderezada, y así una foto volteada no
        // se queda medio artículo fuera de la miniatura.
        var imageRatio = (double)width / height;
        var srcW = (double)image.Width;
        var srcH = (double)image.Height;
        // Example: a 200x100 target has ratio 2. A 1000x800 source has ratio 1.25, which is less
        // than 2, so srcH = 1000 / 2 = 500 and the crop is 1000x500.
        if (srcW / srcH > imageRatio) srcW = srcH * imageRatio;   // demasiado ancha: se recorta a los lados
        else srcH = srcW / imageRatio;                            // demasiado alta: se recorta arriba y abajo

        // The output never upscales, because width is capped at the crop width. A 150x75 crop for
        // a 200x100 target stays 150x75. Max(1, …) keeps at least one pixel.
        var outW = (int)Math.Max(1, Math.Round(Math.Min(width, srcW)));
        var outH = (int)Math.Max(1, Math.Round(outW / imageRatio));

        // The offsets centre the crop. For the 1000x800 example the top is (800 - 500) / 2 = 150.
        var subset = SKRect.Create((float)((image.Width - srcW) / 2), (float)((image.Height - srcH) / 2), (float)srcW, (float)srcH);

        using var surface = SKSurface.Create(new SKImageInfo(outW, outH, SKColorType.Rgba8888, SKAlphaType.Premul));
        if (surface is null) return null;
        surface.Canvas.Clear(SKColors.Transparent);
        using (var snapshot = SKImage.FromBitmap(image))
        {
            surface.Canvas.DrawImage(snapshot, subset, SKRect.Create(outW, outH), new SKSamplingOptions(SKCubicResampler.Mitchell));
        }

        surface.Canvas.Flush();
        using var result = surface.Snapshot();
        // Encode returns null for an unsupported format, which triggers the PNG fallback. If both
        // return null, the method returns null.
        using var encoded = result.Encode(SKEncodedImageFormat.Webp, quality: 82)        // si no hay códec WebP.
                            ?? result.Encode(SKEncodedImageFormat.Png, quality: 100);
        return encoded?.ToArray();
    }

    /// <summary>
    /// <b>true</b> cuando la orientación gira la foto un cuarto de vuelta y, por lo tanto,
    /// intercambia el ancho y el alto.
    /// </summary>
    public static bool SwapsAxes(SKEncodedOrigin origin)
        => origin is SKEncodedOrigin.LeftTop or SKEncodedOrigin.RightTop
            or SKEncodedOrigin.RightBottom or SKEncodedOrigin.LeftBottom;

    /// <summary>
    /// Devuelve una copia del mapa de bits enderezada según el código de orientación EXIF.
    /// </summary>
    public static SKBitmap Orient(SKBitmap source, SKEncodedOrigin origin)
    {
        ArgumentNullException.ThrowIfNull(source);
        var w = source.Width;
        var h = source.Height;
        var swap = SwapsAxes(origin);
        // For quarter-turn origins the result is allocated with width and height swapped, so a
        // 400x300 source becomes 300x400.
        var result = new SKBitmap(new SKImageInfo(swap ? source.Height : source.Width, swap ? source.Width : source.Height,
            source.ColorType, source.AlphaType));
        using var canvas = new SKCanvas(result);
        canvas.Clear(SKColors.Transparent);
        switch (origin)
        {
            case SKEncodedOrigin.TopRight:      // espejo horizontal
                canvas.Translate(w, 0); canvas.Scale(-1, 1);
                break;
            case SKEncodedOrigin.BottomRight:   // 180 grados
                canvas.Translate(w, h); canvas.RotateDegrees(180);
                break;
            case SKEncodedOrigin.BottomLeft:    // espejo vertical
                canvas.Translate(0, h); canvas.Scale(1, -1);
                break;
            case SKEncodedOrigin.LeftTop:       // transpuesta
                canvas.RotateDegrees(90); canvas.Scale(1, -1);
                break;
            case SKEncodedOrigin.RightTop:      // 90 grados en sentido horario
                canvas.Translate(h, 0); canvas.RotateDegrees(90);
                break;
            case SKEncodedOrigin.RightBottom:   // transpuesta inversa
                canvas.Translate(h, w); canvas.RotateDegrees(90); canvas.Scale(-1, 1);
                break;
            case SKEncodedOrigin.LeftBottom:    // 90 grados en sentido antihorario
                canvas.Translate(0, w); canvas.RotateDegrees(-90);
                break;
        }

        // The bitmap is drawn at the origin after the transforms above, which map it into the
        // result's bounds.
        canvas.DrawBitmap(source, 0, 0);
        canvas.Flush();
        return result;
    }

    private static SKBitmap? Decode(byte[] source, int width, int height)
    {
        using var data = SKData.CreateCopy(source);
        using var codec = SKCodec.Create(data);
        if (codec is null) return null;

        // Se decodifica sin girar y se corrige a mano: el códec no aplica la orientación EXIF,
        // y sin este paso la miniatura saldría de lado o cabeza abajo.
        var origin = codec.EncodedOrigin;
        // For quarter-turn origins the stored pixels are sideways, so the requested size is
        // swapped before decoding. It then matches width x height once Orient turns the image
        // upright.
        var decoded = SwapsAxes(origin) ? DecodeScaled(codec, height, width) : DecodeScaled(codec, width, height);
        // TopLeft needs no correction, so the decoded bitmap is returned as is, without a copy.
        if (decoded is null || origin == SKEncodedOrigin.TopLeft) return decoded;

        // The unrotated bitmap is disposed once Orient has drawn it into its own copy.
        using (decoded)
        {
            return Orient(decoded, origin);
        }
    }

    private static SKBitmap? DecodeScaled(SKCodec codec, int width, int height)
    {
        var info = codec.Info;
        // The product is computed in long so large dimensions cannot overflow int. For example,
        // 8000x6000 = 48,000,000 exceeds the cap and returns null.
        if (info.Width <= 0 || info.Height <= 0 || (long)info.Width * info.Height > MaxSourcePixels) return null;

        // The larger ratio is used so both sides stay at least as big as the target, as a cover
        // crop needs. The scale is clamped to 1, so nothing is enlarged. Example: 4000x3000 to
        // 200x100 gives max(0.05, 0.033) = 0.05, which is 200x150.
        var scale = (float)Math.Min(1, Math.Max((double)width / info.Width, (double)height / info.Height));
        var targetWidth = Math.Min(info.Width, (int)Math.Ceiling(info.Width * scale));
        var targetHeight = Math.Min(info.Height, (int)Math.Ceiling(info.Height * scale));

        if (scale < 1)
        {
            // Se pide al códec una decodificación ya reducida; si el tamaño que sugiere se queda
            // por debajo de lo que necesita la miniatura, se sube la escala un 25 % cada vez.
            var suggested = codec.GetScaledDimensions(scale);
            // The loop always ends, because the scale grows by 25 % per pass and is capped at 1.
            while ((suggested.Width < targetWidth || suggested.Height < targetHeight) && scale < 1)
            {
                scale = Math.Min(1, scale * 1.25f);
                suggested = codec.GetScaledDimensions(scale);
            }

            // The scaled decode is used only if it covers the target and is really smaller than
            // the source; otherwise decoding falls through to full size.
            if (suggested.Width >= targetWidth && suggested.Height >= targetHeight && suggested.Width < info.Width)
            {
                var scaledInfo = new SKImageInfo(suggested.Width, suggested.Height, SKColorType.Rgba8888, SKAlphaType.Premul);
                var scaled = new SKBitmap(scaledInfo);
                // IncompleteInput is accepted, so a truncated file yields a partial image instead
                // of null.
                if (codec.GetPixels(scaledInfo, scaled.GetPixels()) is SKCodecResult.Success or SKCodecResult.IncompleteInput)
                    return scaled;
                scaled.Dispose();
            }
        }

        // This is the full-size decode, used when there is no useful scaled size or the scaled
        // decode failed.
        var fullInfo = new SKImageInfo(info.Width, info.Height, SKColorType.Rgba8888, SKAlphaType.Premul);
        var bitmap = new SKBitmap(fullInfo);
        if (codec.GetPixels(fullInfo, bitmap.GetPixels()) is SKCodecResult.Success or SKCodecResult.IncompleteInput)
            return bitmap;
        bitmap.Dispose();
        return null;
    }
}

/// <summary>El formato reconocido por la cabecera de los bytes.</summary>
public enum ImageKind
{
    Unknown,
    Jpeg,
    Png,
    Webp,
}
