/*
 * Supplies System.Text.Json contract metadata and a direct writing path for two POS contract types
 * on the shared PosJsonContext. OrderTicketLine is exposed as a JsonTypeInfo that is fetched from
 * Options once and then cached, and Create_OrderTicketLine builds that info from a creator that
 * takes values by position plus property and constructor-parameter initializers. For
 * OrderTicketInvoice, OrderTicketInvoicePropInit describes nine properties and
 * OrderTicketInvoiceCtorParamInit lists nine matching init values in the same order.
 * OrderTicketInvoiceSerializeHandler writes an invoice straight to a Utf8JsonWriter, using the
 * context's PropName_ fields and its recipient and string-list handlers. Every OrderTicketInvoice
 * setter here throws, so values read from JSON can reach an instance only as creator arguments.
 */
#nullable enable
#pragma warning disable CS0162 // unreachable code
#pragma warning disable CS0219 // variable assigned but never used
#pragma warning disable CS8600 // converting null literal or possible null value to non-nullable type
#pragma warning disable CS8601 // Possible null reference assignment
#pragma warning disable CS8602 // Dereference of a possibly null reference
#pragma warning disable CS8604 // Possible null reference argument for parameter
#pragma warning disable CS8618 // Non-nullable field must contain a non-null value when exiting constructor
#pragma warning disable CS8619 // Nullability of value doesn't match target type
#pragma warning disable CS8620 // Argument cannot be used for parameter due to differences in the nullability of reference types
#pragma warning disable CS8631 // The type cannot be used as type parameter in the generic type or method
#pragma warning disable CS8633 // Nullability constraints for override or implementation do not match the constraints for the base or implemented member

