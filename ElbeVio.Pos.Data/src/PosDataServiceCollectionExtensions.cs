/*
 * Registers the point-of-sale's local data services in a dependency injection container and runs
 * their startup steps. AddPosData fills one PosDataOptions from an optional callback and registers
 * every service as a singleton with TryAdd, so any earlier registration of the same service type
 * is kept. The secret protector guards the database key file, and that key provider reaches
 * PosDatabase only when encryption is on. InitializePosDataAsync runs on the built provider: it
 * migrates the database, recovers interrupted sale and cash sends, then writes startup entries to
 * the event log.
 */
using ElbeVio.Pos.Core.Verifactu;
using ElbeVio.Pos.Data.Security;
using ElbeVio.Pos.Data.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace ElbeVio.Pos.Data;

public sealed class PosDataOptions
{
    /// <summary>
    /// The default is computed for each new options instance, so a callback only needs to set it to
    /// override the per-platform folder.
    /// </summary>
    public string DataDirectory { get; set; } = PosDataPaths.DefaultDataDirectory();

    public string DatabaseFileName { get; set; } = "pos.db";

    /// <summary>Nombre del archivo con la clave protegida de la base de datos.</summary>
    public string KeyFileName { get; set; } = "pos.key";

    /// <summary>
    /// When false, PosDatabase receives a null key provider, so the key file and protector are not
    /// resolved for it.
    /// </summary>
    public bool Encrypted { get; set; } = true;

    /// <summary>Ruta opcional a la clave maestra de desarrollo.</summary>
    public string? DevMasterKeyPath { get; set; }
}

/// <summary>Carpeta por defecto de la base de datos: LocalApplicationData\ElbeVio\POS en Windows; en otra plataforma, POS-dev para no escribir en la ruta de producción.</summary>
public static class PosDataPaths
{
    public static string DefaultDataDirectory()
    {
        var root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        // On Windows this gives LocalApplicationData\ElbeVio\POS; elsewhere the last segment is
        // POS-dev.
        return Path.Combine(root, "ElbeVio", OperatingSystem.IsWindows() ? "POS" : "POS-dev");
    }
}

