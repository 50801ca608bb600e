using System.Globalization;
using System.Text.RegularExpressions;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Numbering;
using Dapper;
using Microsoft.Data.Sqlite;

namespace ElbeVio.Pos.Data.Storage;

/// <summary>
/// Detección de "el servidor va por delante" (spec 010, §14): tras una reanudación con resultado
/// OK, el agente consulta el estado propio y, si va por detrás del anunciado, anota el bloqueo de
/// emisión local (sin migrar ni cambiar de serie) y emite un evento para el panel.
///
/// Vive en un paquete propio (no en <see cref="ResumeStore"/>) para que el cierre de pairing no
/// arrastre la capa de persistencia de negocio (estados, totales, budgets).
/// </summary>
public sealed partial class NumberingResumeStore : INumberingResume
{
    /// <summary>Código estable del bloqueo "el servidor va por delante" en <see cref="NumberingBlock"/>.</summary>
    public const string ServerAheadCode = "SERVER_AHEAD";

    private readonly IPosDatabase _database;
    private readonly TimeProvider _clock;

    public NumberingResumeStore(IPosDatabase database, TimeProvider clock)
    {
        _database = database;
        _clock = clock;
    }

    public async Task<string?> DetectServerAheadAsync(TerminalResume resume, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(resume);

        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var tx = connection.BeginTransaction();
        var deviceRow = await connection.QuerySingleOrDefaultAsync<DeviceStore.DeviceRow>(
            new CommandDefinition(
                "SELECT device_id AS DeviceId, terminal_id AS TerminalId, terminal_name AS TerminalName, terminal_kind AS TerminalKind,\n" +
                "series_code AS SeriesCode, installation_number AS InstallationNumber,\n" +
                "series_simplified AS SeriesSimplified, series_complete AS SeriesComplete, series_rectifying AS SeriesRectifying,\n" +
                "restaurant_id AS RestaurantId, restaurant_slug AS RestaurantSlug, restaurant_name AS RestaurantName,\n" +
                "legal_name AS LegalName, cif AS Cif, paired_at AS PairedAt, revoked_at AS RevokedAt FROM device WHERE id = 1",
                transaction: tx,
                cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (deviceRow is null)
        {
            return null;
        }

        var device = deviceRow.ToRecord();
        var ahead = await FindServerAheadAsync(connection, tx, device, resume, cancellationToken).ConfigureAwait(false);
        if (ahead is null)
        {
            return null;
        }

        var now = PosTime.ToIso(PosTime.LocalNow(_clock));
        var inserted = await connection.ExecuteAsync(
            new CommandDefinition(
                "INSERT INTO numbering_blocks (installation_number, invoice_number, code, detail, detected_at)\n" +
                "VALUES (@InstallationNumber, @InvoiceNumber, @Code, @Detail, @now)\n" +
                "ON CONFLICT (installation_number) DO NOTHING",
                new { device.InstallationNumber, InvoiceNumber = ahead.Value.Invoice, Code = ServerAheadCode, Detail = ahead.Value.Detail, now },
                transaction: tx,
                cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (inserted > 0)
        {
            // Solo el primer bloqueo genera evento: el panel reintenta cada pocos segundos y
            // cada envío rechazado repite este camino mientras el bloqueo siga puesto.
            await EventLog.WriteAsync(connection, tx, _clock, EventLevel.Error, "NUMBERING_SERVER_AHEAD",
                $"Emision bloqueada: {ahead.Value.Detail}", cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
        return ahead.Value.Detail;
    }

    /// <summary>
    /// Siembra (techo, nunca rebaja) la numeración local con el estado anunciado: los contadores
    /// del terminal (<c>invoice_counters</c>, por serie) y la cadena (<c>verifactu_chain</c>,
    /// por instalación). La serie del equipo no cambia (spec 010, contrato REQ-N12): sin oráculo
    /// por serie, un counter sin su cadena viajaría al libro equivocado; se omite y se avisa.
    /// Devuelve un resumen de diagnóstico, o null si no había nada que sembrar o subir.
    /// </summary>
    internal static async Task<string?> SeedAsync(
        SqliteConnection connection,
        SqliteTransaction tx,
        PosTerminal terminal,
        TerminalResume resume,
        string now,
        CancellationToken ct)
    {
        var log = new List<string>();

        foreach (var counter in resume.Counters)
        {
            if (!IsTerminalCounter(terminal.Series, counter))
            {
                continue;
            }

            var local = await LocalCounterAsync(connection, tx, counter.Series, counter.FiscalYear, ct).ConfigureAwait(false);
            if (counter.LastSequence <= local)
            {
                continue;
            }

            await connection.ExecuteAsync(
                new CommandDefinition(
                    "INSERT INTO invoice_counters (series, fiscal_year, last_sequence, updated_at) VALUES (@Series, @FiscalYear, @LastSequence, @now)\n" +
                    "ON CONFLICT (series, fiscal_year) DO UPDATE SET last_sequence = excluded.last_sequence, updated_at = excluded.updated_at",
                    new { counter.Series, counter.FiscalYear, counter.LastSequence, now },
                    transaction: tx,
                    cancellationToken: ct)).ConfigureAwait(false);
            log.Add(string.Create(CultureInfo.InvariantCulture, $"{counter.Series}/{counter.FiscalYear}: {local} -> {counter.LastSequence}"));
        }

        var chain = resume.Chain;
        if (chain is not null && IsValidChain(chain))
        {
            var localChain = await LocalChainAsync(connection, tx, terminal.InstallationNumber, ct).ConfigureAwait(false);
            if (chain.LastChainSequence > localChain)
            {
                await connection.ExecuteAsync(
                    new CommandDefinition(
                        "INSERT INTO verifactu_chain (installation_number, last_chain_sequence, last_hash, last_generated_at, updated_at)\n" +
                        "VALUES (@InstallationNumber, @LastChainSequence, @LastHash, @LastGeneratedAt, @now)\n" +
                        "ON CONFLICT (installation_number) DO UPDATE SET last_chain_sequence = excluded.last_chain_sequence,\n" +
                        "    last_hash = excluded.last_hash, last_generated_at = excluded.last_generated_at, updated_at = excluded.updated_at",
                        new { terminal.InstallationNumber, chain.LastChainSequence, chain.LastHash, chain.LastGeneratedAt, now },
                        transaction: tx,
                        cancellationToken: ct)).ConfigureAwait(false);
                log.Add(string.Create(CultureInfo.InvariantCulture, $"cadena: {localChain} -> {chain.LastChainSequence} ({chain.LastInvoiceNumber})"));
            }
        }

        // El device_id viejo ya no está: el bloqueo (SERVER_AHEAD) deja de aplicar.
        await connection.ExecuteAsync(
            new CommandDefinition(
                "DELETE FROM numbering_blocks WHERE installation_number = @InstallationNumber",
                new { terminal.InstallationNumber },
                transaction: tx,
                cancellationToken: ct)).ConfigureAwait(false);

        return log.Count == 0 ? null : string.Join("; ", log);
    }

    /// <summary>
    /// El server va por delante (spec 010, §14): compara la cadena y los contadores locales con
    /// los anunciados. La cadena es por instalación y declara su serie propia; los contadores
    /// sólo se comparan con los de la serie vigente del equipo — la serie no cambia (REQ-N12).
    /// </summary>
    private static async Task<(string Invoice, string Detail)?> FindServerAheadAsync(
        SqliteConnection connection,
        SqliteTransaction tx,
        DeviceRecord device,
        TerminalResume resume,
        CancellationToken ct)
    {
        var chain = resume.Chain;
        if (chain is not null && IsValidChain(chain))
        {
            var localChain = await LocalChainAsync(connection, tx, device.InstallationNumber, ct).ConfigureAwait(false);
            if (chain.LastChainSequence > localChain)
            {
                return (chain.LastInvoiceNumber,
                    string.Create(CultureInfo.InvariantCulture, $"el servidor ya tiene el registro {chain.LastChainSequence} de la cadena ({chain.LastInvoiceNumber}) y este equipo va por el {localChain}"));
            }
        }

        foreach (var counter in resume.Counters)
        {
            if (!IsTerminalCounter(device.Series, counter))
            {
                continue;
            }

            var local = await LocalCounterAsync(connection, tx, counter.Series, counter.FiscalYear, ct).ConfigureAwait(false);
            if (counter.LastSequence <= local)
            {
                continue;
            }

            var invoice = InvoiceNumbering.Format(counter.Series, counter.FiscalYear, counter.LastSequence);
            return (invoice,
                string.Create(CultureInfo.InvariantCulture, $"el servidor ya tiene la factura {invoice} y este equipo va por la {local} de {counter.Series}/{counter.FiscalYear}"));
        }

        return null;
    }

    private static bool IsTerminalCounter(TerminalSeries series, TerminalResumeCounter counter) =>
        (string.Equals(counter.Series, series.Simplified, StringComparison.Ordinal) ||
            string.Equals(counter.Series, series.Complete, StringComparison.Ordinal) ||
            string.Equals(counter.Series, series.Rectifying, StringComparison.Ordinal)) &&
        counter.FiscalYear is >= 2000 and <= 9999 &&
        counter.LastSequence is >= 1 and <= InvoiceNumbering.MaxSequence;

    private static bool IsValidChain(TerminalResumeChain chain) =>
        chain.LastChainSequence >= 1 &&
        UpperHex64().IsMatch(chain.LastHash) &&
        PosTime.TryParseIso(chain.LastGeneratedAt, out _);

    private static async Task<long> LocalCounterAsync(SqliteConnection connection, SqliteTransaction tx, string series, int fiscalYear, CancellationToken ct) =>
        await connection.QuerySingleOrDefaultAsync<long?>(
            new CommandDefinition(
                "SELECT last_sequence FROM invoice_counters WHERE series = @series AND fiscal_year = @fiscalYear",
                new { series, fiscalYear },
                transaction: tx,
                cancellationToken: ct)).ConfigureAwait(false) ?? 0L;

    private static async Task<long> LocalChainAsync(SqliteConnection connection, SqliteTransaction tx, string installationNumber, CancellationToken ct) =>
        await connection.QuerySingleOrDefaultAsync<long?>(
            new CommandDefinition(
                "SELECT last_chain_sequence FROM verifactu_chain WHERE installation_number = @installationNumber",
                new { installationNumber },
                transaction: tx,
                cancellationToken: ct)).ConfigureAwait(false) ?? 0L;

    [GeneratedRegex("^[0-9A-F]{64}\\z")]
    private static partial Regex UpperHex64();
}
