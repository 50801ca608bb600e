namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Resultado de elegir un descuento: un porcentaje, un importe fijo, o
/// <c>Remove</c> para quitar el que hubiera.
/// </summary>
public sealed record DiscountChoice(int? Percent, long? AmountCents, bool Remove = false);
