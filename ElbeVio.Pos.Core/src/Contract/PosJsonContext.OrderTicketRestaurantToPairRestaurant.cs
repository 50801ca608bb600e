/*
 * Tells System.Text.Json how to read and write the order-ticket restaurant block, the pairing
 * request and the pairing response, and gives lazy access to the pairing restaurant's metadata.
 * For each type, a public property caches a JsonTypeInfo that it gets from Options.GetTypeInfo. A
 * Create_ method builds that info from an object-creator lambda, a property array and a
 * constructor-parameter array, and a serialize handler writes instances straight to a
 * Utf8JsonWriter. Reading goes through the creator lambdas, because every property setter here
 * throws. The args indices, the Position values and the property slots must therefore stay in
 * step.
 */
#pragma warning disable CS0618
#nullable enable

namespace ElbeVio.Pos.Core.Contract;

public sealed partial class PosJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
{
    /// <summary>
    /// Writes an OrderTicketRestaurant as one JSON object with up to four string members, each
    /// under the name held in its PropName_ field. For example, a value with only Name and Cif set
    /// produces an object with exactly those two members, and LegalName and Address are left out
    /// entirely.
    /// </summary>
    private void OrderTicketRestaurantSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ElbeVio.Pos.Core.Contract.OrderTicketRestaurant? value)
    {
        // A null instance becomes the JSON literal null instead of an empty object, and no start
        // or end object token is written for it.
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();


        // Each member is read into a local once and then tested, so a null string is skipped
        // rather than written as a JSON null. Readers must therefore treat an absent member and a
        // null member alike.
        string? __value_Name = value.Name;
        if (__value_Name != null)
        {
            writer.WriteString(PropName_name, __value_Name);
        }

        string? __value_LegalName = value.LegalName;
        if (__value_LegalName != null)
        {
            writer.WriteString(PropName_legalName, __value_LegalName);
        }

        string? __value_Cif = value.Cif;
        if (__value_Cif != null)
        {
            writer.WriteString(PropName_cif, __value_Cif);
        }

        string? __value_Address = value.Address;
        if (__value_Address != null)
        {
            writer.WriteString(PropName_address, __value_Address);
        }

        writer.WriteEndObject();
    }

    /// <summary>
    /// Describes the four init members an OrderTicketRestaurant is built from during reading, in
    /// creator-argument order. Only Name is marked non-nullable; LegalName, Cif and Address accept
    /// null. IsMemberInitializer = true means these values are set as object-initializer members
    /// rather than passed as real constructor arguments. If a member is reordered here, the
    /// matching args index used by the type's creator must move with it.
    /// </summary>
    private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] OrderTicketRestaurantCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
    {
        new()
        {
            // Name matches the .NET member name, not the JSON key; the library pairs it with the
            // property of the same name when it binds incoming JSON values to creator arguments.
            Name = "Name",
            Position = 0,
            ParameterType = typeof(string),
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "LegalName",
            Position = 1,
            ParameterType = typeof(string),
            IsNullable = true,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "Cif",
            Position = 2,
            ParameterType = typeof(string),
            IsNullable = true,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "Address",
            Position = 3,
            ParameterType = typeof(string),
            IsNullable = true,
            IsMemberInitializer = true,
        },
    };

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PairRequest> PairRequest
    {
        // The first read resolves the metadata through Options.GetTypeInfo and stores it in
        // _PairRequest; later reads return that cached instance without asking the options again.
        get => _PairRequest ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PairRequest>)Options.GetTypeInfo(typeof(global::ElbeVio.Pos.Core.Contract.PairRequest));
    }

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PairRequest> Create_PairRequest(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::ElbeVio.Pos.Core.Contract.PairRequest>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PairRequest> jsonTypeInfo))
        {
            // The creator lambda receives the bound values in an object array. args[0] becomes
            // PairingCode and args[1] becomes Device, matching Position 0 and 1 in
            // PairRequestCtorParamInit. The property and parameter initializers run lazily when
            // the library first needs them, and SerializeHandler supplies a direct write path that
            // bypasses the per-property metadata.
            global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ElbeVio.Pos.Core.Contract.PairRequest> objectInfo = new()
            {
                ObjectWithParameterizedConstructorCreator = static args => new global::ElbeVio.Pos.Core.Contract.PairRequest { PairingCode = (string)args[0], Device = (global::ElbeVio.Pos.Core.Contract.DeviceInfo)args[1] },
                PropertyMetadataInitializer = _ => PairRequestPropInit(options),
                ConstructorParameterMetadataInitializer = PairRequestCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.PairRequest).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                SerializeHandler = PairRequestSerializeHandler
            };

            // CreateObjectInfo combines the options with the description above. Setting
            // NumberHandling to null leaves number handling for this type to whatever the options
            // define.
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        // Records this context as the resolver the info came from. This runs on both branches, so
        // converter-based info is stamped too.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS0219 // Variable assigned but never used
    /// <summary>
    /// Returns the two property descriptors for PairRequest. The array length is fixed at 2 and the
    /// slot indices must match the order used by the creator and the parameter list.
    /// </summary>
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] PairRequestPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

        // Describes PairingCode: read through a typed getter, with a setter that throws because
        // the property is init-only. Its value can only arrive through the creator's args array.
        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.PairRequest),
            Converter = null,
            Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.PairRequest)obj).PairingCode,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "PairingCode",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.PairRequest).GetProperty("PairingCode", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };

        // IsRequired makes deserialization fail when the pairingCode key is missing from the
        // incoming JSON. The two nullability flags reject a JSON null for this member when the
        // options are set to respect nullable annotations.
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
        properties[0].IsRequired = true;
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;

        // Describes Device in the same way. Its converter is left null, so the library picks the
        // converter registered for DeviceInfo.
        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::ElbeVio.Pos.Core.Contract.DeviceInfo>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.PairRequest),
            Converter = null,
            Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.PairRequest)obj).Device,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Device",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.PairRequest).GetProperty("Device", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::ElbeVio.Pos.Core.Contract.DeviceInfo), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };

        // Device is required and non-nullable like PairingCode. A request missing either member
        // fails to read, rather than producing an object with a default value.
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
        properties[1].IsRequired = true;
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;

        return properties;
    }
