/*
 * Persists the terminal pairing in a single device row with id 1, reading and writing it with
 * Dapper over connections from IPosDatabase. Pairing writes the identity, the protected token,
 * event log entries and an optional numbering seed in one transaction. Revocation stamps that row,
 * and local unpairing deletes it along with the catalog and cache tables. Pairing with a different
 * terminal and unpairing both first count sales and cash events still PENDING or SENDING, and
 * refuse while any exist. Reads map the row through DeviceRow, and the token is returned only
 * while the row is not revoked.
 */
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Security;
using Dapper;
using Microsoft.Data.Sqlite;
using System.Text;

namespace ElbeVio.Pos.Data.Storage;

/// <summary>
/// Registro del emparejamiento en la única fila de <c>device</c>. El token se guarda protegido.
/// </summary>
public sealed class DeviceStore : IDeviceStore, IDeviceUnpairing
{
    /// <summary>
    /// Hay ventas o movimientos de caja sin subir: desemparejar ahora se los comería en silencio.
    /// </summary>
    public const string PendingSyncBeforeUnpair = "PENDING_SYNC_BEFORE_UNPAIR";

    /// <summary>Columnas de <c>device</c> con los alias de <see cref="DeviceRow"/>.</summary>
    internal const string SelectColumns = """
        device_id AS DeviceId, terminal_id AS TerminalId, terminal_name AS TerminalName, terminal_kind AS TerminalKind,
        series_code AS SeriesCode, installation_number AS InstallationNumber,
        series_simplified AS SeriesSimplified, series_complete AS SeriesComplete, series_rectifying AS SeriesRectifying,
        restaurant_id AS RestaurantId, restaurant_slug AS RestaurantSlug, restaurant_name AS RestaurantName,
        legal_name AS LegalName, cif AS Cif, paired_at AS PairedAt, revoked_at AS RevokedAt
        """;

    /// <summary>
    /// Source of connections; each method opens its own connection and disposes it before
    /// returning.
    /// </summary>
    private readonly IPosDatabase database;
    /// <summary>
    /// Wraps the token bytes before they are written to token_protected and unwraps them on read.
    /// </summary>
    private readonly ISecretProtector protector;
    /// <summary>
    /// Supplies the local time for PairedAt and for the event log entries.
    /// </summary>
    private readonly TimeProvider clock;

    public DeviceStore(IPosDatabase database, ISecretProtector protector, TimeProvider clock)
    {
        this.database = database;
        this.protector = protector;
        this.clock = clock;
    }

    /// <summary>
    /// Returns null when no device row exists. Unlike GetDeviceTokenAsync, it still returns a
    /// revoked row, with RevokedAt set. The SelectColumns aliases let Dapper map the columns onto
    /// DeviceRow by name.
    /// </summary>
    public async Task<DeviceRecord?> GetAsync(CancellationToken cancellationToken = default)
    {
        await using var connection = await database.OpenAsync(cancellationToken).ConfigureAwait(false);
        var row = await connection.QuerySingleOrDefaultAsync<DeviceRow>(new CommandDefinition($"SELECT {SelectColumns} FROM device WHERE id = 1", cancellationToken: cancellationToken)).ConfigureAwait(false);
        return row?.ToRecord();
    }

