/*
 * Runs the data layer against a real encrypted SQLite file in a fresh temporary folder. The folder
 * is started by AddPosData and InitializePosDataAsync before each test and deleted after it. A
 * settable clock stands in as the TimeProvider, so retry times can be moved forward. Issuing a
 * sale needs a pairing from PairAsync, which supplies series A1 and the CIF, and then an open cash
 * session. Draft builds single-line cash sales for these tests. The tests cover key handling,
 * numbering and chaining, cash sessions, parked tickets, cart backups and the outboxes' backoff.
 */
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Numbering;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Data;
using ElbeVio.Pos.Data.Cash;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Data.Security;
using ElbeVio.Pos.Data.Storage;
using Microsoft.Extensions.DependencyInjection;

namespace ElbeVio.Pos.Tests.Data;

/// <summary>The local data part as the program starts it: AddPosData, then InitializePosDataAsync, on a temporary folder.</summary>
public sealed class PosDataTests : IAsyncLifetime
{
    /// <summary>
    /// The issuer CIF for the pairing, and the one the hash check recomputes with.
    /// </summary>
    private const string Cif = "89890001K";
    /// <summary>
    /// A new GUID for each test instance keeps tests from sharing a database.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "elbevio-data-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// A fixed start time yields the 2026 numbers in the "TA1-2026-" form; Advance moves this clock
    /// for the backoff checks.
    /// </summary>
    private readonly TestClock _clock = new(new DateTimeOffset(2026, 3, 10, 10, 0, 0, TimeSpan.Zero));
    private ServiceProvider _services = null!;

    private T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    public async Task InitializeAsync()
    {
        var services = new ServiceCollection();
        services.AddSingleton<TimeProvider>(_clock);
        services.AddPosData(o =>
        {
            o.DataDirectory = _dir;
            // Keeps the development master key inside the temporary folder, so it is deleted with
            // the folder.
            o.DevMasterKeyPath = Path.Combine(_dir, "dev", "master.key");
        });
        _services = services.BuildServiceProvider();
        // Must run before any store is used. It brings the schema to the latest version and writes
        // the key files.
        await _services.InitializePosDataAsync();
    }

    public async Task DisposeAsync()
    {
        // Clears the database's pooled connections first, so none still holds the file when the
        // folder is deleted.
        Get<PosDatabase>().ClearPool();
        await _services.DisposeAsync();
        Directory.Delete(_dir, recursive: true);
    }

    [Fact]
    public async Task Start_migrates_an_encrypted_database_that_only_its_own_key_opens()
    {
        Assert.IsType<DevFileSecretProtector>(Get<ISecretProtector>());
        // Pins the size of the key file that the start writes.
        Assert.Equal(61, new FileInfo(Path.Combine(_dir, "pos.key")).Length);

        await using (var connection = await Get<IPosDatabase>().OpenAsync())
        {
            var cmd = connection.CreateCommand();
            cmd.CommandText = "PRAGMA user_version";
            // user_version equal to LatestSchemaVersion shows the migrations ran to the end.
            Assert.Equal(PosDatabase.LatestSchemaVersion, Convert.ToInt32(await cmd.ExecuteScalarAsync()));
            cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name IN ('device','catalog','sales','invoice_counters','verifactu_chain','numbering_blocks','ticket_invoices','cash_sessions','cash_events','cash_movement_keys','event_log','cart_backup','parked_tickets','open_orders_cache','stock_cache')";
            // All 15 listed tables must exist.
            Assert.Equal(15L, await cmd.ExecuteScalarAsync());
        }
        Assert.Contains(await Get<IEventLog>().ListRecentAsync(), e => e.Kind == "APP_STARTED" && e.Message.Contains("cifrada"));

        var path = Path.Combine(_dir, "pos.db");
        Get<PosDatabase>().ClearPool();
        var header = new byte[16];
        await using (var file = File.OpenRead(path)) await file.ReadExactlyAsync(header);
        // A plain SQLite file begins with the 16-byte header "SQLite format 3\0", so an encrypted
        // file must not.
        Assert.NotEqual("SQLite format 3\0", System.Text.Encoding.ASCII.GetString(header));

        // A different 64-character key. The query sits inside the assert too, because the failure
        // may only show once the file is read.
        var wrongKey = new PosDatabase(new PosDatabaseOptions { DatabasePath = path }, new StaticDatabaseKeyProvider(new string('A', 64)));
        var ex = await Assert.ThrowsAsync<InvalidOperationException>(async () =>
        {
            await using var connection = await wrongKey.OpenAsync();
            var cmd = connection.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM sales";
            await cmd.ExecuteScalarAsync();
        });
        Assert.StartsWith("La base local no se puede abrir con su contraseña", ex.Message);

        // The provider points at a key file that does not exist. Opening must fail without
        // creating it.
        var noKeyFile = new PosDatabase(new PosDatabaseOptions { DatabasePath = path },
            new ProtectedFileDatabaseKeyProvider(Path.Combine(_dir, "other.key"), Get<ISecretProtector>()));
        ex = await Assert.ThrowsAsync<InvalidOperationException>(() => noKeyFile.OpenAsync());
        Assert.StartsWith("Falta la clave de la base local (other.key)", ex.Message);
        Assert.False(File.Exists(Path.Combine(_dir, "other.key")));
    }

