namespace ElbeVio.Pos.Printing
{
    /// <summary>
    /// Source-gen context for printing payloads.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, WriteIndented = true, UseStringEnumConverter = true)]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Printing.PrinterSettings))]
    internal sealed partial class PrintingJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
