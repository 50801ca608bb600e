using System.Data;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ElbeVio.Pos.Data.Security;
using Dapper;
using Microsoft.Data.Sqlite;

namespace ElbeVio.Pos.Data.Storage;

/// <summary>
/// Abre la base <b>en este equipo</b>, cifrada con SQLCipher, y le aplica
/// las migraciones embebidas. Es la unica clase que conoce como es la base;
/// por encima solo se ve <see cref="IPosDatabase"/>.
/// </summary>
public sealed class PosDatabase : IPosDatabase
{
    private readonly PosDatabaseOptions _options;
    /// <summary>
    /// Null whenever the options are not encrypted, even if a provider was passed, so no password
    /// is ever added to the connection string in that case.
    /// </summary>
    private readonly IDatabaseKeyProvider? _keyProvider;
    /// <summary>
    /// Template without the password; the key is only added to a copy in ConnectionString.
    /// </summary>
    private readonly SqliteConnectionStringBuilder _builder;

    public PosDatabase(PosDatabaseOptions options, IDatabaseKeyProvider? keyProvider)
    {
        ArgumentNullException.ThrowIfNull(options);
        _options = options;
        // Fails early so an encrypted database can never be opened without a key.
        if (options.Encrypted && keyProvider is null)
            throw new ArgumentException("Una base cifrada necesita un IDatabaseKeyProvider.", nameof(keyProvider));

        // Creates the parent folder so the ReadWriteCreate open can create the file; a bare file
        // name resolves to the current directory.
        var directory = Path.GetDirectoryName(Path.GetFullPath(options.DatabasePath));
        if (!string.IsNullOrEmpty(directory))
            Directory.CreateDirectory(directory);

        _keyProvider = options.Encrypted ? keyProvider : null;

        // DefaultTimeout is in whole seconds: BusyTimeoutMs 2500 gives 2, and anything under 1000
        // is raised to 1.
        _builder = new SqliteConnectionStringBuilder
        {
            DataSource = options.DatabasePath,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Cache = SqliteCacheMode.Private,
            Pooling = true,
            DefaultTimeout = Math.Max(1, options.BusyTimeoutMs / 1000),
        };
    }

    /// <summary>
    /// <see cref="SqliteConnectionStringBuilder.Password"/> espera una cadena;
    /// la clave entre comillas simples la usaria como frase y derivara otra
    /// clave, no la que esta en el dispositivo.
    /// </summary>
    private string ConnectionString()
    {
        // Double-checked caching: the fast path reads without the lock, so the key provider is
        // only called by the first caller that finds the cache empty.
        var cached = Volatile.Read(in _connectionString);
        if (cached is not null) return cached;
        using var scope = _keyGate.EnterScope();
        // Rechecked under the lock because another thread may have filled the cache while this one
        // waited.
        if (_connectionString is not null) return _connectionString;
        // Copies the template so the password never ends up in _builder.
        var value = new SqliteConnectionStringBuilder(_builder.ToString());
        if (_keyProvider is not null)
            value.Password = "x'" + ReadKeyHex(_keyProvider) + "'";
        _connectionString = value.ConnectionString;
        return _connectionString;
    }

    /// <summary>
    /// Returns the hex key from the provider, turning a missing key file or an unreadable key into
    /// an InvalidOperationException that tells the user not to delete the database.
    /// </summary>
    private string ReadKeyHex(IDatabaseKeyProvider keyProvider)
    {
        // Una base local cifrada JAMAS se vacía: es la unica copia con las ventas que aún no
        // han subido. Si falta la clave (archivo borrado, instalación duplicada, equipo reclonado)
        // las opciones son mensajes claros y recuperar la clave, nunca un vaciado silencioso.
        if (keyProvider is ProtectedFileDatabaseKeyProvider protectedFile
            && !File.Exists(protectedFile.KeyFilePath)
            && File.Exists(_options.DatabasePath)
            && new FileInfo(_options.DatabasePath).Length > 0)
        {
            throw new InvalidOperationException(
                $"Falta la clave de la base local ({Path.GetFileName(protectedFile.KeyFilePath)}) junto a {Path.GetFileName(_options.DatabasePath)}. "
                + "Sin ella la base no se puede abrir. Vuelve a poner el archivo de clave de este equipo en la carpeta de datos, o avisa a soporte. No borres la base: puede tener ventas sin subir.");
        }
        // Only cryptographic, IO and access errors are wrapped; any other exception from the
        // provider passes through unchanged.
        try
        {
            return keyProvider.GetOrCreateKeyHex();
        }
        catch (Exception ex) when (ex is System.Security.Cryptography.CryptographicException || ex is IOException || ex is UnauthorizedAccessException)
        {
            throw new InvalidOperationException(
                "No se puede leer la clave de la base local en este equipo (pos.key). Pasa si la base se ha copiado de otro ordenador, se ha reinstalado Windows o el archivo esta dañado: esta base solo se abre en el equipo donde se creo. Avisa a soporte antes de borrar nada: puede tener ventas sin subir. (" + ex.Message + ")",
                ex);
        }
    }
    /// <summary>
    /// Written only under _keyGate and read with Volatile.Read, so the fast path in
    /// ConnectionString sees a fully built string.
    /// </summary>
    private string? _connectionString;
    private readonly Lock _keyGate = new();

