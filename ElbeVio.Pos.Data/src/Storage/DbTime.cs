using System.Globalization;

namespace ElbeVio.Pos.Data.Storage;

/// <summary>
/// Fechas en UTC para ordenar y comparar como texto en SQL.
/// PosTime.ToIso emite el offset local, que no es texto ordenable.
/// </summary>
internal static class DbTime
{
    /// <summary>
    /// Fixed-width UTC with milliseconds and a Z suffix, e.g. 2024-03-01T09:05:07.120Z, so text
    /// order equals time order.
    /// </summary>
    public static string SortableUtc(DateTimeOffset value) => value.UtcDateTime.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'", CultureInfo.InvariantCulture);
}
