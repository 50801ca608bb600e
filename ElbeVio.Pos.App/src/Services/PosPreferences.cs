using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Nodes;
using ElbeVio.Pos.Data;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ElbeVio.Pos.App.Services;

/// <summary>
/// Preferencias de caja persistidas en un JSON dentro del directorio de datos de la TPV
/// (<c>preferences.json</c>).
///
/// <para>
/// Es un almacén propio y deliberadamente aislado: ni esquema de base de datos ni contrato
/// API que migrar (<c>no-contract</c>). Las propiedades son observables
/// (<see cref="ObservableObject"/>) y el fichero queda legible y corregible a mano. Ante un
/// JSON roto los valores vuelven a los valores por defecto en lugar de romper el arranque o
/// el cobro.
/// </para>
///
/// <para>
/// Se escribe de forma atómica (fichero temporal + renombrado).
/// </para>
/// </summary>
public sealed partial class PosPreferences : ObservableObject
{
    /// <summary>
    /// Factores de escala de la interfaz que ofrece el panel de diseño, en %. Cualquier otro
    /// valor presente en el JSON (por ejemplo uno escrito a mano) cae a 0 al cargar.
    /// </summary>
    public static readonly IReadOnlyList<int> UiScaleOptions = [90, 100, 110, 125, 150];

    /// <summary>
    /// Nombre del fichero dentro del directorio de datos de la TPV.
    /// </summary>
    public const string FileName = "preferences.json";

    private readonly string _path;

    public PosPreferences(PosAppOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        // Falls back to the default data directory when options leave it unset.
        _path = Path.Combine(options.DataDirectory ?? PosDataPaths.DefaultDataDirectory(), FileName);
        // Loading in the constructor means the defaults above hold whenever the file is missing or
        // unreadable.
        Load();
    }

    /// <summary>Pitido y aviso visual cuando entra una orden pagada por la web.</summary>
    [ObservableProperty]
    public partial bool NewOrderSound { get; set; } = true;

    /// <summary>Si al cobrar se imprime el ticket.</summary>
    [ObservableProperty]
    public partial bool PrintReceiptOnCharge { get; set; } = true;

    /// <summary>Si los artículos con foto muestran su foto en el catálogo.</summary>
    [ObservableProperty]
    public partial bool ShowProductImages { get; set; } = true;

    /// <summary>Tamaño de los botones de producto.</summary>
    [ObservableProperty]
    public partial ProductTileSize TileSize { get; set; } = ProductTileSize.Normal;

    /// <summary>Qué muestra el panel de productos de la caja.</summary>
    [ObservableProperty]
    public partial CatalogView CatalogView { get; set; }

    /// <summary>
    /// Al añadir una línea, si se vuelve a la vista de categorías. Desactivado por defecto.
    /// </summary>
    [ObservableProperty]
    public partial bool ReturnToCategoriesAfterAdd { get; set; }
    
    /// <summary>Tema de la interfaz.</summary>
    [ObservableProperty]
    public partial ThemeMode Theme { get; set; }

    /// <summary>
    /// Factor de escala de la interfaz, en porcentaje — uno de
    /// <see cref="UiScaleOptions"/>. Multiplica los tamaños declarados en el propio XAML
    /// (fuentes, iconos, paddings, alturas), de modo que con 125 cada letra y cada icono se
    /// renderizan un 25 % mayores. 100 es la referencia; 90 la reduce un 10 %.
    /// </summary>
    [ObservableProperty]
    public partial int UiScalePercent { get; set; }

    /// <summary>
    /// Lado en el que se coloca el ticket (true = izquierda, false = derecha). Por defecto a la
    /// derecha.
    /// </summary>
    [ObservableProperty]
    public partial bool TicketOnLeft { get; set; }

    /// <summary>
    /// Columna de órdenes web/apps. Por defecto oculta; la preferencia persiste entre
    /// aperturas.
    /// </summary>
    [ObservableProperty]
    public partial bool ShowOrdersPanel { get; set; }

    /// <summary>
    /// Layout de la pestaña Mesas: <see cref="TablesLayout.Grid"/> floor-plan de todas las
    /// mesas o <see cref="TablesLayout.List"/> flujo por salas (§5.6).
    /// </summary>
    [ObservableProperty]
    public partial TablesLayout TablesLayout { get; set; }

    /// <summary>
    /// Horas de margen de la caché del catálogo: a partir de
    /// <c>última sync + este margen</c> la caché se declara caducada. Por defecto 12.
    /// </summary>
    [ObservableProperty]
    public partial int CatalogStaleHours { get; set; } = 12;

    /// <summary>Opciones del margen de caché, en horas.</summary>
    public static readonly IReadOnlyList<int> CatalogStaleOptions = [4, 12, 24];

