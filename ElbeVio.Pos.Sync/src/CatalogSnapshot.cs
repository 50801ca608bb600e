/*
 * Builds a room-grouped table layout from a catalog response and answers lookups on a snapshot of
 * open orders. From keeps only active tables and places each under its matching room in catalog
 * order. It drops rooms left with no tables and collects tables whose room is missing or unknown
 * into one extra room with an empty id. Orders are matched to a table by exact ordinal id and
 * ordered by creation time.
 */
using System.Collections.Generic;
using System.Linq;
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Sync;

/// <summary>
/// The whole table layout, grouped by room.
/// </summary>
public sealed record TableFloor(IReadOnlyList<TableRoom> Rooms)
{
    public static readonly TableFloor Empty = new(System.Array.Empty<TableRoom>());

    /// <summary>
    /// Also true when there are no rooms at all, since All over an empty list returns true.
    /// </summary>
    public bool IsEmpty => Rooms.All(r => r.Tables.Count == 0);

    public IEnumerable<TableSpot> AllTables => Rooms.SelectMany(r => r.Tables);

    /// <summary>
    /// The search runs across rooms in list order, so if two tables share an id only the one in the
    /// earlier room is returned.
    /// </summary>
    public TableSpot? Find(string? tableId) =>
        tableId is null ? null : AllTables.FirstOrDefault(t => string.Equals(t.Id, tableId, System.StringComparison.Ordinal));

    /// <summary>Group a catalog snapshot into rooms. Inactive tables are skipped.</summary>
    public static TableFloor From(CatalogResponse? catalog)
    {
        if (catalog is null) return Empty;

        // ToDictionary throws if two catalog rooms share an id.
        var rooms = catalog.Rooms.ToDictionary(r => r.Id, System.StringComparer.Ordinal);
        var allTables = catalog.Tables.Where(t => t.IsActive).ToList();

        var floors = new List<TableRoom>();
        foreach (var room in catalog.Rooms)
        {
            var tables = allTables
                .Where(t => string.Equals(t.RoomId, room.Id, System.StringComparison.Ordinal))
                .Select(Spot)
                .ToList();
            // A room with no active tables is left out of the floor entirely.
            if (tables.Count > 0)
                floors.Add(new TableRoom(room.Id, room.Name, room.Width, room.Height, tables));
        }

        // Tables with no room (or an unknown one) still need to show up.
        var orphans = allTables
            .Where(t => t.RoomId is null || !rooms.ContainsKey(t.RoomId))
            .Select(Spot)
            .ToList();
        // For example, a table whose RoomId is "x" lands here when no catalog room has id "x".
        if (orphans.Count > 0)
            floors.Add(new TableRoom(string.Empty, "Sin sala", 0, 0, orphans));

        return new TableFloor(floors);
    }

    /// <summary>
    /// A zero or negative width or height falls back to 80, and a shape of "Circle" or "ROUND" sets
    /// the last flag, because the comparison ignores case.
    /// </summary>
    private static TableSpot Spot(CatalogTable t) => new(
        t.Id,
        t.Name,
        t.RoomId,
        t.X,
        t.Y,
        t.Width > 0 ? t.Width : 80,
        t.Height > 0 ? t.Height : 80,
        t.Shape.Equals("circle", System.StringComparison.OrdinalIgnoreCase)
            || t.Shape.Equals("round", System.StringComparison.OrdinalIgnoreCase));
}

/// <summary>
/// A point-in-time view of a branch's open tabs.
/// </summary>
public sealed record OpenAccountsSnapshot(
    IReadOnlyList<OpenOrder> Orders,
    System.DateTimeOffset FetchedAt,
    System.DateTimeOffset ServerTime,
    bool IsLive)
{
    /// <summary>
    /// Returns the oldest matching order, the same as the first item of AllForTable, or null when
    /// the table has none.
    /// </summary>
    public OpenOrder? ForTable(string tableId) => Orders
        .Where(o => string.Equals(o.TableId, tableId, System.StringComparison.Ordinal))
        .OrderBy(o => o.CreatedAt)
        .FirstOrDefault();

    /// <summary>
    /// All open tabs on a table, oldest first.
    /// </summary>
    public IReadOnlyList<OpenOrder> AllForTable(string tableId) => Orders
        .Where(o => string.Equals(o.TableId, tableId, System.StringComparison.Ordinal))
        .OrderBy(o => o.CreatedAt)
        .ToList();
}
