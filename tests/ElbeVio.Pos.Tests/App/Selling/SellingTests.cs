using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Sync;
using ElbeVio.Pos.Stubs;
using ElbeVio.Pos.Tests.App.TicketsCash;

namespace ElbeVio.Pos.Tests.App.Selling;

/// <summary>Selling at the counter: catalog, ticket, park, charge, receipt and upload, through the program's host.</summary>
public sealed class SellingTests
{
    /// <summary>
    /// Walks the catalog: category tiles, the offers and top-sellers virtual categories, typed and
    /// on-screen-keyboard search, paging, thumbnails, and a server-side price change picked up by
    /// the refresh command.
    /// </summary>
    [Fact]
    public Task The_catalog_browses_categories_offers_search_pages_images_and_refreshes() => AppHarness.Run(async app =>
    {
        // Default sign-in leaves the test on the Sale screen; the categories may still be
        // arriving, hence the wait below.
        var sale = await app.SignInAsync();
        // Tiles load asynchronously after sign-in, so the count is polled rather than asserted at
        // once.
        await AppHarness.Until(() => sale.CategoryTiles.Count == 6);
        Assert.True(sale.ShowCategoryTiles);

        // Opening a real category lists its products in this order and shows sibling chips; GoBack
        // returns true while there is a level to leave.
        sale.CategoryTiles.Single(c => c.Id == "cat_bebidas").SelectCommand.Execute(null);
        Assert.Equal(["Caña", "Agua mineral", "Café", "Refresco"], sale.Products.Select(p => p.Name));
        Assert.True(sale.ShowSiblingChips);
        Assert.True(sale.GoBack());
        Assert.True(sale.ShowCategoryTiles);

        sale.CategoryTiles.Single(c => c.IsOffers).SelectCommand.Execute(null);
        // Only one product is on offer here, priced at 7,00 € as formatted by the tile.
        Assert.Equal("Croquetas caseras", Assert.Single(sale.Products).Name);
        Assert.Equal("7,00 €", sale.Products[0].PriceText);
        sale.CategoryTiles.Single(c => c.IsTopSellers).SelectCommand.Execute(null);
        // Top sellers at this point come from seeded data, since no sale has been charged yet.
        Assert.Equal(["prd_cana", "prd_bravas"], sale.Products.Select(p => p.Product.Id));
        sale.GoBack();

        // Typed search: Enter adds the single hit; the on-screen keyboard does the same.
        sale.TypeSearch("croq");
        // A search with a single hit adds it on submit and returns true; typing "fla" plus enter
        // on the keyboard adds Flan the same way, and the search is then cleared.
        Assert.True(await sale.SubmitSearchAsync());
        foreach (var key in new[] { "f", "l", "a", "enter" }) await sale.SearchKeyCommand.ExecuteAsync(key);
        Assert.Equal(["Croquetas caseras", "Flan"], sale.Lines.Select(l => l.Name));
        Assert.False(sale.HasSearch);

        // Paging in a small area.
        sale.TypeSearch("a");
        // A 300 × 300 viewport is small enough that searching "a" needs more than one page.
        sale.ProductPager.SetViewport(300, 300);
        Assert.True(sale.ProductPager.HasPages);
        var first = sale.ProductPager.Items[0];
        sale.ProductPager.NextPageCommand.Execute(null);
        // After NextPage the first item is a different instance, showing the page actually moved.
        Assert.NotSame(first, sale.ProductPager.Items[0]);

        // Images come from the server's URLs.
        await AppHarness.Until(() => sale.Categories.Where(c => !c.IsVirtual).All(c => c.HasThumbnail));

        // A price changed on the server reaches the tiles with the refresh button.
        await app.StubAsync("products/prd_flan/price", """{"priceCents":450}""");
        // The stub sets Flan to 450 cents on the server; only the refresh command fetches it, so
        // the tile shows 4,50 € afterwards.
        await sale.RefreshCatalogCommand.ExecuteAsync(null);
        // Clears the earlier "a" search so the "flan" search below finds exactly one product.
        sale.EscapeSearch();
        sale.TypeSearch("flan");
        // Polled because the refreshed catalog may reach the tiles after the command returns.
        await AppHarness.Until(() => sale.Products.SingleOrDefault()?.PriceText == "4,50 €");
        // Right after a refresh the freshness text reads as current.
        Assert.Equal("Carta al día", sale.Freshness!.AgeText);
    });