    [Fact]
    public async Task Issuing_numbers_and_chains_sales_and_recognises_a_repeated_sale_id()
    {
        await PairAsync();
        await Get<ICashRegister>().OpenAsync("u1", 10000);
        var issuer = Get<ISaleIssuer>();

        var firstDraft = Draft(PosIds.New(), 1250);
        var first = await issuer.IssueAsync(firstDraft);
        var second = await issuer.IssueAsync(Draft(PosIds.New(), 800));
        // Issuing the same draft again, with the same SaleId, returns the stored sale. It uses no
        // new number, so the next sale is 000003 and the store holds three sales.
        var again = await issuer.IssueAsync(firstDraft);

        Assert.False(first.AlreadyExisted);
        Assert.Equal("TA1-2026-000001", first.Sale.Invoice.Number);
        Assert.Equal("TA1-2026-000002", second.Sale.Invoice.Number);
        // The first sale of the chain has no previous hash, and each later sale points at the hash
        // before it.
        Assert.Null(first.Sale.Verifactu.PreviousHash);
        Assert.Equal(first.Sale.Verifactu.Hash, second.Sale.Verifactu.PreviousHash);
        Assert.Equal(2, second.Sale.Verifactu.ChainSequence);
        Assert.Equal(SaleBuilder.ComputeHash(second.Sale, Cif), second.Sale.Verifactu.Hash);

        Assert.True(again.AlreadyExisted);
        Assert.Equal(first.Sale.Invoice.Number, again.Sale.Invoice.Number);
        Assert.Equal("TA1-2026-000003", (await issuer.IssueAsync(Draft(PosIds.New(), 100))).Sale.Invoice.Number);
        Assert.Equal(3, (await Get<ISalesStore>().ListRecentAsync()).Count);
    }

    [Fact]
    public async Task Issuing_without_an_open_cash_session_fails_and_writes_nothing()
    {
        await PairAsync();
        // Fails before anything is stored: the store stays empty.
        await Assert.ThrowsAsync<NoOpenCashSessionException>(() => Get<ISaleIssuer>().IssueAsync(Draft(PosIds.New(), 500)));
        Assert.Empty(await Get<ISalesStore>().ListRecentAsync());
    }

