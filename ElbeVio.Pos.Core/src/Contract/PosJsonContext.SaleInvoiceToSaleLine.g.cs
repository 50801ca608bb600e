#nullable enable annotations

namespace ElbeVio.Pos.Core.Contract
{
    public sealed partial class PosJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] SaleInvoicePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[8];

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.SaleInvoice),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.SaleInvoice)obj).Number,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Number",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.SaleInvoice).GetProperty("Number", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[0].IsRequired = true;
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.SaleInvoice),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.SaleInvoice)obj).Series,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Series",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.SaleInvoice).GetProperty("Series", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            properties[1].IsRequired = true;
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.SaleInvoice),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.SaleInvoice)obj).FiscalYear,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "FiscalYear",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.SaleInvoice).GetProperty("FiscalYear", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info3);
            properties[2].IsRequired = true;
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.SaleInvoice),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.SaleInvoice)obj).Sequence,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Sequence",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.SaleInvoice).GetProperty("Sequence", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info4);
            properties[3].IsRequired = true;
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::ElbeVio.Pos.Core.Contract.InvoiceType>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.SaleInvoice),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.SaleInvoice)obj).Type,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Type",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.SaleInvoice).GetProperty("Type", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::ElbeVio.Pos.Core.Contract.InvoiceType), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::ElbeVio.Pos.Core.Contract.InvoiceType>(options, info5);
            properties[4].IsRequired = true;
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.SaleInvoice),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.SaleInvoice)obj).IssuedAt,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "IssuedAt",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.SaleInvoice).GetProperty("IssuedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.DateTimeOffset), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset>(options, info6);
            properties[5].IsRequired = true;
            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::ElbeVio.Pos.Core.Contract.InvoiceRecipient?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.SaleInvoice),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.SaleInvoice)obj).Recipient,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Recipient",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.SaleInvoice).GetProperty("Recipient", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::ElbeVio.Pos.Core.Contract.InvoiceRecipient), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::ElbeVio.Pos.Core.Contract.InvoiceRecipient>(options, info7);
            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::ElbeVio.Pos.Core.Contract.InvoiceRectifies?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.SaleInvoice),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.SaleInvoice)obj).Rectifies,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Rectifies",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.SaleInvoice).GetProperty("Rectifies", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::ElbeVio.Pos.Core.Contract.InvoiceRectifies), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::ElbeVio.Pos.Core.Contract.InvoiceRectifies>(options, info8);

            return properties;
        }
        private void SaleInvoiceSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ElbeVio.Pos.Core.Contract.SaleInvoice? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            string? __value_Number = value.Number;
            if (__value_Number is not null)
            {
                writer.WriteString(PropName_number, __value_Number);
            }

            string? __value_Series = value.Series;
            if (__value_Series is not null)
            {
                writer.WriteString(PropName_series, __value_Series);
            }

            writer.WriteNumber(PropName_fiscalYear, value.FiscalYear);
            writer.WriteNumber(PropName_sequence, value.Sequence);
            writer.WritePropertyName(PropName_type);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Type, this.InvoiceType);
            writer.WriteString(PropName_issuedAt, value.IssuedAt);
            if (value.Recipient is global::ElbeVio.Pos.Core.Contract.InvoiceRecipient __value_Recipient)
            {
                writer.WritePropertyName(PropName_recipient);
                InvoiceRecipientSerializeHandler(writer, __value_Recipient);
            }

            if (value.Rectifies is global::ElbeVio.Pos.Core.Contract.InvoiceRectifies __value_Rectifies)
            {
                writer.WritePropertyName(PropName_rectifies);
                InvoiceRectifiesSerializeHandler(writer, __value_Rectifies);
            }

            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] SaleInvoiceCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Number",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Series",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "FiscalYear",
                ParameterType = typeof(int),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Sequence",
                ParameterType = typeof(int),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Type",
                ParameterType = typeof(global::ElbeVio.Pos.Core.Contract.InvoiceType),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "IssuedAt",
                ParameterType = typeof(global::System.DateTimeOffset),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Recipient",
                ParameterType = typeof(global::ElbeVio.Pos.Core.Contract.InvoiceRecipient),
                Position = 6,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Rectifies",
                ParameterType = typeof(global::ElbeVio.Pos.Core.Contract.InvoiceRectifies),
                Position = 7,
                IsNullable = true,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.SaleKind> SaleKind => _SaleKind ?? (_SaleKind = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.SaleKind>)Options.GetTypeInfo(typeof(global::ElbeVio.Pos.Core.Contract.SaleKind)));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.SaleKind> Create_SaleKind(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ElbeVio.Pos.Core.Contract.SaleKind>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.SaleKind> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::ElbeVio.Pos.Core.Contract.SaleKind), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::ElbeVio.Pos.Core.Contract.SaleKind>(), options, true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::ElbeVio.Pos.Core.Contract.SaleKind>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.SaleKitchen> SaleKitchen => _SaleKitchen ?? (_SaleKitchen = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.SaleKitchen>)Options.GetTypeInfo(typeof(global::ElbeVio.Pos.Core.Contract.SaleKitchen)));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.SaleKitchen> Create_SaleKitchen(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ElbeVio.Pos.Core.Contract.SaleKitchen>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.SaleKitchen> objectInfo))
            {
                var objectInfoValues = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ElbeVio.Pos.Core.Contract.SaleKitchen>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ElbeVio.Pos.Core.Contract.SaleKitchen { Send = (bool)args[0] },
                    PropertyMetadataInitializer = _ => SaleKitchenPropInit(options),
                    ConstructorParameterMetadataInitializer = SaleKitchenCtorParamInit,
                    ConstructorAttributeProviderFactory = () => typeof(global::ElbeVio.Pos.Core.Contract.SaleKitchen).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = SaleKitchenSerializeHandler
                };

                objectInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ElbeVio.Pos.Core.Contract.SaleKitchen>(options, objectInfoValues);
                objectInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }

            objectInfo.OriginatingResolver = this;
            return objectInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] SaleKitchenPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.SaleKitchen),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.SaleKitchen)obj).Send,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Send",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.SaleKitchen).GetProperty("Send", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info1);
            properties[0].IsRequired = true;

            return properties;
        }
        private void SaleKitchenSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ElbeVio.Pos.Core.Contract.SaleKitchen? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteBoolean(PropName_send, value.Send);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] SaleKitchenCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Send",
                ParameterType = typeof(bool),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.SaleLine> SaleLine => _SaleLine ?? (_SaleLine = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.SaleLine>)Options.GetTypeInfo(typeof(global::ElbeVio.Pos.Core.Contract.SaleLine)));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.SaleLine> Create_SaleLine(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ElbeVio.Pos.Core.Contract.SaleLine>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.SaleLine> objectInfo))
            {
                var objectInfoValues = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ElbeVio.Pos.Core.Contract.SaleLine>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ElbeVio.Pos.Core.Contract.SaleLine { LineId = (string)args[0], ProductId = (string)args[1], Name = (string)args[2], Quantity = (int)args[3], UnitPriceCents = (long)args[4], Modifiers = (global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.SaleLineModifier>)args[5], TaxRate = (double)args[6], DiscountCents = (long)args[7], TotalCents = (long)args[8], Notes = (string?)args[9] },
                    PropertyMetadataInitializer = _ => SaleLinePropInit(options),
                    ConstructorParameterMetadataInitializer = SaleLineCtorParamInit,
                    ConstructorAttributeProviderFactory = () => typeof(global::ElbeVio.Pos.Core.Contract.SaleLine).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = SaleLineSerializeHandler
                };

                objectInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ElbeVio.Pos.Core.Contract.SaleLine>(options, objectInfoValues);
                objectInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }

            objectInfo.OriginatingResolver = this;
            return objectInfo;
        }
    }
}
