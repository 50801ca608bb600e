/*
 * Supplies System.Text.Json metadata and direct write paths for three catalog contract types: a
 * product, receipt settings and the full catalog response. Each type info is fetched once through
 * a public property that caches what Options.GetTypeInfo returns. A Create_ method assembles that
 * info from an object-info record linking a creator lambda, a property table, a
 * constructor-parameter table and a serialize handler. Writing goes straight through
 * Utf8JsonWriter in a fixed key order. Reading fills an argument array indexed by each parameter's
 * Position, and the creator lambda copies that array into member initializers.
 */
#pragma warning disable CS0162 // Unreachable code detected
#pragma warning disable CS0219 // Variable assigned but never used
#pragma warning disable CS8625 // Cannot convert null literal to non-nullable reference type.
namespace ElbeVio.Pos.Core.Contract
{
    using System;
    using System.Buffers;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;

    public sealed partial class PosJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Writes one CatalogProduct as a JSON object whose keys come from the PropName_ fields,
        /// always in the order below. Reference-typed properties that are null are left out
        /// entirely rather than written as null. Value-typed properties are always written. For
        /// example, a product with Description and ImageUrl null and OfferPriceCents empty produces
        /// an object with neither description, image nor offer-price key, but with priceCents,
        /// isOffer, taxRate and the flags present.
        /// </summary>
        private void CatalogProductSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ElbeVio.Pos.Core.Contract.CatalogProduct? value)
        {
            // A null product becomes the JSON null literal, so a null element inside a product
            // list still produces valid JSON.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // Each property is read once into a local, so the null check and the write see the
            // same value and the getter runs only once.
            string? idGtv = value.Id;
            if (idGtv is not null)
            {
                writer.WriteString(PropName_id, idGtv);
            }

            string? categoryIdGtv = value.CategoryId;
            if (categoryIdGtv is not null)
            {
                writer.WriteString(PropName_categoryId, categoryIdGtv);
            }

            string? nameGtv = value.Name;
            if (nameGtv is not null)
            {
                writer.WriteString(PropName_name, nameGtv);
            }

            string? descriptionGtv = value.Description;
            if (descriptionGtv is not null)
            {
                writer.WriteString(PropName_description, descriptionGtv);
            }

            // The price is an integer count of cents written as given, for example 1250 stays
            // 1250. No decimal conversion happens here.
            writer.WriteNumber(PropName_priceCents, value.PriceCents);

            // An empty nullable is skipped. A present value is routed through the NullableInt64
            // type info, which writes only the value, so the property name has to be written
            // first.
            long? offerPriceCentsGtv = value.OfferPriceCents;
            if (offerPriceCentsGtv.HasValue)
            {
                writer.WritePropertyName(PropName_offerPriceCents);
                JsonSerializer.Serialize(writer, offerPriceCentsGtv, this.NullableInt64);
            }

            // The boolean flags and the numeric fields below are always written, even when they
            // hold false or zero.
            writer.WriteBoolean(PropName_isOffer, value.IsOffer);
            // TaxRate is a double written by Utf8JsonWriter, which rejects NaN and infinities with
            // an ArgumentException; finite values such as 0.19 are written unchanged.
            writer.WriteNumber(PropName_taxRate, value.TaxRate);
            writer.WriteBoolean(PropName_isAvailable, value.IsAvailable);
            writer.WriteBoolean(PropName_isSoldOut, value.IsSoldOut);

            string? kdsRoutingGtv = value.KdsRouting;
            if (kdsRoutingGtv is not null)
            {
                writer.WriteString(PropName_kdsRouting, kdsRoutingGtv);
            }

            string? imageUrlGtv = value.ImageUrl;
            if (imageUrlGtv is not null)
            {
                writer.WriteString(PropName_imageUrl, imageUrlGtv);
            }

            writer.WriteNumber(PropName_sortOrder, value.SortOrder);

            // A null list omits the key, while an empty list still writes the key with an empty
            // array. After the property name, the list handler writes the array value.
            global::System.Collections.Generic.IReadOnlyList<string> allergensGtv = value.Allergens;
            if (allergensGtv is not null)
            {
                writer.WritePropertyName(PropName_allergens);
                IReadOnlyListStringSerializeHandler(writer, allergensGtv);
            }

            string? availableFromGtv = value.AvailableFrom;
            if (availableFromGtv is not null)
            {
                writer.WriteString(PropName_availableFrom, availableFromGtv);
            }

            string? availableUntilGtv = value.AvailableUntil;
            if (availableUntilGtv is not null)
            {
                writer.WriteString(PropName_availableUntil, availableUntilGtv);
            }

            // The same omit-on-null rule applies to the day list, whose integers are written by
            // the Int32 list handler.
            global::System.Collections.Generic.IReadOnlyList<int> availableDaysGtv = value.AvailableDays;
            if (availableDaysGtv is not null)
            {
                writer.WritePropertyName(PropName_availableDays);
                IReadOnlyListInt32SerializeHandler(writer, availableDaysGtv);
            }

            // Schedules are nested objects, so each element is written by the ProductSchedule list
            // handler rather than inline here.
            global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.ProductSchedule> schedulesGtv = value.Schedules;
            if (schedulesGtv is not null)
            {
                writer.WritePropertyName(PropName_schedules);
                IReadOnlyListProductScheduleSerializeHandler(writer, schedulesGtv);
            }

            writer.WriteBoolean(PropName_isCombo, value.IsCombo);
            writer.WriteBoolean(PropName_isBestSeller, value.IsBestSeller);
            // Closes the object opened above. The only early return happens before
            // WriteStartObject, so every started object is ended.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Describes the 20 values, Position 0 to 19, that deserialization collects for a
        /// CatalogProduct. IsMemberInitializer means each value is assigned through an object
        /// initializer, not passed to a real constructor parameter. Position is the index into the
        /// argument array the creator reads, so entries here and the creator must stay in the same
        /// order. Only Description, OfferPriceCents, ImageUrl, AvailableFrom and AvailableUntil are
        /// flagged as nullable.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] CatalogProductCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // Name is the member this entry binds to, and Position 0 means its value arrives
                // in args[0].
                Name = "Id",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "CategoryId",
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
                Name = "Description",
                ParameterType = typeof(string),
                Position = 3,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "PriceCents",
                ParameterType = typeof(long),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "OfferPriceCents",
                ParameterType = typeof(long?),
                Position = 5,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "IsOffer",
                ParameterType = typeof(bool),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "TaxRate",
                ParameterType = typeof(double),
                Position = 7,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "IsAvailable",
                ParameterType = typeof(bool),
                Position = 8,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "IsSoldOut",
                ParameterType = typeof(bool),
                Position = 9,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "KdsRouting",
                ParameterType = typeof(string),
                Position = 10,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "ImageUrl",
                ParameterType = typeof(string),
                Position = 11,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "SortOrder",
                ParameterType = typeof(int),
                Position = 12,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Allergens",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<string>),
                Position = 13,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "AvailableFrom",
                ParameterType = typeof(string),
                Position = 14,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "AvailableUntil",
                ParameterType = typeof(string),
                Position = 15,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "AvailableDays",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<int>),
                Position = 16,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Schedules",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.ProductSchedule>),
                Position = 17,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "IsCombo",
                ParameterType = typeof(bool),
                Position = 18,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "IsBestSeller",
                ParameterType = typeof(bool),
                Position = 19,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// Lazily caches the receipt-settings type info. The first read asks Options for it and
        /// casts it, and later reads return the stored field.
        /// </summary>
        public JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CatalogReceiptSettings> CatalogReceiptSettings => this._CatalogReceiptSettings ??= (JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CatalogReceiptSettings>)this.Options.GetTypeInfo(typeof(global::ElbeVio.Pos.Core.Contract.CatalogReceiptSettings));
        /// <summary>
        /// Builds the receipt-settings type info. When TryGetTypeInfoForRuntimeCustomConverter
        /// yields one, that info is used as is and only gets its resolver set. Otherwise an object
        /// info is assembled from the tables below.
        /// </summary>
        private JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CatalogReceiptSettings> Create_CatalogReceiptSettings(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ElbeVio.Pos.Core.Contract.CatalogReceiptSettings>(options, out JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CatalogReceiptSettings> jsonTypeInfo))
            {
                // ObjectCreator is null, so there is no parameterless creation path, and reading
                // always goes through the creator lambda. It copies args[0], args[1] and args[2]
                // into Header, Footer and PaperWidth, which matches the Positions in
                // CatalogReceiptSettingsCtorParamInit. Because the property setters throw, this
                // initializer is the only way read values reach the object.
                JsonObjectInfoValues<global::ElbeVio.Pos.Core.Contract.CatalogReceiptSettings> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ElbeVio.Pos.Core.Contract.CatalogReceiptSettings() { Header = (string?)args[0], Footer = (string?)args[1], PaperWidth = (string)args[2] },
                    PropertyMetadataInitializer = _ => CatalogReceiptSettingsPropInit(options),
                    ConstructorParameterMetadataInitializer = CatalogReceiptSettingsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CatalogReceiptSettings).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = CatalogReceiptSettingsSerializeHandler,
                };

                // Combines creator, property table, parameter table and write handler into one
                // JsonTypeInfo bound to these options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // NumberHandling is left at default, so the type sets no override of its own and
                // number handling falls back to the options.
                jsonTypeInfo.NumberHandling = default;
            }

            // Set on both paths, so even a converter-backed info reports this context as the
            // resolver that produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Builds the three property descriptors in the array order Header, Footer, PaperWidth.
        /// Each Getter casts the boxed object and reads the property. Each Setter throws
        /// InvalidOperationException because the properties are init-only, so values must come in
        /// through the creator's argument array instead. JsonPropertyName is null, so no explicit
        /// JSON name overrides the member name.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CatalogReceiptSettingsPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.CatalogReceiptSettings),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.CatalogReceiptSettings)obj).Header,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Header",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CatalogReceiptSettings).GetProperty("Header", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // CreatePropertyInfo binds the descriptor to the options, so any naming policy in
            // those options shapes the JSON key.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.CatalogReceiptSettings),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.CatalogReceiptSettings)obj).Footer,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Footer",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CatalogReceiptSettings).GetProperty("Footer", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

            // Unlike the two entries above, this one is typed as non-nullable string.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ElbeVio.Pos.Core.Contract.CatalogReceiptSettings),
                Converter = null,
                Getter = static obj => ((global::ElbeVio.Pos.Core.Contract.CatalogReceiptSettings)obj).PaperWidth,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "PaperWidth",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CatalogReceiptSettings).GetProperty("PaperWidth", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            // A required property makes reading fail with a JsonException when the paperWidth key
            // is absent. The two nullability flags mark the property as non-nullable in both
            // directions for the serializer's null checks.
            properties[2].IsRequired = true;
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            return properties;
        }
        /// <summary>
        /// Writes receipt settings as an object with up to three string keys, each omitted when
        /// null. For example, Header null, Footer set and PaperWidth set produces an object with
        /// only the footer and paper-width keys. The same null check applies to PaperWidth, so a
        /// null value leaves its key out when writing.
        /// </summary>
        private void CatalogReceiptSettingsSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ElbeVio.Pos.Core.Contract.CatalogReceiptSettings? value)
        {
            // A null settings value becomes the JSON null literal instead of an empty object.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            string? headerGtv = value.Header;
            if (headerGtv is not null)
            {
                writer.WriteString(PropName_header, headerGtv);
            }

            string? footerGtv = value.Footer;
            if (footerGtv is not null)
            {
                writer.WriteString(PropName_footer, footerGtv);
            }

            string? paperWidthGtv = value.PaperWidth;
            if (paperWidthGtv is not null)
            {
                writer.WriteString(PropName_paperWidth, paperWidthGtv);
            }

            writer.WriteEndObject();
        }
        /// <summary>
        /// Parameter table for the receipt settings. Positions 0 to 2 are the argument indices the
        /// creator lambda reads, and only PaperWidth is flagged non-nullable.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] CatalogReceiptSettingsCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Header",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Footer",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "PaperWidth",
                ParameterType = typeof(string),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            }
        };

        /// <summary>
        /// Lazily caches the catalog-response type info in the same way as the receipt-settings
        /// property.
        /// </summary>
        public JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CatalogResponse> CatalogResponse => this._CatalogResponse ??= (JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CatalogResponse>)this.Options.GetTypeInfo(typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse));
        /// <summary>
        /// Follows the same steps as Create_CatalogReceiptSettings, but for the top-level catalog
        /// response.
        /// </summary>
        private JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CatalogResponse> Create_CatalogResponse(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ElbeVio.Pos.Core.Contract.CatalogResponse>(options, out JsonTypeInfo<global::ElbeVio.Pos.Core.Contract.CatalogResponse> jsonTypeInfo))
            {
                // The creator reads eleven arguments. Restaurant through Users come from args[0]
                // to args[7], Settings from args[8], Version from args[9] and GeneratedAt from
                // args[10]. Version is cast to int?, so a null argument leaves it null. The list
                // properties are cast to their read-only list interfaces, so whatever list
                // instance the argument holds is assigned as is. CatalogResponseCtorParamInit has
                // to list its Positions in this same order.
                JsonObjectInfoValues<global::ElbeVio.Pos.Core.Contract.CatalogResponse> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ElbeVio.Pos.Core.Contract.CatalogResponse() { Restaurant = (global::ElbeVio.Pos.Core.Contract.CatalogRestaurant)args[0], Terminal = (global::ElbeVio.Pos.Core.Contract.PosTerminal)args[1], Categories = (global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogCategory>)args[2], Products = (global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogProduct>)args[3], ModifierGroups = (global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogModifierGroup>)args[4], Rooms = (global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogRoom>)args[5], Tables = (global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogTable>)args[6], Users = (global::System.Collections.Generic.IReadOnlyList<global::ElbeVio.Pos.Core.Contract.CatalogUser>)args[7], Settings = (global::ElbeVio.Pos.Core.Contract.CatalogSettings)args[8], Version = (int?)args[9], GeneratedAt = (global::System.DateTimeOffset)args[10] },
                    PropertyMetadataInitializer = _ => CatalogResponsePropInit(options),
                    ConstructorParameterMetadataInitializer = CatalogResponseCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = CatalogResponseSerializeHandler,
                };

                // Combines the creator, property table, parameter table and write handler into the
                // response's type info for these options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // With no type-level number handling set, number handling comes from the options.
                jsonTypeInfo.NumberHandling = default;
            }

            // Marks the info as coming from this context on both branches before returning it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
