using ElbeVio.Pos.Core;
using Dapper;
using Microsoft.Data.Sqlite;

namespace ElbeVio.Pos.Data.Storage;

/// <summary>The parked-ticket store (design.md §2, ParkedTicket). Tickets live here only
/// until they are settled (finalised into a paid sale) or cancelled — parking is not an
/// outbox operation and touches nothing else. Payloads are stored verbatim: the repository
/// moves opaque JSON, the caller serialises and parses.</summary>
public interface IParkedTicketRepository
{
    /// <summary>Parks a ticket and returns its id. Throws
    /// <see cref="ArgumentException"/> for a null/empty payload, label or user id, and
    /// for negative counts or totals.</summary>
    Task<string> ParkAsync(ParkedTicketDraft draft, CancellationToken cancellationToken = default);

    /// <returns>One TPV's parked tickets, oldest first, or an empty list if none.</returns>
    Task<IReadOnlyList<ParkedTicket>> GetForUserAsync(string tpvUserId, CancellationToken cancellationToken = default);

    /// <returns>The parked ticket with <paramref name="id"/>, or null if unknown.</returns>
    Task<ParkedTicket?> GetAsync(string id, CancellationToken cancellationToken = default);

    /// <summary>Replaces the payload and denormalised fields of an existing parked
    /// ticket (the resume-into-cart edit case). Returns false if <paramref name="id"/>
    /// is unknown — the caller should have resumed it there first.</summary>
    Task<bool> UpdateAsync(string id, ParkedTicketDraft draft, CancellationToken cancellationToken = default);

    /// <summary>Deletes a parked ticket. Returns false if <paramref name="id"/> is unknown.</summary>
    Task<bool> DeleteAsync(string id, CancellationToken cancellationToken = default);
}

/// <summary>Dapper-backed <see cref="IParkedTicketRepository"/>.</summary>
public sealed class ParkedTicketRepository : IParkedTicketRepository
{
    private IPosDatabase db;
    private TimeProvider clock;

    public ParkedTicketRepository(IPosDatabase database, TimeProvider clock)
    {
        db = database;
        this.clock = clock;
    }

    public async Task<string> ParkAsync(ParkedTicketDraft draft, CancellationToken cancellationToken = default)
    {
        // Validation runs before an id is minted or a connection opened, so a bad draft leaves no
        // trace.
        Validate(draft);

        // The id is created here rather than by the database, so it can be returned without a
        // read-back.
        string id = PosIds.New();
        await using SqliteConnection connection = await db.OpenAsync(cancellationToken);
        await connection.ExecuteAsync(new CommandDefinition(
            @"INSERT INTO parked_tickets (id, tpv_user_id, label, item_count, total_cents, payload_json, parked_at, table_id, table_name)
VALUES (@id, @tpvUserId, @label, @itemCount, @totalCents, @payloadJson, @parkedAt, @tableId, @tableName)",
            new
            {
                id,
                tpvUserId = draft.TpvUserId,
                label = draft.Label,
                itemCount = draft.ItemCount,
                totalCents = draft.TotalCents,
                payloadJson = draft.PayloadJson,
                parkedAt = PosTime.ToIso(PosTime.LocalNow(clock)),
                tableId = draft.TableId,
                tableName = draft.TableName,
            },
            cancellationToken: cancellationToken));
        return id;
    }

    public async Task<IReadOnlyList<ParkedTicket>> GetForUserAsync(string tpvUserId, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(tpvUserId);
        await using SqliteConnection connection = await db.OpenAsync(cancellationToken);
        // rowid breaks ties between tickets parked with the same parked_at stamp, keeping
        // oldest-first order stable.
        IEnumerable<ParkedTicketRow> rows = await connection.QueryAsync<ParkedTicketRow>(new CommandDefinition(
            "SELECT * FROM parked_tickets WHERE tpv_user_id = @tpvUserId ORDER BY parked_at, rowid",
            new { tpvUserId },
            cancellationToken: cancellationToken));
        // With no matching rows this yields an empty list, never null.
        return rows.Select(ParkedTicketRow.ToModel).ToList();
    }

