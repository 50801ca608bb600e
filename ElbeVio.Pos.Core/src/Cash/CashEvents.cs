/*
 * Builds the three cash-drawer events (opening with a float, a cash-in or cash-out movement, and
 * closing with the counted cash and a Z report), validating each input before the event record is
 * created. Amounts must lie within the contract's absolute cent limit. Text is trimmed with
 * JsMath.Trim and capped at 500 characters. Timestamps are cut to whole seconds, and a missing
 * event id is replaced by a fresh PosIds value. Close passes its notes through CleanNotes, which
 * callers can also use on their own.
 */
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Core.Cash;

/// <summary>
/// Erzeugt die Kassenereignisse: Öffnen mit Wechselgeld, Ein- und Auszahlungen sowie den Abschluss.
/// Zeitpunkte werden auf volle Sekunden gekürzt (<see cref="PosTime.TruncateToSeconds"/>).
/// </summary>
public static class CashEvents
{
    /// <summary>Obergrenze für Beträge in Cent.</summary>
    private const long MaxAmountCents = ContractLimits.MaxAbsCents;

    /// <summary>Höchstlänge für Begründungen und Notizen.</summary>
    private const int ReasonMaxLength = 500;

    /// <summary>Öffnet die Kasse mit dem angegebenen Wechselgeld.</summary>
    public static CashOpenEvent Open(string cashSessionId, string tpvUserId, DateTimeOffset at,
        long openingCents, string? eventId = null)
    {
        // The range is 0 through MaxAmountCents, so a drawer may be opened with no float at all.
        if (openingCents is < 0 or > MaxAmountCents)
            throw new PosException("CASH_INVALID", "El fondo de caja no puede ser negativo.");

        return new CashOpenEvent
        {
            EventId = eventId ?? PosIds.New(),
            CashSessionId = cashSessionId,
            At = PosTime.TruncateToSeconds(at),
            TpvUserId = tpvUserId,
            OpeningCents = openingCents,
        };
    }

    /// <summary>Ein- oder Auszahlung mit Begründung.</summary>
    public static CashMovementEvent Movement(string cashSessionId, string tpvUserId, DateTimeOffset at,
        CashMovementDirection direction, long amountCents, string reason, string? eventId = null)
    {
        // The lower bound is 1, not 0, so a movement of nothing is rejected; whether money goes in
        // or out comes from direction, and the amount itself stays positive.
        if (amountCents is < 1 or > MaxAmountCents)
            throw new PosException("CASH_INVALID", "El importe del movimiento tiene que ser mayor que 0.");

        // Trimming happens before the length check, so a reason made only of spaces ends up at
        // length 0 and is rejected; the trimmed text is what the event stores.
        string clean = JsMath.Trim(reason);
        if (clean.Length < 1 || clean.Length > ReasonMaxLength)
            throw new PosException("CASH_INVALID", "Indica el motivo del movimiento.");

        return new CashMovementEvent
        {
            EventId = eventId ?? PosIds.New(),
            CashSessionId = cashSessionId,
            At = PosTime.TruncateToSeconds(at),
            TpvUserId = tpvUserId,
            Movement = new CashMovement { Direction = direction, AmountCents = amountCents, Reason = clean },
        };
    }

    /// <summary>Schließt die Kasse mit dem gezählten Bargeld und dem Z-Bericht.</summary>
    public static CashCloseEvent Close(string cashSessionId, string tpvUserId, DateTimeOffset at,
        long countedCents, ZReport zReport, string? eventId = null, string? notes = null)
    {
        ArgumentNullException.ThrowIfNull(zReport);
        // Zero is accepted here, for example when the drawer was emptied before counting.
        if (countedCents is < 0 or > MaxAmountCents)
            throw new PosException("CASH_INVALID", "El efectivo contado no puede ser negativo.");

        string? cleanNotes = CleanNotes(notes);
        return new CashCloseEvent
        {
            EventId = eventId ?? PosIds.New(),
            CashSessionId = cashSessionId,
            At = PosTime.TruncateToSeconds(at),
            TpvUserId = tpvUserId,
            Close = new CashClose { CountedCents = countedCents, ZReport = zReport, Notes = cleanNotes },
        };
    }

    /// <summary>Kürzt die Notizen; leer → <c>null</c>, zu lang → CASH_INVALID.</summary>
    public static string? CleanNotes(string? notes)
    {
        string clean = JsMath.Trim(notes ?? string.Empty);
        // A whitespace-only note such as "  " trims to "" and becomes null, so a close without
        // notes stores no note text.
        if (clean.Length == 0) return null;
        // The limit applies after trimming: 500 characters pass, 501 throw.
        if (clean.Length > ReasonMaxLength)
            throw new PosException("CASH_INVALID", $"Las notas del cierre no pueden pasar de {ReasonMaxLength} caracteres.");
        return clean;
    }
}
