/*
 * Covers the Cash screen's drawer session through the app harness. It opens the session with a
 * counted float, moves cash in and out, and works out the expected cash from sales and refunds. It
 * prints the X report, then closes with warnings, prints the Z report and keeps it in the history.
 * Commands that open dialogs are started without awaiting, their dialogs are answered with the
 * shared Till helpers, and the command task is awaited last. Sales are issued with SellAsync
 * outside the screen and picked up by a refresh.
 */
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Data.Cash;
using ElbeVio.Pos.Sync;
using static ElbeVio.Pos.Tests.App.TicketsCash.Till;

namespace ElbeVio.Pos.Tests.App.TicketsCash;

/// <summary>The Cash screen: the drawer session from its float to its Z, and its history.</summary>
public sealed class CashTests
{
    /// <summary>
    /// Navigates to the Cash page and waits for its first load to finish, so what is read next is
    /// loaded state.
    /// </summary>
    private static async Task<CashViewModel> CashAsync(AppHarness app)
    {
        app.Shell.GoCashCommand.Execute(null);
        var cash = await app.PageAsync<CashViewModel>();
        await AppHarness.Until(() => !cash.IsLoading);
        return cash;
    }

    /// <summary>
    /// Answers the amount dialog and then the reason dialog that a cash in or cash out raises, in
    /// that order, and then waits for the move to end.
    /// </summary>
    private static async Task MoveAsync(AppHarness app, Task move, long cents, string reason)
    {
        await AnswerAsync<AmountDialogViewModel>(app, d =>
        {
            d.Entry.SetCents(cents);
            d.ConfirmCommand.Execute(null);
        });
        await ReasonAsync(app, reason);
        await move;
    }

    [Fact]
    public Task Opens_with_a_counted_float_moves_cash_and_prints_the_running_X() => AppHarness.Run(async app =>
    {
        await app.SignInAsync();
        var cash = await CashAsync(app);
        Assert.True(cash.IsClosed);

        var opening = cash.OpenCashCommand.ExecuteAsync(null);
        var amount = await app.DialogAsync<AmountDialogViewModel>();
        // Counting from the amount dialog opens the count dialog, and the counted total is written
        // back into the amount entry.
        var counting = amount.CountCashCommand.ExecuteAsync(null);
        await AnswerAsync<CashCountDialogViewModel>(app, d =>
        {
            // Two 5_000 cent notes plus five 200 cent coins make 10_000 + 1_000 = 11_000, the
            // amount checked next.
            d.SetCount(5_000, 2);
            d.SetCount(200, 5);
            d.ConfirmCommand.Execute(null);
        });
        await counting;
        Assert.Equal(11_000, amount.Entry.Cents);
        amount.ConfirmCommand.Execute(null);
        await opening;
        Assert.True(cash.IsOpen);
        // The counted total is stored as the session's opening count.
        Assert.Equal(11_000, (await app.Get<ICashRegister>().GetOpenSessionAsync())!.OpeningCount!.TotalCents);

        await MoveAsync(app, cash.CashInCommand.ExecuteAsync(null), 2_000, "Cambio para el cajón");
        await MoveAsync(app, cash.CashOutCommand.ExecuteAsync(null), 500, "Hielo");
        // Expected cash: float, movements, cash sales and cash refunds; a card sale stays out.
        var sale = await SellAsync(app, PaymentMethod.Cash, Cana(3), Agua(2));
        await SellAsync(app, PaymentMethod.Card, Bravas(1));
        // A local partial refund of one caña from the cash sale returns 250 cents in cash.
        await app.Get<CheckoutService>().IssueLocalAsync(RefundDrafts.PartialRefundOf(sale, [new(sale.Lines[0].LineId, 1)], "usr_ana"));
        await cash.RefreshCommand.ExecuteAsync(null);

        // 11_000 float + 2_000 in − 500 out + 1_110 cash sale − 250 refund = 13_360. The 650 card
        // sale is left out.
        Assert.Equal(Eur(11_000 + 2_000 - 500 + 1_110 - 250), cash.ExpectedCashText);
        // Three movements: the cash in, the cash out and the refund. Only the cash in is incoming.
        Assert.Equal(3, cash.Movements.Count);
        Assert.Single(cash.Movements, m => m.IsIn);
        Assert.Equal("−" + Eur(250), Assert.Single(cash.Movements, m => m.IsRefund).AmountText);
        // The card sale appears only in the summary, under Tarjeta.
        Assert.Contains(new SummaryRow("Tarjeta", Eur(650)), cash.Summary);

        await cash.PrintPreviewCommand.ExecuteAsync(null);
        var x = Assert.Single(Prints(app, "arqueo"));
        Assert.Contains("Entradas de caja", x);
        // The X report shows the same 13_360 expected cash.
        Assert.Contains(Eur(13_360), x);
        await OutboxEmptyAsync(app);
    });

