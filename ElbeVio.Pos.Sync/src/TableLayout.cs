using System.Text.Json;
using System.Text.Json.Serialization;

namespace ElbeVio.Pos.Sync;

/// <summary>A table's place in the dining-room plan.</summary>
public sealed record TableSpot(
    string Id, string Name, string RoomId,
    double X, double Y, double Width, double Height, bool IsRound);

/// <summary>A room of the dining-room plan with its tables. An empty id
/// marks the tables that belong to no room.</summary>
public sealed record TableRoom(
    string Id, string Name, double Width, double Height,
    IReadOnlyList<TableSpot> Tables)
{
    /// <summary>
    /// Only an empty id marks the unassigned group. A whitespace id still counts as a room.
    /// </summary>
    public bool IsUnassigned => Id.Length == 0;
}
