/*
 * Checks the Tickets screen against sales issued through SellAsync and CheckoutService. It covers
 * the day's list by status filter, search and day, a ticket's detail, reprints and previews, and a
 * partial refund followed by the rest. It also turns a simplified ticket into a full invoice and
 * works through the venue-wide history of till and online orders with copies, line refunds,
 * invoices and cancellations. Uploads are awaited with UploadedAsync, so server-side results such
 * as rejections and credit notes are in place before the screen is read.
 */
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Sync;
using static ElbeVio.Pos.Tests.App.TicketsCash.Till;

namespace ElbeVio.Pos.Tests.App.TicketsCash;

/// <summary>The Tickets screen: this till's tickets, refunds, invoices and the venue's history.</summary>
public sealed class TicketsTests
{
    /// <summary>
    /// Navigates to Tickets and waits for the expected number of rows, since the list loads
    /// asynchronously.
    /// </summary>
    private static async Task<TicketsViewModel> TicketsAsync(AppHarness app, int rows)
    {
        app.Shell.GoTicketsCommand.Execute(null);
        var tickets = await app.PageAsync<TicketsViewModel>();
        await AppHarness.Until(() => tickets.Tickets.Count == rows);
        return tickets;
    }

    /// <summary>
    /// Reads the count shown on the chip of one status filter.
    /// </summary>
    private static int Count(TicketsViewModel tickets, TicketStatusFilter filter) =>
        tickets.Filters.Single(f => f.Filter == filter).Count;

    [Fact]
    public Task Lists_the_days_tickets_by_filter_search_and_day_with_their_detail() => AppHarness.Run(async app =>
    {
        await app.SignInAsync();
        await OpenSessionAsync(app);
        var first = await SellAsync(app, PaymentMethod.Cash, Cana(3), Agua(2));
        var second = await SellAsync(app, PaymentMethod.Card, Bravas(1));
        // A charge of an order the server doesn't know comes back rejected.
        var checkout = app.Get<CheckoutService>();
        var orphan = await checkout.IssueLocalAsync(new SaleDraft
        {
            SaleId = PosIds.New(), TpvUserId = "usr_ana", ServerOrderId = "ord_gone", Lines = [Cana(1)],
            Payments = [new SalePaymentDraft(PaymentMethod.Card, 250)],
        });
        // A full refund of the card sale returns its 650 cents.
        var refund = await checkout.IssueLocalAsync(RefundDrafts.FullRefundOf(second, "usr_ana"));
        await UploadedAsync(app, refund.Sale.SaleId);
        // Polls the store until the upload of the orphan sale has come back rejected.
        await UntilAsync(async () => (await app.Get<ISalesStore>().ListRejectedAsync()).Count == 1);

        // Four tickets: the two sales, the rejected charge and the refund.
        var tickets = await TicketsAsync(app, 4);
        Assert.Equal(2, Count(tickets, TicketStatusFilter.Charged));
        Assert.Equal(2, Count(tickets, TicketStatusFilter.Refunded));
        // The filter counts add up to five over four tickets, so a ticket can fall under more than
        // one filter.
        Assert.Equal(1, Count(tickets, TicketStatusFilter.Rejected));
        tickets.ApplyFilter(TicketStatusFilter.Rejected);
        // The rejected filter leaves only the orphan sale, which has a rejection text to show.
        Assert.Equal(orphan.Sale.SaleId, Assert.Single(tickets.Tickets).Stored.SaleId);
        Assert.NotNull(tickets.RejectionText);
        tickets.ApplyFilter(TicketStatusFilter.All);

        tickets.Select(tickets.Tickets.Single(t => t.Stored.SaleId == first.SaleId));
        Assert.Equal(["3 × Caña", "2 × Agua mineral"], tickets.DetailLines.Select(l => l.Label));
        Assert.Contains(new SummaryRow("Total", Eur(1110), true), tickets.DetailTotals);
        // 1_110 + 650 + 250 − 650 = 1_360: both sales, the rejected charge and the refund all
        // count towards the day's net total.
        Assert.Equal(Eur(1110 + 650 + 250 - 650), tickets.NetTotalText);

        // Searching by the last character of the second invoice number finds that ticket and not
        // the first, so the two numbers must end differently.
        tickets.SearchText = second.Invoice.Number[^1..];
        Assert.Contains(tickets.Tickets, t => t.Stored.SaleId == second.SaleId);
        Assert.DoesNotContain(tickets.Tickets, t => t.Stored.SaleId == first.SaleId);
        tickets.SearchText = string.Empty;

        // Today is the latest day, so moving forward is disabled, and the previous day has no
        // tickets.
        Assert.False(tickets.NextDayCommand.CanExecute(null));
        await tickets.PreviousDayCommand.ExecuteAsync(null);
        Assert.True(tickets.IsEmpty);
        await tickets.TodayCommand.ExecuteAsync(null);
        Assert.Equal(4, tickets.Tickets.Count);
    });

