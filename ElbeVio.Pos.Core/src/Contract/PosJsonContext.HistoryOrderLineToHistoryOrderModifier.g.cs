using System;
using System.Collections.Generic;
using System.Buffers;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Converters;
using System.Text.Json.Serialization.Metadata;
#nullable disable annotations // Use 'object?' syntax instead of '[DisallowNull]' attributes.

namespace ElbeVio.Pos.Core.Contract
{
    /// <summary>
    /// Provides metadata initialization functionality for the
    /// <see cref="global::ElbeVio.Pos.Core.Contract.PosJsonContext"/>.
    /// </summary>
    public sealed partial class PosJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private static JsonPropertyInfo[] HistoryOrderLinePropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[11];
            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.HistoryOrderLine)obj).Id,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsRequired = true;
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.HistoryOrderLine)obj).ProductId,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "ProductId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine).GetProperty("ProductId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.HistoryOrderLine)obj).Name,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine).GetProperty("Name", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsRequired = true;
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            var info3 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.HistoryOrderLine)obj).Quantity,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "Quantity",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine).GetProperty("Quantity", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

            var info4 = new JsonPropertyInfoValues<long>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.HistoryOrderLine)obj).UnitPriceCents,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "UnitPriceCents",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine).GetProperty("UnitPriceCents", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);

            var info5 = new JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.HistoryOrderLine)obj).Modifiers,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "Modifiers",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine).GetProperty("Modifiers", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier>), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);
            properties[5].IsGetNullable = false;
            properties[5].IsSetNullable = false;

            var info6 = new JsonPropertyInfoValues<long>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.HistoryOrderLine)obj).TotalCents,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "TotalCents",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine).GetProperty("TotalCents", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);

            var info7 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.HistoryOrderLine)obj).Notes,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "Notes",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine).GetProperty("Notes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[7] = JsonMetadataServices.CreatePropertyInfo(options, info7);

            var info8 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.HistoryOrderLine)obj).RefundedQuantity,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "RefundedQuantity",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine).GetProperty("RefundedQuantity", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[8] = JsonMetadataServices.CreatePropertyInfo(options, info8);

            var info9 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.HistoryOrderLine)obj).IsFullyRefunded,
                Setter = null,
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "IsFullyRefunded",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine).GetProperty("IsFullyRefunded", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[9] = JsonMetadataServices.CreatePropertyInfo(options, info9);

            var info10 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.HistoryOrderLine)obj).IsPartiallyRefunded,
                Setter = null,
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "IsPartiallyRefunded",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderLine).GetProperty("IsPartiallyRefunded", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[10] = JsonMetadataServices.CreatePropertyInfo(options, info10);

            return properties;
        }
        private void HistoryOrderLineSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ElbeVio.Pos.Core.Contract.HistoryOrderLine? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            var __value_Id = value.Id;
            if (__value_Id != null)
            {
                writer.WriteString(PropName_id, __value_Id);
            }

            var __value_ProductId = value.ProductId;
            if (__value_ProductId != null)
            {
                writer.WriteString(PropName_productId, __value_ProductId);
            }

            var __value_Name = value.Name;
            if (__value_Name != null)
            {
                writer.WriteString(PropName_name, __value_Name);
            }
            writer.WriteNumber(PropName_quantity, value.Quantity);
            writer.WriteNumber(PropName_unitPriceCents, value.UnitPriceCents);

            global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier>? __value_Modifiers = value.Modifiers;
            if (__value_Modifiers != null)
            {
                writer.WritePropertyName(PropName_modifiers);
                IReadOnlyListHistoryOrderModifierSerializeHandler(writer, __value_Modifiers);
            }
            writer.WriteNumber(PropName_totalCents, value.TotalCents);

            var __value_Notes = value.Notes;
            if (__value_Notes != null)
            {
                writer.WriteString(PropName_notes, __value_Notes);
            }
            writer.WriteNumber(PropName_refundedQuantity, value.RefundedQuantity);
            writer.WriteBoolean(PropName_isFullyRefunded, value.IsFullyRefunded);
            writer.WriteBoolean(PropName_isPartiallyRefunded, value.IsPartiallyRefunded);

            writer.WriteEndObject();
        }
        private static JsonParameterInfoValues[] HistoryOrderLineCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Id",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "ProductId",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Name",
                ParameterType = typeof(string),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Quantity",
                ParameterType = typeof(int),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "UnitPriceCents",
                ParameterType = typeof(long),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Modifiers",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier>),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "TotalCents",
                ParameterType = typeof(long),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Notes",
                ParameterType = typeof(string),
                Position = 7,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "RefundedQuantity",
                ParameterType = typeof(int),
                Position = 8,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier> HistoryOrderModifier
        {
            get => _HistoryOrderModifier ??= (JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier>)Options.GetTypeInfo(typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier));
        }

        private JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier> Create_HistoryOrderModifier(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier>(options, out JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier() { Name = (string)args[0], PriceCents = (long)args[1] },
                    PropertyMetadataInitializer = _ => HistoryOrderModifierPropInit(options),
                    ConstructorParameterMetadataInitializer = HistoryOrderModifierCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = HistoryOrderModifierSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::ElbeVio.Pos.Core.Contract.HistoryOrderModifier>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default(JsonNumberHandling?);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
