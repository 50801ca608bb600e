/*
 * Runs online orders through the app harness from start to finish. Orders are posted to the
 * harness's server with StubAsync and reach the till over the sync event stream. The results are
 * checked on the board view model, on the Sale screen's side panel and on the alert sound. The
 * first test moves orders through their stages, charges an unpaid order at delivery and rejects
 * one with a reason. The second refunds a paid order, first by line and then in full, behind a PIN
 * and a reason, and checks which refunds take cash out of the till. Each flow task is awaited only
 * after its dialogs have been answered.
 */
using Avalonia.Threading;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Cash;
using ElbeVio.Pos.Sync;
using ElbeVio.Pos.Tests.App.TicketsCash;
using ElbeVio.Pos.Tests.Sync;

namespace ElbeVio.Pos.Tests.App.Tables;

/// <summary>The online orders board and the Sale side panel, with orders placed through the stand-in's /stub/orders.</summary>
public sealed class OrdersBoardTests
{
    [Fact]
    public Task Online_orders_arrive_with_the_sound_are_filtered_and_grouped_and_move_through_their_stages() => AppHarness.Run(async app =>
    {
        var sale = await app.SignInAsync();
        await Till.OpenSessionAsync(app);
        // Turns on the preference that the Sale screen's orders panel relies on; the wait on
        // sale.ShowOrdersPanel further down depends on it.
        app.Get<PosPreferences>().ShowOrdersPanel = true;
        var window = app.ShowWindow(1920, 1080);
        var board = app.Get<ServerOrdersViewModel>();
        // Starting from an empty board means every count checked later comes only from the three
        // orders posted here.
        await AppHarness.Until(() => board.IsEmpty);
        // A new server address makes the event stream connect now; a change made before it connects is not sent.
        app.Get<ServerAddress>().Change(new Uri(app.Server.BaseUrl));
        // The orders are posted only after this returns, so their events reach this till over a
        // live stream.
        await SyncHost.StreamUpAsync(app.Server, app.Get<ISyncStatus>(), app.StubAsync, 30);
        await app.StubAsync("orders", """{"channel":"online","type":"DELIVERY","customerName":"Pablo","customerPhone":"600222333","address":"Calle Sol 3","postalCode":"28013","city":"Madrid","paid":true,"lines":[{"productId":"prd_croquetas","quantity":1,"modifiers":[]}]}""");
        await app.StubAsync("orders", """{"channel":"whatsapp","type":"TAKEAWAY","customerName":"Eva","lines":[{"productId":"prd_bravas","quantity":1,"modifiers":[]}]}""");
        await app.StubAsync("orders", """{"channel":"whatsapp","type":"TAKEAWAY","customerName":"Rosa","lines":[{"productId":"prd_flan","quantity":1,"modifiers":[]}]}""");
        // Both counters must reach three. Each arriving order is announced once and plays the
        // alert sound once, so a missed or repeated event would show as a different count.
        await AppHarness.Until(() => board.Orders.Count == 3 && board.AnnouncedCount == 3, 30);
        Assert.Equal(3, app.Get<SystemAlertSound>().Plays);

        // The side panel of the Sale screen on a wide window; a row opens it on the board.
        await AppHarness.Until(() => sale.ShowOrdersPanel);
        // Runs the queued dispatcher work so that the window's texts include the panel rows before
        // they are read.
        Dispatcher.UIThread.RunJobs();
        Assert.Contains("Pablo", AppHarness.Texts(window));
        // Executing a panel row switches the page to the board and selects that order, as the next
        // two assertions check.
        sale.OpenPanelOrderCommand.Execute(board.PanelOrders.Single(o => o.Title == "Pablo"));
        Assert.Same(board, app.Page);
        Assert.Equal("Pablo", board.Selected!.Title);

        // The first chip counts every order and the others count by channel. Pablo's online order
        // gives Delivery · 1 and the two WhatsApp orders give WhatsApp · 2.
        Assert.Equal(["Todos · 3", "Delivery · 1", "WhatsApp · 2"], board.Filters.Select(f => f.Text));
        board.Filters.Single(f => f.Key == "whatsapp").SelectCommand.Execute(null);
        // With the WhatsApp filter on, the first column holds only Eva and Rosa. The titles are
        // sorted because the order of the cards is not what is checked.
        Assert.Equal(["Eva", "Rosa"], board.Columns[0].Cards.Select(c => c.Title).Order());
        board.Filters[0].SelectCommand.Execute(null);

        // A paid delivery: accepted, ready, out for delivery, delivered.
        foreach (var (action, stage) in new[] { ("ACCEPT", OrderStage.Preparing), ("READY", OrderStage.Ready), ("OUT_FOR_DELIVERY", OrderStage.Ready) })
        {
            // Each stage is read from a fresh Row lookup. OUT_FOR_DELIVERY leaves the order in
            // Ready, so only the flag checked after the loop tells the two apart.
            await board.ChangeStatusAsync(Row(board, "Pablo"), action);
            Assert.Equal(stage, Row(board, "Pablo").Stage);
        }
        Assert.True(Row(board, "Pablo").IsOutForDelivery);
        await board.ChangeStatusAsync(Row(board, "Pablo"), "DELIVERED");
        // Delivering a paid order removes it from the board.
        Assert.DoesNotContain(board.Orders, o => o.Title == "Pablo");

        // Unpaid: delivering is refused and offers to charge it now.
        await board.ChangeStatusAsync(Row(board, "Eva"), "ACCEPT");
        await board.ChangeStatusAsync(Row(board, "Eva"), "READY");
        // This is not awaited yet. Because Eva's order is unpaid, the delivery stops at a
        // confirmation, and the task ends only after the payment dialog is confirmed.
        var delivering = board.ChangeStatusAsync(Row(board, "Eva"), "DELIVERED");
        Assert.Equal("Cobrar ahora", (await app.DialogAsync<ConfirmDialogViewModel>()).ConfirmText);
        await Till.OkAsync(app);
        var pay = await app.DialogAsync<PaymentViewModel>();
        // Ten euros tendered cover the order, and the charge is issued as a TA1- ticket that
        // appears on the Sale banner.
        pay.Tendered.SetCents(1_000);
        pay.ConfirmCommand.Execute(null);
        await delivering;
        Assert.True(Row(board, "Eva").IsPaid);
        Assert.StartsWith("Ticket TA1-", sale.BannerText);
        // Charging did not deliver the order, since the Row lookup above still finds it. This
        // second DELIVERED completes it now that it is paid.
        await board.ChangeStatusAsync(Row(board, "Eva"), "DELIVERED");

        // Rejected with a reason.
        var rejecting = board.ChangeStatusAsync(Row(board, "Rosa"), "REJECT");
        // REJECT waits for a reason; once one is given, Rosa's order is removed and the board is
        // empty.
        await Till.ReasonAsync(app, "Cocina cerrada");
        await rejecting;
        Assert.Empty(board.Orders);
    });

