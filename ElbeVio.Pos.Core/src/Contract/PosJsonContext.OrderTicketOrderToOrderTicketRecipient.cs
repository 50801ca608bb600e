/*
 * Describes how three order-ticket types, OrderTicketOrder, OrderTicketPayment and
 * OrderTicketRecipient, turn into JSON and back, as part of the PosJsonContext serializer context.
 * For each type, a property initializer lists its members in a fixed order with their getters and
 * required or nullable flags. A constructor-parameter list gives each init-only member a slot in
 * the argument array, and the creator delegate reads those slots back by position. A serialize
 * handler writes the object straight to a Utf8JsonWriter using pre-encoded camelCase names. The
 * Create_ methods combine these pieces into a JsonTypeInfo, and the public properties cache that
 * metadata the first time it is read. Property order, parameter positions and creator argument
 * indexes must stay in step.
 */
#pragma warning disable CS0162 // Unreachable code detected
#pragma warning disable CS0219 // Variable assigned but never used
#pragma warning disable CS8765 // Nullability of type doesn't match overridden member (possibly due to nullability attributes)
#nullable disable annotations // Nullability info is not available
namespace ElbeVio.Pos.Core.Contract
{
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Reflection;
    using global::System.Runtime.CompilerServices;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    // These options apply to every listed type: member names use camelCase, null members are left
    // out on write, enums are written as strings, metadata members such as $type may appear
    // anywhere in an object, and IsoDateTimeOffsetConverter is registered. The PropName_ constants
    // below are spelled in camelCase by hand. They must keep matching this naming policy, because
    // the serialize handlers write those names directly instead of applying the policy.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "10.0.14.42308")]
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull, UseStringEnumConverter = true, AllowOutOfOrderMetadataProperties = true, Converters = new global::System.Type[] { typeof(global::ElbeVio.Pos.Core.Contract.IsoDateTimeOffsetConverter) })]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(Sale))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(SalesBatchRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(SalesBatchResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(SaleResult))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(SaleLookupResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(CashEvent))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(CashBatchRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(CashBatchResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(CashResult))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(ZReport))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(PairRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(PairResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(CatalogResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(HeartbeatRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(HeartbeatResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(OpenOrdersResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(OpenOrder))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(OpenAccountRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(OpenAccountResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(AddRoundRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(AddRoundResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(RemoveLineRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(RemoveLineResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(FireCourseRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(FireCourseResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(MoveAccountRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(MoveAccountResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(UpdateAccountRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(AccountResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(PreBillRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(PreBillResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(PreBill))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(AccountConflictDetails))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(UpdateOrderStatusRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(UpdateOrderStatusResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(OrderStatusRejectionDetails))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(DeliveryInput))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(CancelOrderRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(CancelOrderResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(CancelOrderLineRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(CancelOrderLineResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(OrderTicketResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(OrderTicket))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(InvoiceOrderRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(InvoiceOrderResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(OrderHistoryResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(CustomerSearchResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(CreateCustomerRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(CreateCustomerResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(UpdateCustomerRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(UpdateCustomerResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(LowStockResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(ProductStockResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(OrdersChangedPayload))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(CatalogChangedPayload))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(PingPayload))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(PosErrorBody))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(ItemError))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.IReadOnlyList<string>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<string>))]
    public sealed partial class PosJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        // Backing fields for the lazily resolved metadata of OrderTicketPayment and
        // OrderTicketRecipient. Each stays null until its property is first read and then holds
        // the cached JsonTypeInfo.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.OrderTicketPayment> _OrderTicketPayment;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.OrderTicketRecipient> _OrderTicketRecipient;
        // Each name is escaped once here and reused by every handler call, so writing a property
        // does not re-encode its name. Each spelling is the camelCase form of a C# property, for
        // example AmountCents becomes amountCents.
        private static readonly global::System.Text.Json.JsonEncodedText PropName_amountCents = global::System.Text.Json.JsonEncodedText.Encode("amountCents");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_id = global::System.Text.Json.JsonEncodedText.Encode("id");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_orderNumber = global::System.Text.Json.JsonEncodedText.Encode("orderNumber");
        // createdAt is written with WritePropertyName and not WriteString, because its value goes
        // through a separate serializer call.
        private static readonly global::System.Text.Json.JsonEncodedText PropName_createdAt = global::System.Text.Json.JsonEncodedText.Encode("createdAt");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_type = global::System.Text.Json.JsonEncodedText.Encode("type");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_tableName = global::System.Text.Json.JsonEncodedText.Encode("tableName");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_tpvUserName = global::System.Text.Json.JsonEncodedText.Encode("tpvUserName");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_method = global::System.Text.Json.JsonEncodedText.Encode("method");

        // A get-only property, so its value can only be assigned during construction of the
        // context and cannot be replaced later.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.OrderTicketOrder> OrderTicketOrder { get; }

        // Metadata for DateTimeOffset. The OrderTicketOrder handler uses it to write CreatedAt, so
        // the registered IsoDateTimeOffsetConverter decides the date text.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset> DateTimeOffset { get; }

        // Builds the six property descriptors of OrderTicketOrder in declaration order: Id,
        // OrderNumber, CreatedAt, Type, TableName, TpvUserName. Each index lines up with the
        // Position of the same member in OrderTicketOrderCtorParamInit.
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] OrderTicketOrderPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The array length must equal the number of descriptors filled below. Adding a member
            // means growing this array and adding a matching constructor parameter.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[6];

            // Descriptor for Id. The getter casts the boxed object to OrderTicketOrder and reads
            // the property.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketOrder),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.OrderTicketOrder)obj).Id,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketOrder).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Both values are produced by the same library factory. Only the flags set on the
            // result afterwards differ between members.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            // A required member: reading an object that has no id member fails with a
            // JsonException.
            properties[0].IsRequired = true;
            // Id is marked non-nullable for reading and writing. These flags matter when the
            // options enforce nullable annotations, and then a null id is rejected.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketOrder),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.OrderTicketOrder)obj).OrderNumber,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "OrderNumber",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketOrder).GetProperty("OrderNumber", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };
            // OrderNumber is not required. When the member is missing, its argument slot keeps
            // default(int), so the order gets 0.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketOrder),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.OrderTicketOrder)obj).CreatedAt,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CreatedAt",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketOrder).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.DateTimeOffset), global::System.Array.Empty<global::System.Type>(), null),
            };
            // CreatedAt has no nullability flags because DateTimeOffset is a value type and cannot
            // hold null.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset>(options, info2);
            // CreatedAt must be present when reading, just like Id.
            properties[2].IsRequired = true;

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketOrder),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.OrderTicketOrder)obj).Type,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Type",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketOrder).GetProperty("Type", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Type is an optional string. When it is missing, the argument stays null, and a null
            // Type is left out on write.
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketOrder),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.OrderTicketOrder)obj).TableName,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TableName",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketOrder).GetProperty("TableName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // TableName follows the same optional-string rules as Type.
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info4);

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketOrder),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.OrderTicketOrder)obj).TpvUserName,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TpvUserName",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketOrder).GetProperty("TpvUserName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // TpvUserName is the last slot, index 5, matching Position 5 in the parameter list.
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info5);
            // The library reads this array once, when the property metadata is first needed.
            return properties;
        }

        // Writes an OrderTicketOrder in the same member order as the descriptors, skipping each
        // null string to honour WhenWritingNull. Example: Id "A1", OrderNumber 7, Type null,
        // TableName "T3" and TpvUserName null give
        // {"id":"A1","orderNumber":7,"createdAt":…,"tableName":"T3"}.
        private void OrderTicketOrderSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ElbeVio.Pos.Core.Contract.OrderTicketOrder value)
        {
            // A null order becomes the JSON literal null, not an empty object.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            // Every write from here on lies between this start and the matching WriteEndObject.
            writer.WriteStartObject();
            string writeValue0 = value.Id;
            // The null check runs on a local copy, so the getter is called once per member.
            if (writeValue0 is not null)
            {
                writer.WriteString(PropName_id, writeValue0);
            }

            // OrderNumber is a value type and is always written, even when it is 0.
            writer.WriteNumber(PropName_orderNumber, value.OrderNumber);
            // The handler writes CreatedAt through the DateTimeOffset type info, so a converter
            // from the options is used.
            writer.WritePropertyName(PropName_createdAt);
            // Serialize has to follow WritePropertyName directly. Utf8JsonWriter expects a value
            // next, so it rejects a second property name written in between.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.CreatedAt, DateTimeOffset);
            // From here on, each optional string is written only when it is not null.
            string writeValue3 = value.Type;
            if (writeValue3 is not null)
            {
                writer.WriteString(PropName_type, writeValue3);
            }

            string writeValue4 = value.TableName;
            if (writeValue4 is not null)
            {
                writer.WriteString(PropName_tableName, writeValue4);
            }

            string writeValue5 = value.TpvUserName;
            if (writeValue5 is not null)
            {
                writer.WriteString(PropName_tpvUserName, writeValue5);
            }

            // This closes the object opened above. Without it, the writer would be left inside the
            // object.
            writer.WriteEndObject();
        }

        // Lists the init-only members as constructor parameters. While reading, each matched JSON
        // member is stored in args[Position], and the creator later copies the slots into an
        // object initializer. IsMemberInitializer true marks them as initializer members, not real
        // constructor arguments, and IsNullable follows each member's annotation.
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] OrderTicketOrderCtorParamInit()
        {
            return new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
            {
                new()
                {
                    // Id sits in slot 0. It is non-nullable, in line with its property flags.
                    Name = "Id",
                    ParameterType = typeof(string),
                    Position = 0,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "OrderNumber",
                    ParameterType = typeof(int),
                    Position = 1,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "CreatedAt",
                    ParameterType = typeof(global::System.DateTimeOffset),
                    Position = 2,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Type",
                    ParameterType = typeof(string),
                    Position = 3,
                    IsNullable = true,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "TableName",
                    ParameterType = typeof(string),
                    Position = 4,
                    IsNullable = true,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "TpvUserName",
                    ParameterType = typeof(string),
                    Position = 5,
                    IsNullable = true,
                    IsMemberInitializer = true,
                },
            };
        }

        // On first read, asks Options for the OrderTicketPayment metadata and casts it to the
        // typed form. The ??= assignment keeps the result in _OrderTicketPayment, so later reads
        // skip the lookup.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.OrderTicketPayment> OrderTicketPayment
        {
            get => _OrderTicketPayment ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.OrderTicketPayment>)Options.GetTypeInfo(typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketPayment));
        }

        // Builds the metadata for OrderTicketPayment from the options passed in. If those options
        // hold a custom converter for this type, that converter's metadata is used, and the object
        // description below is never built.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.OrderTicketPayment> Create_OrderTicketPayment(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Returns true when a converter for OrderTicketPayment is found in the options at
            // runtime. In that case jsonTypeInfo comes back already filled in.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ElbeVio.Pos.Core.Contract.OrderTicketPayment>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.OrderTicketPayment> jsonTypeInfo))
            {
                // Collects everything the library needs to handle the type as a JSON object: how
                // to create it, its members, its parameters and its writer.
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ElbeVio.Pos.Core.Contract.OrderTicketPayment>
                {
                    // With no parameterless creator, every read goes through the parameterized
                    // creator below.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ElbeVio.Pos.Core.Contract.OrderTicketPayment() { Method = (string)args[0], AmountCents = (long)args[1] },
                    PropertyMetadataInitializer = _ => OrderTicketPaymentPropInit(options),
                    ConstructorParameterMetadataInitializer = OrderTicketPaymentCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketPayment).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = OrderTicketPaymentSerializeHandler
                };

                // The factory combines the creator, members, parameters and handler into one
                // JsonTypeInfo for the given options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ElbeVio.Pos.Core.Contract.OrderTicketPayment>(options, objectInfo);
                // With null, this type uses the number handling set on the options and adds no
                // override of its own.
                jsonTypeInfo.NumberHandling = null;
            }

            // Both branches reach this line, so the returned metadata always records this context
            // as the resolver that produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        // Builds the two member descriptors of OrderTicketPayment, Method at index 0 and
        // AmountCents at index 1, matching the parameter positions.
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] OrderTicketPaymentPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

            // Method is a string member read through a cast of the boxed payment.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketPayment),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.OrderTicketPayment)obj).Method,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Method",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketPayment).GetProperty("Method", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Builds the descriptor for Method from its values.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            // A payment read without a method member fails as incomplete.
            properties[0].IsRequired = true;
            // Method is non-nullable when read and written, as Id is on the order.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            // AmountCents is a long, so an amount is stored as a whole number of cents.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketPayment),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.OrderTicketPayment)obj).AmountCents,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AmountCents",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketPayment).GetProperty("AmountCents", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
            };
            // AmountCents is optional when reading. When it is missing, it stays 0, since the slot
            // keeps default(long).
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<long>(options, info1);
            // The array is returned in index order, as the parameter positions expect.
            return properties;
        }

        // Writes a payment as {"method":…,"amountCents":…}. Method is left out when null, and the
        // amount is always written. Example: Method "cash" and AmountCents 500 give
        // {"method":"cash","amountCents":500}.
        private void OrderTicketPaymentSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ElbeVio.Pos.Core.Contract.OrderTicketPayment value)
        {
            // A null payment becomes the JSON literal null.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // Method is read once into a local copy for the null check.
            string writeValue0 = value.Method;
            if (writeValue0 is not null)
            {
                writer.WriteString(PropName_method, writeValue0);
            }

            // The long is written as a plain JSON number. 1250 stays 1250 and is not turned into a
            // decimal amount.
            writer.WriteNumber(PropName_amountCents, value.AmountCents);
            writer.WriteEndObject();
        }

        // Parameter slots for OrderTicketPayment. Their positions are the same indexes the creator
        // reads as args[0] and args[1].
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] OrderTicketPaymentCtorParamInit()
        {
            return new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
            {
                new()
                {
                    // Method uses slot 0 and is non-nullable.
                    Name = "Method",
                    ParameterType = typeof(string),
                    Position = 0,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "AmountCents",
                    ParameterType = typeof(long),
                    Position = 1,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
            };
        }

        // Reads through the lazy cache in the same way as OrderTicketPayment. The first access
        // goes through Options.GetTypeInfo, and later accesses return the value stored in
        // _OrderTicketRecipient.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.OrderTicketRecipient> OrderTicketRecipient
        {
            // The cast gives callers the typed JsonTypeInfo that JsonSerializer overloads expect.
            get => _OrderTicketRecipient ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.OrderTicketRecipient>)Options.GetTypeInfo(typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketRecipient));
        }

        // Builds the OrderTicketRecipient metadata in the same way as the payment: a runtime
        // custom converter takes priority, and otherwise an object description is built.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.OrderTicketRecipient> Create_OrderTicketRecipient(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When this returns true, none of the object description below is built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ElbeVio.Pos.Core.Contract.OrderTicketRecipient>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.OrderTicketRecipient> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ElbeVio.Pos.Core.Contract.OrderTicketRecipient>
                {
                    // This type also lacks a parameterless creator, so reading relies on the
                    // argument slots.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ElbeVio.Pos.Core.Contract.OrderTicketRecipient() { Name = (string)args[0], Nif = (string)args[1], Address = (string)args[2] },
                    PropertyMetadataInitializer = _ => OrderTicketRecipientPropInit(options),
                    ConstructorParameterMetadataInitializer = OrderTicketRecipientCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketRecipient).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = OrderTicketRecipientSerializeHandler
                };

                // Produces the object metadata for the recipient from the values gathered above.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ElbeVio.Pos.Core.Contract.OrderTicketRecipient>(options, objectInfo);
                // The recipient adds no number-handling override of its own.
                jsonTypeInfo.NumberHandling = null;
            }

            // As with the payment, the recipient's metadata records this context as its source on
            // both paths.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