    /// <summary>
    /// Covers merging repeated taps, required modifier groups, stock checks and the low-stock list.
    /// </summary>
    [Fact]
    public Task A_tap_adds_a_repeat_merges_modifiers_are_required_sold_out_is_refused_and_low_stock_asks() => AppHarness.Run(async app =>
    {
        // Two taps on Caña merge into one line of quantity 2.
        var sale = await app.SignInAsync();
        await Till.AddAsync(sale, "Caña", "Caña");
        Assert.Equal(2, Assert.Single(sale.Lines).Quantity);

        // Hamburguesa has modifier groups, so adding it waits on the modifier dialog.
        var adding = sale.AddProductAsync(Till.Tile(sale, "Hamburguesa"));
        var modifiers = await app.DialogAsync<ModifierDialogViewModel>();
        // Confirm stays disabled while the required «Punto» group has no choice, and Problem names
        // that group.
        Assert.False(modifiers.ConfirmCommand.CanExecute(null));
        Assert.Equal("Elige una opción en «Punto»", modifiers.Problem);
        modifiers.Groups[0].Options[1].ToggleCommand.Execute(null);
        modifiers.Groups[1].Options[0].ToggleCommand.Execute(null);
        // With two Cañas already on the ticket the total goes from 5,00 € to 19,50 €, so the
        // burger with these options costs 14,50 €, as the button text shows.
        Assert.Equal("Añadir · 14,50 €", modifiers.TotalText);
        modifiers.ConfirmCommand.Execute(null);
        await adding;
        Assert.Equal(["Al punto", "Queso"], sale.Lines[1].Modifiers.Select(m => m.Name));
        Assert.Equal("19,50 €", sale.TotalText);

        // An optional group with a minimum may be left empty; once chosen from, it asks for the minimum.
        var sauces = new CatalogModifierGroup { ProductId = "prd_burger", Name = "Salsas", MinSelections = 2 };
        // The rule is checked directly: with MinSelections 2, zero picks is allowed (null), while
        // one pick gives the "at least 2" message.
        Assert.Null(ProductRules.SelectionError(sauces, 0));
        Assert.Equal("Elige al menos 2 en «Salsas»", ProductRules.SelectionError(sauces, 1));

        // Refresco is listed as sold out here: adding it is refused and the ticket keeps its two
        // lines.
        await Till.AddAsync(sale, "Refresco");
        Assert.Equal(2, sale.Lines.Count);

        // Tarta: 6 in stock; the seventh asks (the tile stays on screen and counts what the ticket holds).
        await AppHarness.Until(() => app.Get<IStockService>().IsProductStockFresh);
        sale.TypeSearch("tarta");
        var tarta = Assert.Single(sale.Products);
        for (var i = 0; i < 6; i++) await sale.AddProductAsync(tarta);
        // The seventh Tarta would exceed the stock of 6, so a confirmation appears; cancelling
        // keeps the line at 6.
        adding = sale.AddProductAsync(tarta);
        var ask = await app.DialogAsync<ConfirmDialogViewModel>();
        Assert.Contains("Quedan 0 de «Tarta de queso»", ask.Message);
        ask.CancelCommand.Execute(null);
        await adding;
        Assert.Equal(6, sale.Lines.Single(l => l.ProductId == "prd_tarta").Quantity);

        // The low-stock dialog refreshes from the server without a Problem and lists only Leche.
        var showing = sale.ShowLowStockCommand.ExecuteAsync(null);
        var low = await app.DialogAsync<LowStockDialogViewModel>();
        await low.RefreshCommand.ExecuteAsync(null);
        Assert.Null(low.Problem);
        Assert.Equal("Leche", Assert.Single(low.Rows).Name);
        low.DoneCommand.Execute(null);
        await showing;
    });

