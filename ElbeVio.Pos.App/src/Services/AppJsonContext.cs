namespace ElbeVio.Pos.App.Services
{
    using System.Text.Json.Serialization;

    [JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, UseStringEnumConverter = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonSerializable(typeof(global::ElbeVio.Pos.App.Services.ParkedTicketPayload))]
    internal sealed partial class AppJsonContext : JsonSerializerContext
    {
    }
}
