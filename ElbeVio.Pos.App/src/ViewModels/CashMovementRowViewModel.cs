namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Fila de la bitácora del cajón para el panel Caja.
/// </summary>
public sealed record CashMovementRowViewModel(string Title, string Subtitle, string AmountText, bool IsIn, bool IsRefund)
{
    /// <summary>
    /// A movement is treated as outgoing whenever it is not incoming; there is no neutral
    /// direction.
    /// </summary>
    public bool IsOut => !IsIn;
}
