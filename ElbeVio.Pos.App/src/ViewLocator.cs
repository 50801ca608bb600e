/*
 * Maps each view model to the Avalonia control that renders it, for use as a data template. Match
 * accepts any ViewModelBase. Build then looks up the exact runtime type of the view model in a
 * fixed table of factories.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.App.Views;

namespace ElbeVio.Pos.App;

public sealed class ViewLocator : IDataTemplate
{
    /// <summary>
    /// The lookup uses the exact runtime type, so a subclass of a listed view model is not found.
    /// Each factory builds a new control on every call.
    /// </summary>
    private static readonly Dictionary<Type, Func<Control>> Views = new()
    {
        [typeof(StartupViewModel)] = () => new StartupView(),
        [typeof(PairingViewModel)] = () => new PairingView(),
        [typeof(LoginViewModel)] = () => new LoginView(),
        [typeof(SaleViewModel)] = () => new SaleView(),
        [typeof(ServerOrdersViewModel)] = () => new ServerOrdersView(),
        [typeof(TablesViewModel)] = () => new TablesView(),
        [typeof(TicketsViewModel)] = () => new TicketsView(),
        [typeof(CashViewModel)] = () => new CashView(),
        [typeof(SettingsViewModel)] = () => new SettingsView(),
        [typeof(UpdatesViewModel)] = () => new AboutUpdatesPanel(),
        [typeof(ConfirmDialogViewModel)] = () => new ConfirmDialogView(),
        [typeof(AmountDialogViewModel)] = () => new AmountDialogView(),
        [typeof(TextDialogViewModel)] = () => new TextDialogView(),
        [typeof(ModifierDialogViewModel)] = () => new ModifierDialogView(),
        [typeof(DiscountDialogViewModel)] = () => new DiscountDialogView(),
        [typeof(PaymentViewModel)] = () => new PaymentView(),
        [typeof(CloseCashDialogViewModel)] = () => new CloseCashDialogView(),
        [typeof(CashCountDialogViewModel)] = () => new CashCountDialogView(),
        [typeof(RefundDialogViewModel)] = () => new RefundDialogView(),
        [typeof(ChoiceDialogViewModel)] = () => new ChoiceDialogView(),
        [typeof(ParkedTicketsDialogViewModel)] = () => new ParkedTicketsDialogView(),
        [typeof(TablePickerDialogViewModel)] = () => new TablePickerDialogView(),
        [typeof(AuthorizeDialogViewModel)] = () => new AuthorizeDialogView(),
        [typeof(InvoiceRecipientDialogViewModel)] = () => new InvoiceRecipientDialogView(),
        [typeof(CustomerDialogViewModel)] = () => new CustomerDialogView(),
        [typeof(LowStockDialogViewModel)] = () => new LowStockDialogView(),
        [typeof(TicketPreviewDialogViewModel)] = () => new TicketPreviewDialogView(),
    };

    /// <summary>
    /// Lets other code check whether a view model has a view before it is shown.
    /// </summary>
    public static bool IsRegistered(Type viewModelType) => Views.ContainsKey(viewModelType);

    public Control? Build(object? param)
    {
        if (param is null)
        {
            return null;
        }

        // An unmatched view model still passes Match. Instead of failing, it gets a text
        // placeholder that names its type.
        return Views.TryGetValue(param.GetType(), out var factory)
            ? factory()
            : new TextBlock { Text = $"Pantalla no registrada: {param.GetType().Name}" };
    }

    /// <summary>
    /// This accepts every ViewModelBase, so unregistered types end up at the placeholder in Build.
    /// </summary>
    public bool Match(object? data) => data is ViewModelBase;
}