    [Fact]
    public Task A_paid_order_is_refunded_by_line_and_whole_after_a_PIN_and_a_reason_with_the_cash_out_of_the_till() => AppHarness.Run(async app =>
    {
        // Signs in as usr_marta but opens the cash session for usr_ana with a 10_000 cent float,
        // so the cash refunds below have an open till to leave.
        await app.SignInAsync("usr_marta", "3456");
        var session = await app.Get<ICashRegister>().OpenAsync("usr_ana", 10_000);
        // Juan paid in cash for two croquetas and one bravas. The amounts asserted below put one
        // croqueta at 700 cents and the bravas at 650 (1_350 − 700).
        await app.StubAsync("orders", """{"channel":"online","type":"TAKEAWAY","customerName":"Juan","paid":true,"paymentMethod":"CASH","lines":[{"productId":"prd_croquetas","quantity":2,"modifiers":[]},{"productId":"prd_bravas","quantity":1,"modifiers":[]}]}""");
        // Web is paid but has no payment method; this is the order whose cancellation leaves the
        // till untouched.
        await app.StubAsync("orders", """{"channel":"online","type":"TAKEAWAY","customerName":"Web","paid":true,"lines":[{"productId":"prd_flan","quantity":1,"modifiers":[]}]}""");
        app.Shell.GoServerOrdersCommand.Execute(null);
        var board = await app.PageAsync<ServerOrdersViewModel>();
        await AppHarness.Until(() => board.Orders.Count == 2, 30);

        board.Select(Row(board, "Juan"));
        var refunding = board.RefundLineCommand.ExecuteAsync(null);
        // The first choice picks Juan's first line, the croquetas, and the second picks a quantity
        // of one.
        await Till.AnswerAsync<ChoiceDialogViewModel>(app, d => d.Pick(Row(board, "Juan").Order.Lines[0].Id));
        await Till.AnswerAsync<ChoiceDialogViewModel>(app, d => d.Pick("1"));
        // The refund asks for the PIN before the reason. 1234 is the manager's PIN in the table
        // tests as well.
        await TablesTests.Pin(app, "1234");
        await Till.ReasonAsync(app, "Producto en mal estado");
        // One croqueta refunded in cash means handing 7,00 € to the customer, and this is
        // confirmed before the refund ends.
        Assert.StartsWith("Entrega 7,00 € en efectivo al cliente", (await app.DialogAsync<ConfirmDialogViewModel>()).Message);
        await Till.OkAsync(app);
        await refunding;

        board.Select(Row(board, "Juan"));
        // Cancelling the whole order after the line refund returns only what is left: one croqueta
        // at 700 plus the bravas at 650, which is the 1_350 checked below.
        var cancelling = board.CancelOrderCommand.ExecuteAsync(null);
        await TablesTests.Pin(app, "1234");
        await Till.ReasonAsync(app, "Devolución del cliente");
        await Till.OkAsync(app);
        await cancelling;
        var movements = await app.Get<ICashRegister>().ListMovementsAsync(session.CashSessionId);
        // Both refunds are outgoing till movements, in order: first the line refund, then the rest
        // of the order.
        Assert.Equal([(CashMovementDirection.Out, 700L), (CashMovementDirection.Out, 1_350L)], movements.Select(m => (m.Direction, m.AmountCents)));
        Assert.All(movements, m => Assert.Equal("Devolución pedido #1", m.Reason));

        // Paid online: the money goes back through the panel, not the till.
        board.Select(Row(board, "Web"));
        cancelling = board.CancelOrderCommand.ExecuteAsync(null);
        await TablesTests.Pin(app, "1234");
        await Till.ReasonAsync(app, "Pedido duplicado");
        // The cashier is told that the money goes back through the online panel, so no cash leaves
        // the till.
        Assert.Contains("se devuelve desde el panel", (await app.DialogAsync<ConfirmDialogViewModel>()).Message);
        await Till.OkAsync(app);
        await cancelling;
        // There are still two movements, because the online refund added none.
        Assert.Equal(2, (await app.Get<ICashRegister>().ListMovementsAsync(session.CashSessionId)).Count);
        Assert.Empty(board.Orders);
    });

    /// <summary>
    /// Single throws if no order, or more than one, has this title, so every lookup also asserts
    /// that the title is unique on the board.
    /// </summary>
    private static ServerOrderRowViewModel Row(ServerOrdersViewModel board, string title) => board.Orders.Single(o => o.Title == title);
}
