namespace ElbeVio.Pos.Core.Cash;

/// <summary>Anzahl und Umsatz eines Zeitabschnitts der Schicht.</summary>
public sealed record ShiftBucket(string Key, string Label, int Count, long SalesCents);

/// <summary>Summen eines Bedieners in der Schicht, nach Zahlungsart getrennt.</summary>
public sealed record ShiftUserTotals(
    string TpvUserId,
    int TicketCount,
    int RefundCount,
    long CashCents,
    long CardCents,
    long OtherCents)
{
    /// <summary>Summe aus Bar, Karte und Sonstigem.</summary>
    public long SalesCents => CashCents + CardCents + OtherCents;
}

/// <summary>Verkaufte Einheiten und Betrag eines Produkts in der Schicht.</summary>
public sealed record ShiftProduct(string Key, string Name, int Units, long AmountCents);