    /// <summary>
    /// Line editing, note, discounts, takeaway, customer lookup and clearing the ticket.
    /// </summary>
    [Fact]
    public Task The_ticket_is_edited_discounted_given_a_customer_and_cleared() => AppHarness.Run(async app =>
    {
        var sale = await app.SignInAsync();
        await Till.AddAsync(sale, "Patatas bravas", "Ensalada mixta");
        var bravas = sale.Lines[0];
        bravas.SelectCommand.Execute(null);
        // Two increments and one decrement leave Patatas bravas at quantity 2.
        bravas.IncrementCommand.Execute(null);
        bravas.IncrementCommand.Execute(null);
        bravas.DecrementCommand.Execute(null);
        var noting = sale.EditNoteCommand.ExecuteAsync(null);
        // The note is entered through a text dialog that opens from EditNote.
        await Till.ReasonAsync(app, "Sin picante");
        await noting;
        Assert.Equal((2, "Sin picante"), (bravas.Quantity, bravas.Notes));
        // Bravas × 2 plus Ensalada mixta total 22,00 €; 10 % off gives 19,80 €.
        Assert.Equal("22,00 €", sale.TotalText);

        await Discount(app, sale, d => d.Percents[1].ApplyCommand.Execute(null));   // 10 %
        Assert.Equal(("Descuento 10 %", "19,80 €"), (sale.DiscountLabel, sale.TotalText));
        // An amount discount of 300 cents replaces the percentage: 22,00 − 3,00 = 19,00 €, not
        // 19,80 − 3,00.
        await Discount(app, sale, d => { d.Amount.SetCents(300); d.ApplyAmountCommand.Execute(null); });
        Assert.Equal("19,00 €", sale.TotalText);
        await Discount(app, sale, d => d.RemoveDiscountCommand.Execute(null));
        Assert.False(sale.HasDiscount);

        sale.SetTakeawayCommand.Execute(null);
        Assert.Equal("Para llevar", sale.DestinationTitle);

        // The customer dialog finds the server's customers.
        var editing = sale.EditCustomerCommand.ExecuteAsync(null);
        var customer = await app.DialogAsync<CustomerDialogViewModel>();
        // The search text goes to the server's customers; two match "ortega", so the count is
        // polled.
        customer.SearchText = "ortega";
        await AppHarness.Until(() => customer.Results.Count == 2);
        customer.Pick(customer.Results.Single(r => r.Name == "Javier Ortega"));
        customer.ConfirmCommand.Execute(null);
        await editing;
        Assert.Equal(("Javier Ortega", "cus_2"), (sale.CustomerName, sale.Customer!.CustomerId));

        // Clearing asks for confirmation; once confirmed, it empties the lines and also drops the
        // customer.
        var clearing = sale.ClearCartCommand.ExecuteAsync(null);
        await Till.OkAsync(app);
        await clearing;
        Assert.True(sale.IsEmpty);
        Assert.Null(sale.Customer);
    });