    [Fact]
    public async Task Cash_session_opens_takes_movements_and_closes_with_its_z_report()
    {
        await PairAsync();
        var register = Get<ICashRegister>();
        var open = await register.OpenAsync("u1", 10000);
        // A second open while a session is already open is refused.
        await Assert.ThrowsAsync<PosException>(() => register.OpenAsync("u1", 0));
        await Get<ISaleIssuer>().IssueAsync(Draft(PosIds.New(), 1250));
        await register.AddMovementAsync("u1", CashMovementDirection.In, 2000, "Cambio");
        Assert.NotNull(await register.AddMovementOnceAsync("k1", "u1", CashMovementDirection.Out, 500, "Proveedor"));
        // A repeated key "k1" returns null and adds nothing.
        Assert.Null(await register.AddMovementOnceAsync("k1", "u1", CashMovementDirection.Out, 500, "Proveedor"));

        // The float of 10000, plus the 1250 cash sale, plus 2000 in, minus 500 out, makes 12750.
        // The duplicate movement is not counted.
        Assert.Equal(12750, (await register.PreviewZReportAsync()).ExpectedCashCents);
        var closed = await register.CloseAsync("u1", 12700);

        // 12700 counted minus 12750 expected gives -50.
        Assert.Equal(-50, closed.DifferenceCents);
        Assert.Null(await register.GetOpenSessionAsync());
        var session = Assert.Single(await register.ListClosedSessionsAsync());
        Assert.Equal(open.CashSessionId, session.CashSessionId);
        Assert.Equal(12750, session.ZReport!.ExpectedCashCents);
        Assert.Equal(1250, session.ZReport.CashCents);
        Assert.Equal(2000, session.ZReport.MovementsInCents);
        Assert.Equal(500, session.ZReport.MovementsOutCents);
        Assert.Equal(1, session.ZReport.SalesCount);
        // Movements are listed in the order they were added, and the duplicate is absent.
        Assert.Equal(new[] { "Cambio", "Proveedor" }, (await register.ListMovementsAsync(open.CashSessionId)).Select(m => m.Reason));
        // Once the session is closed, movements are refused.
        await Assert.ThrowsAsync<NoOpenCashSessionException>(() => register.AddMovementAsync("u1", CashMovementDirection.In, 1, "x"));
    }

    [Fact]
    public async Task Parked_ticket_is_taken_once()
    {
        var store = Get<IParkedTicketStore>();
        var parked = await store.ParkAsync(new ParkedTicketDraft("u1", "  Mesa 4  ", 3, 1550, "{\"lines\":[]}") { TableId = "t4", TableName = "M4" });

        // The label is stored trimmed.
        Assert.Equal("Mesa 4", Assert.Single(await store.ListActiveAsync()).Label);
        var taken = await store.TakeAsync(parked.ParkedId, "u2");
        Assert.Equal(ParkedTicketStatus.Recovered, taken!.Status);
        Assert.Equal(("t4", 1550L, "{\"lines\":[]}"), (taken.TableId, taken.TotalCents, taken.PayloadJson));
        // Taking a ticket a second time returns null, and the ticket is no longer counted as
        // active.
        Assert.Null(await store.TakeAsync(parked.ParkedId, "u2"));
        Assert.Equal(0, await store.CountActiveAsync());
    }

    [Fact]
    public async Task Cart_backup_after_a_crash_becomes_a_parked_ticket_unless_it_was_charged()
    {
        var backups = Get<ICartBackupStore>();
        // This backup has no ChargingSaleId, so it counts as a cart that was never charged.
        await backups.SaveAsync(new CartBackup("u1", 2, 900, "{\"lines\":[1,2]}") { TableName = "M2" });

        var recovered = await backups.RecoverToParkedAsync();
        // Recovery turns the backup into an active parked ticket with RecoveredLabel, keeping its
        // table and total, and removes the backup.
        Assert.Equal((ICartBackupStore.RecoveredLabel, ParkedTicketStatus.Active, "M2", 900L), (recovered!.Label, recovered.Status, recovered.TableName, recovered.TotalCents));
        Assert.Null(await backups.GetAsync());
        Assert.Single(await Get<IParkedTicketStore>().ListActiveAsync());

        // Only this half issues a sale, so only this half needs pairing and a session.
        await PairAsync();
        await Get<ICashRegister>().OpenAsync("u1", 0);
        var sale = await Get<ISaleIssuer>().IssueAsync(Draft(PosIds.New(), 900));
        // A backup that names an issued sale is not recovered, and the parked list stays at one.
        await backups.SaveAsync(new CartBackup("u1", 2, 900, "{}") { ChargingSaleId = sale.Sale.SaleId });
        Assert.Null(await backups.RecoverToParkedAsync());
        Assert.Single(await Get<IParkedTicketStore>().ListActiveAsync());
    }

