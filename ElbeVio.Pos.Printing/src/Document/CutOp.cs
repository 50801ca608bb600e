/*
 * A ticket step carrying a cut mode; ToBlocks ends any pending text line before adding its
 * CutBlock.
 */
using ElbeVio.Pos.Printing.EscPos;

namespace ElbeVio.Pos.Printing.Document;

/// <summary>Ends the page.</summary>
public sealed record CutOp : TicketOp
{
    public CutMode Mode { get; init; }

    public CutOp(CutMode Mode)
    {
        this.Mode = Mode;
    }

    public void Deconstruct(out CutMode Mode)
    {
        Mode = this.Mode;
    }
}
