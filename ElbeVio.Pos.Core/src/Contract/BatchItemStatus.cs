/*
 * Status of one batch item, read and written in JSON as the lowercase tokens created, duplicate or
 * rejected.
 */
using System.Text.Json.Serialization;

namespace ElbeVio.Pos.Core.Contract;

public enum BatchItemStatus
{
    [JsonStringEnumMemberName("created")]
    Created,
    [JsonStringEnumMemberName("duplicate")]
    Duplicate,
    [JsonStringEnumMemberName("rejected")]
    Rejected,
}