#pragma warning restore CS0162
#pragma warning restore CS0219

    /// <summary>
    /// Writes a PairRequest member by member. The device is nested: its property name is written
    /// first, then DeviceInfoSerializeHandler writes the object value, so the name and the value
    /// call must stay adjacent.
    /// </summary>
    private void PairRequestSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ElbeVio.Pos.Core.Contract.PairRequest? value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();


        // The local is declared non-nullable, yet it is still tested. A null PairingCode on an
        // instance built in code is omitted rather than written as null.
        string __value_PairingCode = value.PairingCode;
        if (__value_PairingCode != null)
        {
            writer.WriteString(PropName_pairingCode, __value_PairingCode);
        }

        // A null Device is skipped entirely, so the output then holds only the pairing code, or an
        // empty object when both members are null.
        var __value_Device = value.Device;
        if (__value_Device != null)
        {
            writer.WritePropertyName(PropName_device);
            DeviceInfoSerializeHandler(writer, __value_Device);
        }

        writer.WriteEndObject();
    }

    /// <summary>
    /// Lists the creator arguments for PairRequest: PairingCode at 0 and Device at 1, both
    /// non-nullable and both applied as init members. These positions are the indices read by the
    /// lambda in Create_PairRequest.
    /// </summary>
    private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] PairRequestCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
    {
        new()
        {
            Name = "PairingCode",
            Position = 0,
            ParameterType = typeof(string),
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "Device",
            Position = 1,
            ParameterType = typeof(global::ElbeVio.Pos.Core.Contract.DeviceInfo),
            IsNullable = false,
            IsMemberInitializer = true,
        },
    };

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PairResponse> PairResponse
    {
        // Lazily resolves and caches the PairResponse metadata in _PairResponse, following the
        // same pattern as the PairRequest accessor.
        get => _PairResponse ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PairResponse>)Options.GetTypeInfo(typeof(global::ElbeVio.Pos.Core.Contract.PairResponse));
    }

    /// <summary>
    /// Builds the metadata for PairResponse, with a creator of six arguments. A runtime custom
    /// converter for the type replaces the object description, just as it does for PairRequest.
    /// </summary>
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PairResponse> Create_PairResponse(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::ElbeVio.Pos.Core.Contract.PairResponse>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PairResponse> jsonTypeInfo))
        {
            // The args indices map to members as follows: 0 DeviceId, 1 DeviceToken, 2 Terminal, 3
            // Restaurant, 4 ServerTime, 5 Resume. args[4] is unboxed to DateTimeOffset, so that
            // slot must always hold a DateTimeOffset value and never null.
            global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ElbeVio.Pos.Core.Contract.PairResponse> objectInfo = new()
            {
                ObjectWithParameterizedConstructorCreator = static args => new global::ElbeVio.Pos.Core.Contract.PairResponse { DeviceId = (string)args[0], DeviceToken = (string)args[1], Terminal = (global::ElbeVio.Pos.Core.Contract.PosTerminal)args[2], Restaurant = (global::ElbeVio.Pos.Core.Contract.PairRestaurant?)args[3], ServerTime = (global::System.DateTimeOffset)args[4], Resume = (global::ElbeVio.Pos.Core.Contract.TerminalResume?)args[5] },
                PropertyMetadataInitializer = _ => PairResponsePropInit(options),
                ConstructorParameterMetadataInitializer = PairResponseCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.PairResponse).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                SerializeHandler = PairResponseSerializeHandler
            };

            // Number handling for the type stays with the options, and the resolver is stamped
            // afterwards on both branches.
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS0219 // Variable assigned but never used
    /// <summary>
    /// Returns six property descriptors for PairResponse in the same order as the creator
    /// arguments. Slots 0 to 3 are required and non-nullable, slot 4 is required but carries no
    /// nullability flags, and slot 5 is optional.
    /// </summary>
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] PairResponsePropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[6];

        // DeviceId is a string read through a typed getter; its setter throws, so reading relies
        // on args[0].
        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.PairResponse),
            Converter = null,
            Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.PairResponse)obj).DeviceId,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "DeviceId",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.PairResponse).GetProperty("DeviceId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };

        // A response without deviceId fails to deserialize. With nullable annotations respected, a
        // JSON null there is rejected as well.
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
        properties[0].IsRequired = true;
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;

        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.PairResponse),
            Converter = null,
            Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.PairResponse)obj).DeviceToken,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "DeviceToken",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.PairResponse).GetProperty("DeviceToken", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };

        // DeviceToken follows the same required, non-null rules as DeviceId.
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
        properties[1].IsRequired = true;
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;

        // Terminal is a nested PosTerminal object; with no converter set here, the library uses
        // the one resolved for PosTerminal.
        var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::ElbeVio.Pos.Core.Contract.PosTerminal>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.PairResponse),
            Converter = null,
            Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.PairResponse)obj).Terminal,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Terminal",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.PairResponse).GetProperty("Terminal", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::ElbeVio.Pos.Core.Contract.PosTerminal), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };

        // Terminal must be present, and it may not be null when annotations are respected.
        properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
        properties[2].IsRequired = true;
        properties[2].IsGetNullable = false;
        properties[2].IsSetNullable = false;

        // Restaurant is typed as a nullable PairRestaurant in the descriptor.
        var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::ElbeVio.Pos.Core.Contract.PairRestaurant?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.PairResponse),
            Converter = null,
            Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.PairResponse)obj).Restaurant,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Restaurant",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.PairResponse).GetProperty("Restaurant", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::ElbeVio.Pos.Core.Contract.PairRestaurant), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };

        // The flags still mark Restaurant as required and non-nullable. A payload must include the
        // restaurant key, and with annotations respected a null there is rejected.
        properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
        properties[3].IsRequired = true;
        properties[3].IsGetNullable = false;
        properties[3].IsSetNullable = false;

        // ServerTime is a DateTimeOffset value type, so it has no null state to flag.
        var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.PairResponse),
            Converter = null,
            Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.PairResponse)obj).ServerTime,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "ServerTime",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.PairResponse).GetProperty("ServerTime", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.DateTimeOffset), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };

        // Only IsRequired is set: a missing serverTime fails the read, and nullability settings do
        // not apply to a value type.
        properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);
        properties[4].IsRequired = true;

        // Resume is a nullable TerminalResume.
        var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::ElbeVio.Pos.Core.Contract.TerminalResume?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.PairResponse),
            Converter = null,
            Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.PairResponse)obj).Resume,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Resume",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.PairResponse).GetProperty("Resume", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::ElbeVio.Pos.Core.Contract.TerminalResume), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };

        // No IsRequired is set, so a response without a resume key still reads successfully and
        // args[5] stays at its default, leaving Resume null.
        properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);

        return properties;
    }