    [Fact]
    public async Task Outboxes_list_due_items_in_order_and_back_off_after_a_failed_attempt()
    {
        await PairAsync();
        var open = await Get<ICashRegister>().OpenAsync("u1", 0);
        var sale = await Get<ISaleIssuer>().IssueAsync(Draft(PosIds.New(), 300));
        var cash = Get<ICashOutbox>();
        var sales = Get<ISalesOutbox>();

        // A sale waits for its session's OPEN event.
        Assert.Empty(await sales.GetDueAsync());
        // Only the session's OPEN event is due; the sale waits until that event is accepted.
        var due = Assert.Single(await cash.GetDueAsync());
        Assert.Equal((open.EventId, CashEventType.Open), (due.EventId, due.Type));

        await cash.MarkSendingAsync([due.EventId]);
        await cash.MarkAttemptFailedAsync([due.EventId], "NETWORK", "sin red");
        // After one failure the event is not due at once, but it is due again within 5 seconds,
        // now with one attempt.
        Assert.Empty(await cash.GetDueAsync());
        _clock.Advance(TimeSpan.FromSeconds(5));
        Assert.Equal(1, Assert.Single(await cash.GetDueAsync()).Attempts);

        Assert.Equal(SyncStatus.Created, await cash.ApplyResultAsync(new CashResult { EventId = due.EventId, Status = BatchItemStatus.Created }));
        // Once the OPEN event is marked Created, the sale becomes due.
        var dueSale = Assert.Single(await sales.GetDueAsync());
        Assert.Equal(sale.Sale.SaleId, dueSale.SaleId);

        await sales.MarkSendingAsync([dueSale.SaleId]);
        await sales.MarkAttemptFailedAsync([dueSale.SaleId], "NETWORK", "sin red");
        await sales.MarkSendingAsync([dueSale.SaleId]);
        await sales.MarkAttemptFailedAsync([dueSale.SaleId], "NETWORK", "sin red");
        var stored = await Get<ISalesStore>().GetAsync(dueSale.SaleId);
        Assert.Equal((SyncStatus.Pending, 2, "NETWORK"), (stored!.SyncStatus, stored.Attempts, stored.LastErrorCode));
        // The clock has not moved since the first failure, so the second failure set a 10-second
        // wait. The sale stays Pending with 2 attempts.
        Assert.Equal(_clock.GetUtcNow().AddSeconds(10), stored.NextAttemptAt);
        Assert.Empty(await sales.GetDueAsync());
        // Only the sale is still counted, since the OPEN event was accepted.
        Assert.Equal(new OutboxCounts(1, 0, 0, 0), await Get<IOutboxStatus>().GetCountsAsync());
    }

    /// <summary>
    /// Stores a pairing for series "A1" with the test CIF and the clock's time, as issuing needs.
    /// </summary>
    private Task PairAsync() => Get<IDeviceStore>().SavePairingAsync(new PairResponse
    {
        DeviceId = "dev-1",
        DeviceToken = "secret-token",
        Terminal = new PosTerminal
        {
            Id = "term-1", Name = "Caja 1", Kind = "pos", SeriesCode = "A1", InstallationNumber = "INST-1",
            Series = InvoiceNumbering.TerminalSeriesSet("A1"),
        },
        Restaurant = new PairRestaurant { Id = "r1", Slug = "casa", Name = "Casa Elbe", LegalName = "Casa Elbe SL", Cif = Cif },
        ServerTime = _clock.GetUtcNow(),
    });

    /// <summary>
    /// One line at 10 % VAT, paid in cash for exactly its price, with no tendered amount, so
    /// payments always equal the total.
    /// </summary>
    private static SaleDraft Draft(string saleId, long cents) => new()
    {
        SaleId = saleId,
        TpvUserId = "u1",
        OrderType = SaleOrderType.Counter,
        Lines = [new SaleLineDraft { ProductId = "p1", Name = "Menú", Quantity = 1, UnitPriceCents = cents, TaxRate = 10 }],
        Payments = [new SalePaymentDraft(PaymentMethod.Cash, cents)],
    };

    /// <summary>
    /// Only GetUtcNow is overridden; time moves only when Advance is called.
    /// </summary>
    private sealed class TestClock(DateTimeOffset now) : TimeProvider
    {
        private DateTimeOffset _now = now;
        public override DateTimeOffset GetUtcNow() => _now;
        public void Advance(TimeSpan by) => _now += by;
    }
}