namespace ElbeVio.Pos.Core.Contract
{
    public sealed partial class PosJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.OrderTicketLine> OrderTicketLine => _OrderTicketLine ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.OrderTicketLine>)Options.GetTypeInfo(typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketLine));

        /// <summary>
        /// Returns one JsonPropertyInfo for each OrderTicketInvoice property in slots 0 to 8. The
        /// slot order matches the Position values in OrderTicketInvoiceCtorParamInit. options is
        /// passed to every CreatePropertyInfo call, so all entries are bound to the same
        /// JsonSerializerOptions instance.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] OrderTicketInvoicePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Sized to exactly nine because info0 through info8 fill slots 0 to 8. A new property
            // needs a larger array, a new slot and a matching constructor parameter entry, all
            // kept at the same position.
            var info = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[9];

            // Number is a string read through the getter. Converter null leaves the choice of
            // string converter to options.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                // Each entry marks a public, non-virtual property. The Setter throws because the
                // property is init-only, so reading JSON cannot assign it after construction and
                // must pass the value in through the creator arguments.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice)obj).Number,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Number",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice).GetProperty("Number", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // CreatePropertyInfo turns the plain values into live property metadata for this
            // options instance. The flags that follow must be set on the result, because
            // JsonPropertyInfoValues has no slot for them.
            info[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            // Incoming JSON must contain Number; an object without it fails to deserialize instead
            // of leaving the property at its default.
            info[0].IsRequired = true;
            // The two nullability flags mark Number as a non-nullable reference, so when options
            // respect nullable annotations a null Number is rejected on reading and on writing.
            info[0].IsGetNullable = false;
            info[0].IsSetNullable = false;

            // Type gets neither IsRequired nor the nullability flags, which matches IsNullable
            // true in its constructor entry. It may therefore be absent from the JSON or be null.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice)obj).Type,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Type",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice).GetProperty("Type", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            info[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

            // AeatType follows the same pattern as Number: it is required and both nullability
            // flags are cleared on the created info.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice)obj).AeatType,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "AeatType",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice).GetProperty("AeatType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            info[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            info[2].IsRequired = true;
            info[2].IsGetNullable = false;
            info[2].IsSetNullable = false;

            // IssueDate is a DateTimeOffset value. It is marked required below but needs no
            // nullability flags, since a value type can never hold null.
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice)obj).IssueDate,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "IssueDate",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice).GetProperty("IssueDate", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.DateTimeOffset), global::System.Array.Empty<global::System.Type>(), null),
            };
            info[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            // Without this flag a missing issue date would silently leave default(DateTimeOffset);
            // with it, the read fails.
            info[3].IsRequired = true;

            // QrUrl is an optional, nullable string handled like Type, so there are no extra flags
            // after creation.
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice)obj).QrUrl,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "QrUrl",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice).GetProperty("QrUrl", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            info[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);

            // ShowVerifactuLegend is a bool that is neither required nor nullable. When it is
            // absent from the JSON, the creator argument stays at its default, false.
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice)obj).ShowVerifactuLegend,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ShowVerifactuLegend",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice).GetProperty("ShowVerifactuLegend", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            };
            info[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);

            // Recipient is a nullable OrderTicketRecipient. The reflection lookup passes the plain
            // type because a nullable reference annotation does not change the runtime Type.
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::ElbeVio.Pos.Core.Contract.OrderTicketRecipient?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice)obj).Recipient,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Recipient",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice).GetProperty("Recipient", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketRecipient), global::System.Array.Empty<global::System.Type>(), null),
            };
            info[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info6);

            // Substitutes is a read-only list of strings. It is not required, but the flags set
            // after creation forbid null for it, so a missing list and a null list are treated
            // differently when nullable annotations are respected.
            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<string>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice)obj).Substitutes,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Substitutes",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice).GetProperty("Substitutes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.IReadOnlyList<string>), global::System.Array.Empty<global::System.Type>(), null),
            };
            info[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info7);
            // Same pair of flags as for Number and AeatType. Here they apply to a property that
            // may be absent but may not be null.
            info[7].IsGetNullable = false;
            info[7].IsSetNullable = false;

            // OperationDate is DateTimeOffset?, so both the value type and the reflection lookup
            // use Nullable<DateTimeOffset>, unlike Recipient, whose annotation vanishes at
            // runtime.
            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice)obj).OperationDate,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "OperationDate",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice).GetProperty("OperationDate", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.DateTimeOffset?), global::System.Array.Empty<global::System.Type>(), null),
            };
            info[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info8);
            // Each index from 0 to 8 has been assigned exactly once, so the returned array has no
            // empty slot.
            return info;
        }

        /// <summary>
        /// Writes an OrderTicketInvoice as one JSON object directly to writer. It takes property
        /// names from the PropName_ fields instead of going through the property metadata. Members
        /// are emitted in the same order as the slots of OrderTicketInvoicePropInit.
        /// </summary>
        private void OrderTicketInvoiceSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ElbeVio.Pos.Core.Contract.OrderTicketInvoice? value)
        {
            // A null invoice becomes the JSON literal null, and no object is started.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            // Each reference-typed member is read once into a local and skipped when null, so a
            // null member produces no property at all rather than a null value. For example, an
            // invoice with Type and QrUrl both null writes seven properties instead of nine.
            writer.WriteStartObject();

            {
                // Number is left out when null even though reading requires it.
                string valueNumber =  value.Number;
                if (valueNumber != null)
                {
                    writer.WriteString(PropName_number, valueNumber);
                }
            }

            {
                string valueType =  value.Type;
                if (valueType != null)
                {
                    writer.WriteString(PropName_type, valueType);
                }
            }

            {
                string valueAeatType =  value.AeatType;
                if (valueAeatType != null)
                {
                    writer.WriteString(PropName_aeatType, valueAeatType);
                }
            }

            // IssueDate is a value type, so it is always written, with no null check.
            writer.WriteString(PropName_issueDate, value.IssueDate);

            {
                string valueQrUrl =  value.QrUrl;
                if (valueQrUrl != null)
                {
                    writer.WriteString(PropName_qrUrl, valueQrUrl);
                }
            }

            // The flag is always written, false included, so readers always find it.
            writer.WriteBoolean(PropName_showVerifactuLegend, value.ShowVerifactuLegend);

            {
                // The name is written first and OrderTicketRecipientSerializeHandler then writes
                // the nested object, keeping name and value adjacent in the output.
                global::ElbeVio.Pos.Core.Contract.OrderTicketRecipient? valueRecipient =  value.Recipient;
                if (valueRecipient != null)
                {
                    writer.WritePropertyName(PropName_recipient);
                    OrderTicketRecipientSerializeHandler(writer, valueRecipient);
                }
            }

            {
                // Only null is skipped here. An empty list still produces the property, and
                // IReadOnlyListStringSerializeHandler writes it as an empty array.
                global::System.Collections.Generic.IReadOnlyList<string> valueSubstitutes =  value.Substitutes;
                if (valueSubstitutes != null)
                {
                    writer.WritePropertyName(PropName_substitutes);
                    IReadOnlyListStringSerializeHandler(writer, valueSubstitutes);
                }
            }

            {
                // HasValue takes the place of the null check. When a date is set, it is written
                // through JsonSerializer.Serialize with this context's NullableDateTimeOffset
                // info, so its format follows that metadata.
                if (value.OperationDate.HasValue)
                {
                    writer.WritePropertyName(PropName_operationDate);
                    global::System.Text.Json.JsonSerializer.Serialize(writer, value.OperationDate, NullableDateTimeOffset);
                }
            }

            // Closes the object opened by WriteStartObject. Every path past the null check reaches
            // this line, so the output stays balanced.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Lists the nine init values an OrderTicketInvoice is built from. Positions 0 to 8 match
        /// the slots of OrderTicketInvoicePropInit, and each Name equals the matching PropertyName,
        /// which is how incoming JSON members are paired with creator arguments.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]? OrderTicketInvoiceCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                // IsMemberInitializer true marks each entry as an init-only property rather than a
                // real constructor parameter. IsNullable false matches the non-nullable flags set
                // on info[0].
                Name = "Number",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                // Nullable here, in line with Type having no IsRequired or nullability flags.
                Name = "Type",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                // Non-nullable, matching the flags on info[2].
                Name = "AeatType",
                ParameterType = typeof(string),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                // A value type, so it is never nullable. Its presence is enforced separately by
                // IsRequired on info[3].
                Name = "IssueDate",
                ParameterType = typeof(global::System.DateTimeOffset),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                // QrUrl accepts null, matching its plain property entry.
                Name = "QrUrl",
                ParameterType = typeof(string),
                Position = 4,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                // Non-nullable because it is a bool. A missing value leaves false.
                Name = "ShowVerifactuLegend",
                ParameterType = typeof(bool),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                // ParameterType is the plain OrderTicketRecipient, and IsNullable true carries the
                // nullable annotation the runtime type cannot.
                Name = "Recipient",
                ParameterType = typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketRecipient),
                Position = 6,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                // Non-nullable, consistent with the flags on info[7], though the property is not
                // required.
                Name = "Substitutes",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<string>),
                Position = 7,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                // Nullable as Nullable<DateTimeOffset>, so null and absent both leave no operation
                // date.
                Name = "OperationDate",
                ParameterType = typeof(global::System.DateTimeOffset?),
                Position = 8,
                IsNullable = true,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// Builds the metadata for OrderTicketLine against the given options. On either path below,
        /// the result carries this context as its originating resolver.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.OrderTicketLine> Create_OrderTicketLine(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When TryGetTypeInfoForRuntimeCustomConverter succeeds, its jsonTypeInfo is used as
            // is and none of the object metadata below is built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ElbeVio.Pos.Core.Contract.OrderTicketLine>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.OrderTicketLine> jsonTypeInfo))
            {
                // The PropertyMetadataInitializer lambda captures options, so
                // OrderTicketLinePropInit is always given the same options this info is created
                // with.
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ElbeVio.Pos.Core.Contract.OrderTicketLine>
                {
                    // ObjectCreator is null, so instances come only from the positional creator.
                    // It unboxes args[0] Name, args[1] Quantity as int, args[2] UnitPriceCents as
                    // long, args[3] Modifiers, args[4] TotalCents as long and args[5] TaxRate as
                    // double. These positions and types must stay in step with
                    // OrderTicketLineCtorParamInit, or the casts throw.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = 
                        static args => new global::ElbeVio.Pos.Core.Contract.OrderTicketLine { Name = (string)args[0], Quantity = (int)args[1], UnitPriceCents = (long)args[2], Modifiers = (global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.OrderTicketModifier>)args[3], TotalCents = (long)args[4], TaxRate = (double)args[5] },
                    PropertyMetadataInitializer = _ => OrderTicketLinePropInit(options),
                    ConstructorParameterMetadataInitializer = OrderTicketLineCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketLine).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null) ,
                    SerializeHandler = OrderTicketLineSerializeHandler
                };

                // CreateObjectInfo combines the creator, the initializers and SerializeHandler
                // into the info bound to options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // NumberHandling default means no type-level override, so numbers on this type use
                // whatever the options specify.
                jsonTypeInfo.NumberHandling = default;
            }

            // Set after the branch so it applies to both the runtime-converter result and the
            // freshly built object info.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
