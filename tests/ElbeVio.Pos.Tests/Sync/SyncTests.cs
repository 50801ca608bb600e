using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Data.Cash;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Sync;
using ElbeVio.Pos.Sync.Http;
using ElbeVio.Pos.Sync.Services;
using ElbeVio.Pos.Tests.App;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ElbeVio.Pos.Tests.Sync;

/// <summary>The sync part as the program joins it, against the stand-in server on loopback.</summary>
public sealed class SyncTests
{
    [Fact]
    public async Task Pairing_with_the_code_stores_the_device_fetches_the_catalog_and_then_the_stock()
    {
        await using var t = await SyncHost.StartAsync(pair: false);
        var pairing = t.Get<IPairingService>();

        // "135790" is not SyncHost.Code, so the server refuses it with the pairing error, and the
        // till must still report itself unpaired afterwards.
        var wrong = await Assert.ThrowsAsync<PosApiException>(() => pairing.PairAsync("135790"));
        Assert.Equal(PosErrorCodes.PairingCodeInvalid, wrong.Code);
        Assert.False(await pairing.IsPairedAsync());

        await pairing.PairAsync(SyncHost.Code);
        // The device record is stored by the pairing itself, so it can be read straight away
        // without any waiting.
        Assert.Equal("term_1", (await t.Get<IDeviceStore>().GetAsync())!.TerminalId);
        var catalog = await t.Get<ICatalogService>().GetLocalAsync();
        Assert.Contains(catalog.Products, p => p.Id == "prd_cana");
        Assert.Equal(t.Server.State.CatalogEtag, t.Get<ISyncStatus>().Current.CatalogETag);

        // The new catalog asks for the stock: low-stock ingredients and the tracked dishes.
        var stock = t.Get<IStockService>();
        // The stock is fetched in the background after the catalog arrives, so the test polls
        // until both the product stock and the low-stock list have been loaded.
        await AppHarness.Until(() => Task.FromResult(stock.IsProductStockFresh && stock.Current.LowStockFetchedAt is not null));
        Assert.Equal(0, stock.Current.For("prd_refresco")!.StockQuantity);
        Assert.Contains(stock.Current.LowStock, i => i.Id == "ing_leche");
    }

    [Fact]
    public async Task Outbox_keeps_work_pending_while_the_server_is_unreachable_then_uploads_cash_first()
    {
        await using var t = await SyncHost.StartAsync();
        // DeadAddress frees its port again right away, so every request fails with a network error
        // instead of reaching a server.
        t.SetServer(SyncHost.DeadAddress());
        // The float is 10000 cents; the sale is 2 × 250 = 500 cents, paid in cash for the exact
        // amount.
        await t.Get<ICashRegister>().OpenAsync("usr_luis", 10000);
        var issued = await t.Get<ISaleIssuer>().IssueAsync(new SaleDraft
        {
            TpvUserId = "usr_luis",
            OrderType = SaleOrderType.Counter,
            Lines = [new SaleLineDraft { ProductId = "prd_cana", Name = "Caña", Quantity = 2, UnitPriceCents = 250, TaxRate = 10 }],
            Payments = [new SalePaymentDraft(PaymentMethod.Cash, 500)],
        });
        var sales = t.Get<ISalesStore>();
        var outbox = t.Get<IOutboxStatus>();

        // A network error leaves the cash opening pending, and the sale waits for it.
        await t.Get<ISyncEngine>().SyncNowAsync();
        Assert.Equal(new OutboxCounts(1, 1, 0, 0), await outbox.GetCountsAsync());
        Assert.Equal(ConnectionState.Offline, t.Get<ISyncStatus>().Current.Connection);

        // Back online, both go up in one pass, without waiting out their retry delay.
        t.SetServer(new Uri(t.Server.BaseUrl));
        // Four seconds is far shorter than a retry delay, so reaching empty counts this quickly
        // shows that the return of the server ends the wait, not the backoff.
        await AppHarness.Until(async () => (await outbox.GetCountsAsync()) == new OutboxCounts(0, 0, 0, 0), seconds: 4);
        var stored = (await sales.GetAsync(issued.Sale.SaleId))!;
        Assert.Equal(SyncStatus.Created, stored.SyncStatus);
        // The server knew the cash session when the sale arrived: cash went first.
        Assert.DoesNotContain(SaleWarningCodes.CashSessionUnknown, stored.Warnings);
        Assert.NotNull(t.Get<ISyncStatus>().Current.LastSyncAt);

        // Sending the same payload again is answered as a duplicate and not stored a second time.
        var again = await t.Get<IPosApiClient>().PostSalesAsync([issued.PayloadJson]);
        Assert.Equal(BatchItemStatus.Duplicate, again.Results.Single().Status);
    }

