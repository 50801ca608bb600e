/*
 * Formats a low-stock ingredient for display, showing its stock and alert threshold as
 * Spanish-culture quantities with their unit.
 */
using System.Globalization;
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.App.ViewModels;

public sealed class LowStockRowViewModel(LowStockIngredient ingredient)
{
    private static readonly CultureInfo Spanish = CultureInfo.GetCultureInfo("es-ES");

    public LowStockIngredient Ingredient { get; } = ingredient;

    public string Name => Ingredient.Name;

    public string StockText => Quantity(Ingredient.StockQuantity, Ingredient.Unit);

    public string MinimumText => Quantity(Ingredient.LowStockAlert, Ingredient.Unit);

    public bool IsEmpty => Ingredient.StockQuantity <= 0;

    public static string Quantity(double value, string unit)
    {
        // "0.##" keeps at most two decimals, using a comma, so 2.5 with unit " kg " gives "2,5
        // kg". A blank unit leaves only the number.
        var text = value.ToString("0.##", Spanish);
        return string.IsNullOrWhiteSpace(unit) ? text : $"{text} {unit.Trim()}";
    }
}