    /// <summary>
    /// Delivery validates name, phone and address fields, and keeps the dialog open until they
    /// pass.
    /// </summary>
    [Fact]
    public Task Delivery_asks_for_name_phone_and_a_full_address_before_it_is_kept() => AppHarness.Run(async app =>
    {
        var sale = await app.SignInAsync();
        await Till.AddAsync(sale, "Flan");
        var setting = sale.SetDeliveryCommand.ExecuteAsync(null);
        var dialog = await app.DialogAsync<CustomerDialogViewModel>();
        Assert.True(dialog.IsDelivery);
        dialog.Name = "Ana";
        dialog.Phone = "12";
        dialog.Address = "Calle Sol 3";
        dialog.ConfirmCommand.Execute(null);
        // A two-digit phone and a missing postal code each give their own error, and the dialog is
        // not completed.
        Assert.Equal(("El teléfono no parece válido.", "Falta el código postal."), (dialog.PhoneError, dialog.PlaceError));
        Assert.False(dialog.Completion.IsCompleted);

        dialog.Phone = "600123123";
        dialog.PostalCode = "28005";
        dialog.City = "Madrid";
        dialog.ConfirmCommand.Execute(null);
        await setting;
        Assert.True(sale.IsDelivery);
        // The card detail joins the address, postal code and city in that order.
        Assert.Equal("Calle Sol 3, 28005 Madrid", sale.CustomerCardDetail);
        Assert.Null(sale.CustomerCardWarning);
    });

    /// <summary>
    /// Parking with a label, recalling by merge, parking the current ticket and discarding it.
    /// </summary>
    [Fact]
    public Task Park_with_a_label_recall_by_merging_or_parking_the_current_one_and_discard() => AppHarness.Run(async app =>
    {
        var sale = await app.SignInAsync();
        await Till.AddAsync(sale, "Caña");
        var parking = sale.ParkCommand.ExecuteAsync(null);
        await Till.ReasonAsync(app, "Barra");
        await parking;
        Assert.True(sale.IsEmpty);
        Assert.Equal(1, sale.ParkedCount);

        // The empty ticket's link opens the parked tickets when clicked.
        var window = app.ShowWindow();
        // The link is found by name in the real visual tree of the headless window shown at
        // default size.
        var link = window.GetVisualDescendants().OfType<Button>().Single(b => b.Name == "RecoverParkedLink");
        // The click lands on the link's centre, translated into window coordinates so the headless
        // mouse input hits it.
        var point = link.TranslatePoint(new Point(link.Bounds.Width / 2, link.Bounds.Height / 2), window)!.Value;
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
        (await app.DialogAsync<ParkedTicketsDialogViewModel>()).CancelCommand.Execute(null);

        // Recalled onto a ticket in progress: merged, the repeated product in one line.
        await Till.AddAsync(sale, "Caña", "Flan");
        // Recalling onto a non-empty ticket offers a choice; "merge" folds the parked Caña into
        // the current one, giving Caña × 2.
        await Recall(app, sale, "Barra", "merge");
        Assert.Equal([("Caña", 2), ("Flan", 1)], sale.Lines.Select(l => (l.Name, l.Quantity)));
        Assert.Equal(0, sale.ParkedCount);

        // Park the current one and discard it from the list.
        await sale.ParkCurrentAsync("Mesa alta");
        var showing = sale.ShowParkedCommand.ExecuteAsync(null);
        var list = await app.DialogAsync<ParkedTicketsDialogViewModel>();
        await AppHarness.Until(() => list.Rows.Count == 1);
        // Discard asks for confirmation; the list empties asynchronously after it.
        var discarding = list.Rows[0].DiscardCommand.ExecuteAsync(null);
        await Till.OkAsync(app);
        await discarding;
        await AppHarness.Until(() => list.IsEmpty);
        list.CancelCommand.Execute(null);
        await showing;
        Assert.Equal(0, sale.ParkedCount);
    });