    [Fact]
    public Task Reprints_a_ticket_as_a_copy_and_prints_it_from_its_preview() => AppHarness.Run(async app =>
    {
        await app.SignInAsync();
        await OpenSessionAsync(app);
        var sale = await SellAsync(app, PaymentMethod.Cash, Cana(1));
        var tickets = await TicketsAsync(app, 1);

        await tickets.ReprintCommand.ExecuteAsync(null);
        var preview = tickets.PreviewCommand.ExecuteAsync(null);
        var dialog = await app.DialogAsync<TicketPreviewDialogViewModel>();
        // The preview dialog reports a paper height greater than zero before printing.
        Assert.True(dialog.HeightMm > 0);
        dialog.PrintCommand.Execute(null);
        await preview;

        var prints = Prints(app, sale.Invoice.Number);
        // Three prints of the invoice: the original at sale time, the reprint and the print from
        // the preview. Only the first lacks COPIA, and the stored print count matches.
        Assert.Equal(3, prints.Length);
        Assert.DoesNotContain("COPIA", prints[0]);
        Assert.All(prints[1..], p => Assert.Contains("COPIA", p));
        Assert.Equal(3, tickets.Selected!.Stored.PrintCount);
    });

    [Fact]
    public Task Refunds_part_of_a_ticket_then_only_what_remains() => AppHarness.Run(async app =>
    {
        await app.SignInAsync();
        await OpenSessionAsync(app);
        var sale = await SellAsync(app, PaymentMethod.Cash, Cana(3), Agua(2));
        var tickets = await TicketsAsync(app, 1);

        var first = tickets.RefundCommand.ExecuteAsync(null);
        await AnswerAsync<RefundDialogViewModel>(app, d =>
        {
            Assert.Equal(Eur(1110), d.TotalText);
            // Refunds one of the three cañas and none of the two waters.
            d.Lines[0].Quantity = 1;
            d.Lines[1].Quantity = 0;
            d.ConfirmCommand.Execute(null);
        });
        await ReasonAsync(app, "Devolución del cliente");
        await first;
        var partial = tickets.Selected!.Stored;
        // The partial refund is for 250 cents, one caña, and it becomes the selected ticket.
        Assert.Equal((SaleKind.Refund, -250L), (partial.Kind, partial.TotalCents));

        tickets.Select(tickets.Tickets.Single(t => t.Stored.SaleId == sale.SaleId));
        Assert.True(tickets.Selected!.IsPartiallyRefunded);
        var rest = tickets.RefundCommand.ExecuteAsync(null);
        await AnswerAsync<RefundDialogViewModel>(app, d =>
        {
            Assert.True(d.HasAlreadyRefunded);
            // Two cañas and two waters remain, and the first line cannot be raised above what
            // remains.
            Assert.Equal([2, 2], d.Lines.Select(l => l.Remaining));
            Assert.False(d.Lines[0].IncrementCommand.CanExecute(null));
            d.ConfirmCommand.Execute(null);
        });
        await ReasonAsync(app, "Error al cobrar");
        await rest;

        // The rest refunds 1_110 − 250 = 860 cents, and the original ticket is now fully refunded.
        Assert.Equal(-860, tickets.Selected!.Stored.TotalCents);
        Assert.True(tickets.Tickets.Single(t => t.Stored.SaleId == sale.SaleId).IsRefunded);
        // Each refund printed one refund ticket.
        Assert.Equal(2, Prints(app, "ticket-R").Length);
        await UploadedAsync(app, partial.SaleId);
        await UploadedAsync(app, tickets.Selected!.Stored.SaleId);
    });