    public async Task<ParkedTicket?> GetAsync(string id, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(id);
        await using SqliteConnection connection = await db.OpenAsync(cancellationToken);
        ParkedTicketRow? row = await connection.QuerySingleOrDefaultAsync<ParkedTicketRow>(new CommandDefinition(
            "SELECT * FROM parked_tickets WHERE id = @id",
            new { id },
            cancellationToken: cancellationToken));
        return row is null ? null : ParkedTicketRow.ToModel(row);
    }

    /// <summary>
    /// Only label, counts, total and payload change; id, user, and parked_at stay as first parked,
    /// so the ticket keeps its place in the oldest-first list.
    /// </summary>
    public async Task<bool> UpdateAsync(string id, ParkedTicketDraft draft, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(id);
        // The draft is checked in full, TpvUserId included, even though this update never writes
        // it.
        Validate(draft);
        await using SqliteConnection connection = await db.OpenAsync(cancellationToken);
        int affected = await connection.ExecuteAsync(new CommandDefinition(
            "UPDATE parked_tickets SET label = @label, item_count = @itemCount, total_cents = @totalCents, payload_json = @payloadJson WHERE id = @id",
            new { id, label = draft.Label, itemCount = draft.ItemCount, totalCents = draft.TotalCents, payloadJson = draft.PayloadJson },
            cancellationToken: cancellationToken));
        // Zero affected rows means the id is unknown, reported as false rather than an exception.
        return affected > 0;
    }

    public async Task<bool> DeleteAsync(string id, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(id);
        await using SqliteConnection connection = await db.OpenAsync(cancellationToken);
        int affected = await connection.ExecuteAsync(new CommandDefinition(
            "DELETE FROM parked_tickets WHERE id = @id",
            new { id },
            cancellationToken: cancellationToken));
        // False when nothing matched, so deleting an already-removed ticket is not an error.
        return affected > 0;
    }

    /// <summary>
    /// Shared by park and update: null draft, empty user id, label or payload, and negative count
    /// or total all throw. A zero count or total is allowed.
    /// </summary>
    private static void Validate(ParkedTicketDraft draft)
    {
        if (draft is null) { throw new ArgumentNullException(nameof(draft)); }
        ArgumentException.ThrowIfNullOrEmpty(draft.TpvUserId);
        ArgumentException.ThrowIfNullOrEmpty(draft.Label);
        ArgumentException.ThrowIfNullOrEmpty(draft.PayloadJson);
        // Both range errors name the whole draft as the parameter, since the bad value is one of
        // its properties.
        if (draft.ItemCount < 0) { throw new ArgumentOutOfRangeException(nameof(draft), "Item count cannot be negative."); }
        if (draft.TotalCents < 0) { throw new ArgumentOutOfRangeException(nameof(draft), "Total cannot be negative."); }
    }

    // --- SQL row shape ---------------------------------------------------

    private sealed class ParkedTicketRow
    {
        public string Id { get; set; } = string.Empty;
        public string TpvUserId { get; set; } = string.Empty;
        public string Label { get; set; } = string.Empty;
        public int ItemCount { get; set; }
        public long TotalCents { get; set; }
        public string PayloadJson { get; set; } = string.Empty;
        public string ParkedAt { get; set; } = string.Empty;

        /// <summary>
        /// ParkedAt must be ISO text from PosTime.ToIso; ParseIso is expected to throw on anything
        /// else.
        /// </summary>
        public static ParkedTicket ToModel(ParkedTicketRow r) =>
            new(r.Id, ParkedTicketStatus.Active, r.Label, r.TpvUserId, null, PosTime.ParseIso(r.ParkedAt), r.ItemCount, r.TotalCents, r.PayloadJson);
    }
}
