#nullable enable
#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS0219 // Variable assigned but never used
#pragma warning disable IL2026 // RequiresUnreferencedCodeAttribute
#pragma warning disable IL3050 // RequiresDynamicCodeAttribute
#pragma warning disable CA1510
#pragma warning disable CA1512
#pragma warning disable CA1869
#pragma warning disable IDE0011
#pragma warning disable IDE0055
#pragma warning disable SYSLIB1220

namespace ElbeVio.Pos.Core.Contract
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Converters;
    using global::System.Text.Json.Serialization.Metadata;

    public sealed partial class PosJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PairRestaurant> Create_PairRestaurant(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ElbeVio.Pos.Core.Contract.PairRestaurant>(options, out JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PairRestaurant> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ElbeVio.Pos.Core.Contract.PairRestaurant> objectInfo = new()
                {
                    ObjectCreator = null,

                    ObjectWithParameterizedConstructorCreator = static args => new global::ElbeVio.Pos.Core.Contract.PairRestaurant
                    {
                        Id = ((string)(args[0])),
                        Slug = ((string)(args[1])),
                        Name = ((string)(args[2])),
                        LegalName = ((string?)(args[3])),
                        Cif = ((string?)(args[4])),
                    }
                    ,
                    PropertyMetadataInitializer = _ => PairRestaurantPropInit(options),
                    ConstructorParameterMetadataInitializer = PairRestaurantCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.PairRestaurant).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = PairRestaurantSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ElbeVio.Pos.Core.Contract.PairRestaurant>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default(System.Text.Json.Serialization.JsonNumberHandling?);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] PairRestaurantPropInit(JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[5];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.PairRestaurant),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.PairRestaurant)obj).Id,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.PairRestaurant).GetProperty("Id", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Type.EmptyTypes, null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            properties[0].IsRequired = true;
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.PairRestaurant),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.PairRestaurant)obj).Slug,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "Slug",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.PairRestaurant).GetProperty("Slug", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Type.EmptyTypes, null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[1].IsRequired = true;
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.PairRestaurant),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.PairRestaurant)obj).Name,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.PairRestaurant).GetProperty("Name", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Type.EmptyTypes, null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            properties[2].IsRequired = true;
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.PairRestaurant),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.PairRestaurant)obj).LegalName,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "LegalName",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.PairRestaurant).GetProperty("LegalName", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Type.EmptyTypes, null),
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.PairRestaurant),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.PairRestaurant)obj).Cif,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "Cif",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.PairRestaurant).GetProperty("Cif", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Type.EmptyTypes, null),
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info4);

            return properties;
        }

        private void PairRestaurantSerializeHandler(Utf8JsonWriter writer, global::ElbeVio.Pos.Core.Contract.PairRestaurant? value)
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

            var __value_Slug = value.Slug;

            if (__value_Slug != null)
            {
                writer.WriteString(PropName_slug, __value_Slug);
            }

            var __value_Name = value.Name;

            if (__value_Name != null)
            {
                writer.WriteString(PropName_name, __value_Name);
            }

            var __value_LegalName = value.LegalName;

            if (__value_LegalName != null)
            {
                writer.WriteString(PropName_legalName, __value_LegalName);
            }

            var __value_Cif = value.Cif;

            if (__value_Cif != null)
            {
                writer.WriteString(PropName_cif, __value_Cif);
            }

            writer.WriteEndObject();
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] PairRestaurantCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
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
                Name = "Slug",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = false,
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
                Name = "LegalName",
                ParameterType = typeof(string),
                Position = 3,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Cif",
                ParameterType = typeof(string),
                Position = 4,
                IsNullable = true,
                IsMemberInitializer = true,
            },
        };
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PaymentMethod> PaymentMethod => _PaymentMethod ??= (JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PaymentMethod>)Options.GetTypeInfo(typeof(global::ElbeVio.Pos.Core.Contract.PaymentMethod));

        private JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PaymentMethod> Create_PaymentMethod(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ElbeVio.Pos.Core.Contract.PaymentMethod>(options, out JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PaymentMethod> jsonTypeInfo))
            {
                var converter = ExpandConverter(typeof(global::ElbeVio.Pos.Core.Contract.PaymentMethod), new JsonStringEnumConverter<global::ElbeVio.Pos.Core.Contract.PaymentMethod>(), options, checkForAotCompatibility: true);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::ElbeVio.Pos.Core.Contract.PaymentMethod>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PingPayload> PingPayload => _PingPayload ??= (JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PingPayload>)Options.GetTypeInfo(typeof(global::ElbeVio.Pos.Core.Contract.PingPayload));

        private JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PingPayload> Create_PingPayload(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ElbeVio.Pos.Core.Contract.PingPayload>(options, out JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PingPayload> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ElbeVio.Pos.Core.Contract.PingPayload> objectInfo = new()
                {
                    ObjectCreator = null,

                    ObjectWithParameterizedConstructorCreator = static args => new global::ElbeVio.Pos.Core.Contract.PingPayload
                    {
                        ServerTime = ((global::System.DateTimeOffset)(args[0])),
                    }
                    ,
                    PropertyMetadataInitializer = _ => PingPayloadPropInit(options),
                    ConstructorParameterMetadataInitializer = PingPayloadCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.PingPayload).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = PingPayloadSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ElbeVio.Pos.Core.Contract.PingPayload>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default(System.Text.Json.Serialization.JsonNumberHandling?);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] PingPayloadPropInit(JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.PingPayload),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.PingPayload)obj).ServerTime,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "ServerTime",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.PingPayload).GetProperty("ServerTime", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.DateTimeOffset), global::System.Type.EmptyTypes, null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset>(options, info0);
            properties[0].IsRequired = true;

            return properties;
        }

        private void PingPayloadSerializeHandler(Utf8JsonWriter writer, global::ElbeVio.Pos.Core.Contract.PingPayload? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_serverTime, value.ServerTime);
            writer.WriteEndObject();
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] PingPayloadCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "ServerTime",
                ParameterType = typeof(global::System.DateTimeOffset),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PosErrorBody> PosErrorBody => _PosErrorBody ??= (JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PosErrorBody>)Options.GetTypeInfo(typeof(global::ElbeVio.Pos.Core.Contract.PosErrorBody));

        private JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PosErrorBody> Create_PosErrorBody(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ElbeVio.Pos.Core.Contract.PosErrorBody>(options, out JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PosErrorBody> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ElbeVio.Pos.Core.Contract.PosErrorBody> objectInfo = new()
                {
                    ObjectCreator = null,

                    ObjectWithParameterizedConstructorCreator = static args => new global::ElbeVio.Pos.Core.Contract.PosErrorBody
                    {
                        Error = ((global::ElbeVio.Pos.Core.Contract.ItemError)(args[0])),
                    }
                    ,
                    PropertyMetadataInitializer = _ => PosErrorBodyPropInit(options),
                    ConstructorParameterMetadataInitializer = PosErrorBodyCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.PosErrorBody).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = PosErrorBodySerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ElbeVio.Pos.Core.Contract.PosErrorBody>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default(System.Text.Json.Serialization.JsonNumberHandling?);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] PosErrorBodyPropInit(JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::ElbeVio.Pos.Core.Contract.ItemError>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.PosErrorBody),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.PosErrorBody)obj).Error,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "Error",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.PosErrorBody).GetProperty("Error", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::ElbeVio.Pos.Core.Contract.ItemError), global::System.Type.EmptyTypes, null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::ElbeVio.Pos.Core.Contract.ItemError>(options, info0);
            properties[0].IsRequired = true;
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            return properties;
        }

        private void PosErrorBodySerializeHandler(Utf8JsonWriter writer, global::ElbeVio.Pos.Core.Contract.PosErrorBody? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            var __value_Error = value.Error;

            if (__value_Error is not null)
            {
                writer.WritePropertyName(PropName_error);
                ItemErrorSerializeHandler(writer, __value_Error);
            }
            writer.WriteEndObject();
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] PosErrorBodyCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Error",
                ParameterType = typeof(global::ElbeVio.Pos.Core.Contract.ItemError),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PosTerminal> PosTerminal => _PosTerminal ??= (JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.PosTerminal>)Options.GetTypeInfo(typeof(global::ElbeVio.Pos.Core.Contract.PosTerminal));
    }
}
