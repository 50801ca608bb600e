/*
 * Reads and writes DateTimeOffset as a JSON string through PosTime, so both directions share one
 * ISO 8601 form; text that PosTime cannot parse fails deserialization with a JsonException.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ElbeVio.Pos.Core.Contract;

/// <summary>Instantes en el cable como texto ISO 8601 con desfase (<see cref="PosTime.ToIso"/>).</summary>
public sealed class IsoDateTimeOffsetConverter : JsonConverter<DateTimeOffset>
{
    /// <summary>
    /// A token that is not a string, such as a number, makes GetString throw before any parsing
    /// happens.
    /// </summary>
    public override DateTimeOffset Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        PosTime.TryParseIso(reader.GetString(), out var value)
            ? value
            : throw new JsonException("Fecha ISO 8601 no válida.");

    public override void Write(Utf8JsonWriter writer, DateTimeOffset value, JsonSerializerOptions options) =>
        writer.WriteStringValue(PosTime.ToIso(value));
}
