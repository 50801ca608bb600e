/*
 * Keeps keyboard focus and the view model's ActiveField in sync both ways: focusing a tracked text
 * box sets ActiveField, and an ActiveField change raised by the view model focuses the matching
 * box with the caret at the end. The subscription follows DataContext, detaching from the old view
 * model before attaching to the new one.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using ElbeVio.Pos.App.ViewModels;

namespace ElbeVio.Pos.App.Views;

public partial class CustomerDialogView : UserControl
{
    private CustomerDialogViewModel? _vm;

    public CustomerDialogView()
    {
        InitializeComponent();
        Track(CustomerSearchBox, CustomerField.Search);
        Track(CustomerNameBox, CustomerField.Name);
        Track(CustomerPhoneBox, CustomerField.Phone);
        Track(CustomerEmailBox, CustomerField.Email);
        Track(DeliveryAddressBox, CustomerField.Address);
        Track(DeliveryPostalCodeBox, CustomerField.PostalCode);
        Track(DeliveryCityBox, CustomerField.City);
        Track(DeliveryProvinceBox, CustomerField.Province);
        Track(DeliveryNotesBox, CustomerField.Notes);
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Without this, a replaced view model would keep moving focus in this view.
        if (_vm is not null) _vm.PropertyChanged -= OnVmChanged;
        _vm = DataContext as CustomerDialogViewModel;
        if (_vm is not null) _vm.PropertyChanged += OnVmChanged;
    }

    /// <summary>
    /// The handler reads _vm when focus arrives, so it serves whichever view model is current.
    /// </summary>
    private void Track(TextBox box, CustomerField field)
        => box.GotFocus += (_, _) => { if (_vm is not null) _vm.ActiveField = field; };

    private void OnVmChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(CustomerDialogViewModel.ActiveField) || _vm is null) return;
        // Any unlisted value falls through to the notes box.
        var target = _vm.ActiveField switch
        {
            CustomerField.Search => CustomerSearchBox,
            CustomerField.Name => CustomerNameBox,
            CustomerField.Phone => CustomerPhoneBox,
            CustomerField.Email => CustomerEmailBox,
            CustomerField.Address => DeliveryAddressBox,
            CustomerField.PostalCode => DeliveryPostalCodeBox,
            CustomerField.City => DeliveryCityBox,
            CustomerField.Province => DeliveryProvinceBox,
            _ => DeliveryNotesBox,
        };
        // When Track's handler set ActiveField, the box already has focus and is skipped.
        if (target.IsEffectivelyVisible && !target.IsFocused) target.Focus();
        // Null text puts the caret at 0.
        target.CaretIndex = target.Text?.Length ?? 0;
    }
}
