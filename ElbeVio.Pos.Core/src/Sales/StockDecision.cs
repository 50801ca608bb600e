namespace ElbeVio.Pos.Core.Sales;

/// <summary>
/// TPV's action to take on a sale, given its current stock state (Spec/API-Contract.md §6.7).
/// </summary>
public enum StockDecision
{
    /// <summary>Within safety margin, or stock tracking is off — just let it through.</summary>
    Allow,

    /// <summary>Low but not out — flash a visible warning, proceed on the first tap.</summary>
    Warn,

    /// <summary>Out of safety margin — show the confirm modal before allowing the sale.</summary>
    Confirm,
}