    [Fact]
    public async Task A_heartbeat_with_another_catalog_etag_refreshes_the_catalog_and_one_that_says_revoked_revokes_the_till()
    {
        // The stream stays unconnected (it found the till unpaired and waits), so only the
        // heartbeat can tell of the change.
        await using var t = await SyncHost.StartAsync(o =>
        {
            // Beats every 200 ms make the heartbeat the only channel that can report the new
            // catalog ETag within the test.
            o.HeartbeatInterval = TimeSpan.FromMilliseconds(200);
            o.StreamReconnectDelay = TimeSpan.FromMinutes(10);
        });

        // The price moves from 250 to 300 cents, which gives the server a new catalog ETag.
        await t.StubAsync("products/prd_cana/price", """{"priceCents":300}""");

        var catalog = t.Get<ICatalogService>();
        await AppHarness.Until(async () => (await catalog.GetLocalAsync()).Products.Single(p => p.Id == "prd_cana").PriceCents == 300);

        // A revoked device's heartbeat reply carries the command alone and leaves every other field out.
        await using var server = WebApplication.Create();
        // Port 0 lets the system pick a free port; the test reads the bound address back once the
        // server has started.
        server.Urls.Add("http://127.0.0.1:0");
        server.MapPost("/api/pos/v1/heartbeat", () => Results.Text("""{"commands":["revoked"]}""", "application/json"));
        await server.StartAsync();
        t.SetServer(new Uri(server.Urls.First()));

        // Called directly so the test does not have to wait for the next beat; the ClockWarning
        // check shows that a reply without a server time raises no warning.
        await t.Get<HeartbeatService>().SendAsync();
        var state = t.Get<ISyncStatus>().Current;
        Assert.Equal(ConnectionState.Revoked, state.Connection);
        Assert.False(state.ClockWarning);
        Assert.False(await t.Get<IPairingService>().IsPairedAsync());
    }

    [Fact]
    public async Task The_stream_refreshes_the_catalog_on_catalog_changed_and_revokes_on_device_revoked()
    {
        // The heartbeat's next beat is a minute away and a dropped stream waits ten: within the
        // test only the open stream speaks.
        await using var t = await SyncHost.StartAsync(o =>
        {
            o.StreamReconnectDelay = TimeSpan.FromMinutes(10);
            o.StockRefreshDebounce = TimeSpan.FromMinutes(10);
        });
        // A new server address makes the stream connect at once.
        t.SetServer(new Uri(t.Server.BaseUrl));

        var state = t.Get<ISyncStatus>();
        // Waits until the stream delivers a price change, because events sent before it connects
        // are lost.
        await SyncHost.StreamUpAsync(t.Server, state, t.StubAsync);

        // With the heartbeat a minute away and reconnects ten minutes away, only the open stream
        // can carry the revocation to the till within five seconds.
        await t.StubAsync("devices/revoke");
        await AppHarness.Until(async () => state.Current.Connection == ConnectionState.Revoked
            && !await t.Get<IPairingService>().IsPairedAsync(), seconds: 5);
    }

    [Fact]
    public async Task Table_accounts_open_add_a_round_and_a_stale_version_gets_the_current_account()
    {
        await using var t = await SyncHost.StartAsync();
        var accounts = t.Get<ITableAccountsService>();
        await accounts.RefreshAsync();

        var opened = await accounts.OpenAsync(new OpenAccountRequest
        {
            TpvUserId = "usr_marta", ClientRequestId = PosIds.New(), OrderType = SaleOrderType.Table, TableId = "tbl_1", Guests = 2,
            Lines = [new AccountLineInput { ProductId = "prd_cana", Quantity = 2 }],
        });
        var round = new AddRoundRequest
        {
            TpvUserId = "usr_marta", ExpectedVersion = opened.Account.Version, ClientRequestId = PosIds.New(),
            Lines = [new AccountLineInput { ProductId = "prd_bravas", Quantity = 1 }], SendToKitchen = true,
        };
        // The account now holds the opening line and the round's line, so it has two lines, and
        // the cached table shows the new version.
        var added = await accounts.AddRoundAsync(opened.Account.Id, round);
        Assert.Equal(2, added.Account.Lines.Count);
        Assert.Equal(added.Account.Version, accounts.Current!.ForTable("tbl_1")!.Version);

        // The round still expects the version from before it was added, which makes it stale; a
        // new ClientRequestId keeps it from matching the request that already succeeded.
        var stale = await Assert.ThrowsAsync<PosApiException>(() =>
            accounts.AddRoundAsync(opened.Account.Id, round with { ClientRequestId = PosIds.New() }));
        Assert.Equal(PosErrorCodes.OrderConflict, stale.Code);
        Assert.Equal(AccountConflictReasons.VersionMismatch, stale.Conflict!.Reason);
        // The conflict carries the account as it stands now, with the version the first round
        // produced.
        Assert.Equal(added.Account.Version, stale.Conflict.Account!.Version);
    }
}
