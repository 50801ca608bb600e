using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Data.Cash;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Data.Storage;

namespace ElbeVio.Pos.Tests.App.TicketsCash;

/// <summary>Sales and answers for the tickets and cash tests, made through the program's own services.</summary>
internal static class Till
{
    /// <summary>Seed products (stubs/PosServer/seed.json), all at 10 % VAT.</summary>
    public static SaleLineDraft Line(string productId, string name, long priceCents, int quantity) =>
        new() { ProductId = productId, Name = name, UnitPriceCents = priceCents, Quantity = quantity, TaxRate = 10 };

    public static SaleLineDraft Cana(int quantity) => Line("prd_cana", "Caña", 250, quantity);
    public static SaleLineDraft Agua(int quantity) => Line("prd_agua", "Agua mineral", 180, quantity);
    public static SaleLineDraft Bravas(int quantity) => Line("prd_bravas", "Patatas bravas", 650, quantity);

    /// <summary>Adds each product, found by its name with the Sale screen's search, as a tap on its tile does.</summary>
    public static async Task AddAsync(SaleViewModel sale, params string[] names)
    {
        foreach (var name in names) await sale.AddProductAsync(Tile(sale, name));
    }

    /// <summary>The tile of the product named <paramref name="name"/>, from a search of its own (typing appends), cleared again.</summary>
    public static ProductTileViewModel Tile(SaleViewModel sale, string name)
    {
        sale.EscapeSearch();
        sale.TypeSearch(name);
        var tile = sale.Products.First(p => p.Name == name);
        sale.EscapeSearch();
        return tile;
    }

    /// <summary>A counter sale paid in full, issued and printed as the payment screen does.</summary>
    public static async Task<Sale> SellAsync(AppHarness app, PaymentMethod method, params SaleLineDraft[] lines)
    {
        var draft = new SaleDraft { SaleId = PosIds.New(), TpvUserId = app.Get<PosSession>().RequireUser().Id, Lines = lines };
        var total = SaleCalculator.Calculate(draft).TotalCents;
        var checkout = app.Get<CheckoutService>();
        var issued = await checkout.IssueLocalAsync(draft with
        {
            Payments = [new SalePaymentDraft(method, total, method == PaymentMethod.Cash ? total : null)],
        });
        await checkout.PrintSaleAsync(issued.Sale.SaleId, copy: false);
        return issued.Sale;
    }

    public static Task OpenSessionAsync(AppHarness app, long floatCents = 10_000) =>
        app.Get<ICashRegister>().OpenAsync(app.Get<PosSession>().RequireUser().Id, floatCents, null);

    /// <summary>Waits for the dialog <typeparamref name="T"/>, answers it and waits for it to leave.</summary>
    public static async Task AnswerAsync<T>(AppHarness app, Action<T> answer) where T : DialogViewModel
    {
        var dialog = await app.DialogAsync<T>();
        answer(dialog);
        await AppHarness.Until(() => app.Overlay.Current != dialog);
    }

    public static Task ReasonAsync(AppHarness app, string text) => AnswerAsync<TextDialogViewModel>(app, d =>
    {
        d.Text = text;
        d.ConfirmCommand.Execute(null);
    });

    public static Task OkAsync(AppHarness app) =>
        AnswerAsync<ConfirmDialogViewModel>(app, d => d.ConfirmCommand.Execute(null));

    /// <summary>The receipts the File transport wrote, oldest first, whose name holds <paramref name="kind"/>.</summary>
    public static string[] Prints(AppHarness app, string kind)
    {
        var dir = Path.Combine(app.DataDirectory, "prints");
        return Directory.Exists(dir)
            ? Directory.GetFiles(dir, "*" + kind + "*.txt").Order(StringComparer.Ordinal).Select(File.ReadAllText).ToArray()
            : [];
    }

    /// <summary>Waits until the server holds the sale.</summary>
    public static Task UploadedAsync(AppHarness app, string saleId) => UntilAsync(async () =>
        (await app.Get<ISalesStore>().GetAsync(saleId))?.SyncStatus is SyncStatus.Created or SyncStatus.Duplicate);

    /// <summary>Waits until nothing of sales or cash is left to upload.</summary>
    public static Task OutboxEmptyAsync(AppHarness app) => UntilAsync(async () =>
        await app.Get<IOutboxStatus>().GetCountsAsync() is { Pending: 0, RejectedSales: 0, RejectedCash: 0 });

    /// <summary>Waits as AppHarness.Until does, for up to 30 seconds.</summary>
    public static Task UntilAsync(Func<Task<bool>> done) => AppHarness.Until(done, 30);

    public static string Eur(long cents) => Money.FromCents(cents).ToDisplayString();
}
