using System.Text;
using ElbeVio.Pos.Printing.Document;
using ElbeVio.Pos.Printing.Rendering;

namespace ElbeVio.Pos.Printing.EscPos;

/// <summary>
/// Constructor fluido de tickets en ESC/POS.
/// <para>
/// Registra la intención en un <see cref="TicketDocument"/> y solo materializa bytes al imprimir o al
/// medirse, de modo que el mismo ticket puede mostrarse en pantalla, maquetarse sin impresora y volcarse
/// a texto. Los comandos nuevos se añaden como una clase sellada en el documento y se reparten entre dos
/// renderizadores puros, sin tocar el llamador.
/// </para>
/// </summary>
public sealed class EscPosBuilder
{
    public const byte Esc = 0x1B;
    public const byte Gs = 0x1D;
    public const byte Fs = 0x1C;
    public const byte Lf = 0x0A;

    /// <summary>Tabla de caracteres CP858 (Western Europe + €), la más común en térmicas.</summary>
    public const byte CodePagePc858 = 19;

    /// <summary>Tope de datos de un QR, en bytes UTF-8.</summary>
    public const int QrMaxBytes = 7089;

    private readonly List<TicketOp> _ops = new(256);

    /// <summary>
    /// Traza legible del ticket. Va aparte de los <see cref="TicketOp"/>: es una maqueta para el operador
    /// y un ticket de impresora no tiene por qué parecerse a ella.
    /// </summary>
    private readonly StringBuilder _preview = new();

    /// <summary>Línea que se está componiendo; solo se vuelca a <see cref="_preview"/> al hacer un salto.</summary>
    private readonly StringBuilder _line = new();

    private byte[]? _bytes;
    private TextAlign _align;
    private bool _doubleWidth;
    private bool _doubleHeight;
    private bool _bold;

    public EscPosBuilder(PaperWidth paper = PaperWidth.Mm80)
        : this(paper, TextLayout.ColumnsFor(paper)) { }

    public EscPosBuilder(PaperWidth paper, int columns)
    {
        // The range 16–64 keeps Columns at least 8 even with double width.
        ArgumentOutOfRangeException.ThrowIfLessThan(columns, 16);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(columns, 64);
        Paper = paper;
        BaseColumns = columns;
    }

    public PaperWidth Paper { get; }

    /// <summary>Columnas de la fuente normal. Con tamaño doble hay la mitad; <see cref="Columns"/>.</summary>
    public int BaseColumns { get; }

    public int Columns => _doubleWidth ? BaseColumns / 2 : BaseColumns;

    public bool IsBold => _bold;

    /// <summary>Bytes del ticket materializados; es lo que va al transporte.</summary>
    public int Length => ToArray().Length;

    /// <summary>Documento ya frío, listo para maquetar, verificar o persistir.</summary>
    public TicketDocument Document => new(Paper, BaseColumns, _ops.ToArray());

    public EscPosBuilder Initialize(byte codePage = CodePagePc858, bool cancelKanji = false)
    {
        _align = TextAlign.Left;
        _doubleWidth = _doubleHeight = _bold = false;
        return Add(new InitializeOp(codePage, cancelKanji));
    }

    /// <summary>
    /// Fija la tabla de caracteres a mitad del ticket, p.ej. tras imprimir un QR UTF-8.
    /// </summary>
    public EscPosBuilder CodePage(byte table = CodePagePc858) => Add(new CodePageOp(table));

    public EscPosBuilder Align(TextAlign align)
    {
        _align = align;
        return Add(new AlignOp(align));
    }

    public EscPosBuilder Bold(bool on = true)
    {
        _bold = on;
        return Add(new BoldOp(on));
    }

    public EscPosBuilder Size(bool doubleWidth, bool doubleHeight)
    {
        _doubleWidth = doubleWidth;
        _doubleHeight = doubleHeight;
        return Add(new SizeOp(doubleWidth, doubleHeight));
    }

    public EscPosBuilder NormalSize() => Size(false, false);

    /// <summary>Texto sin salto de línea. Usa CP858: tildes y eñes tal cual.</summary>
    public EscPosBuilder Text(string? text)
    {
        if (string.IsNullOrEmpty(text)) return this;
        // The preview holds the CP858 version, so substituted or dropped characters are counted
        // the way the printer will see them.
        _line.Append(Cp858.Printable(text));
        return Add(new TextOp(text));
    }