    /// <summary>Ruta del fichero de base de datos.</summary>
    public string DatabasePath => _options.DatabasePath;

    /// <inheritdoc />
    public bool IsEncrypted => _options.Encrypted;

    /// <summary>La version mas alta que este DLL sabe aplicar.</summary>
    public static int LatestSchemaVersion
    {
        get
        {
            var migrations = Migrations.Value;
            // The list is sorted ascending by LoadMigrations, so the last entry holds the highest
            // version; with no scripts this is 0.
            return migrations.Count == 0 ? 0 : migrations[^1].Version;
        }
    }

    /// <inheritdoc />
    public async Task<SqliteConnection> OpenAsync(CancellationToken cancellationToken = default)
    {
        // The first call here triggers the key read, so key errors from ReadKeyHex surface on the
        // first open.
        var connection = new SqliteConnection(ConnectionString());
        try
        {
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            return connection;
        }
        catch (SqliteException ex) when (ex.SqliteErrorCode == 26 || ex.Message.Contains("file is not a database"))
        {
            // The failed connection is disposed here because the caller never receives it.
            await connection.DisposeAsync().ConfigureAwait(false);
            throw new InvalidOperationException(
                "La base local no se puede abrir con su contraseña: casi seguro que el archivo de clave no es el de esta base. "
                + "Pasa al restaurar solo la base desde la nube o cambiar de equipo. Copia y archiva el archivo bd\\c2cpos.sqlite2 y el archivo de clave (%AppData%\\BRADETEC.POS\\shared\\pos.key), "
                + "arranca con el otro archivo de clave a mano y sube el contenido y los documentos de la base a la central. No borres ni copies encima sin esos documentos, ahi estan las ventas que tenian por subir.",
                ex);
        }
    }

    /// <summary>
    /// Runs once before any member is used, so the SQLite native provider is initialised before the
    /// first connection is created.
    /// </summary>
    static PosDatabase()
    {
        Migrations = new Lazy<IReadOnlyList<(int, string, string)>>(LoadMigrations);
        global::SQLitePCL.Batteries_V2.Init();
    }

