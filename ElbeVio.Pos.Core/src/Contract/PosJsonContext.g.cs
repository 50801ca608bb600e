namespace ElbeVio.Pos.Core.Contract
{
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull, UseStringEnumConverter = true, AllowOutOfOrderMetadataProperties = true, Converters = new global::System.Type[] { typeof(global::ElbeVio.Pos.Core.Contract.IsoDateTimeOffsetConverter)})]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.Sale))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.SalesBatchRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.SalesBatchResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.SaleResult))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.SaleLookupResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.CashEvent))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.CashBatchRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.CashBatchResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.CashResult))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.ZReport))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.PairRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.PairResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.HeartbeatRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.HeartbeatResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.OpenOrdersResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.OpenOrder))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.OpenAccountRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.OpenAccountResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.AddRoundRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.AddRoundResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.RemoveLineRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.RemoveLineResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.FireCourseRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.FireCourseResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.MoveAccountRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.MoveAccountResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.UpdateAccountRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.AccountResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.PreBillRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.PreBillResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.PreBill))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.AccountConflictDetails))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.UpdateOrderStatusRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.UpdateOrderStatusResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.OrderStatusRejectionDetails))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.DeliveryInput))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.CancelOrderRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.CancelOrderResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.CancelOrderLineRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.CancelOrderLineResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.OrderTicket))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.InvoiceOrderRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.InvoiceOrderResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.OrderHistoryResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.CustomerSearchResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.CreateCustomerRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.CreateCustomerResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.UpdateCustomerRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.UpdateCustomerResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.LowStockResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.ProductStockResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.OrdersChangedPayload))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.CatalogChangedPayload))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.PingPayload))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.PosErrorBody))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ElbeVio.Pos.Core.Contract.ItemError))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.IReadOnlyList<global::System.String>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::System.String>))]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "10.0.14.42308")]
    public sealed partial class PosJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static readonly global::System.Text.Json.JsonEncodedText PropName_restaurant = global::System.Text.Json.JsonEncodedText.Encode("restaurant");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_terminal = global::System.Text.Json.JsonEncodedText.Encode("terminal");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_categories = global::System.Text.Json.JsonEncodedText.Encode("categories");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_products = global::System.Text.Json.JsonEncodedText.Encode("products");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_modifierGroups = global::System.Text.Json.JsonEncodedText.Encode("modifierGroups");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_rooms = global::System.Text.Json.JsonEncodedText.Encode("rooms");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_tables = global::System.Text.Json.JsonEncodedText.Encode("tables");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_users = global::System.Text.Json.JsonEncodedText.Encode("users");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_settings = global::System.Text.Json.JsonEncodedText.Encode("settings");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_version = global::System.Text.Json.JsonEncodedText.Encode("version");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_generatedAt = global::System.Text.Json.JsonEncodedText.Encode("generatedAt");

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CatalogCategory> CatalogCategory { get; }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CatalogModifierGroup> CatalogModifierGroup { get; }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CatalogProduct> CatalogProduct { get; }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CatalogResponse> CatalogResponse { get; }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CatalogRestaurant> CatalogRestaurant { get; }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CatalogRoom> CatalogRoom { get; }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CatalogSettings> CatalogSettings { get; }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CatalogTable> CatalogTable { get; }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CatalogUser> CatalogUser { get; }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PosTerminal> PosTerminal { get; }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset> DateTimeOffset { get; }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<int>> NullableInt32 { get; }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CatalogResponsePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[11];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::ElbeVio.Pos.Core.Contract.CatalogRestaurant>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.CatalogResponse)obj).Restaurant,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Restaurant",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse).GetProperty("Restaurant", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::ElbeVio.Pos.Core.Contract.CatalogRestaurant), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsRequired = true;
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::ElbeVio.Pos.Core.Contract.PosTerminal>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.CatalogResponse)obj).Terminal,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Terminal",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse).GetProperty("Terminal", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::ElbeVio.Pos.Core.Contract.PosTerminal), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsRequired = true;
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogCategory>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.CatalogResponse)obj).Categories,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Categories",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse).GetProperty("Categories", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogCategory>), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogProduct>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.CatalogResponse)obj).Products,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Products",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse).GetProperty("Products", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogProduct>), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogModifierGroup>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.CatalogResponse)obj).ModifierGroups,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ModifierGroups",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse).GetProperty("ModifierGroups", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogModifierGroup>), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogRoom>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.CatalogResponse)obj).Rooms,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Rooms",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse).GetProperty("Rooms", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogRoom>), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);
            properties[5].IsGetNullable = false;
            properties[5].IsSetNullable = false;

            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogTable>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.CatalogResponse)obj).Tables,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Tables",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse).GetProperty("Tables", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogTable>), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info6);
            properties[6].IsGetNullable = false;
            properties[6].IsSetNullable = false;

            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogUser>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.CatalogResponse)obj).Users,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Users",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse).GetProperty("Users", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogUser>), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info7);
            properties[7].IsGetNullable = false;
            properties[7].IsSetNullable = false;

            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::ElbeVio.Pos.Core.Contract.CatalogSettings>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.CatalogResponse)obj).Settings,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Settings",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse).GetProperty("Settings", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::ElbeVio.Pos.Core.Contract.CatalogSettings), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info8);
            properties[8].IsRequired = true;
            properties[8].IsGetNullable = false;
            properties[8].IsSetNullable = false;

            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<int>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.CatalogResponse)obj).Version,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Version",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse).GetProperty("Version", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Nullable<int>), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info9);

            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.CatalogResponse)obj).GeneratedAt,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "GeneratedAt",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse).GetProperty("GeneratedAt", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.DateTimeOffset), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info10);
            properties[10].IsRequired = true;

            return properties;
        }

        private void CatalogResponseSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ElbeVio.Pos.Core.Contract.CatalogResponse value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            {
                global::ElbeVio.Pos.Core.Contract.CatalogRestaurant? __value_Restaurant = value.Restaurant;
                if (__value_Restaurant != null)
                {
                    writer.WritePropertyName(PropName_restaurant);
                    CatalogRestaurantSerializeHandler(writer, __value_Restaurant);
                }

                global::ElbeVio.Pos.Core.Contract.PosTerminal? __value_Terminal = value.Terminal;
                if (__value_Terminal != null)
                {
                    writer.WritePropertyName(PropName_terminal);
                    PosTerminalSerializeHandler(writer, __value_Terminal);
                }

                global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogCategory>? __value_Categories = value.Categories;
                if (__value_Categories != null)
                {
                    writer.WritePropertyName(PropName_categories);
                    IReadOnlyListCatalogCategorySerializeHandler(writer, __value_Categories);
                }

                global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogProduct>? __value_Products = value.Products;
                if (__value_Products != null)
                {
                    writer.WritePropertyName(PropName_products);
                    IReadOnlyListCatalogProductSerializeHandler(writer, __value_Products);
                }

                global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogModifierGroup>? __value_ModifierGroups = value.ModifierGroups;
                if (__value_ModifierGroups != null)
                {
                    writer.WritePropertyName(PropName_modifierGroups);
                    IReadOnlyListCatalogModifierGroupSerializeHandler(writer, __value_ModifierGroups);
                }

                global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogRoom>? __value_Rooms = value.Rooms;
                if (__value_Rooms != null)
                {
                    writer.WritePropertyName(PropName_rooms);
                    IReadOnlyListCatalogRoomSerializeHandler(writer, __value_Rooms);
                }

                global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogTable>? __value_Tables = value.Tables;
                if (__value_Tables != null)
                {
                    writer.WritePropertyName(PropName_tables);
                    IReadOnlyListCatalogTableSerializeHandler(writer, __value_Tables);
                }

                global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogUser>? __value_Users = value.Users;
                if (__value_Users != null)
                {
                    writer.WritePropertyName(PropName_users);
                    IReadOnlyListCatalogUserSerializeHandler(writer, __value_Users);
                }

                global::ElbeVio.Pos.Core.Contract.CatalogSettings? __value_Settings = value.Settings;
                if (__value_Settings != null)
                {
                    writer.WritePropertyName(PropName_settings);
                    CatalogSettingsSerializeHandler(writer, __value_Settings);
                }

                global::System.Nullable<int> __value_Version = value.Version;
                if (__value_Version.HasValue)
                {
                    writer.WritePropertyName(PropName_version);
                    global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Version, NullableInt32);
                }

                writer.WriteString(PropName_generatedAt, value.GeneratedAt);
            }

            writer.WriteEndObject();
        }
    }
}
