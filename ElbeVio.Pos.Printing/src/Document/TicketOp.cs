namespace ElbeVio.Pos.Printing.Document;

/// <summary>One step of a ticket.</summary>
public abstract record TicketOp;
