/*
 * Keeps keyboard focus in the recipient dialog in step with the view model's ActiveField, in both
 * directions. Focusing one of the six recipient text boxes sets ActiveField and turns search mode
 * off, while focusing the search box turns it on. When the view model changes ActiveField, the
 * matching box is focused and its caret moved to the end. The view model subscription follows
 * DataContext, so focus handlers do nothing while the context is not an
 * InvoiceRecipientDialogViewModel.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.Core.Invoicing;

namespace ElbeVio.Pos.App.Views;

public partial class InvoiceRecipientDialogView : UserControl
{
    private InvoiceRecipientDialogViewModel? _vm;

    public InvoiceRecipientDialogView()
    {
        InitializeComponent();

        Track(NifBox,        RecipientField.Nif);
        Track(NameBox,       RecipientField.Name);
        Track(AddressBox,    RecipientField.Address);
        Track(PostalCodeBox, RecipientField.PostalCode);
        Track(CityBox,       RecipientField.City);
        Track(CountryBox,    RecipientField.Country);

        // Focusing the search box switches the keyboard into searching mode.
        InvoiceSearchBox.GotFocus += (_, _) =>
        {
            if (_vm is not null)
            {
                _vm.IsSearchActive = true;
            }
        };
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (_vm is not null)
        {
            // Detach from the previous view model so a replaced context can no longer move focus
            // in this view.
            _vm.PropertyChanged -= OnVmChanged;
        }
        _vm = DataContext as InvoiceRecipientDialogViewModel;
        if (_vm is not null)
        {
            _vm.PropertyChanged += OnVmChanged;
        }
    }

    private void Track(TextBox box, RecipientField field)
    {
        box.GotFocus += (_, _) =>
        {
            if (_vm is null)
            {
                return;
            }
            _vm.ActiveField = field;
            _vm.IsSearchActive = false;
        };
    }

    private void OnVmChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only ActiveField changes move focus; every other property change is ignored.
        if (e.PropertyName != nameof(InvoiceRecipientDialogViewModel.ActiveField) || _vm is null)
        {
            return;
        }
        // Any value without its own arm, Country included, falls back to CountryBox.
        TextBox target = _vm.ActiveField switch
        {
            RecipientField.Nif        => NifBox,
            RecipientField.Name       => NameBox,
            RecipientField.Address    => AddressBox,
            RecipientField.PostalCode => PostalCodeBox,
            RecipientField.City       => CityBox,
            _                         => CountryBox,
        };
        // Moving the cursor focuses the box so the keyboard
        // routes keystrokes into it; caret goes to the end.
        if (!target.IsFocused)
        {
            // Focusing raises the box's GotFocus handler from Track, which writes the same field
            // back and clears search mode.
            target.Focus();
        }
        // For text "Lisboa" the caret lands at 6; null text gives 0.
        target.CaretIndex = target.Text?.Length ?? 0;
    }
}
