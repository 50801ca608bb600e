/*
 * Supplies System.Text.Json serialization metadata for read-only lists of ten contract types, from
 * CatalogProduct through OpenOrder. Each public property lazily caches the JsonTypeInfo that
 * Options.GetTypeInfo returns for its list type. Each Create_ method builds that metadata for
 * given options: it first defers to a runtime custom converter, and otherwise builds collection
 * metadata around a dedicated serialize handler. Each handler writes a JSON array by passing every
 * element to the per-item handler of the element type. Both paths end by stamping this context as
 * the originating resolver.
 */
#pragma warning disable // Unconditionally suppress all warnings.
#nullable disable annotations // Run the compiler against a codebase with nullable annotations disabled, to avoid warnings related to missing nullable annotations or incorrect nullability usage.
#nullable disable warnings // Don't warn for incorrect nullability usage.
#pragma warning disable CS0162 // Unreachable code detected
#pragma warning disable CS0219 // Unused local
#pragma warning disable CS8600 // Converting null literal or possible null value to non-nullable type
#pragma warning disable CS8601 // Possible null reference assignment
#pragma warning disable CS8602 // Dereference of a possibly null reference
#pragma warning disable CS8603 // Possible null reference return
#pragma warning disable CS8604 // Possible null reference argument
#pragma warning disable CS8618 // Non-nullable field must contain a non-null value when exiting constructor
#pragma warning disable CS8619 // Nullability of reference types in value doesn't match target type
#pragma warning disable CS8620 // Nullability of reference types in argument doesn't match target type
#pragma warning disable CS8631 // The type cannot be used as type parameter in the generic type or method
#pragma warning disable CS8633 // Nullability in constraints for type parameter doesn't match the constraints for type parameter
namespace ElbeVio.Pos.Core.Contract
{
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    using System.Collections.Generic;

    public sealed partial class PosJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the metadata for IReadOnlyList&lt;CatalogProduct&gt; under the given options.
        /// Whichever branch runs, the caller gets back one JsonTypeInfo whose OriginatingResolver
        /// is this context.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogProduct>> Create_IReadOnlyListCatalogProduct(JsonSerializerOptions options)
        {
            // When the helper reports a runtime custom converter for this list type, its out value
            // is used as-is and the whole construction block is skipped. The direct-write handler
            // below is then never attached, so the converter decides the JSON shape.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogProduct>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogProduct>> jsonTypeInfo))
            {
                // The values describe serialization only. ObjectCreator is null, so no factory for
                // the interface type is supplied here. SerializeHandler points at the method that
                // writes the array straight to a Utf8JsonWriter.
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogProduct>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListCatalogProductSerializeHandler
                };

                // Passing CatalogProduct as the element type means elements are described by
                // CatalogProduct metadata taken from the same options, not by anything in this
                // method.
                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogProduct>, global::ElbeVio.Pos.Core.Contract.CatalogProduct>(options, objectInfo);
                // A null value sets no number-handling override for this list type, so whatever
                // the options carry applies.
                jsonTypeInfo.NumberHandling = null;
            }

