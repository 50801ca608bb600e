/*
 * Describes how the CashBatchRequest, CashBatchResponse, CashClose and CashCloseEvent contract
 * types are read from and written to JSON with System.Text.Json. Each Create_ method builds a
 * JsonTypeInfo from three parts: a PropInit method that lists the properties, a CtorParamInit
 * method that lists the values collected during reading, and a SerializeHandler that writes the
 * object straight to a Utf8JsonWriter. On reading, the property values gathered from JSON fill an
 * args array by position, and a creator lambda builds the object with an object initializer. The
 * public accessors ask Options for metadata once and keep it in a backing field.
 */
#pragma warning disable CS8669
namespace ElbeVio.Pos.Core.Contract
{
    public sealed partial class PosJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the metadata for CashBatchRequest from the given options. The result is always
        /// stamped with this context as its originating resolver before it is returned.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CashBatchRequest> Create_CashBatchRequest(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When this call succeeds, its type info is used as it stands, and none of the object
            // metadata below is built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ElbeVio.Pos.Core.Contract.CashBatchRequest>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CashBatchRequest>? jsonTypeInfo))
            {
                // ObjectCreator stays null because the properties are init-only and cannot be set
                // after construction. Reading therefore goes through the parameterized creator,
                // which receives every collected value at once.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ElbeVio.Pos.Core.Contract.CashBatchRequest> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ElbeVio.Pos.Core.Contract.CashBatchRequest()
                    {
                        // args[0] lines up with Position 0 in CashBatchRequestCtorParamInit, so
                        // changing either list means changing both. The null-forgiving cast is
                        // backed by IsRequired on Events.
                        Events = (global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CashEvent>)args[0]!
                    },
                    PropertyMetadataInitializer = _ => CashBatchRequestPropInit(options),
                    ConstructorParameterMetadataInitializer = CashBatchRequestCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CashBatchRequest).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = CashBatchRequestSerializeHandler
                };

                // Property metadata is passed as a lambda through PropertyMetadataInitializer, so
                // CashBatchRequestPropInit runs only when the serializer first needs the property
                // list, and it receives the same options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // Null means no per-type override, so number handling for this type follows the
                // options.
                jsonTypeInfo.NumberHandling = null;
            }

            // This is set on both branches, including when the metadata came from the TryGet call,
            // so the type info always reports this context as its source.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Describes the single Events property: its type, how it is read, and that it is required
        /// and non-nullable. Reading still builds objects through the creator in
        /// Create_CashBatchRequest, not through this Setter.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CashBatchRequestPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

            // PropertyName is the CLR name, and JsonPropertyName is null because no attribute
            // renames it. The writer in CashBatchRequestSerializeHandler uses the precomputed
            // PropName_events field.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CashEvent>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.CashBatchRequest),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.CashBatchRequest)obj).Events,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Events",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CashBatchRequest).GetProperty("Events", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CashEvent>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            // A JSON object without this property fails deserialization with a JsonException, so
            // args[0] in the creator is never left unset.
            properties[0].IsRequired = true;
            // Both flags declare Events non-nullable for reading and writing. The serializer
            // checks these only when the options ask it to respect nullable annotations.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            return properties;
        }
        /// <summary>
        /// Writes a CashBatchRequest directly as a JSON object without going through converter
        /// lookup. A null instance becomes the JSON literal null.
        /// </summary>
        private void CashBatchRequestSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, CashBatchRequest? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            {
                global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CashEvent> propValue = value.Events;
                // A null Events is left out of the output entirely, so JSON written from such an
                // instance cannot be read back, because reading requires Events.
                if (propValue != null)
                {
                    writer.WritePropertyName(PropName_events);
                    // The list is written by the separate IReadOnlyListCashEventSerializeHandler,
                    // right after its property name.
                    IReadOnlyListCashEventSerializeHandler(writer, propValue);
                }
            }

            writer.WriteEndObject();
        }
        /// <summary>
        /// Lists the values that reading collects for the creator lambda, in args order.
        /// IsMemberInitializer marks each one as filled through an object initializer rather than a
        /// real constructor argument.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] CashBatchRequestCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // Name must match the PropertyName "Events" so the JSON property binds to this
                // slot. Position 0 is the args index read by the creator.
                Name = "Events",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CashEvent>),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };
        /// <summary>
        /// Metadata for type <see cref="global::ElbeVio.Pos.Core.Contract.CashBatchResponse"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CashBatchResponse> CashBatchResponse => _CashBatchResponse ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CashBatchResponse>)Options.GetTypeInfo(typeof(global::ElbeVio.Pos.Core.Contract.CashBatchResponse));

        /// <summary>
        /// Builds the metadata for CashBatchResponse the same way as Create_CashBatchRequest, but
        /// with two collected values instead of one.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CashBatchResponse> Create_CashBatchResponse(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ElbeVio.Pos.Core.Contract.CashBatchResponse>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CashBatchResponse>? jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ElbeVio.Pos.Core.Contract.CashBatchResponse> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ElbeVio.Pos.Core.Contract.CashBatchResponse()
                    {
                        // Example: for a JSON object holding Results and ServerTime, args[0] holds
                        // the list and args[1] holds the boxed DateTimeOffset, which the cast
                        // unboxes. Both indexes follow CashBatchResponseCtorParamInit.
                        Results = (global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CashResult>)args[0]!,
                        ServerTime = (global::System.DateTimeOffset)args[1]!
                    },
                    PropertyMetadataInitializer = _ => CashBatchResponsePropInit(options),
                    ConstructorParameterMetadataInitializer = CashBatchResponseCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CashBatchResponse).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = CashBatchResponseSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CashBatchResponsePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The array size must equal the number of properties filled below; here that is 2,
            // Results and ServerTime.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CashResult>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.CashBatchResponse),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.CashBatchResponse)obj).Results,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Results",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CashBatchResponse).GetProperty("Results", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CashResult>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            // Results is required and non-nullable in the same way as Events in
            // CashBatchRequestPropInit.
            properties[0].IsRequired = true;
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.CashBatchResponse),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.CashBatchResponse)obj).ServerTime,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ServerTime",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CashBatchResponse).GetProperty("ServerTime", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.DateTimeOffset), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            // ServerTime is required but gets no nullability flags because DateTimeOffset is a
            // value type and cannot be null.
            properties[1].IsRequired = true;

            return properties;
        }
        /// <summary>
        /// Writes a CashBatchResponse as an object with Results followed by ServerTime. A null
        /// instance becomes JSON null.
        /// </summary>
        private void CashBatchResponseSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, CashBatchResponse? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            {
                global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CashResult> propValue = value.Results;
                // A null Results is skipped, just as Events is in
                // CashBatchRequestSerializeHandler.
                if (propValue != null)
                {
                    writer.WritePropertyName(PropName_results);
                    IReadOnlyListCashResultSerializeHandler(writer, propValue);
                }
            }

            {
                global::System.DateTimeOffset propValue = value.ServerTime;
                // ServerTime is always written, with no null check, because it is a value type.
                // Utf8JsonWriter.WriteString renders a DateTimeOffset as an ISO 8601 string.
                writer.WriteString(PropName_serverTime, propValue);
            }

            writer.WriteEndObject();
        }
        /// <summary>
        /// Two entries, Results at Position 0 and ServerTime at Position 1, which match args[0] and
        /// args[1] in Create_CashBatchResponse.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] CashBatchResponseCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Results",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CashResult>),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "ServerTime",
                ParameterType = typeof(global::System.DateTimeOffset),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };
        /// <summary>
        /// Metadata for type <see cref="global::ElbeVio.Pos.Core.Contract.CashClose"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CashClose> CashClose => _CashClose ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CashClose>)Options.GetTypeInfo(typeof(global::ElbeVio.Pos.Core.Contract.CashClose));

        /// <summary>
        /// Builds the metadata for CashClose, which has three values: the counted amount, a nested
        /// ZReport, and optional notes.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CashClose> Create_CashClose(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ElbeVio.Pos.Core.Contract.CashClose>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CashClose>? jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ElbeVio.Pos.Core.Contract.CashClose> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ElbeVio.Pos.Core.Contract.CashClose()
                    {
                        // Example: args[0] is unboxed to long, args[1] is cast to ZReport, and
                        // args[2] is cast to string? without the null-forgiving operator. Notes is
                        // the only value here that may be absent or null.
                        CountedCents = (long)args[0]!,
                        ZReport = (global::ElbeVio.Pos.Core.Contract.ZReport)args[1]!,
                        Notes = (string?)args[2]
                    },
                    PropertyMetadataInitializer = _ => CashClosePropInit(options),
                    ConstructorParameterMetadataInitializer = CashCloseCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CashClose).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = CashCloseSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CashClosePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Three slots, one each for CountedCents, ZReport and Notes, in the same order as
            // CashCloseCtorParamInit.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

            // CountedCents is a long, so it gets no nullability flags. NumberHandling is null, so
            // whether it may be read from a JSON string depends on the options.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.CashClose),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.CashClose)obj).CountedCents,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CountedCents",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CashClose).GetProperty("CountedCents", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(long), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            // Only IsRequired is set, because a long cannot be null. A JSON object without
            // CountedCents fails to deserialize.
            properties[0].IsRequired = true;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::ElbeVio.Pos.Core.Contract.ZReport>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.CashClose),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.CashClose)obj).ZReport,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ZReport",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CashClose).GetProperty("ZReport", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::ElbeVio.Pos.Core.Contract.ZReport), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            // ZReport is required and marked non-nullable for both reading and writing, like the
            // list properties above.
            properties[1].IsRequired = true;
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.CashClose),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.CashClose)obj).Notes,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Notes",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CashClose).GetProperty("Notes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // Notes gets no IsRequired flag, so JSON may omit it. It is also marked nullable in
            // CashCloseCtorParamInit.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

            return properties;
        }
        /// <summary>
        /// Writes a CashClose with CountedCents, ZReport and Notes in that order. Reference-type
        /// members that are null are omitted.
        /// </summary>
        private void CashCloseSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, CashClose? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            {
                // CountedCents is written unconditionally as a JSON number, so a value of 0 still
                // appears in the output.
                writer.WriteNumber(PropName_countedCents, value.CountedCents);
            }

            {
                global::ElbeVio.Pos.Core.Contract.ZReport? propValue = value.ZReport;
                if (propValue != null)
                {
                    writer.WritePropertyName(PropName_zReport);
                    // The nested ZReport is written through the this.ZReport type info, so its
                    // format comes from that type's metadata rather than from code in this method.
                    global::System.Text.Json.JsonSerializer.Serialize(writer, propValue, this.ZReport);
                }
            }

            {
                string? propValue = value.Notes;
                // When Notes is null, the property is dropped rather than written as null. This
                // matches it being optional on read.
                if (propValue != null)
                {
                    writer.WriteString(PropName_notes, propValue);
                }
            }

            writer.WriteEndObject();
        }
        /// <summary>
        /// Three entries whose Position values 0, 1 and 2 match the args indexes used in
        /// Create_CashClose.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] CashCloseCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // IsNullable is false for CountedCents and ZReport and true only for Notes, which
                // agrees with the IsRequired settings in CashClosePropInit.
                Name = "CountedCents",
                ParameterType = typeof(long),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "ZReport",
                ParameterType = typeof(global::ElbeVio.Pos.Core.Contract.ZReport),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Notes",
                ParameterType = typeof(string),
                Position = 2,
                IsNullable = true,
                IsMemberInitializer = true,
            },
        };
        /// <summary>
        /// Metadata for type <see cref="global::ElbeVio.Pos.Core.Contract.CashCloseEvent"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CashCloseEvent> CashCloseEvent => _CashCloseEvent ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CashCloseEvent>)Options.GetTypeInfo(typeof(global::ElbeVio.Pos.Core.Contract.CashCloseEvent));

        /// <summary>
        /// Builds the metadata for CashCloseEvent following the same steps as the other Create_
        /// methods in this class.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CashCloseEvent> Create_CashCloseEvent(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ElbeVio.Pos.Core.Contract.CashCloseEvent>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CashCloseEvent>? jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ElbeVio.Pos.Core.Contract.CashCloseEvent> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ElbeVio.Pos.Core.Contract.CashCloseEvent()
                    {
                        // Five values fill the object: args[0] is the nested CashClose, args[1],
                        // args[2] and args[4] are non-null strings, and args[3] is an unboxed
                        // DateTimeOffset. These indexes must stay in step with this type's
                        // parameter list.
                        Close = (global::ElbeVio.Pos.Core.Contract.CashClose)args[0]!,
                        EventId = (string)args[1]!,
                        CashSessionId = (string)args[2]!,
                        At = (global::System.DateTimeOffset)args[3]!,
                        TpvUserId = (string)args[4]!
                    },
                    PropertyMetadataInitializer = _ => CashCloseEventPropInit(options),
                    ConstructorParameterMetadataInitializer = CashCloseEventCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CashCloseEvent).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = CashCloseEventSerializeHandler
                };

                // This uses the options passed in to the method, so the resulting type info is
                // tied to those options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