    /// <summary>El token en claro, o null si el equipo no está emparejado o está revocado.</summary>
    public async Task<string?> GetDeviceTokenAsync(CancellationToken cancellationToken = default)
    {
        await using var connection = await database.OpenAsync(cancellationToken).ConfigureAwait(false);
        var protectedBytes = await connection.QuerySingleOrDefaultAsync<byte[]?>(new CommandDefinition(
            "SELECT token_protected FROM device WHERE id = 1 AND revoked_at IS NULL",
            cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Reverses SavePairingAsync by unprotecting the stored bytes and decoding them as UTF-8. A
        // missing or revoked row yields no bytes, and so null.
        return protectedBytes is null ? null : Encoding.UTF8.GetString(protector.Unprotect(protectedBytes));
    }

    public async Task SavePairingAsync(PairResponse pairing, CancellationToken cancellationToken = default)
    {
        // Checked before opening a connection, so a null pairing fails without touching the
        // database.
        ArgumentNullException.ThrowIfNull(pairing);
        await using var connection = await database.OpenAsync(cancellationToken).ConfigureAwait(false);
        // All writes below share this transaction. A throw before the commit leaves it
        // uncommitted, so the device row, log and numbering stay as they were.
        await using var transaction = connection.BeginTransaction();

        var existingTerminalId = await connection.QuerySingleOrDefaultAsync<string?>(new CommandDefinition(
            "SELECT terminal_id FROM device WHERE id = 1", transaction: transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // The pending-sync guard applies only when switching terminals; re-pairing with the same
        // terminal id, or a first pairing with no row, skips it. The comparison is ordinal, so ids
        // differing only in case count as different.
        if (existingTerminalId is not null
            && !string.Equals(existingTerminalId, pairing.Terminal.Id, StringComparison.Ordinal))
        {
            var pending = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
                SELECT (SELECT COUNT(*) FROM sales WHERE sync_status IN ('PENDING','SENDING'))
                     + (SELECT COUNT(*) FROM cash_events WHERE sync_status IN ('PENDING','SENDING'))
                """, transaction: transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            // Example: existing terminal A, new terminal B, 2 pending sales and 1 sending cash
            // event sum to 3, so pairing throws and nothing is written.
            if (pending > 0)
                throw new PosException("PENDING_SYNC_BEFORE_REPAIR",
                    "Hay ventas o movimientos de caja sin subir del terminal anterior. Sincroniza antes de emparejar con otro terminal.");
        }

        // One timestamp serves both PairedAt and the numbering seed, so both record the same
        // instant.
        var nowIso = PosTime.ToIso(PosTime.LocalNow(clock));
        // INSERT OR REPLACE on the fixed id 1 overwrites the whole row and also sets revoked_at to
        // NULL, so re-pairing a revoked device makes it active again.
        await connection.ExecuteAsync(new CommandDefinition("""
            INSERT OR REPLACE INTO device (
                id, device_id, token_protected, terminal_id, terminal_name, terminal_kind, series_code, installation_number,
                series_simplified, series_complete, series_rectifying, restaurant_id, restaurant_slug, restaurant_name,
                legal_name, cif, paired_at, server_time_at_pairing, revoked_at)
            VALUES (1, @DeviceId, @Token, @TerminalId, @TerminalName, @TerminalKind, @SeriesCode, @InstallationNumber,
                @Simplified, @Complete, @Rectifying, @RestaurantId, @Slug, @RestaurantName,
                @LegalName, @Cif, @PairedAt, @ServerTime, NULL)
            """, new
        {
            pairing.DeviceId,
            Token = protector.Protect(Encoding.UTF8.GetBytes(pairing.DeviceToken)),
            TerminalId = pairing.Terminal.Id,
            TerminalName = pairing.Terminal.Name,
            TerminalKind = pairing.Terminal.Kind,
            pairing.Terminal.SeriesCode,
            pairing.Terminal.InstallationNumber,
            pairing.Terminal.Series.Simplified,
            pairing.Terminal.Series.Complete,
            pairing.Terminal.Series.Rectifying,
            RestaurantId = pairing.Restaurant.Id,
            pairing.Restaurant.Slug,
            RestaurantName = pairing.Restaurant.Name,
            pairing.Restaurant.LegalName,
            pairing.Restaurant.Cif,
            PairedAt = nowIso,
            ServerTime = PosTime.ToIso(pairing.ServerTime),
        }, transaction: transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // Logged inside the transaction, so the entry exists only if the pairing commits.
        await EventLog.WriteAsync(connection, transaction, clock, EventLevel.Info, "DEVICE_PAIRED",
            $"Emparejado con el terminal {pairing.Terminal.Name} ({pairing.Terminal.SeriesCode})", null, cancellationToken).ConfigureAwait(false);

        // En la misma transacción que la identidad: se siembra la numeración del servidor,
        // y si el servidor no la informa, queda constancia en el registro.
        var resume = pairing.Resume;
        // A null Resume means the server sent no numbering. In that case local numbering is kept
        // and a warning is logged instead of seeding.
        if (resume is not null)
        {
            // Seeding runs in the same transaction. A non-null return is written into the warning
            // text; a null one logs nothing.
            var anterior = await NumberingResumeStore.SeedAsync(connection, transaction, pairing.Terminal, resume, nowIso, cancellationToken).ConfigureAwait(false);
            if (anterior is not null)
                await EventLog.WriteAsync(connection, transaction, clock, EventLevel.Warn, "NUMBERING_RESUMED",
                    "Numeracion sembrada con la del servidor: " + anterior, null, cancellationToken).ConfigureAwait(false);
        }
        else
        {
            await EventLog.WriteAsync(connection, transaction, clock, EventLevel.Warn, "NUMBERING_RESUME_UNKNOWN",
                "El servidor no informa de la numeracion del terminal (version antigua): se sigue con la local.", null, cancellationToken).ConfigureAwait(false);
        }

        // The commit comes last, so the identity, token, log entries and numbering seed become
        // visible together.
        await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The revoked_at IS NULL filter keeps the first revocation time on repeated calls. The
    /// DEVICE_REVOKED entry is written whether or not the update changed a row.
    /// </summary>
    public async Task MarkRevokedAsync(DateTimeOffset at, CancellationToken cancellationToken = default)
    {
        await using var connection = await database.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var transaction = connection.BeginTransaction();
        await connection.ExecuteAsync(new CommandDefinition(
            "UPDATE device SET revoked_at = @at WHERE id = 1 AND revoked_at IS NULL",
            new { at = PosTime.ToIso(at) }, transaction: transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        await EventLog.WriteAsync(connection, transaction, clock, EventLevel.Warn, "DEVICE_REVOKED",
            "El servidor ha revocado este equipo", null, cancellationToken).ConfigureAwait(false);
        await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Olvida el emparejamiento local para emparejar con un terminal distinto.</summary>
    public async Task UnpairLocallyAsync(string? performedBy, CancellationToken cancellationToken = default)
    {
        await using var connection = await database.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var transaction = connection.BeginTransaction();

        // The row is read inside the transaction, so the pending count and the deletes act on the
        // same state. With no row the method returns without committing, changing nothing and
        // logging nothing.
        var device = await connection.QuerySingleOrDefaultAsync<DeviceRow>(new CommandDefinition(
            $"SELECT {SelectColumns} FROM device WHERE id = 1", transaction: transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (device is not null)
        {
            // Same count as in SavePairingAsync: sales plus cash events still PENDING or SENDING.
            var pending = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
                SELECT (SELECT COUNT(*) FROM sales WHERE sync_status IN ('PENDING','SENDING'))
                     + (SELECT COUNT(*) FROM cash_events WHERE sync_status IN ('PENDING','SENDING'))
                """, transaction: transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);

            // Throwing here leaves the transaction uncommitted, so nothing is deleted. The count
            // goes into the message, for example 3 pending items.
            if (pending > 0)
                throw new PosException(PendingSyncBeforeUnpair, $"Hay {pending} ventas o movimientos de caja sin subir. Conecta el equipo y espera a que suban antes de desemparejar: si no, se perderían.");

            // Clears the identity and the catalog row, then empties the open-orders and stock
            // caches, so the next pairing starts without the previous terminal's data. Rows in
            // sales and cash_events are not deleted here.
            await connection.ExecuteAsync(new CommandDefinition("DELETE FROM device WHERE id = 1", transaction: transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            await connection.ExecuteAsync(new CommandDefinition("DELETE FROM catalog WHERE id = 1", transaction: transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            await connection.ExecuteAsync(new CommandDefinition("DELETE FROM open_orders_cache", transaction: transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            await connection.ExecuteAsync(new CommandDefinition("DELETE FROM stock_cache", transaction: transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);

            // A null, empty or whitespace user is logged as "sin usuario".
            var actor = string.IsNullOrWhiteSpace(performedBy) ? "sin usuario" : performedBy;
            // The terminal name and series come from the row read before the delete.
            await EventLog.WriteAsync(connection, transaction, clock, EventLevel.Warn, "DEVICE_UNPAIRED",
                $"Desemparejado en el equipo por {actor} (terminal {device.TerminalName}, serie {device.SeriesCode})", null, cancellationToken).ConfigureAwait(false);
            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Flat shape that Dapper fills from the SelectColumns aliases. The three series columns stay
    /// separate here until ToRecord combines them into a TerminalSeries, and timestamps stay as ISO
    /// text until ToRecord parses them.
    /// </summary>
    internal sealed class DeviceRow
    {
        public string DeviceId { get; set; } = string.Empty;
        public string TerminalId { get; set; } = string.Empty;
        public string TerminalName { get; set; } = string.Empty;
        public string TerminalKind { get; set; } = string.Empty;
        public string SeriesCode { get; set; } = string.Empty;
        public string InstallationNumber { get; set; } = string.Empty;
        public string SeriesSimplified { get; set; } = string.Empty;
        public string SeriesComplete { get; set; } = string.Empty;
        public string SeriesRectifying { get; set; } = string.Empty;
        public string RestaurantId { get; set; } = string.Empty;
        public string RestaurantSlug { get; set; } = string.Empty;
        public string RestaurantName { get; set; } = string.Empty;
        public string? LegalName { get; set; }
        public string? Cif { get; set; }
        public string PairedAt { get; set; } = string.Empty;
        /// <summary>
        /// A null column means not revoked; ToRecord keeps it null, so IsRevoked is false.
        /// </summary>
        public string? RevokedAt { get; set; }

        /// <summary>
        /// Builds the immutable record, parsing PairedAt and any non-null RevokedAt through
        /// PosTime.ParseIso.
        /// </summary>
        public DeviceRecord ToRecord() => new()
        {
            DeviceId = DeviceId,
            TerminalId = TerminalId,
            TerminalName = TerminalName,
            TerminalKind = TerminalKind,
            SeriesCode = SeriesCode,
            InstallationNumber = InstallationNumber,
            Series = new TerminalSeries { Simplified = SeriesSimplified, Complete = SeriesComplete, Rectifying = SeriesRectifying },
            RestaurantId = RestaurantId,
            RestaurantSlug = RestaurantSlug,
            RestaurantName = RestaurantName,
            LegalName = LegalName,
            Cif = Cif,
            PairedAt = PosTime.ParseIso(PairedAt),
            RevokedAt = RevokedAt is null ? null : PosTime.ParseIso(RevokedAt),
        };
    }
}