            // Set after the branch so that it holds on both paths, including info that came from
            // the custom-converter lookup.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        /// <summary>
        /// Writes a whole list in one pass. For a list of two products the call sequence is
        /// WriteStartArray, the item handler twice, then WriteEndArray, which gives
        /// "[{...},{...}]".
        /// </summary>
        private void IReadOnlyListCatalogProductSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogProduct>? value)
        {
            // A null list and an empty list differ on output: null becomes the JSON literal null,
            // while an empty list passes this check and produces "[]".
            if (value == null)
            {
                // The early return keeps WriteStartArray from running, so no array is opened for a
                // null list.
                writer.WriteNullValue();
                return;
            }
        
            // The start and the end must pair on the writer. If an item handler throws partway
            // through, the array is left open and the writer's output is incomplete.
            writer.WriteStartArray();
            // Elements are written in the list's enumeration order. A null element is not filtered
            // here; it is handed to the item handler unchanged.
            foreach (global::ElbeVio.Pos.Core.Contract.CatalogProduct item in value)
            {
                // The per-element shape comes entirely from the CatalogProduct handler on this
                // context, so changing that handler changes every element of this array.
                CatalogProductSerializeHandler(writer, item);
            }
        
            writer.WriteEndArray();
        }
        
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogRoom>> IReadOnlyListCatalogRoom
        {
            // The first read asks Options.GetTypeInfo for IReadOnlyList<CatalogRoom> and stores
            // the result in the field. Later reads return the cached instance. The cast throws
            // InvalidCastException if the options hand back info of another generic type.
            get => _IReadOnlyListCatalogRoom ??= (JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogRoom>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogRoom>));
        }

        /// <summary>
        /// Same construction as the CatalogProduct list, with CatalogRoom as the element type. The
        /// returned info always carries this context as its OriginatingResolver.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogRoom>> Create_IReadOnlyListCatalogRoom(JsonSerializerOptions options)
        {
            // A runtime converter registered for IReadOnlyList<CatalogRoom> takes precedence, and
            // the block below is skipped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogRoom>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogRoom>> jsonTypeInfo))
            {
                // No ObjectCreator is supplied. Serialization goes through the direct-write
                // CatalogRoom list handler.
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogRoom>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListCatalogRoomSerializeHandler
                };

                // Elements are described by the CatalogRoom metadata that the same options
                // resolve.
                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogRoom>, global::ElbeVio.Pos.Core.Contract.CatalogRoom>(options, objectInfo);
                // With no per-type override, number handling comes from the options.
                jsonTypeInfo.NumberHandling = null;
            }

            // Set outside the branch so that converter-based info is also marked as coming from
            // this context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Emits "[" then one CatalogRoom object per element then "]". For example, three rooms
        /// give three comma-separated objects inside one array.
        /// </summary>
        private void IReadOnlyListCatalogRoomSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogRoom>? value)
        {
            // A null list writes null and returns. An empty list falls through and writes "[]".
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Opened only for a non-null list, and closed after the loop. An exception from an
            // item handler leaves the array unclosed.
            writer.WriteStartArray();
            foreach (global::ElbeVio.Pos.Core.Contract.CatalogRoom item in value)
            {
                // Each room is written by the CatalogRoom handler in enumeration order. A null
                // element is passed through as-is.
                CatalogRoomSerializeHandler(writer, item);
            }

            writer.WriteEndArray();
        }
        
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogTable>> IReadOnlyListCatalogTable
        {
            // Resolves once through Options.GetTypeInfo for the CatalogTable list type and caches
            // the result in the field. The explicit cast assumes the options return info for
            // exactly this type.
            get => _IReadOnlyListCatalogTable ??= (JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogTable>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogTable>));
        }

        /// <summary>
        /// Builds metadata for IReadOnlyList&lt;CatalogTable&gt;. The flow is the same as the other
        /// list types: converter lookup first, then collection metadata with a direct-write
        /// handler.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogTable>> Create_IReadOnlyListCatalogTable(JsonSerializerOptions options)
        {
            // A true result means a runtime converter already supplied the info, so only
            // OriginatingResolver is set afterwards.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogTable>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogTable>> jsonTypeInfo))
            {
                // The handler is the only behaviour configured. Without an ObjectCreator this
                // metadata provides no factory of its own for the interface.
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogTable>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListCatalogTableSerializeHandler
                };

                // CatalogTable is the element type whose metadata the options resolve for each
                // item.
                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogTable>, global::ElbeVio.Pos.Core.Contract.CatalogTable>(options, objectInfo);
                // Leaves number handling to the options rather than fixing it for this list type.
                jsonTypeInfo.NumberHandling = null;
            }

            // Marks this context as the resolver on both paths before returning.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// A null input gives JSON null. Otherwise the method writes one array holding each table
        /// in order.
        /// </summary>
        private void IReadOnlyListCatalogTableSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogTable>? value)
        {
            // Null and empty are distinct: null becomes null, while a list with zero items becomes
            // "[]".
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
        
            writer.WriteStartArray();
            foreach (global::ElbeVio.Pos.Core.Contract.CatalogTable item in value)
            {
                // Delegates each element to the CatalogTable handler, which decides the object's
                // fields.
                CatalogTableSerializeHandler(writer, item);
            }
        
            writer.WriteEndArray();
        }
        
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogUser>> IReadOnlyListCatalogUser
        {
            // Caches the info for the CatalogUser list after the first Options.GetTypeInfo lookup,
            // so the cast and lookup run only while the field is still null.
            get => _IReadOnlyListCatalogUser ??= (JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogUser>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogUser>));
        }

        /// <summary>
        /// Builds metadata for IReadOnlyList&lt;CatalogUser&gt;, preferring a runtime custom
        /// converter when the options have one for this type.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogUser>> Create_IReadOnlyListCatalogUser(JsonSerializerOptions options)
        {
            // On a converter hit the construction block is skipped, and the handler below is not
            // used for serialization.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogUser>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogUser>> jsonTypeInfo))
            {
                // Serialization goes through IReadOnlyListCatalogUserSerializeHandler. No
                // ObjectCreator is configured.
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogUser>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListCatalogUserSerializeHandler
                };

                // The element type CatalogUser tells the collection metadata which item metadata
                // to resolve from the options.
                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogUser>, global::ElbeVio.Pos.Core.Contract.CatalogUser>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            // OriginatingResolver is assigned regardless of which path produced the info.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// For two users the output is "[{user1},{user2}]". For a null list the output is the null
        /// literal.
        /// </summary>
        private void IReadOnlyListCatalogUserSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogUser>? value)
        {
            // The check happens before any token is written, so a null list produces exactly one
            // token.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::ElbeVio.Pos.Core.Contract.CatalogUser item in value)
            {
                // Each user is written by the CatalogUser handler in list order. Null elements are
                // not skipped here.
                CatalogUserSerializeHandler(writer, item);
            }

            writer.WriteEndArray();
        }
        
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CustomerSearchResult>> IReadOnlyListCustomerSearchResult
        {
            // The first read resolves the CustomerSearchResult list info through the options and
            // caches it. Later reads skip the lookup entirely.
            get => _IReadOnlyListCustomerSearchResult ??= (JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CustomerSearchResult>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CustomerSearchResult>));
        }

        /// <summary>
        /// Builds metadata for IReadOnlyList&lt;CustomerSearchResult&gt; in the same two-path way
        /// as the other lists in this class.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CustomerSearchResult>> Create_IReadOnlyListCustomerSearchResult(JsonSerializerOptions options)
        {
            // A runtime converter for this list type wins, and construction is skipped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CustomerSearchResult>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CustomerSearchResult>> jsonTypeInfo))
            {
                // Only a serialize handler is set. ObjectCreator stays null.
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CustomerSearchResult>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListCustomerSearchResultSerializeHandler
                };

                // CustomerSearchResult metadata from the same options describes each element.
                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CustomerSearchResult>, global::ElbeVio.Pos.Core.Contract.CustomerSearchResult>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
        
            // Set after the branch so that both the converter path and the built path report this
            // context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        /// <summary>
        /// Writes search results as one JSON array. A null list writes null, and an empty list
        /// writes "[]".
        /// </summary>
        private void IReadOnlyListCustomerSearchResultSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CustomerSearchResult>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
        
            writer.WriteStartArray();
            foreach (global::ElbeVio.Pos.Core.Contract.CustomerSearchResult item in value)
            {
                // Every result is written by the CustomerSearchResult handler, in the order the
                // list enumerates.
                CustomerSearchResultSerializeHandler(writer, item);
            }
        
            writer.WriteEndArray();
        }
        
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrder>> IReadOnlyListHistoryOrder
        {
            // Lazily resolves and caches the HistoryOrder list info. The cast fails with
            // InvalidCastException if the options return a different generic type.
            get => _IReadOnlyListHistoryOrder ??= (JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrder>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrder>));
        }

        /// <summary>
        /// Builds metadata for IReadOnlyList&lt;HistoryOrder&gt;, using a runtime converter if one
        /// applies and otherwise the direct-write handler.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrder>> Create_IReadOnlyListHistoryOrder(JsonSerializerOptions options)
        {
            // When this returns true, the out info is final apart from the resolver stamp set
            // below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrder>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrder>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrder>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListHistoryOrderSerializeHandler
                };

                // HistoryOrder is the element type resolved from the options for each array item.
                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrder>, global::ElbeVio.Pos.Core.Contract.HistoryOrder>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
        
            // Stamps this context as the resolver on both paths.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        /// <summary>
        /// Null writes the null literal. Otherwise the method writes an array of orders, for
        /// example "[]" for no orders or one object per order.
        /// </summary>
        private void IReadOnlyListHistoryOrderSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrder>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
        
            writer.WriteStartArray();
            foreach (global::ElbeVio.Pos.Core.Contract.HistoryOrder item in value)
            {
                // Each order is handed to the HistoryOrder handler. That handler may itself write
                // nested lists, such as order lines, through the other handlers in this class.
                HistoryOrderSerializeHandler(writer, item);
            }
        
            writer.WriteEndArray();
        }
        
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderLine>> IReadOnlyListHistoryOrderLine
        {
            // Caches the HistoryOrderLine list info after the first Options.GetTypeInfo call.
            get => _IReadOnlyListHistoryOrderLine ??= (JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderLine>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderLine>));
        }

        /// <summary>
        /// Builds metadata for IReadOnlyList&lt;HistoryOrderLine&gt; with the same converter-first
        /// rule as the other lists.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderLine>> Create_IReadOnlyListHistoryOrderLine(JsonSerializerOptions options)
        {
            // A registered runtime converter replaces the direct-write path for this list type.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderLine>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderLine>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderLine>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListHistoryOrderLineSerializeHandler
                };

                // Item metadata comes from HistoryOrderLine under the same options.
                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderLine>, global::ElbeVio.Pos.Core.Contract.HistoryOrderLine>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
        
            // OriginatingResolver is set on both the converter path and the built path.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        /// <summary>
        /// Writes order lines as an array. A null list gives null, and a list of four lines gives
        /// four objects inside one array.
        /// </summary>
        private void IReadOnlyListHistoryOrderLineSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderLine>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
        
            writer.WriteStartArray();
            foreach (global::ElbeVio.Pos.Core.Contract.HistoryOrderLine item in value)
            {
                // Each line is written by the HistoryOrderLine handler in enumeration order. A
                // null element is passed through.
                HistoryOrderLineSerializeHandler(writer, item);
            }
        
            writer.WriteEndArray();
        }
        
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier>> IReadOnlyListHistoryOrderModifier
        {
            // Resolves once and then returns the cached HistoryOrderModifier list info.
            get => _IReadOnlyListHistoryOrderModifier ??= (JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier>));
        }

        /// <summary>
        /// Builds metadata for IReadOnlyList&lt;HistoryOrderModifier&gt;. A runtime converter is
        /// preferred, and the direct-write handler is the fallback.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier>> Create_IReadOnlyListHistoryOrderModifier(JsonSerializerOptions options)
        {
            // On a converter hit the block is skipped, and the modifier handler is not attached.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListHistoryOrderModifierSerializeHandler
                };

                // HistoryOrderModifier is the element type resolved from the options.
                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier>, global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
        
            // Marks this context as the originating resolver before returning.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        /// <summary>
        /// A null list gives null, and an empty list gives "[]". Otherwise the method writes one
        /// object per modifier, in list order.
        /// </summary>
        private void IReadOnlyListHistoryOrderModifierSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
        
            writer.WriteStartArray();
            foreach (global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier item in value)
            {
                // Delegates each modifier to the HistoryOrderModifier handler, which defines the
                // object's shape.
                HistoryOrderModifierSerializeHandler(writer, item);
            }
        
            writer.WriteEndArray();
        }
        
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.LowStockIngredient>> IReadOnlyListLowStockIngredient
        {
            // Caches the LowStockIngredient list info after the first lookup. The cast assumes the
            // options return exactly this list type.
            get => _IReadOnlyListLowStockIngredient ??= (JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.LowStockIngredient>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.LowStockIngredient>));
        }

        /// <summary>
        /// Builds metadata for IReadOnlyList&lt;LowStockIngredient&gt; in the same converter-first
        /// way as the other lists.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.LowStockIngredient>> Create_IReadOnlyListLowStockIngredient(JsonSerializerOptions options)
        {
            // A true result means the runtime converter's info is used, with only the resolver
            // stamp added below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.LowStockIngredient>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.LowStockIngredient>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.LowStockIngredient>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListLowStockIngredientSerializeHandler
                };

                // The LowStockIngredient metadata from these options describes each element.
                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.LowStockIngredient>, global::ElbeVio.Pos.Core.Contract.LowStockIngredient>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            // Assigned on both paths so that callers can see which context produced the info.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes ingredients as one JSON array, or null for a null list. Two ingredients give
        /// "[{...},{...}]".
        /// </summary>
        private void IReadOnlyListLowStockIngredientSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.LowStockIngredient>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::ElbeVio.Pos.Core.Contract.LowStockIngredient item in value)
            {
                // Each ingredient is written by the LowStockIngredient handler in enumeration
                // order.
                LowStockIngredientSerializeHandler(writer, item);
            }

            writer.WriteEndArray();
        }
        
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.OpenOrder>> IReadOnlyListOpenOrder
        {
            // Lazily resolves and caches the OpenOrder list info through Options.GetTypeInfo.
            // Later reads return the field.
            get => _IReadOnlyListOpenOrder ??= (JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.OpenOrder>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.OpenOrder>));
        }

        /// <summary>
        /// Builds metadata for IReadOnlyList&lt;OpenOrder&gt; under the given options and returns
        /// it with this context as OriginatingResolver.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.OpenOrder>> Create_IReadOnlyListOpenOrder(JsonSerializerOptions options)
        {
            // A runtime converter registered for this list type takes over, and the construction
            // block is skipped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.OpenOrder>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.OpenOrder>> jsonTypeInfo))
            {
                // SerializeHandler names IReadOnlyListOpenOrderSerializeHandler, and ObjectCreator
                // is null, so this metadata supplies no factory for the interface.
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.OpenOrder>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListOpenOrderSerializeHandler
                };

                // OpenOrder is the element type whose metadata the options resolve for each item.
                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.OpenOrder>, global::ElbeVio.Pos.Core.Contract.OpenOrder>(options, objectInfo);
                // No per-type number-handling override is set, so the options' setting applies.
                jsonTypeInfo.NumberHandling = null;
            }

            // Set after the branch so that it covers both paths, then the info is returned.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore CS0162 // Unreachable code detected
#pragma warning restore CS0219 // Unused local
#pragma warning restore CS8600 // Converting null literal or possible null value to non-nullable type
#pragma warning restore CS8601 // Possible null reference assignment
#pragma warning restore CS8602 // Dereference of a possibly null reference
#pragma warning restore CS8603 // Possible null reference return
#pragma warning restore CS8604 // Possible null reference argument
#pragma warning restore CS8618 // Non-nullable field must contain a non-null value when exiting constructor
#pragma warning restore CS8619 // Nullability of reference types in value doesn't match target type
#pragma warning restore CS8620 // Nullability of reference types in argument doesn't match target type
#pragma warning restore CS8631 // The type cannot be used as type parameter in the generic type or method.
#pragma warning restore CS8633 // Nullability in constraints for type parameter doesn't match the constraints for type parameter.
