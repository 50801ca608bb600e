using ElbeVio.Pos.Printing.EscPos;

namespace ElbeVio.Pos.Printing.Document;

/// <summary>A drawer kick. Carried by the page rather than fired directly so it lands at the cut and a process that never reaches the device loses nothing.</summary>
public sealed record DrawerOp : TicketOp
{
    public DrawerPin Pin { get; init; }

    /// <summary>
    /// OnTime and OffTime pass through unchanged: nothing here checks them, and ToBlocks copies
    /// them into DrawerBlock as given.
    /// </summary>
    public byte OnTime { get; init; }

    public byte OffTime { get; init; }

    public DrawerOp(DrawerPin Pin, byte OnTime, byte OffTime)
    {
        this.Pin = Pin;
        this.OnTime = OnTime;
        this.OffTime = OffTime;
    }

    public void Deconstruct(out DrawerPin Pin, out byte OnTime, out byte OffTime)
    {
        Pin = this.Pin;
        OnTime = this.OnTime;
        OffTime = this.OffTime;
    }
}
