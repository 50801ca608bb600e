using ElbeVio.Pos.Printing.EscPos;

namespace ElbeVio.Pos.Printing.Document;

/// <summary>
/// The print ticket intermediate representation: a ticket is described as an ordered
/// list of these ops, which are then lowered into ESC/POS commands.
/// </summary>
public abstract record TicketOp;

public sealed record InitializeOp(byte CodePage, bool CancelKanji) : TicketOp;

public sealed record CodePageOp(byte Table) : TicketOp;

public sealed record AlignOp(TextAlign Align) : TicketOp;

public sealed record BoldOp(bool On) : TicketOp;

public sealed record SizeOp(bool DoubleWidth, bool DoubleHeight) : TicketOp;

public sealed record TextOp(string Text) : TicketOp;

/// <summary>
/// The op carries no data, so a single shared instance serves every line break.
/// </summary>
public sealed record NewLineOp : TicketOp
{
    public static NewLineOp Instance { get; } = new();
}

/// <summary>
/// The separator repeats Char Count times; callers normally pass the paper's column count.
/// </summary>
public sealed record SeparatorOp(char Char, int Count) : TicketOp;

/// <summary>
/// Lines is a byte, so one feed moves at most 255 lines.
/// </summary>
public sealed record FeedOp(byte Lines) : TicketOp;

/// <summary>
/// Data is the QR payload; module size and error correction are passed through with it when the
/// ticket is lowered.
/// </summary>
public sealed record QrOp(string Data, int ModuleSize, QrErrorCorrection ErrorCorrection) : TicketOp;
