using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.App.Services;

/// <summary>
/// Referencia de la app a un pedido del servidor: su id, el número de pedido, si está
/// cobrado, el total en céntimos y la etiqueta que se muestra (la mesa, el cliente o,
/// si no hay ninguno, el número de pedido).
/// </summary>
public sealed record ServerOrderRef(string Id, int OrderNumber, bool IsPaid, long TotalCents, string Label)
{
    /// <summary>Lo que se muestra en la barra y en la confirmación: <c>#188</c>.</summary>
    public string NumberText => $"#{OrderNumber}";

    /// <summary>De un pedido abierto.</summary>
    public static ServerOrderRef From(OpenOrder order)
    {
        ArgumentNullException.ThrowIfNull(order);
        // Label order: the table when it is non-empty, then the customer when non-empty, otherwise
        // "Pedido #n". Empty strings count as absent.
        return new ServerOrderRef(
            order.Id,
            order.OrderNumber,
            order.IsPaid,
            order.TotalCents,
            order.TableName is { Length: > 0 }
                ? AccountText.TableTitle(order.TableName)
                : order.CustomerName is { Length: > 0 } name ? name : $"Pedido #{order.OrderNumber}");
    }

    /// <summary>De un pedido del histórico.</summary>
    public static ServerOrderRef From(HistoryOrder order)
    {
        ArgumentNullException.ThrowIfNull(order);
        // This applies the same label rule as the open-order overload; both should be kept in step
        // so the same order shows the same label.
        return new ServerOrderRef(
            order.Id,
            order.OrderNumber,
            order.IsPaid,
            order.TotalCents,
            order.TableName is { Length: > 0 }
                ? AccountText.TableTitle(order.TableName)
                : order.CustomerName is { Length: > 0 } name ? name : $"Pedido #{order.OrderNumber}");
    }
}