    /// <summary>
    /// First charge with no till open: payment, opening the till with a float, then issuing,
    /// printing with drawer pulse and upload.
    /// </summary>
    [Fact]
    public Task Charging_with_no_open_till_opens_it_issues_prints_opens_the_drawer_and_uploads_the_sale() => AppHarness.Run(async app =>
    {
        var sale = await app.SignInAsync();
        await Till.AddAsync(sale, "Flan");
        var charging = sale.ChargeCommand.ExecuteAsync(null);
        var pay = await app.DialogAsync<PaymentViewModel>();
        // 1000 cents tendered for a 4,00 € Flan gives the 6,00 € change in the banner.
        pay.Tendered.SetCents(1000);
        pay.ConfirmCommand.Execute(null);
        // With no open till, confirming payment first asks to open one and then asks for the
        // opening float of 10 000 cents.
        var open = await app.DialogAsync<ConfirmDialogViewModel>();
        Assert.Equal("No hay caja abierta", open.Title);
        open.ConfirmCommand.Execute(null);
        var fund = await app.DialogAsync<AmountDialogViewModel>();
        fund.Entry.SetCents(10_000);
        fund.ConfirmCommand.Execute(null);
        await charging;

        var year = DateTime.Now.Year;
        // The first invoice of the year on this till is numbered 000001 under the TA1 series.
        Assert.Equal($"TA1-{year}-000001", sale.LastInvoiceNumber);
        Assert.Equal($"Ticket TA1-{year}-000001 emitido · Cambio 6,00 €", sale.BannerText);
        var receipt = Assert.Single(Till.Prints(app, "TA1-"));
        Assert.Contains("[cajon: pulso pin 2]", receipt);
        Assert.Matches(@"Entregado +10,00", receipt);

        // A second one with a tip, split in two equal parts by card and other, without receipt: chained to the first.
        await Till.AddAsync(sale, "Agua mineral");
        charging = sale.ChargeCommand.ExecuteAsync(null);
        pay = await app.DialogAsync<PaymentViewModel>();
        // After the tip keyed eur100, the total splits evenly into two parts of 1,40 € each (2,80
        // € in all), one by card and one by other means.
        await pay.TipOptions.Single(t => t.Key == "eur100").ApplyCommand.ExecuteAsync(null);
        pay.StartEqualSplit(2);
        pay.AddSplitCardCommand.Execute(null);
        pay.AddSplitOtherCommand.Execute(null);
        Assert.Equal(["1,40 €", "1,40 €"], pay.SplitParts.Select(p => p.AmountText));
        pay.NoReceiptCommand.Execute(null);
        pay.ConfirmCommand.Execute(null);
        await charging;
        Assert.EndsWith("sin imprimir", sale.BannerText);

        var ids = new List<string>();
        // Both sales are read back locally by invoice number; the "00000{n}" pattern holds only
        // for n up to 9.
        foreach (var n in new[] { 1, 2 }) ids.Add((await app.Get<ISalesStore>().GetByInvoiceNumberAsync($"TA1-{year}-00000{n}"))!.SaleId);
        // Uploading is asynchronous, so the server is polled for up to 30 seconds until both sale
        // ids are present.
        await AppHarness.Until(() => ids.All(id => OnServer(app, id) is not null), 30);
        // Neither sale carries a previous-hash mismatch warning, so the second is chained to the
        // first on the server.
        Assert.All(ids, id => Assert.DoesNotContain(SaleWarningCodes.PreviousHashMismatch, OnServer(app, id)!.Warnings ?? []));

        // Reprint last: a copy, and no drawer for a sale without cash.
        await sale.ReprintLastCommand.ExecuteAsync(null);
        // Reprinting the last sale prints a job marked as a copy, with no drawer line because no
        // cash was taken.
        var copy = Assert.Single(Till.Prints(app, $"TA1-{year}-000002"));
        Assert.Contains("*** COPIA ***", copy);
        Assert.DoesNotContain("cajon", copy);

        // Top sellers come from this till's sales.
        sale.Categories.Single(c => c.IsTopSellers).SelectCommand.Execute(null);
        // Top sellers now include Flan, which was charged on this till.
        await AppHarness.Until(() => sale.Products.Any(p => p.Product.Id == "prd_flan"));
    });

