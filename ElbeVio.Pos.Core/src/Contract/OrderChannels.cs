namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Known <c>tpv_orders_live.channel</c> values. Wider than <see cref="SaleOrderType"/>,
/// which covers only the four values a sale's own <c>orderType</c> accepts — online/WhatsApp
/// drafts and POS/comandero sales all share this column too.
/// </summary>
public static class OrderChannels
{
    /// <summary>
    /// Includes ONLINE, WHATSAPP and COMANDERO, which a sale's own orderType never carries.
    /// </summary>
    public const string Online = "ONLINE";
    public const string TpvWeb = "TPV_WEB";
    public const string Pos = "POS";
    public const string Comandero = "COMANDERO";
    public const string WhatsApp = "WHATSAPP";
}