    [Fact]
    public Task Turns_a_simplified_ticket_into_a_full_invoice_for_a_recipient() => AppHarness.Run(async app =>
    {
        await app.SignInAsync();
        await OpenSessionAsync(app);
        var sale = await SellAsync(app, PaymentMethod.Card, Bravas(1));
        var tickets = await TicketsAsync(app, 1);

        var invoicing = tickets.InvoiceTicketCommand.ExecuteAsync(null);
        await AnswerAsync<InvoiceRecipientDialogViewModel>(app, d =>
        {
            (d.Nif, d.Name, d.Address, d.PostalCode, d.City) = ("87654321X", "Juan Pérez", "Calle Sol 3", "28013", "Madrid");
            d.ConfirmCommand.Execute(null);
        });
        await invoicing;

        var invoice = tickets.Selected!.Stored;
        Assert.Equal(InvoiceType.F1, invoice.InvoiceType);
        // The new invoice is of type F1 and records the simplified ticket it replaces.
        Assert.Equal(sale.Invoice.Number, invoice.SubstitutesInvoiceNumber);
        var ticket = tickets.Tickets.Single(t => t.Stored.SaleId == sale.SaleId);
        Assert.Equal(invoice.InvoiceNumber, ticket.Stored.InvoicedByNumber);
        // The original ticket points to its invoice and shows as refunded, cancelled by a credit
        // note of −650 cents.
        Assert.True(ticket.IsRefunded);
        var creditNote = tickets.Tickets.Single(t => t.IsRefund).Stored;
        Assert.Equal(-650, creditNote.TotalCents);

        var printed = Assert.Single(Prints(app, invoice.InvoiceNumber));
        Assert.Contains("Juan Pérez", printed);
        Assert.Contains("NIF: 87654321X", printed);
        // Both the credit note and the invoice are uploaded.
        await UploadedAsync(app, creditNote.SaleId);
        await UploadedAsync(app, invoice.SaleId);
    });

    [Fact]
    public Task The_venues_history_filters_copies_invoices_refunds_a_line_and_cancels() => AppHarness.Run(async app =>
    {
        await app.SignInAsync();
        await OpenSessionAsync(app);
        // A till sale is uploaded before the two online orders are posted, which gives three
        // orders in the venue history.
        await UploadedAsync(app, (await SellAsync(app, PaymentMethod.Cash, Cana(1))).SaleId);
        await app.StubAsync("orders", """{"channel":"online","customerName":"Marta Gil","lines":[{"productId":"prd_burger","quantity":2},{"productId":"prd_tarta","quantity":1}]}""");
        await app.StubAsync("orders", """{"channel":"online","customerName":"Pablo Ruiz","lines":[{"productId":"prd_flan","quantity":1}]}""");
        // The venue scope is opened only once the till reports that it is online.
        await AppHarness.Until(() => app.Get<ISyncStatus>().Current.Connection == ConnectionState.Online);
        var tickets = await TicketsAsync(app, 1);

        await tickets.ShowVenueScopeCommand.ExecuteAsync(null);
        Assert.Equal(3, tickets.VenueOrders.Count);
        tickets.ApplyVenueFilter(VenueChannelFilter.Online);
        // Two of the three orders are online, and none is invoiced yet.
        Assert.Equal(2, tickets.VenueOrders.Count);
        tickets.ApplyVenueFilter(VenueStatusFilter.Invoiced);
        Assert.True(tickets.IsVenueEmpty);
        tickets.ApplyVenueFilter(VenueStatusFilter.All);

        tickets.SelectVenue(tickets.VenueOrders.Single(o => o.Order.CustomerName == "Marta Gil"));
        await tickets.CopyVenueCommand.ExecuteAsync(null);
        Assert.Single(Prints(app, "pedido-"));

        var refunding = tickets.RefundVenueLineCommand.ExecuteAsync(null);
        // Picks Marta Gil's first line, the two burgers, and refunds one of them after a reason
        // and a confirmation.
        await AnswerAsync<ChoiceDialogViewModel>(app, d => d.Pick(tickets.SelectedVenue!.Order.Lines[0].Id));
        await AnswerAsync<ChoiceDialogViewModel>(app, d => d.Pick("1"));
        await ReasonAsync(app, "Producto en mal estado");
        await OkAsync(app);
        await refunding;
        Assert.Equal(1, tickets.SelectedVenue!.Order.Lines[0].RefundedQuantity);

        var invoicing = tickets.InvoiceVenueCommand.ExecuteAsync(null);
        await AnswerAsync<InvoiceRecipientDialogViewModel>(app, d =>
        {
            (d.Nif, d.Address, d.PostalCode, d.City) = ("87654321X", "Calle Luna 5", "28004", "Madrid");
            d.ConfirmCommand.Execute(null);
        });
        await invoicing;
        // No name is set in the dialog, yet the order still ends up with a complete invoice.
        Assert.True(tickets.SelectedVenue!.HasCompleteInvoice);

        // Refund rows are listed too, so the order's own row is picked with !IsRefund.
        tickets.SelectVenue(tickets.VenueOrders.Single(o => o.Order.CustomerName == "Pablo Ruiz" && !o.IsRefund));
        var cancelling = tickets.CancelVenueCommand.ExecuteAsync(null);
        await ReasonAsync(app, "Pedido duplicado");
        await OkAsync(app);
        await cancelling;
        // Cancelling takes a reason and a confirmation, and then marks the order as cancelled.
        Assert.True(tickets.SelectedVenue!.IsCancelled);
        tickets.ApplyVenueFilter(VenueStatusFilter.Cancelled);
        Assert.Equal(4, tickets.VenueOrders.Count);
    });
}