    /// <summary>
    /// Invoice recipient validation, focus staying in the dialog, and an F-series invoice with the
    /// recipient printed.
    /// </summary>
    [Fact]
    public Task An_invoice_refuses_a_bad_tax_id_and_is_issued_as_F1_with_the_recipient_on_the_receipt() => AppHarness.Run(async app =>
    {
        var sale = await app.SignInAsync();
        var window = app.ShowWindow();
        await Till.AddAsync(sale, "Entrecot");
        var charging = sale.ChargeCommand.ExecuteAsync(null);
        var pay = await app.DialogAsync<PaymentViewModel>();
        pay.SelectCardCommand.Execute(null);
        var editing = pay.EditInvoiceCommand.ExecuteAsync(null);
        var recipient = await app.DialogAsync<InvoiceRecipientDialogViewModel>();

        // Keys typed in the dialog stay there: the payment screen below does not take them.
        Dispatcher.UIThread.RunJobs();
        // A Digit1 press must not reach the payment screen below; card stays selected.
        window.KeyPressQwerty(PhysicalKey.Digit1, RawInputModifiers.None);
        Assert.True(pay.IsCard);

        (recipient.Nif, recipient.Name, recipient.Address, recipient.PostalCode, recipient.City) =
            ("B87654320", "Talleres Ortega S.L.", "Polígono Sur 12", "28901", "Getafe");
        await recipient.ConfirmCommand.ExecuteAsync(null);
        // The first tax id fails its control-digit check and the dialog stays open; the corrected
        // one is accepted.
        Assert.Equal("El CIF no es válido (revisa el dígito de control)", recipient.NifError);
        recipient.Nif = "B87654323";
        await recipient.ConfirmCommand.ExecuteAsync(null);
        await editing;
        Assert.Equal("Factura a Talleres Ortega S.L. · B87654323", pay.InvoiceText);

        pay.ConfirmCommand.Execute(null);
        // This answers the no-open-till confirmation, which is followed by the float dialog.
        await Till.OkAsync(app);
        var fund = await app.DialogAsync<AmountDialogViewModel>();
        fund.Entry.SetCents(5_000);
        fund.ConfirmCommand.Execute(null);
        await charging;

        Assert.StartsWith("FA1-", sale.LastInvoiceNumber);
        var receipt = Assert.Single(Till.Prints(app, "FA1-"));
        // Line endings are normalised so the recipient block matches on any platform.
        Assert.Contains("Cliente:\nTalleres Ortega S.L.\nNIF: B87654323", receipt.ReplaceLineEndings("\n"));
    });

    /// <summary>
    /// Runs the discount command, applies the caller's choice to its dialog, and waits for the
    /// command to finish.
    /// </summary>
    private static async Task Discount(AppHarness app, SaleViewModel sale, Action<DiscountDialogViewModel> choose)
    {
        var running = sale.DiscountCommand.ExecuteAsync(null);
        choose(await app.DialogAsync<DiscountDialogViewModel>());
        await running;
    }

    /// <summary>
    /// Opens the parked list, recovers the row whose title equals the label, and answers the
    /// follow-up choice dialog with the given key.
    /// </summary>
    private static async Task Recall(AppHarness app, SaleViewModel sale, string label, string choice)
    {
        var showing = sale.ShowParkedCommand.ExecuteAsync(null);
        var list = await app.DialogAsync<ParkedTicketsDialogViewModel>();
        await AppHarness.Until(() => list.Rows.Count > 0);
        list.Rows.Single(r => r.Title == label).RecoverCommand.Execute(null);
        (await app.DialogAsync<ChoiceDialogViewModel>()).Pick(choice);
        await showing;
    }

    private static SaleResult? OnServer(AppHarness app, string saleId)
    {
        // The state is locked for the lookup so the read does not overlap with the server's own
        // handling of requests.
        lock (app.Server.State)
        {
            // The lookup is waited on synchronously inside the lock, and an ApiError (sale not
            // found yet) becomes null so the caller keeps polling.
            try { return app.Server.State.LookupSale(saleId, null, null).Result; }
            catch (ApiError) { return null; }
        }
    }
}
