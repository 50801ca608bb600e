/*
 * Serializes and deserializes JSON for the POS contract through two shared option sets: a compact
 * one and an indented one. Both are built once from the source-generated PosJsonContext and
 * frozen. Every call resolves a JsonTypeInfo<T> from those options, so only types known to the
 * context can be handled.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace ElbeVio.Pos.Core.Contract
{
    public static class PosJson
    {
        public static JsonSerializerOptions Options { get; } = CreateOptions(false);
        public static JsonSerializerOptions IndentedOptions { get; } = CreateOptions(true);

        public static string Serialize<T>(T value) => JsonSerializer.Serialize(
            value, GetTypeInfo<T>(Options));

        public static string SerializeIndented<T>(T value) => JsonSerializer.Serialize(
            value, GetTypeInfo<T>(IndentedOptions));

        public static byte[] SerializeToUtf8Bytes<T>(T value) => JsonSerializer.SerializeToUtf8Bytes(
            value, GetTypeInfo<T>(Options));

        /// <summary>
        /// If the JSON is the literal null, the result is null, and that becomes a JsonException
        /// naming the type.
        /// </summary>
        public static T Deserialize<T>(
            [StringSyntax(StringSyntaxAttribute.Json)] string json) =>
            JsonSerializer.Deserialize<T>(json, GetTypeInfo<T>(Options))
            ?? throw new JsonException($"JSON nulo al leer {typeof(T).Name}");

        public static T Deserialize<T>(ReadOnlySpan<byte> utf8Json) =>
            JsonSerializer.Deserialize<T>(utf8Json, GetTypeInfo<T>(Options))
            ?? throw new JsonException($"JSON nulo al leer {typeof(T).Name}");

        /// <summary>
        /// Unlike the synchronous overloads, this one returns a null result as is.
        /// </summary>
        public static ValueTask<T?> DeserializeAsync<T>(
            Stream utf8Json, CancellationToken cancellationToken = default) =>
            JsonSerializer.DeserializeAsync<T>(utf8Json, GetTypeInfo<T>(Options), cancellationToken);

        public static JsonTypeInfo<T> GetTypeInfo<T>(JsonSerializerOptions options)
        {
            ArgumentNullException.ThrowIfNull(options);
            // The options resolve metadata for typeof(T), so the returned object is a
            // JsonTypeInfo<T> and the cast holds.
            return (JsonTypeInfo<T>)options.GetTypeInfo(typeof(T));
        }

        private static JsonSerializerOptions CreateOptions(bool indented)
        {
            // Copies the context's settings, then overrides the encoder, the indentation and the
            // resolver. The relaxed encoder leaves non-ASCII text such as accented names
            // unescaped.
            var options = new JsonSerializerOptions(PosJsonContext.Default.Options)
            {
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                WriteIndented = indented,
                TypeInfoResolver = PosJsonContext.Default
            };

            // Freezing the options makes later changes throw, so the static instances stay the
            // same for every caller.
            options.MakeReadOnly();
            return options;
        }
    }
}
