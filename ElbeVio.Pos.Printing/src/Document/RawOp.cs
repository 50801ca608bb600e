namespace ElbeVio.Pos.Printing.Document;

/// <summary>Raw bytes passed through to the device.</summary>
public sealed record RawOp : TicketOp
{
    /// <summary>
    /// ToBlocks draws no block for this and HasPrintableContent ignores it, so a page of raw bytes
    /// alone counts as empty.
    /// </summary>
    public byte[] Bytes { get; init; }

    public RawOp(byte[] Bytes)
    {
        this.Bytes = Bytes;
    }

    public void Deconstruct(out byte[] Bytes)
    {
        Bytes = this.Bytes;
    }
}