#pragma warning restore CS0162
#pragma warning restore CS0219

    /// <summary>
    /// Writes a PairResponse. Strings and nested objects are omitted when null, while ServerTime is
    /// always written because it is a value type. For example, an instance with a null Restaurant
    /// and a null Resume yields deviceId, deviceToken, terminal and serverTime only.
    /// </summary>
    private void PairResponseSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ElbeVio.Pos.Core.Contract.PairResponse? value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();


        // DeviceId and DeviceToken are written only when non-null, even though the read side
        // requires both.
        string? __value_DeviceId = value.DeviceId;
        if (__value_DeviceId != null)
        {
            writer.WriteString(PropName_deviceId, __value_DeviceId);
        }

        string? __value_DeviceToken = value.DeviceToken;
        if (__value_DeviceToken != null)
        {
            writer.WriteString(PropName_deviceToken, __value_DeviceToken);
        }

        // Each nested member writes its name first and then delegates the value to the matching
        // type's handler; Terminal, Restaurant and Resume all follow this order.
        var __value_Terminal = value.Terminal;
        if (__value_Terminal != null)
        {
            writer.WritePropertyName(PropName_terminal);
            PosTerminalSerializeHandler(writer, __value_Terminal);
        }

        var __value_Restaurant = value.Restaurant;
        if (__value_Restaurant != null)
        {
            writer.WritePropertyName(PropName_restaurant);
            PairRestaurantSerializeHandler(writer, __value_Restaurant);
        }


        // WriteString formats the DateTimeOffset as ISO 8601 text, so serverTime appears as a
        // string and never as a number.
        writer.WriteString(PropName_serverTime, value.ServerTime);

        var __value_Resume = value.Resume;
        if (__value_Resume != null)
        {
            writer.WritePropertyName(PropName_resume);
            TerminalResumeSerializeHandler(writer, __value_Resume);
        }

        writer.WriteEndObject();
    }

    /// <summary>
    /// Lists the six creator arguments in the index order the PairResponse creator lambda reads
    /// them. Resume alone is marked nullable; Restaurant is marked non-nullable here, in line with
    /// its property flags. Every entry is an init member, so a change to this order must be matched
    /// in the creator lambda and in the property array.
    /// </summary>
    private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] PairResponseCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
    {
        new()
        {
            // The first entry, DeviceId at position 0, must correspond to args[0] in the creator.
            Name = "DeviceId",
            Position = 0,
            ParameterType = typeof(string),
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "DeviceToken",
            Position = 1,
            ParameterType = typeof(string),
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "Terminal",
            Position = 2,
            ParameterType = typeof(global::ElbeVio.Pos.Core.Contract.PosTerminal),
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "Restaurant",
            Position = 3,
            ParameterType = typeof(global::ElbeVio.Pos.Core.Contract.PairRestaurant),
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "ServerTime",
            Position = 4,
            ParameterType = typeof(global::System.DateTimeOffset),
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "Resume",
            Position = 5,
            ParameterType = typeof(global::ElbeVio.Pos.Core.Contract.TerminalResume),
            IsNullable = true,
            IsMemberInitializer = true,
        },
    };

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PairRestaurant> PairRestaurant
    {
        // Caches the PairRestaurant metadata in _PairRestaurant on first access and returns that
        // instance on later reads. The nested Restaurant value written by
        // PairResponseSerializeHandler is of this type.
        get => _PairRestaurant ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PairRestaurant>)Options.GetTypeInfo(typeof(global::ElbeVio.Pos.Core.Contract.PairRestaurant));
    }
}
