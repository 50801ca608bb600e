/*
 * Lowercase event-name tokens for the POS stream; PosStreamReasons supplies reason tokens sent
 * with them.
 */
namespace ElbeVio.Pos.Core.Contract;

public static class PosStreamEvents
{
    public const string OrdersChanged = "orders_changed";
    public const string CatalogChanged = "catalog_changed";
    public const string DeviceRevoked = "device_revoked";
    public const string Ping = "ping";
}
