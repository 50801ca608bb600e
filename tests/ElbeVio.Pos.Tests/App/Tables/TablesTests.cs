/*
 * Tests table accounts through the app's host while a second paired device, made by
 * OtherTillAsync, writes to the same server through its HTTP API with SendAsync. The tests cover
 * the Tables screen's rooms, legends, layout and pre-bill. They also cover opening a table with
 * guests, sending rounds, firing a course and charging, account edits behind PINs, moving, merging
 * and cancelling, version conflicts after another till's write, and lines parked on tables while
 * offline. Server results are read straight from the server's state through Account. PIN and
 * reason dialogs are answered while the flow that raised them is still pending.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using Avalonia.Threading;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Sync;
using ElbeVio.Pos.Tests.App.TicketsCash;

namespace ElbeVio.Pos.Tests.App.Tables;

/// <summary>Table accounts and the Tables screen, through the program's host against the stand-in server.</summary>
public sealed class TablesTests
{
    [Fact]
    public Task The_tables_screen_shows_rooms_states_and_the_selected_table_and_remembers_its_layout() => AppHarness.Run(async app =>
    {
        await app.SignInAsync();
        // The second device acts as another till of the venue, and its HttpClient is disposed when
        // the test ends.
        using var other = await OtherTillAsync(app);
        // The other till opens tbl_2 for two guests with two coffees and an entrecot held back as
        // course 2. That held course is the pending second course checked below.
        await SendAsync(other, "accounts", """
            {"tpvUserId":"usr_marta","clientRequestId":"o-1","orderType":"TABLE","tableId":"tbl_2","guests":2,"sendToKitchen":true,
             "lines":[{"productId":"prd_cafe","quantity":2,"modifiers":[]},{"productId":"prd_entrecot","quantity":1,"modifiers":[],"course":2}]}
            """);
        var window = app.ShowWindow(1920, 1080);
        app.Shell.GoTablesCommand.Execute(null);
        var tables = await app.PageAsync<TablesViewModel>();
        // The floor loads asynchronously, so the test waits for the other till's account to appear
        // before reading any counts.
        await AppHarness.Until(() => tables.FloorTables.Any(t => t.IsOccupied));

        // Six tables in two rooms: five free, one occupied and none asking for the bill yet.
        Assert.Equal(["Salón · 4", "Terraza · 2"], tables.Rooms.Select(r => r.Text));
        Assert.True(tables.IsPlanLayout);
        Assert.Equal(["Libre · 5", "Ocupada · 1", "Pide la cuenta · 0"], [tables.FreeLegend, tables.OccupiedLegend, tables.BillLegend]);
        tables.FloorTables.Single(t => t.Id == "tbl_2").SelectCommand.Execute(null);
        Assert.Equal("25,00 €", tables.SelectedTableTotal);
        // The entrecot's course 2 has not been fired yet, so the fire button offers the second
        // courses.
        Assert.Equal("Marchar segundos", tables.FireLabel);
        Assert.Equal(["Parte en espera", "En espera"], tables.SelectedTableRounds.Select(r => r.Status));
        Dispatcher.UIThread.RunJobs();
        // Single finds the one text that starts with the account heading, and that text carries
        // the guest count sent by the other till.
        Assert.Contains("Cuenta #1 · 2 comensales", AppHarness.Texts(window).Single(t => t.StartsWith("Cuenta #1")));
        Assert.Contains("Cobrar 25,00 €", AppHarness.Texts(window));

        // The pre-bill prints and the table asks for the bill.
        await tables.PrintBillCommand.ExecuteAsync(null);
        // There is exactly one print named cuenta, and it carries the heading of a pre-bill, which
        // is not an invoice.
        Assert.Contains("CUENTA - NO ES FACTURA", Assert.Single(Till.Prints(app, "cuenta")));
        // Printing the pre-bill marks the table as asking for the bill, and the view model learns
        // this asynchronously.
        await AppHarness.Until(() => tables.SelectedTable?.IsBillRequested == true);

        // Grid layout, another room, pages in a small area; the layout survives in the preferences file.
        tables.ShowGridCommand.Execute(null);
        Assert.True(tables.IsGridLayout);
        // The grid is stored as TablesLayout.List. Reading a fresh PosPreferences built from the
        // app options proves the choice was written out and not only held in memory.
        Assert.Equal(TablesLayout.List, new PosPreferences(app.Get<PosAppOptions>()).TablesLayout);
        // Rooms[1] is Terraza, and its two tables fill the pager.
        tables.Rooms[1].SelectCommand.Execute(null);
        Assert.Equal(["Mesa T1", "Mesa T2"], tables.TablePager.Items.Select(t => t.Title));
        // A 130 by 100 viewport cannot show both tables at once, so the pager splits them into
        // pages.
        tables.TablePager.SetViewport(130, 100);
        Assert.True(tables.TablePager.HasPages);

        // A refresh picks up what another till did.
        await SendAsync(other, "accounts", """{"tpvUserId":"usr_marta","clientRequestId":"o-2","orderType":"TABLE","tableId":"tbl_t1","lines":[{"productId":"prd_agua","quantity":1,"modifiers":[]}],"sendToKitchen":true}""");
        // The other till's account on tbl_t1 appears only after an explicit refresh. Afterwards
        // tbl_2 counts as asking for the bill and tbl_t1 as occupied, so each legend shows one.
        await tables.RefreshCommand.ExecuteAsync(null);
        await AppHarness.Until(() => tables.OccupiedLegend == "Ocupada · 1" && tables.BillLegend == "Pide la cuenta · 1");
    });

    [Fact]
    public Task A_table_opens_with_guests_takes_two_rounds_fires_a_course_and_is_charged() => AppHarness.Run(async app =>
    {
        var sale = await app.SignInAsync();
        await Till.OpenSessionAsync(app);

        // From the Sale screen's table picker, with 3 guests.
        var choosing = sale.ChooseTableCommand.ExecuteAsync(null);
        // Choosing a table runs through the picker dialog, and the command stays pending until the
        // dialog is confirmed.
        var picker = await app.DialogAsync<TablePickerDialogViewModel>();
        picker.Pick("tbl_1");
        picker.MoreGuestsCommand.Execute(null);
        // One press on more guests gives three, as the confirm text shows.
        Assert.Equal("Mesa 1 · 3 comensales", picker.ConfirmText);
        picker.ConfirmCommand.Execute(null);
        await choosing;
        await Till.AddAsync(sale, "Caña", "Caña", "Entrecot");
        // The entrecot is the last line; putting it in course 2 holds it back when the round goes
        // to the kitchen.
        sale.Lines.Last().Course = 2;
        await sale.SendToKitchenCommand.ExecuteAsync(null);
        Assert.Equal("Mesa 1 · ronda 1 marchada", sale.BannerText);
        // Sending the round releases the table from the Sale screen, so the next round has to
        // reopen it from the Tables screen.
        Assert.Null(sale.Table);

        // Another round from the Tables screen.
        app.Shell.GoTablesCommand.Execute(null);
        var tables = await app.PageAsync<TablesViewModel>();
        await AppHarness.Until(() => tables.FloorTables.Any(t => t is { Id: "tbl_1", IsOccupied: true }));
        tables.FloorTables.Single(t => t.Id == "tbl_1").SelectCommand.Execute(null);
        // An occupied table offers to order more instead of opening a new account.
        Assert.Equal("Pedir más", tables.OpenTableLabel);
        await tables.OpenTableCommand.ExecuteAsync(null);
        // Opening returns to the same Sale view model with the account loaded, still at its three
        // guests.
        Assert.Same(sale, app.Page);
        Assert.Equal(3, sale.Account!.Guests);
        await Till.AddAsync(sale, "Flan");
        await sale.SendToKitchenCommand.ExecuteAsync(null);
        Assert.Equal("Mesa 1 · ronda 2 marchada", sale.BannerText);

        app.Shell.GoTablesCommand.Execute(null);
        // After two rounds the account has three lines for four items (caña, caña, entrecot,
        // flan), so the two cañas share one line.
        await AppHarness.Until(() => tables.SelectedTable?.Account?.Lines.Count == 3);
        Assert.Equal("Marchar segundos", tables.FireLabel);
        await tables.FireCommand.ExecuteAsync(null);
        // Firing the second courses clears every pending course, and after that firing is no
        // longer available.
        await AppHarness.Until(() => tables.SelectedTable?.Account?.PendingCourses.Count == 0);
        Assert.False(tables.CanFire);

        // Charged from the table: the payment screen, the sale uploaded with the order, the account closed, the table free.
        var orderId = tables.SelectedTable!.Account!.Id;
        // Charging waits on the payment dialog. Tendering 5_000 cents covers the 3_100 cent
        // account asserted below. The id was taken first because charging closes the account.
        var charging = tables.ChargeCommand.ExecuteAsync(null);
        var pay = await app.DialogAsync<PaymentViewModel>();
        pay.Tendered.SetCents(5_000);
        pay.ConfirmCommand.Execute(null);
        await charging;
        Assert.StartsWith("Ticket TA1-", sale.BannerText);
        // The sale is found by the invoice number the Sale screen kept, and the test then waits
        // for its upload.
        var saleId = (await app.Get<ISalesStore>().GetByInvoiceNumberAsync(sale.LastInvoiceNumber!))!.SaleId;
        await Till.UploadedAsync(app, saleId);
        var closed = Account(app, orderId);
        // On the server the account is closed and paid for 3_100 cents, the total of both rounds.
        Assert.True(closed is { IsOpen: false, IsPaid: true, PaidCents: 3_100 });
        Assert.Null(sale.Account);
        app.Shell.GoTablesCommand.Execute(null);
        // The floor refreshes asynchronously, so the test waits for tbl_1 to show as free.
        await AppHarness.Until(() => tables.FloorTables.Single(t => t.Id == "tbl_1").IsFree);
    });

    [Fact]
    public Task Account_actions_need_their_authorisation_and_move_merge_and_cancel_on_the_server() => AppHarness.Run(async app =>
    {
        // The user signed in here is the one whose discount needs another user's PIN, given as
        // 2345 below; 1234 approves the manager-only actions.
        var sale = await app.SignInAsync("usr_marta", "3456");
        using var other = await OtherTillAsync(app);
        await SendAsync(other, "accounts", """{"tpvUserId":"usr_marta","clientRequestId":"o-1","orderType":"TABLE","tableId":"tbl_2","lines":[{"productId":"prd_cafe","quantity":1,"modifiers":[]}],"sendToKitchen":true}""");
        await SendAsync(other, "accounts", """{"tpvUserId":"usr_marta","clientRequestId":"o-2","orderType":"TABLE","tableId":"tbl_1","lines":[{"productId":"prd_cana","quantity":2,"modifiers":[]}],"sendToKitchen":true}""");
        var accounts = app.Get<ITableAccountsService>();
        // Refreshing the service before reading the floor makes the other till's two accounts
        // visible without opening the Tables screen.
        await accounts.RefreshAsync();
        var floor = await accounts.GetFloorAsync();
        // Loads tbl_1 and its account onto the Sale screen; the assertion requires the load to
        // succeed.
        Assert.True(await sale.LoadTableAsync(floor.Find("tbl_1")!, null));

        // Each edit writes to the server. Ask answers the dialog the edit raises and then waits
        // for the write to finish.
        await Ask<ChoiceDialogViewModel>(app, sale.EditGuestsAsync(sale.Account!), d => d.Pick("4"));
        await Ask<TextDialogViewModel>(app, sale.EditAccountNotesAsync(sale.Account!), d => { d.Text = "Celebración"; d.ConfirmCommand.Execute(null); });
        await Ask<CustomerDialogViewModel>(app, sale.EditAccountCustomerAsync(sale.Account!), d => { d.Name = "Lucía"; d.Phone = "600111222"; d.ConfirmCommand.Execute(null); });
        // A waiter's discount needs a cashier's or manager's PIN.
        var discounting = sale.DiscountAccountAsync(sale.Account!);
        // The PIN dialog comes before the discount dialog, so it is answered first while the
        // discount is still pending.
        await Pin(app, "2345");
        await Ask<DiscountDialogViewModel>(app, discounting, d => d.Percents.Single(p => p.Label == "10 %").ApplyCommand.Execute(null));
        var account = Account(app, sale.Account!.Id);
        // All five edits are read back from the server's state and joined into one string.
        Assert.Equal("4 Celebración Lucía 600111222 10", $"{account.Guests} {account.Notes} {account.CustomerName} {account.CustomerPhone} {account.DiscountPercent}");
        // After every write the Sale screen holds the server's latest version. A stale version
        // would turn the next write into a conflict, as the conflict test shows.
        Assert.Equal(account.Version, sale.Account.Version);

        // A line already in the kitchen: refused without a manager's PIN, removed with it.
        var cana = sale.Rounds.SelectMany(r => r.Lines).OfType<AccountLineViewModel>().Single();
        Assert.Equal("Quitar · PIN", cana.RemoveText);
        var removing = cana.RemoveOneCommand.ExecuteAsync(null);
        // Cancelling the PIN dialog ends the removal without changing anything.
        await Till.AnswerAsync<AuthorizeDialogViewModel>(app, d => d.CancelCommand.Execute(null));
        await removing;
        removing = cana.RemoveOneCommand.ExecuteAsync(null);
        await Pin(app, "1234");
        await removing;
        // One caña is left of the two, which shows that only the attempt with the manager's PIN
        // removed one.
        Assert.Equal(1, Assert.Single(Account(app, sale.Account!.Id).Lines).Quantity);

        // Moved to a free table, then merged into an occupied one.
        await Ask<TablePickerDialogViewModel>(app, sale.MoveAccountAsync(sale.Account!), d => { d.Pick("tbl_3"); d.ConfirmCommand.Execute(null); });
        // Moving to the free tbl_3 changes the account's table both on the Sale screen and on the
        // server.
        Assert.Equal(("tbl_3", "tbl_3"), (sale.Table!.Id, Account(app, sale.Account!.Id).TableId));
        var merging = sale.MoveAccountAsync(sale.Account!);
        await Till.AnswerAsync<TablePickerDialogViewModel>(app, d => { d.Pick("tbl_2"); d.ConfirmCommand.Execute(null); });
        // tbl_2 already has an account, so the move becomes a merge that must be confirmed.
        Assert.Equal("Juntar mesas", (await app.DialogAsync<ConfirmDialogViewModel>()).Title);
        await Till.OkAsync(app);
        var merged = await merging;
        // The merged account is on tbl_2 and holds two lines: the coffee and the caña.
        Assert.Equal(("tbl_2", 2), (merged!.TableId, merged.Lines.Count));
        // After the merge, the service sees only one open account.
        await AppHarness.Until(() => accounts.Current?.Orders.Count(o => o.IsOpen) == 1);

        // Cancelled with a manager's PIN and a reason.
        var cancelling = sale.CancelAccountAsync(sale.Account!);
        await Pin(app, "1234");
        await Till.ReasonAsync(app, "El cliente se ha ido");
        // Cancelling needs the manager's PIN and then a reason, and the task returns true when the
        // cancellation succeeds.
        Assert.True(await cancelling);
        Assert.False(Account(app, merged.Id).IsOpen);
        Assert.Null(sale.Account);
    });

    [Fact]
    public Task A_change_from_another_till_makes_the_next_write_a_conflict_shown_with_the_refreshed_account() => AppHarness.Run(async app =>
    {
        var sale = await app.SignInAsync();
        var window = app.ShowWindow();
        using var other = await OtherTillAsync(app);
        // The id of the other till's account is kept so the server copy can be read later.
        var id = (await SendAsync(other, "accounts", """{"tpvUserId":"usr_marta","clientRequestId":"o-1","orderType":"TABLE","tableId":"tbl_1","lines":[{"productId":"prd_cana","quantity":1,"modifiers":[]}],"sendToKitchen":true}"""))["id"]!.GetValue<string>();
        var accounts = app.Get<ITableAccountsService>();
        await accounts.RefreshAsync();
        Assert.True(await sale.LoadTableAsync((await accounts.GetFloorAsync()).Find("tbl_1")!, null));
        // seen is the account as it was loaded; the next step makes its version stale.
        var seen = sale.Account!;

        // The other till adds a flan round with seen's version as the expected one. The server
        // accepts it and moves on to a newer version.
        await SendAsync(other, $"accounts/{id}/rounds", $$"""{"tpvUserId":"usr_marta","expectedVersion":"{{seen.Version}}","clientRequestId":"o-2","lines":[{"productId":"prd_flan","quantity":1,"modifiers":[]}],"sendToKitchen":true}""");
        // Editing the guests from the stale copy is refused by the server as a conflict.
        var writing = sale.EditGuestsAsync(seen);
        await Till.AnswerAsync<ChoiceDialogViewModel>(app, d => d.Pick("2"));
        var conflict = await app.DialogAsync<ConfirmDialogViewModel>();
        // The conflict dialog names the table and lists what changed, here the added flan.
        Assert.Equal("La cuenta de la mesa 1 ha cambiado", conflict.Title);
        Assert.Contains("Añadido: 1 × Flan", conflict.Message);
        await Till.OkAsync(app);
        await writing;
        // After OK, the Sale screen holds the refreshed account at the server's version. The guest
        // change was not written, so guests are still null on the server.
        Assert.Equal(Account(app, id).Version, sale.Account!.Version);
        Assert.Null(Account(app, id).Guests);
        Assert.Contains(sale.Rounds.SelectMany(r => r.Lines).OfType<AccountLineViewModel>(), l => l.Name == "Flan");
    });

    [Fact]
    public Task Offline_new_lines_are_parked_on_the_table_and_sent_to_its_account_when_back_online() => AppHarness.Run(async app =>
    {
        var sale = await app.SignInAsync();
        var window = app.ShowWindow();
        using var other = await OtherTillAsync(app);
        var id = (await SendAsync(other, "accounts", """{"tpvUserId":"usr_marta","clientRequestId":"o-1","orderType":"TABLE","tableId":"tbl_1","lines":[{"productId":"prd_cana","quantity":1,"modifiers":[]}],"sendToKitchen":true}"""))["id"]!.GetValue<string>();
        app.Shell.GoTablesCommand.Execute(null);
        var tables = await app.PageAsync<TablesViewModel>();
        await AppHarness.Until(() => tables.FloorTables.Any(t => t is { Id: "tbl_1", IsOccupied: true }));

        var address = app.Get<ServerAddress>();
        var live = address.Current;
        // Pointing the address at a dead server takes the till offline, and the Tables screen
        // becomes read-only over its last copy.
        address.Change(Sync.SyncHost.DeadAddress());
        await AppHarness.Until(() => !sale.IsOnline && tables.IsReadOnly, 30);
        Assert.StartsWith("Sin conexión: las mesas son la última copia.", tables.ReadOnlyMessage);

        // The table with an account and a free one: what is new stays parked on this till.
        foreach (var (table, product) in new[] { ("tbl_1", "Flan"), ("tbl_4", "Agua mineral") })
        {
            tables.FloorTables.Single(t => t.Id == table).SelectCommand.Execute(null);
            // Offline, neither table's account can be edited, but the table can still be opened to
            // take new lines.
            Assert.False(tables.CanEditAccount);
            await tables.OpenTableCommand.ExecuteAsync(null);
            await Till.AddAsync(sale, product);
            var sending = sale.SendToKitchenCommand.ExecuteAsync(null);
            // Sending while offline offers to park the lines on the table instead.
            Assert.Equal("Aparcar en la mesa", (await app.DialogAsync<ConfirmDialogViewModel>()).ConfirmText);
            await Till.OkAsync(app);
            await sending;
            // Parking empties the Sale screen's lines.
            Assert.Empty(sale.Lines);
            app.Shell.GoTablesCommand.Execute(null);
        }
        // Both tables now hold parked lines, and tbl_4, which had no account, is marked as pending
        // send.
        await AppHarness.Until(() => tables.PendingTables == 2 && tables.FloorTables.Single(t => t.Id == "tbl_4").IsPendingSend);
        // Nothing reached the server: its account still holds only the caña.
        Assert.Single(Account(app, id).Lines);

        // Restoring the saved live address brings the till back online.
        address.Change(live);
        // Back online, the screen flags the parked lines, and they are then sent table by table
        // with SendParkedCommand.
        await AppHarness.Until(() => tables.HasPendingSend, 30);
        Dispatcher.UIThread.RunJobs();
        Assert.Contains("2 mesas tienen lo aparcado sin enviar: elige la mesa y envíalo a su cuenta.", AppHarness.Texts(window));
        foreach (var table in new[] { "tbl_1", "tbl_4" })
        {
            tables.FloorTables.Single(t => t.Id == table).SelectCommand.Execute(null);
            await tables.SendParkedCommand.ExecuteAsync(null);
        }
        // The server's account on tbl_1 now lists caña, then flan.
        Assert.Equal(["Caña", "Flan"], Account(app, id).Lines.Select(l => l.Name));
        // Sending tbl_4's parked line opened a new account there, so the table shows as occupied.
        await AppHarness.Until(() => tables.PendingTables == 0 && tables.FloorTables.Single(t => t.Id == "tbl_4").IsOccupied);
        // No parked tickets for tables remain in local storage.
        Assert.Empty(await app.Get<ParkedTickets>().ListForTablesAsync());
    });

    /// <summary>Another till of the venue: a second device paired with the code, writing through the server's API.</summary>
    internal static async Task<HttpClient> OtherTillAsync(AppHarness app)
    {
        // The base address ends with a slash, so relative paths such as devices/pair are added
        // after the API root.
        var http = new HttpClient { BaseAddress = new Uri(app.Server.BaseUrl + "/api/pos/v1/") };
        // Pairing passes null as part so that the whole answer comes back, and the device token is
        // read from it.
        var paired = await SendAsync(http, "devices/pair",
            $$$"""{"pairingCode":"{{{app.Server.PairingCode}}}","device":{"name":"Comandero","os":"test","appVersion":"1.0.0","machineId":"other"}}""", null);
        // Every later request from this client authenticates as the paired device.
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", paired["deviceToken"]!.GetValue<string>());
        return http;
    }

    /// <summary>POSTs <paramref name="json"/> and returns the account of the answer (or the whole answer).</summary>
    internal static async Task<JsonNode> SendAsync(HttpClient http, string path, string json, string? part = "account")
    {
        // Posts the body as UTF-8 JSON, and the response is disposed once its body has been read.
        using var response = await http.PostAsync(path, new StringContent(json, Encoding.UTF8, "application/json"));
        var body = JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
        // The parsed body is used as the assertion message, so a failing call shows the server's
        // answer.
        Assert.True(response.IsSuccessStatusCode, body.ToJsonString());
        return part is null ? body : body[part]!;
    }

    internal static OpenOrder Account(AppHarness app, string id)
    {
        // The server's state is shared with its request handling, so it is read under the state's
        // lock.
        lock (app.Server.State) return app.Server.State.GetAccount(id).Account;
    }

    /// <summary>Answers the dialog that <paramref name="running"/> shows and waits for the flow to end.</summary>
    private static async Task Ask<T>(AppHarness app, Task running, Action<T> answer) where T : DialogViewModel
    {
        // The dialog has to be answered before the flow is awaited, because the flow cannot finish
        // until then.
        await Till.AnswerAsync(app, answer);
        await running;
    }

    internal static Task Pin(AppHarness app, string pin) => Till.AnswerAsync<AuthorizeDialogViewModel>(app, d =>
    {
        // Types the digits into the PIN entry and confirms them.
        d.Pin.TypeText(pin);
        d.ConfirmCommand.Execute(null);
    });
}