    private void Load()
    {
        try
        {
            // A missing file is not an error: the initialisers keep their defaults.
            if (!File.Exists(_path))
            {
                return;
            }
            // A "null" document makes json null, and every key then falls back to its default
            // through the null-conditional chain.
            JsonNode? json = JsonNode.Parse(File.ReadAllText(_path));
            // GetValue throws InvalidOperationException or FormatException on a wrong JSON type;
            // the filter below catches these, so one mistyped key aborts the rest of the load and
            // keeps defaults only for keys not yet read.
            NewOrderSound = json?["newOrderSound"]?.GetValue<bool>() ?? true;
            PrintReceiptOnCharge = json?["printReceiptOnCharge"]?.GetValue<bool>() ?? true;
            ShowProductImages = json?["showProductImages"]?.GetValue<bool>() ?? true;
            // Enum.IsDefined rejects numeric strings such as "7" that TryParse accepts but that
            // name no member.
            TileSize = Enum.TryParse(json?["tileSize"]?.GetValue<string>(), ignoreCase: true, out ProductTileSize size)
                && Enum.IsDefined(size) ? size : ProductTileSize.Normal;
            CatalogView = Enum.TryParse(json?["catalogView"]?.GetValue<string>(), ignoreCase: true, out CatalogView view)
                && Enum.IsDefined(view) ? view : CatalogView.Categories;
            ReturnToCategoriesAfterAdd = json?["returnToCategoriesAfterAdd"]?.GetValue<bool>() ?? false;
            Theme = Enum.TryParse(json?["theme"]?.GetValue<string>(), ignoreCase: true, out ThemeMode theme)
                && Enum.IsDefined(theme) ? theme : ThemeMode.System;
            // 0 is outside UiScaleOptions, so it marks an unset or unsupported scale rather than a
            // real percentage.
            int scale = json?["uiScale"]?.GetValue<int>() ?? 0;
            UiScalePercent = UiScaleOptions.Contains(scale) ? scale : 0;
            // Anything other than "left", including a missing key, puts the ticket on the right.
            TicketOnLeft = string.Equals(json?["ticketSide"]?.GetValue<string>(), "left", StringComparison.OrdinalIgnoreCase);
            ShowOrdersPanel = json?["showOrdersPanel"]?.GetValue<bool>() ?? false;
            TablesLayout = Enum.TryParse(json?["tablesLayout"]?.GetValue<string>(), ignoreCase: true, out TablesLayout layout)
                && Enum.IsDefined(layout) ? layout : TablesLayout.Grid;
            int stale = json?["catalogStaleHours"]?.GetValue<int>() ?? 12;
            // Only 4, 12 or 24 hours are accepted; any other value reverts to 12.
            CatalogStaleHours = CatalogStaleOptions.Contains(stale) ? stale : 12;
        }
        catch (Exception ex) when (ex is IOException or System.Text.Json.JsonException
                                       or UnauthorizedAccessException or InvalidOperationException or FormatException)
        {
            // Preferencia ilegible o corrupta: se arranca con los valores por defecto.
        }
    }

    /// <summary>
    /// Persiste las preferencias. Devuelve <c>null</c> si se guardaron, o el mensaje de un
    /// fallo de disco (la preferencia sigue activa en memoria en cualquier caso: que no se
    /// haya guardado no debe impedir el cobro).
    /// </summary>
    public string? Save()
    {
        try
        {
            // The data directory may not exist on first run; CreateDirectory does nothing if it
            // already does.
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            JsonObject json = new()
            {
                ["newOrderSound"] = NewOrderSound,
                ["printReceiptOnCharge"] = PrintReceiptOnCharge,
                ["showProductImages"] = ShowProductImages,
                ["tileSize"] = TileSize.ToString().ToLowerInvariant(),
                ["catalogView"] = CatalogView.ToString().ToLowerInvariant(),
                ["returnToCategoriesAfterAdd"] = ReturnToCategoriesAfterAdd,
                ["theme"] = Theme.ToString().ToLowerInvariant(),
                ["uiScale"] = UiScalePercent,
                ["ticketSide"] = TicketOnLeft ? "left" : "right",
                ["showOrdersPanel"] = ShowOrdersPanel,
                ["catalogStaleHours"] = CatalogStaleHours,
                ["tablesLayout"] = TablesLayout.ToString().ToLowerInvariant(),
            };

            // Writing to a temporary file and then renaming means a crash mid-write leaves the
            // previous preferences file intact.
            string temporaryPath = _path + ".tmp";
            File.WriteAllText(temporaryPath, json.ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
            File.Move(temporaryPath, _path, overwrite: true);
            return null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return ex.Message;
        }
    }
}

/// <summary>Tema de la interfaz.</summary>
public enum ThemeMode
{
    Light,
    Dark,
    System,
}

/// <summary>Tamaño de los botones de producto.</summary>
public enum ProductTileSize
{
    Compact,
    Normal,
    Large,
}

/// <summary>Qué muestra el panel de productos: la cuadrícula de categorías o las pestañas.</summary>
public enum CatalogView
{
    Categories,
    Tabs,
}

/// <summary>Disposición de la pestaña Mesas.</summary>
public enum TablesLayout
{
    Grid,
    List,
}