public static class PosDataServiceCollectionExtensions
{
    /// <summary>
    /// Registra los servicios de datos locales del TPV.
    /// </summary>
    public static IServiceCollection AddPosData(this IServiceCollection services, Action<PosDataOptions>? configure = null)
    {
        // The factory lambdas below capture this instance and read its paths only when each
        // singleton is first resolved.
        var options = new PosDataOptions();
        configure?.Invoke(options);

        // Because of TryAdd, a TimeProvider the caller registered earlier, such as a fake clock in
        // tests, stays in place.
        services.TryAddSingleton(TimeProvider.System);

        // La clave de la base se guarda en disco protegida con el ISecretProtector.
        services.TryAddSingleton<ISecretProtector>(_ => SecretProtectorFactory.CreateDefault(options.DevMasterKeyPath));
        services.TryAddSingleton<IDatabaseKeyProvider>(sp =>
            new ProtectedFileDatabaseKeyProvider(
                Path.Combine(options.DataDirectory, options.KeyFileName),
                sp.GetRequiredService<ISecretProtector>()));

        services.TryAddSingleton(sp => new PosDatabase(
            new PosDatabaseOptions
            {
                DatabasePath = Path.Combine(options.DataDirectory, options.DatabaseFileName),
                Encrypted = options.Encrypted
            },
            options.Encrypted ? sp.GetRequiredService<IDatabaseKeyProvider>() : null));
        // IPosDatabase is forwarded to the concrete singleton so both service types share one
        // database instance instead of getting two.
        services.TryAddSingleton<IPosDatabase>(sp => sp.GetRequiredService<PosDatabase>());

        services.TryAddSingleton<IEventLog, EventLog>();
        // DeviceStore is registered concretely once, and the two interfaces below forward to that
        // same instance so they share its state.
        services.TryAddSingleton<DeviceStore>();
        services.TryAddSingleton<IDeviceStore>(sp => sp.GetRequiredService<DeviceStore>());
        services.TryAddSingleton<IDeviceUnpairing>(sp => sp.GetRequiredService<DeviceStore>());
        services.TryAddSingleton<INumberingResume, NumberingResumeStore>();
        services.TryAddSingleton<IOutboxStatus, OutboxStatus>();
        services.TryAddSingleton<ICatalogStore, CatalogStore>();
        services.TryAddSingleton<Sales.ISaleIssuer, Sales.SaleIssuer>();
        services.TryAddSingleton<Sales.SalesRepository>();
        // Sales store and outbox resolve to one SalesRepository instance, and the cash interfaces
        // below do the same with CashRegister.
        services.TryAddSingleton<Sales.ISalesStore>(sp => sp.GetRequiredService<Sales.SalesRepository>());
        services.TryAddSingleton<Sales.ISalesOutbox>(sp => sp.GetRequiredService<Sales.SalesRepository>());
        services.TryAddSingleton<Cash.CashRegister>();
        services.TryAddSingleton<Cash.ICashRegister>(sp => sp.GetRequiredService<Cash.CashRegister>());
        services.TryAddSingleton<Cash.ICashOutbox>(sp => sp.GetRequiredService<Cash.CashRegister>());
        services.TryAddSingleton<IParkedTicketStore, ParkedTicketStore>();
        services.TryAddSingleton<IOpenOrdersCache, OpenOrdersCache>();
        services.TryAddSingleton<ICartBackupStore, CartBackupStore>();
        services.TryAddSingleton<Sales.ITicketInvoicer, Sales.TicketInvoicer>();
        services.TryAddSingleton<IStockCacheStore, StockCacheStore>();
        services.TryAddSingleton<Sales.ISalesRanking, Sales.SalesRanking>();
        return services;
    }

    public static async Task InitializePosDataAsync(this IServiceProvider services, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(services);
        // Resolving PosDatabase here also builds the key provider and protector when encryption is
        // enabled.
        var database = services.GetRequiredService<PosDatabase>();
        var log = services.GetRequiredService<IEventLog>();
        var protector = services.GetRequiredService<ISecretProtector>();

        // The returned schema version is used only in the APP_STARTED message.
        var version = await database.MigrateAsync(cancellationToken).ConfigureAwait(false);

        // Recupera los envíos de ventas y caja que quedaron interrumpidos.
        var sales = await services.GetRequiredService<Sales.ISalesOutbox>().RecoverInterruptedAsync(cancellationToken).ConfigureAwait(false);
        var cash = await services.GetRequiredService<Cash.ICashOutbox>().RecoverInterruptedAsync(cancellationToken).ConfigureAwait(false);

        // A failed self-test is only logged as an error and does not stop startup; the failing
        // vectors are joined with commas.
        var (selfTestOk, failures) = VerifactuHash.RunSelfTest();
        if (!selfTestOk)
            await log.WriteAsync(EventLevel.Error, "HASH_SELF_TEST_FAILED", "La huella VeriFactu no pasa los vectores oficiales: " + string.Join(", ", failures), null, cancellationToken).ConfigureAwait(false);

        if (protector.IsDevelopmentOnly)
            await log.WriteAsync(EventLevel.Warn, "DEV_SECRET_STORE", "Secretos protegidos con '" + protector.Name + "' (solo desarrollo).", null, cancellationToken).ConfigureAwait(false);

        // The message reports the version, whether the database is encrypted, and the counts
        // returned by the two recoveries.
        await log.WriteAsync(EventLevel.Info, "APP_STARTED", $"Base local v{version}{(database.IsEncrypted ? " cifrada" : " SIN cifrar")}; recuperados {sales} ventas y {cash} eventos en envio.", null, cancellationToken).ConfigureAwait(false);
    }
}