    public EscPosBuilder NewLine()
    {
        FlushPreviewLine();
        return Add(NewLineOp.Instance);
    }

    public EscPosBuilder Line(string? text = null) => Text(text).NewLine();

    /// <summary>
    /// Imprime una línea partiéndola si hace falta. <paramref name="indent"/> sangra las líneas siguientes,
    /// útil para los modificadores colgados bajo un producto.
    /// </summary>
    public EscPosBuilder Wrapped(string text, int indent = 0)
    {
        var pad = new string(' ', Math.Max(0, indent));
        // The wrap width leaves room for the indent and is at least 1, so a large indent still
        // makes progress. For example, 48 columns with indent 2 wraps at 46.
        foreach (var line in TextLayout.Wrap(Cp858.Printable(text ?? string.Empty), Math.Max(1, Columns - indent)))
            Line(pad + line);
        return this;
    }

    /// <summary>Texto alineado a izquierda y derecha en una misma línea (concepto ... importe).</summary>
    public EscPosBuilder LeftRight(string left, string right, int indent = 0)
    {
        foreach (var line in TextLayout.LeftRight(Cp858.Printable(left ?? string.Empty), Cp858.Printable(right ?? string.Empty), Columns, indent))
            Line(line);
        return this;
    }

    /// <summary>Fila de tabla con columnas de ancho fijo. Los textos se parten dentro de su columna.</summary>
    public EscPosBuilder Row(IReadOnlyList<TableColumn> columns, params string[] values)
        => Line(TextLayout.Row(columns, values.Select(v => Cp858.Printable(v ?? string.Empty)).ToArray()));

    /// <summary>Línea de separación horizontal del ancho actual (se adapta a <see cref="Columns"/>).</summary>
    public EscPosBuilder Separator(char c = '-')
    {
        var width = Columns;
        _line.Append(Cp858.Printable(new string(c, width)));
        FlushPreviewLine();
        return Add(new SeparatorOp(c, width));
    }

    /// <summary>Avanza N líneas en blanco.</summary>
    public EscPosBuilder Feed(int lines = 1)
    {
        FlushPendingText();
        var n = (byte)Math.Clamp(lines, 0, 255);
        // Lines is clamped to 0–255 because ESC d takes one byte; the preview adds the same number
        // of blank lines.
        for (var i = 0; i < n; i++) _preview.Append('\n');
        return Add(new FeedOp(n));
    }

    /// <summary>
    /// Imprime un código QR con los comandos nativos de la impresora (GS ( k). Los datos se envían en UTF-8.
    /// </summary>
    public EscPosBuilder Qr(string data, int moduleSize = 5, QrErrorCorrection errorCorrection = QrErrorCorrection.M)
    {
        ArgumentException.ThrowIfNullOrEmpty(data);
        ArgumentOutOfRangeException.ThrowIfLessThan(moduleSize, 1);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(moduleSize, 16);
        // The limit is checked in UTF-8 bytes, the form the renderer sends, not in characters.
        if (Encoding.UTF8.GetByteCount(data) > QrMaxBytes)
            throw new ArgumentException($"El QR admite como maximo {QrMaxBytes} bytes.", nameof(data));

        FlushPendingText();
        _preview.Append(PreviewPad($"[QR {errorCorrection}, modulo {moduleSize}]")).Append('\n');
        // The preview shows the raw QR data split at BaseColumns, not at Columns, because it is
        // not printed text.
        foreach (var chunk in Chunk(data, BaseColumns))
            _preview.Append(PreviewPad(chunk)).Append('\n');
        return Add(new QrOp(data, moduleSize, errorCorrection));
    }

    /// <summary>
    /// Imprime una imagen ya binarizada (bloque ESC/POS «raster printing», GS v 0).
    /// <para>
    /// El bitmap ya viene en bits reales de la cabeza, no en texto: por eso el mismo ticket sale igual por
    /// red y por USB.
    /// </para>
    /// </summary>
    public EscPosBuilder Image(TicketImage image)
    {
        ArgumentNullException.ThrowIfNull(image);
        FlushPendingText();
        _preview.Append(PreviewPad($"[imagen {image.Width}x{image.Height}]")).Append('\n');
        return Add(new ImageOp(image));
    }

