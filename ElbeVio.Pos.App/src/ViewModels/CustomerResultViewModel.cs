/*
 * Wraps one customer search result as a dialog row: it derives a display name and a contact line,
 * and its generated PickCommand passes the row to the callback its owner supplied.
 */
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// One row offered by the customer dialog search. Picking it hands the row
/// back to its owner.
/// </summary>
public sealed partial class CustomerResultViewModel : ObservableObject
{
    private readonly System.Action<CustomerResultViewModel> _pick;

    public CustomerResultViewModel(CustomerSearchResult result, System.Action<CustomerResultViewModel> pick)
    {
        _pick = pick;
        Result = result;
    }

    public CustomerSearchResult Result { get; }

    public string Name => Result.Name ?? Result.FiscalName ?? "(sin nombre)";

    /// <summary>
    /// Joins phone, email and "NIF " plus the fiscal number with " · ", and drops blank parts. For
    /// example, a result with only an email and a NIF becomes the email, a dot, then "NIF" and the
    /// number.
    /// </summary>
    public string Detail => string
        .Join(
            " · ",
            new[] { Result.Phone, Result.Email, Result.FiscalNif is { Length: > 0 } nif ? "NIF " + nif : null }
                .Where(part => !string.IsNullOrWhiteSpace(part))
        );

    public bool HasFiscal => !string.IsNullOrWhiteSpace(Result.FiscalNif);

    [RelayCommand]
    private void Pick() => _pick(this);
}