    [Fact]
    public Task Closes_warned_of_parked_tickets_and_open_accounts_prints_the_Z_and_keeps_it_in_the_history() => AppHarness.Run(async app =>
    {
        await app.SignInAsync();
        // A 10_000 float plus a cash sale of two cañas gives the 10_500 in the Z, with the 650
        // card sale left out.
        await OpenSessionAsync(app, 10_000);
        await SellAsync(app, PaymentMethod.Cash, Cana(2));
        await SellAsync(app, PaymentMethod.Card, Bravas(1));
        var parked = app.Get<ParkedTickets>();
        // A ticket is parked directly in storage so that closing runs into the parked-ticket
        // warning.
        await parked.ParkAsync("usr_ana", "Barra", new ParkedTicketPayload { Lines = [new() { ProductId = "prd_flan", Name = "Flan", UnitPriceCents = 400, TaxRate = 10, Quantity = 1 }] }, 400);
        // The table account is opened only once the till reports that it is online.
        await AppHarness.Until(() => app.Get<ISyncStatus>().Current.Connection == ConnectionState.Online);
        await app.Get<ITableAccountsService>().OpenAsync(new OpenAccountRequest
        {
            TpvUserId = "usr_ana", ClientRequestId = PosIds.New(), OrderType = SaleOrderType.Table, TableId = "tbl_1",
            Lines = [new AccountLineInput { ProductId = "prd_burger", Quantity = 1 }],
        });
        var cash = await CashAsync(app);
        Assert.True(cash.HasParked);
        Assert.Equal("Mesa 1", Assert.Single(cash.OpenAccounts).Title);

        // Going back at the parked-tickets warning closes nothing.
        var declined = cash.CloseCashCommand.ExecuteAsync(null);
        // Cancelling the first warning ends the close, with the session still open and the parked
        // ticket kept.
        await AnswerAsync<ConfirmDialogViewModel>(app, d => d.CancelCommand.Execute(null));
        await declined;
        Assert.True(cash.IsOpen);
        Assert.Equal(1, parked.Count);

        var closing = cash.CloseCashCommand.ExecuteAsync(null);
        // Two confirmations are accepted before the close dialog appears.
        await OkAsync(app);
        await OkAsync(app);
        var dialog = await app.DialogAsync<CloseCashDialogViewModel>();
        Assert.True(dialog.HasOpenAccountsWarning);
        // Takes the counted cash as equal to the expected cash, which the close records as Cuadra.
        dialog.CountedIsExpectedCommand.Execute(null);
        var notes = dialog.EditNotesCommand.ExecuteAsync(null);
        await ReasonAsync(app, "Propinas repartidas");
        await notes;
        dialog.ConfirmCommand.Execute(null);
        await closing;

        Assert.True(cash.IsClosed);
        // Closing leaves no parked tickets behind.
        Assert.Equal(0, parked.Count);
        Assert.Contains(new SummaryRow("Descuadre", "Cuadra", true), cash.LastClose);
        var z = Assert.Single(Prints(app, "cierre-z"));
        Assert.Contains(Eur(10_500), z);
        Assert.Contains("Propinas repartidas", z);
        await cash.ReprintZCommand.ExecuteAsync(null);
        // The reprint is the second Z print, and it is marked as a copy.
        Assert.Contains("COPIA", Prints(app, "cierre-z")[1]);
        await OutboxEmptyAsync(app);

        await cash.ShowHistoryCommand.ExecuteAsync(null);
        Assert.Equal("Cuadra", Assert.Single(cash.ClosedSessions).DifferenceText);
        await cash.ReprintClosedCommand.ExecuteAsync(null);
        // A reprint from the history brings the Z prints to three.
        Assert.Equal(3, Prints(app, "cierre-z").Length);

        await cash.ShowShiftSummaryCommand.ExecuteAsync(null);
        Assert.Equal("Último turno (cerrado)", cash.ShiftTitle);
        // Mostrador totals 1_150, the 500 cash sale plus the 650 card sale, which is also the
        // total of the single hour.
        Assert.Equal(Eur(1_150), cash.ShiftTypes.Single(t => t.Label == "Mostrador").ValueText);
        Assert.Contains("2 tickets", Assert.Single(cash.ShiftUsers).Label);
        Assert.Equal(["2 × Caña", "1 × Patatas bravas"], cash.ShiftProducts.Select(p => p.Label));
        Assert.Equal(Eur(1_150), Assert.Single(cash.ShiftHours).ValueText);
    });
}