    /// <summary>Corte del papel, opcionalmente tras avanzar unas líneas.</summary>
    public EscPosBuilder Cut(int feedLines = 0, CutMode mode = CutMode.PartialWithFeed)
    {
        // The feed goes before the pending-text flush; Feed also flushes, so the order of text,
        // feed and cut is kept.
        if (feedLines > 0) Feed(feedLines);
        FlushPendingText();
        // The cut marker spans BaseColumns whatever the current size, since it stands for the full
        // paper width.
        _preview.Append(new string('~', BaseColumns)).Append(" (corte)\n");
        return Add(new CutOp(mode));
    }

    /// <summary>
    /// Pulso al cajón portamonedas conectado a la impresora (ESC p).
    /// </summary>
    public EscPosBuilder OpenDrawer(DrawerPin pin = DrawerPin.Pin2, byte onTime = 25, byte offTime = 250)
    {
        FlushPendingText();
        _preview.Append(pin == DrawerPin.Pin2 ? "[cajon: pulso pin 2]\n" : "[cajon: pulso pin 5]\n");
        return Add(new DrawerOp(pin, onTime, offTime));
    }

    public EscPosBuilder Raw(params byte[] bytes)
    {
        ArgumentNullException.ThrowIfNull(bytes);
        // The array is copied so that later changes by the caller do not alter the stored op.
        return Add(new RawOp(bytes.ToArray()));
    }

    /// <summary>
    /// Materializa el ticket a bytes ESC/POS. Se calcula una vez y se copia en cada llamada: el mismo
    /// ticket se vuelca por transportes y previsualización sin recomponerlo.
    /// </summary>
    public byte[] ToArray() => (_bytes ??= EscPosTextRenderer.Render(_ops)).ToArray();

    /// <summary>
    /// Aproximación monoespaciada de lo que saldrá impreso.
    /// </summary>
    public string ToPreviewText()
    {
        // Text still on the current line is shown without being flushed, so calling the preview
        // does not change the builder.
        var pending = _line.Length > 0 ? PreviewLine(_line.ToString()) + "\n" : string.Empty;
        return (_preview?.ToString() ?? string.Empty) + pending;
    }

    private EscPosBuilder Add(TicketOp op)
    {
        _ops.Add(op);
        // Any new op makes the cached bytes stale.
        _bytes = null;
        return this;
    }

    /// <summary>
    /// Lo escrito con <see cref="Text(string?)"/> y aún sin salto de línea se da por acabado: un QR o el
    /// corte del papel no pueden quedarse pegados a un texto inconcluso en la previsualización.
    /// </summary>
    private void FlushPendingText()
    {
        if (_line.Length > 0) NewLine();
    }

    private void FlushPreviewLine()
    {
        _preview.Append(PreviewLine(_line.ToString())).Append('\n');
        _line.Clear();
    }

    /// <summary>Aplica a la línea la alineación y el ancho doble que usaría la impresora.</summary>
    private string PreviewLine(string text)
    {
        // Double width is mimicked by putting a space between characters. "AB" gives "A B" and
        // counts as width 4 against BaseColumns.
        var shown = _doubleWidth ? string.Join(' ', text.ToCharArray()) : text;
        var width = _doubleWidth ? text.Length * 2 : text.Length;
        // Centring uses the current alignment and size at flush time, not at the time Text was
        // called.
        if (_align is TextAlign.Center && width < BaseColumns) return (new string(' ', (BaseColumns - width) / 2) + shown).TrimEnd();
        if (_align is TextAlign.Right && width < BaseColumns) return (new string(' ', BaseColumns - width) + shown).TrimEnd();
        return shown.TrimEnd();
    }

    private string PreviewPad(string text) => _align is TextAlign.Center ? TextLayout.Center(text, BaseColumns) : text;

    private static IEnumerable<string> Chunk(string s, int size)
    {
        for (var i = 0; i < s.Length; i += size)
            yield return s[i..Math.Min(i + size, s.Length)];
    }
}
