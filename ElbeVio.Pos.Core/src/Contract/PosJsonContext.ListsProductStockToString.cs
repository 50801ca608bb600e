/*
 * Supplies JSON metadata and write routines for read-only lists of the POS contract types (product
 * stock, sales, sale lines, modifiers, payments, results, tax breakdown entries, resume counters)
 * and for lists of int and string. Each list type has up to three pieces: a cached public property
 * that asks Options.GetTypeInfo for the metadata, a Create_ method that builds collection metadata
 * unless a runtime converter lookup succeeds, and a handler that writes the list as a JSON array.
 * Handlers for contract element types pass each element to that element type's own handler, while
 * int and string elements go straight to the writer. The nullable cache fields are the only state
 * and start out null. Warnings are disabled here and restored after the namespace.
 */
#pragma warning disable
namespace ElbeVio.Pos.Core.Contract
{
    using global::ElbeVio.Pos.Core.Contract;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    
    public sealed partial class PosJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the metadata for IReadOnlyList&lt;ProductStock&gt;. If
        /// TryGetTypeInfoForRuntimeCustomConverter returns true, its out value is kept and only
        /// OriginatingResolver is changed. Otherwise collection metadata is built from the options
        /// and wired to the handler below. Either way the result is returned to the caller and is
        /// not cached in this method.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.ProductStock>> Create_IReadOnlyListProductStock(JsonSerializerOptions options)
        {
            // On a false return the out value is overwritten inside the block, so nothing from the
            // failed lookup reaches the caller.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.ProductStock>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.ProductStock>> jsonTypeInfo))
            {
                // No object creator is supplied, because the declared type is an interface and
                // cannot be instantiated directly; writing goes through SerializeHandler instead.
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.ProductStock>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListProductStockSerializeHandler
                };
                // CreateIEnumerableInfo is given both the collection type and the element type,
                // which ties ProductStock to this collection metadata under the same options.
                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.ProductStock>, global::ElbeVio.Pos.Core.Contract.ProductStock>(options, objectInfo);
                // A null NumberHandling sets no per-type number mode, so the setting from the
                // options applies.
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both paths, so the returned metadata records this context as the resolver
            // that produced it, whether it came from the converter lookup or from the block above.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes a product stock list as a JSON array. A null list becomes the literal null and
        /// the method returns before any array token is written; an empty list yields []. Elements
        /// are written in the list's enumeration order.
        /// </summary>
        private void IReadOnlyListProductStockSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.ProductStock> value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            // The start token must come before the elements and be matched by the end token below;
            // a validating Utf8JsonWriter throws on an unbalanced array.
            writer.WriteStartArray();

            foreach (global::ElbeVio.Pos.Core.Contract.ProductStock element in value)
            {
                // The JSON shape of each element is decided by ProductStockSerializeHandler, not
                // by this loop. With two elements the output is [, the first element, a comma the
                // writer inserts itself, the second element, then ].
                ProductStockSerializeHandler(writer, element);
            }

            writer.WriteEndArray();
        }
        /// <summary>
        /// Stays null until IReadOnlyListSale is first read. The property then resolves the
        /// metadata through Options.GetTypeInfo, casts it to the exact generic type and stores it,
        /// so later reads skip the lookup. Two threads reading it for the first time at once may
        /// each do the lookup, and the later assignment is the one kept.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.Sale>>? _IReadOnlyListSale;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.Sale>> IReadOnlyListSale
            => _IReadOnlyListSale ?? (_IReadOnlyListSale = (JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.Sale>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.Sale>)));

        /// <summary>
        /// Follows the same steps as the ProductStock version, for IReadOnlyList&lt;Sale&gt;: the
        /// runtime converter lookup comes first; otherwise the enumerable metadata is wired to
        /// IReadOnlyListSaleSerializeHandler. OriginatingResolver is set on both paths.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.Sale>> Create_IReadOnlyListSale(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.Sale>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.Sale>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.Sale>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListSaleSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.Sale>, global::ElbeVio.Pos.Core.Contract.Sale>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// A null sale list is written as null, not as an empty array, so readers of the output can
        /// tell a missing list from an empty one.
        /// </summary>
        private void IReadOnlyListSaleSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.Sale> value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            foreach (global::ElbeVio.Pos.Core.Contract.Sale element in value)
            {
                // Each sale is passed to SaleSerializeHandler, so nested sale content is written
                // by that handler inside this array.
                SaleSerializeHandler(writer, element);
            }

            writer.WriteEndArray();
        }
        /// <summary>
        /// Cache for the IReadOnlyList&lt;SaleLine&gt; metadata. It is filled on the first read of
        /// the property below and reused after that.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleLine>>? _IReadOnlyListSaleLine;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleLine>> IReadOnlyListSaleLine
            => _IReadOnlyListSaleLine ?? (_IReadOnlyListSaleLine = (JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleLine>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleLine>)));

        /// <summary>
        /// Builds the IReadOnlyList&lt;SaleLine&gt; metadata. A successful runtime converter lookup
        /// skips the collection setup; otherwise the metadata writes through
        /// IReadOnlyListSaleLineSerializeHandler.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleLine>> Create_IReadOnlyListSaleLine(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleLine>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleLine>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleLine>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListSaleLineSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleLine>, global::ElbeVio.Pos.Core.Contract.SaleLine>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes the sale lines in list order between array tokens. A null list gives null and an
        /// empty list gives [].
        /// </summary>
        private void IReadOnlyListSaleLineSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleLine> value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            foreach (global::ElbeVio.Pos.Core.Contract.SaleLine element in value)
            {
                // SaleLineSerializeHandler writes each line's own JSON; the writer adds the commas
                // between entries.
                SaleLineSerializeHandler(writer, element);
            }

            writer.WriteEndArray();
        }
        /// <summary>
        /// Cache for the IReadOnlyList&lt;SaleLineModifier&gt; metadata, null until the property
        /// below resolves it through Options.GetTypeInfo.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleLineModifier>>? _IReadOnlyListSaleLineModifier;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleLineModifier>> IReadOnlyListSaleLineModifier
            => _IReadOnlyListSaleLineModifier ?? (_IReadOnlyListSaleLineModifier = (JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleLineModifier>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleLineModifier>)));

        /// <summary>
        /// The same build steps apply to IReadOnlyList&lt;SaleLineModifier&gt;. The interface type
        /// gets no creator, and the element type passed to CreateIEnumerableInfo is
        /// SaleLineModifier.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleLineModifier>> Create_IReadOnlyListSaleLineModifier(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleLineModifier>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleLineModifier>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleLineModifier>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListSaleLineModifierSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleLineModifier>, global::ElbeVio.Pos.Core.Contract.SaleLineModifier>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Turns a modifier list into a JSON array, or into null when the list itself is null.
        /// </summary>
        private void IReadOnlyListSaleLineModifierSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleLineModifier> value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            foreach (global::ElbeVio.Pos.Core.Contract.SaleLineModifier element in value)
            {
                // Element output is delegated to SaleLineModifierSerializeHandler, one call per
                // modifier in enumeration order.
                SaleLineModifierSerializeHandler(writer, element);
            }

            writer.WriteEndArray();
        }
        /// <summary>
        /// Cache for the IReadOnlyList&lt;SalePayment&gt; metadata. The cast in the property below
        /// assumes Options.GetTypeInfo returns metadata for exactly this generic type.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SalePayment>>? _IReadOnlyListSalePayment;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SalePayment>> IReadOnlyListSalePayment
            => _IReadOnlyListSalePayment ?? (_IReadOnlyListSalePayment = (JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SalePayment>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SalePayment>)));

        /// <summary>
        /// Builds the IReadOnlyList&lt;SalePayment&gt; metadata. The converter lookup takes
        /// precedence; the fallback wires in IReadOnlyListSalePaymentSerializeHandler and leaves
        /// number handling to the options.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SalePayment>> Create_IReadOnlyListSalePayment(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SalePayment>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SalePayment>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SalePayment>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListSalePaymentSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SalePayment>, global::ElbeVio.Pos.Core.Contract.SalePayment>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes payments as a JSON array, or null when the list is null. For an empty list only
        /// the two array tokens are written.
        /// </summary>
        private void IReadOnlyListSalePaymentSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SalePayment> value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            foreach (global::ElbeVio.Pos.Core.Contract.SalePayment element in value)
            {
                // Each payment is written by SalePaymentSerializeHandler inside the open array.
                SalePaymentSerializeHandler(writer, element);
            }

            writer.WriteEndArray();
        }
        /// <summary>
        /// Cache for the IReadOnlyList&lt;SaleResult&gt; metadata, filled on the first read of the
        /// property below.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleResult>>? _IReadOnlyListSaleResult;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleResult>> IReadOnlyListSaleResult
            => _IReadOnlyListSaleResult ?? (_IReadOnlyListSaleResult = (JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleResult>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleResult>)));

        /// <summary>
        /// Produces the IReadOnlyList&lt;SaleResult&gt; metadata. As in the other builders,
        /// OriginatingResolver is assigned after the branch, so it is set whichever way the
        /// metadata was obtained.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleResult>> Create_IReadOnlyListSaleResult(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleResult>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleResult>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleResult>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListSaleResultSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleResult>, global::ElbeVio.Pos.Core.Contract.SaleResult>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes a list of sale results as an array. The null check comes first, because the
        /// foreach below would otherwise throw on a null list.
        /// </summary>
        private void IReadOnlyListSaleResultSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleResult> value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            foreach (global::ElbeVio.Pos.Core.Contract.SaleResult element in value)
            {
                // SaleResultSerializeHandler writes each result, in the order the list enumerates
                // them.
                SaleResultSerializeHandler(writer, element);
            }

            writer.WriteEndArray();
        }
        /// <summary>
        /// Cache for the IReadOnlyList&lt;SaleTaxBreakdownEntry&gt; metadata, null until the
        /// property below resolves it.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleTaxBreakdownEntry>>? _IReadOnlyListSaleTaxBreakdownEntry;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleTaxBreakdownEntry>> IReadOnlyListSaleTaxBreakdownEntry
            => _IReadOnlyListSaleTaxBreakdownEntry ?? (_IReadOnlyListSaleTaxBreakdownEntry = (JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleTaxBreakdownEntry>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleTaxBreakdownEntry>)));

        /// <summary>
        /// Builds the IReadOnlyList&lt;SaleTaxBreakdownEntry&gt; metadata: converter lookup first,
        /// otherwise enumerable metadata whose element type is SaleTaxBreakdownEntry.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleTaxBreakdownEntry>> Create_IReadOnlyListSaleTaxBreakdownEntry(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleTaxBreakdownEntry>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleTaxBreakdownEntry>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleTaxBreakdownEntry>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListSaleTaxBreakdownEntrySerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleTaxBreakdownEntry>, global::ElbeVio.Pos.Core.Contract.SaleTaxBreakdownEntry>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes tax breakdown entries as a JSON array, or null when the list is null.
        /// </summary>
        private void IReadOnlyListSaleTaxBreakdownEntrySerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleTaxBreakdownEntry> value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            foreach (global::ElbeVio.Pos.Core.Contract.SaleTaxBreakdownEntry element in value)
            {
                // Each entry goes to SaleTaxBreakdownEntrySerializeHandler; three entries give an
                // array of three values.
                SaleTaxBreakdownEntrySerializeHandler(writer, element);
            }

            writer.WriteEndArray();
        }
        /// <summary>
        /// Cache for the IReadOnlyList&lt;TerminalResumeCounter&gt; metadata. It is resolved once
        /// through Options.GetTypeInfo and reused on later reads.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.TerminalResumeCounter>>? _IReadOnlyListTerminalResumeCounter;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.TerminalResumeCounter>> IReadOnlyListTerminalResumeCounter
            => _IReadOnlyListTerminalResumeCounter ?? (_IReadOnlyListTerminalResumeCounter = (JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.TerminalResumeCounter>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.TerminalResumeCounter>)));

        /// <summary>
        /// Builds the IReadOnlyList&lt;TerminalResumeCounter&gt; metadata in the same two-path way,
        /// with IReadOnlyListTerminalResumeCounterSerializeHandler as the writer.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.TerminalResumeCounter>> Create_IReadOnlyListTerminalResumeCounter(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.TerminalResumeCounter>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.TerminalResumeCounter>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.TerminalResumeCounter>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListTerminalResumeCounterSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.TerminalResumeCounter>, global::ElbeVio.Pos.Core.Contract.TerminalResumeCounter>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes resume counters as a JSON array in list order, or null when the list is null.
        /// </summary>
        private void IReadOnlyListTerminalResumeCounterSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.TerminalResumeCounter> value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            foreach (global::ElbeVio.Pos.Core.Contract.TerminalResumeCounter element in value)
            {
                // Each counter is written by TerminalResumeCounterSerializeHandler.
                TerminalResumeCounterSerializeHandler(writer, element);
            }

            writer.WriteEndArray();
        }
        /// <summary>
        /// Cache for the IReadOnlyList&lt;int&gt; metadata. Unlike the contract lists, its elements
        /// are primitives and need no element handler.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<int>>? _IReadOnlyListInt32;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<int>> IReadOnlyListInt32
            => _IReadOnlyListInt32 ?? (_IReadOnlyListInt32 = (JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<int>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<int>)));

        /// <summary>
        /// Builds the IReadOnlyList&lt;int&gt; metadata with int as the element type. A successful
        /// converter lookup still replaces the whole collection setup.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<int>> Create_IReadOnlyListInt32(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<int>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<int>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<int>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListInt32SerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<int>, int>(options, objectInfo);
                // No per-type number mode is set here. The handler below writes each int as a
                // plain JSON number.
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes a list of ints as a JSON array, or null when the list is null.
        /// </summary>
        private void IReadOnlyListInt32SerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<int> value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            foreach (int element in value)
            {
                // WriteNumberValue emits each int as a bare JSON number, never a quoted string.
                // For the list 1, 2, 3 an unindented writer produces [1,2,3].
                writer.WriteNumberValue(element);
            }

            writer.WriteEndArray();
        }
        /// <summary>
        /// Cache for the IReadOnlyList&lt;string&gt; metadata, filled on the first read of the
        /// property below.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>>? _IReadOnlyListString;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>> IReadOnlyListString
            => _IReadOnlyListString ?? (_IReadOnlyListString = (JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<string>)));

        /// <summary>
        /// Builds the IReadOnlyList&lt;string&gt; metadata with string as the element type and
        /// IReadOnlyListStringSerializeHandler as the writer.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>> Create_IReadOnlyListString(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<string>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<string>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListStringSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<string>, string>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes a list of strings as a JSON array. A null list gives null, and an empty list
        /// gives [].
        /// </summary>
        private void IReadOnlyListStringSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<string> value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            foreach (string element in value)
            {
                // WriteStringValue quotes and escapes each string according to the writer's
                // encoder, and writes a null element as the JSON literal null, so a list holding
                // "a" and null becomes ["a",null].
                writer.WriteStringValue(element);
            }

            writer.WriteEndArray();
        }
        /// <summary>
        /// Cache and property for the concrete List&lt;string&gt;. This is separate from the
        /// IReadOnlyList&lt;string&gt; cache, because the two types are resolved as distinct
        /// metadata entries.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.List<string>>? _ListString;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.List<string>> ListString
            => _ListString ?? (_ListString = (JsonTypeInfo<global::System.Collections.Generic.List<string>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<string>)));
    }
}
#pragma warning restore