    public async Task<int> MigrateAsync(CancellationToken cancellationToken = default)
    {
        var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await using (var wal = connection.CreateCommand())
            {
                // WAL is a persistent setting of the file, so setting it once during migration
                // carries over to later connections.
                wal.CommandText = "PRAGMA journal_mode = WAL;";
                await wal.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            }
            return await ApplyMigrationsAsync(connection, Migrations.Value, cancellationToken)
                .ConfigureAwait(false);
        }
        finally
        {
            await connection.DisposeAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Reads user_version, refuses databases newer than the newest script, makes sure
    /// schema_migrations exists and lists the applied versions, then runs each missing script;
    /// returns the final user_version.
    /// </summary>
    internal static async Task<int> ApplyMigrationsAsync(SqliteConnection connection, IReadOnlyList<(int Version, string Name, string Script)> migrations, CancellationToken cancellationToken)
    {
        var current = await GetUserVersionAsync(connection, cancellationToken).ConfigureAwait(false);
        var code = migrations.Count == 0 ? 0 : migrations[^1].Version;
        // For example, a file at version 7 opened by code whose last script is 5 stops here,
        // before anything is written.
        if (current > code)
            throw new InvalidOperationException($"La base local (version {current}) es de una version mas nueva de la aplicacion ({code}).");

        var applied = new HashSet<int>();
        await using (var tx = await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
        {
            await using (var cmd = connection.CreateCommand())
            {
                cmd.Transaction = (SqliteTransaction)tx;
                cmd.CommandText = "CREATE TABLE IF NOT EXISTS schema_migrations (\n" +
                    "    version    INTEGER PRIMARY KEY,\n" +
                    "    name       TEXT NOT NULL,\n" +
                    "    applied_at TEXT NOT NULL\n" +
                    ");\n" +
                    "SELECT COUNT(*) FROM schema_migrations;";
                var recordedCount = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
                // If the table is empty, versions up to user_version are treated as already
                // applied; with user_version 3 and scripts 1 to 5, rows 1, 2 and 3 are recorded
                // and only 4 and 5 run below.
                if (Convert.ToInt32(recordedCount, CultureInfo.InvariantCulture) == 0)
                    foreach (var (Version, Name, Script) in migrations.Where(v => v.Version <= current))
                        await RecordAsync(connection, (SqliteTransaction)tx, Version, Name, cancellationToken)
                            .ConfigureAwait(false);
            }

            await using (var cmd = connection.CreateCommand())
            {
                cmd.Transaction = (SqliteTransaction)tx;
                cmd.CommandText = "SELECT version FROM schema_migrations;";
                await using var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
                while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                    applied.Add(reader.GetInt32(0));
            }
            // Commits the table creation and any backfilled rows before the scripts run, so those
            // rows are kept even if a later script fails.
            await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
        }

        // Aplica las migraciones que no han llegado aún
        foreach (var (number, label, script) in migrations)
        {
            if (applied.Contains(number)) continue;
            var target = Math.Max(current, number);
            await using var tx = await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
            await using (var cmd = connection.CreateCommand())
            {
                cmd.Transaction = (SqliteTransaction)tx;
                // The version bump runs in the same command and transaction as the script.
                cmd.CommandText = script + string.Create(CultureInfo.InvariantCulture, $"\nPRAGMA user_version = {target};");
                try
                {
                    await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                }
                catch (SqliteException ex)
                {
                    // Disposing the uncommitted transaction rolls the script back, so neither its
                    // changes nor its schema_migrations row are kept.
                    throw new InvalidOperationException($"Fallo la migracion {label}: {ex.Message}", ex);
                }
            }
            // Recorded inside the same transaction, so a script and its row are committed
            // together.
            await RecordAsync(connection, (SqliteTransaction)tx, number, label, cancellationToken)
                .ConfigureAwait(false);
            await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
            // Advanced only after the commit, so the value returned matches what was stored.
            current = target;
        }

        return current;
    }

    private static async Task RecordAsync(SqliteConnection connection, SqliteTransaction tx, int version, string name, CancellationToken cancellationToken)
    {
        await using var cmd = connection.CreateCommand();
        cmd.Transaction = tx;
        // OR IGNORE makes recording a version that already has a row a no-op instead of a key
        // error.
        cmd.CommandText = "INSERT OR IGNORE INTO schema_migrations (version, name, applied_at) VALUES ($v, $n, $at);";
        cmd.Parameters.AddWithValue("$v", version);
        cmd.Parameters.AddWithValue("$n", name);
        // InvariantCulture: el sufijo de desplazamiento sale igual en cualquier pais.
        cmd.Parameters.AddWithValue("$at", DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture));
        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>La versión de SQLCipher cargada, vacía si no hay ninguna.</summary>
    public async Task<string> GetCipherVersionAsync(CancellationToken cancellationToken = default)
    {
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var cmd = connection.CreateCommand();
        cmd.CommandText = "PRAGMA cipher_version;";
        var value = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        // A database with no cipher returns no value, which becomes an empty string.
        return value as string ?? string.Empty;
    }

    internal static async Task<int> GetUserVersionAsync(SqliteConnection connection, CancellationToken cancellationToken)
    {
        await using var cmd = connection.CreateCommand();
        cmd.CommandText = "PRAGMA user_version;";
        var value = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        // user_version is always an integer, 0 on a new file.
        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads every resource under the Schema prefix in ordinal name order; the first four
    /// characters after the prefix give the version, so 0003_x.sql becomes 3.
    /// </summary>
    private static IReadOnlyList<(int, string, string)> LoadMigrations()
    {
        var dll = typeof(PosDatabase).Assembly;
        var found = new List<(int, string, string)>();
        foreach (var name in dll.GetManifestResourceNames()
            .Where(n => n.StartsWith("ElbeVio.Pos.Data.Schema.", StringComparison.Ordinal))
            .Order(StringComparer.Ordinal))
        {
            var fileName = name["ElbeVio.Pos.Data.Schema.".Length..];
            // NumberStyles.None rejects signs and spaces, so a name not starting with four digits
            // throws a FormatException.
            var version = int.Parse(fileName.AsSpan(0, 4), NumberStyles.None, CultureInfo.InvariantCulture);
            using var stream = dll.GetManifestResourceStream(name)!;
            using var reader = new StreamReader(stream);
            found.Add((version, fileName, reader.ReadToEnd()));
        }
        // Versions must start at 1 and strictly increase; gaps are allowed, so 1, 2, 4 passes
        // while 1, 1 or a first script numbered 2 throws. An empty list passes.
        for (var i = 0; i < found.Count; i++)
        {
            if (i > 0
                ? found[i].Item1 <= found[i - 1].Item1
                : found[i].Item1 != 1)
            {
                throw new InvalidOperationException(
                    "Las migraciones embebidas empiezan en 0001 y no repiten numero.");
            }
        }
        return found;
    }

    /// <summary>
    /// Loaded on first use, so a bad resource name fails on the first migration or
    /// LatestSchemaVersion call, not at type load.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<(int Version, string Name, string Script)>> Migrations;

    /// <summary>Vacia el pool de conexiones de esta base, si ya se abrio alguna.</summary>
    public void ClearPool()
    {
        var connectionString = Volatile.Read(in _connectionString);
        // No connection string is cached before the first open, so there is no pool for this
        // database yet.
        if (connectionString is null) return;
        // The connection is never opened; it only identifies the pool whose connection string
        // matches.
        using var pool = new SqliteConnection(connectionString);
        SqliteConnection.ClearPool(pool);
    }

    /// <summary>Vacia todos los pools de conexiones de Microsoft.Data.Sqlite en el proceso.</summary>
    public static void ClearPools()
    {
        // Affects every database in the process, not just this one.
        SqliteConnection.ClearAllPools();
    }
}
