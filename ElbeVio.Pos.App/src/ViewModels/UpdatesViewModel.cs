using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.App.Navigation;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.App.Services.Updates;
using ElbeVio.Pos.Sync;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// El estado de las actualizaciones y los mandos para gestionarlas: el de Ajustes ›
/// Acerca de, el aviso de «versión antigua» y el de toda la pantalla.
/// </summary>
public sealed partial class UpdatesViewModel : ViewModelBase
{
    private static readonly CultureInfo Spanish = CultureInfo.GetCultureInfo("es-ES");

    private readonly AppUpdateService _updates;
    private readonly ClientVersionPolicy _versions;
    private readonly IOverlayService _overlay;
    private readonly INavigationService _navigation;
    private readonly PosSession _session;
    private readonly IUiDispatcher _ui;
    private bool _warnedOutdated;
    private bool _aboutRequested;

    public UpdatesViewModel(
        AppUpdateService updates,
        ClientVersionPolicy versions,
        IOverlayService overlay,
        INavigationService navigation,
        PosSession session,
        IUiDispatcher ui)
    {
        _updates = updates;
        _versions = versions;
        _overlay = overlay;
        _navigation = navigation;
        _session = session;
        _ui = ui;

        // The notes file is read once per instance; the installed version cannot change while this
        // model is alive.
        CurrentNotesText = ReadCurrentNotes();

        // The current state is applied before subscribing, so the screen is filled even if no
        // event ever fires.
        Apply(updates.Current);
        ApplyVersions();
        // Service events can arrive off the UI thread. Applying them through the dispatcher keeps
        // every bound property changing on the UI thread.
        updates.Changed += (_, s) => _ui.Post(() => Apply(s));
        versions.Changed += (_, _) => _ui.Post(ApplyVersions);
    }

    /// <summary>Versión de esta copia (SemVer; la comparable con el servidor).</summary>
    public string VersionText => AppVersionInfo.Version;

    /// <summary>Compilación (commit y fecha).</summary>
    public string BuildText => AppVersionInfo.BuildLabel;

    /// <summary>Cómo se actualiza esta copia.</summary>
    public string InstallText => _updates.IsAvailable
        ? "Instalada (se actualiza sola)"
        : OperatingSystem.IsWindows() ? "Portable (sin actualizaciones automáticas)" : "Desarrollo";

    /// <summary>Canal servido (ver <see cref="UpdateFeed"/>).</summary>
    [ObservableProperty] public partial string ChannelText { get; private set; } = "win";

    /// <summary>Dirección pública de la que descarga este TPV.</summary>
    [ObservableProperty] public partial string FeedText { get; private set; } = string.Empty;

    /// <summary>Fase actual (<see cref="UpdatePhase"/>); las propiedades de abajo derivan de ella.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsBusy),
        nameof(IsReady), nameof(IsDownloading), nameof(CanCheck),
        nameof(HasBadge), nameof(BadgeText), nameof(BadgeIsDanger))]
    public partial UpdatePhase Phase { get; private set; }

    /// <summary>Comprobando o descargando.</summary>
    public bool IsBusy => Phase is UpdatePhase.Checking or UpdatePhase.Downloading;

    /// <summary>Descargando la versión nueva.</summary>
    public bool IsDownloading => Phase == UpdatePhase.Downloading;

    /// <summary>Hay versión nueva ya descargada, lista para instalar.</summary>
    public bool IsReady => Phase == UpdatePhase.Ready;

    /// <summary>Si se puede lanzar una comprobación ahora mismo.</summary>
    public bool CanCheck => !IsBusy && Phase != UpdatePhase.Unavailable;

    /// <summary>Frase de estado que se muestra al usuario.</summary>
    [ObservableProperty] public partial string StatusText { get; private set; } = string.Empty;

    /// <summary>Si <see cref="StatusText"/> cuenta un fallo (se pinta en rojo).</summary>
    [ObservableProperty] public partial bool StatusIsError { get; private set; }

    /// <summary>Porcentaje de la descarga (0–100).</summary>
    [ObservableProperty] public partial int Progress { get; private set; }

    /// <summary>Versión que ofrece el servidor.</summary>
    [ObservableProperty] public partial string? AvailableVersion { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNotes))]
    public partial string? NotesText { get; private set; }

    /// <summary>Si la actualización ofrecida trae notas que mostrar.</summary>
    public bool HasNotes => !string.IsNullOrWhiteSpace(NotesText);

    /// <summary>Qué trae ESTA versión: sale de NOTAS-VERSION.md, que cada release actualiza.</summary>
    public string? CurrentNotesText { get; }

    /// <summary>Si <see cref="CurrentNotesText"/> tiene algo que mostrar.</summary>
    public bool HasCurrentNotes => !string.IsNullOrWhiteSpace(CurrentNotesText);

    /// <summary>Si se instalará al cerrar la caja (en lugar de hacerlo al instante).</summary>
    [ObservableProperty] public partial bool ApplyAtCashClose { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasBlockers))]
    public partial string? BlockersText { get; private set; }

    /// <summary>Si hay algo que impide actualizar ahora mismo.</summary>
    public bool HasBlockers => BlockersText is not null;

    /// <summary>Si hay una caja abierta.</summary>
    [ObservableProperty] public partial bool CashOpen { get; private set; }

    /// <summary>Si el servidor considera antigua esta versión de la app.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasBadge), nameof(BadgeText), nameof(BadgeIsDanger))]
    public partial bool IsOutdated { get; private set; }

    /// <summary>Aviso de versión antigua (lo manda el servidor).</summary>
    [ObservableProperty] public partial string? OutdatedText { get; private set; }

    /// <summary>Versiones que publica el servidor: mínima exigida y la última soportada.</summary>
    [ObservableProperty] public partial string? ServerVersionsText { get; private set; }

    /// <summary>Si hay algo que pida la atención: versión antigua o actualización lista.</summary>
    public bool HasBadge => IsOutdated || IsReady;

    /// <summary>Rojo si la versión es antigua; si no, solo hay una actualización lista.</summary>
    public bool BadgeIsDanger => IsOutdated;

    /// <summary>La etiqueta del punto y del botón lateral.</summary>
    public string BadgeText => IsOutdated
        ? "Actualiza el TPV"
        : IsReady ? "Actualización lista" : string.Empty;

    /// <summary>
    /// Vuelve a leer el canal, la dirección de descarga y lo que impide actualizar.
    /// </summary>
    public async Task RefreshAsync()
    {
        var feed = _updates.ResolveFeed();
        // ResolveFeed is read again here because snapshots only carry a feed when the service sets
        // one.
        FeedText = feed.Url.ToString();
        ChannelText = feed.Channel ?? "win (predeterminado)";
        await RefreshBlockersAsync();
    }

    private async Task RefreshBlockersAsync()
    {
        // Blockers only matter while an update is ready. In any other phase the text is cleared,
        // so no stale reason stays on screen after the phase moves on.
        if (!IsReady)
        {
            // Returning early also leaves CashOpen at its last value.
            BlockersText = null;
            return;
        }

        try
        {
            var blockers = await _updates.GetBlockersAsync();
            CashOpen = blockers.CashOpen;
            BlockersText = blockers.CanApply ? null : string.Join("\n", blockers.Reasons);
        }
        catch (Exception e)
        {
            // A failed check counts as a blocker: a non-null text sets HasBlockers, so InstallNow
            // refuses rather than installing blind.
            BlockersText = "No se pudo comprobar si hay algo en curso: " + e.Message;
        }
    }

    // --- Mandos ---------------------------------------------------------------

    /// <summary>Comprueba a mano si hay versión nueva.</summary>
    [RelayCommand]
    private async Task CheckAsync()
    {
        // This repeats the command's precondition, so a second tap during a check does nothing.
        if (!CanCheck)
        {
            return;
        }

        var result = await _updates.CheckAsync();
        // The refresh comes after the check, so the feed and blockers reflect the check that just
        // ran.
        await RefreshAsync();

        var message = result.Phase switch
        {
            UpdatePhase.UpToDate => $"El TPV está al día (versión {VersionText}).",
            UpdatePhase.Ready => $"Versión {result.AvailableVersion} descargada y lista para instalar.",
            UpdatePhase.Failed => $"No se pudo comprobar: {result.Message ?? "sin respuesta"}",
            _ => result.Message ?? "Comprobación terminada.",
        };
        _overlay.Toast(message, result.Phase switch
        {
            UpdatePhase.UpToDate or UpdatePhase.Ready => ToastKind.Success,
            UpdatePhase.Failed => ToastKind.Error,
            _ => ToastKind.Info,
        });
    }

    /// <summary>Actualiza ahora mismo: pide confirmación y cierra el TPV solo.</summary>
    [RelayCommand]
    private async Task InstallNowAsync()
    {
        if (!IsReady)
        {
            return;
        }

        // Blockers are read again right before installing, because a till may have opened since
        // the last Ready snapshot.
        await RefreshBlockersAsync();
        if (HasBlockers)
        {
            await _overlay.AlertAsync("Todavía no se puede actualizar", BlockersText +
                "\n\nPuedes elegir «Al cerrar caja»: se instalará sola al cerrar la caja.");
            return;
        }

        var details = "El TPV se cerrará, instalará la versión " + AvailableVersion +
                      " y se abrirá solo (menos de un minuto). Las ventas y la caja se conservan.";
        var confirmed = await _overlay.ConfirmAsync(
            "Actualizar ahora", details, "Actualizar y reiniciar", danger: false, cancelText: "Cancelar");
        if (!confirmed)
        {
            return;
        }

        // ApplyNowAsync can still refuse on its own. Its own blocker list is shown when it has
        // one; otherwise its message is shown, or a generic retry line.
        var result = await _updates.ApplyNowAsync();
        if (!result.Started)
        {
            await _overlay.AlertAsync("No se pudo actualizar", result.Blockers is null
                ? result.Message ?? "Inténtalo de nuevo."
                : string.Join("\n", result.Blockers.Reasons));
        }
    }

    /// <summary>Alterna instalar al cerrar la caja / al pulsar el botón.</summary>
    [RelayCommand]
    private void ToggleApplyAtCashClose()
    {
        // The property is not set here; it changes when the service sends its next snapshot
        // through Apply.
        var enabled = !ApplyAtCashClose;
        _updates.SetApplyAtCashClose(enabled);
        _overlay.Toast(
            enabled ? "Se actualizará al cerrar la caja (cuando no quede nada por subir)."
                    : "Ya no se actualizará al cerrar la caja.",
            enabled ? ToastKind.Success : ToastKind.Info);
    }

    /// <summary>Lleva a Ajustes, con la descarga lista para instalar (o el botón de actualizar).</summary>
    [RelayCommand]
    private void OpenAbout()
    {
        // Sin sesión no se puede: Acerca de está dentro de Ajustes, y Ajustes exige sesión.
        if (_session.CurrentUser is null)
        {
            _overlay.Toast(
                IsOutdated
                    ? OutdatedText ?? BadgeText
                    : $"Versión {AvailableVersion} lista: entra y ve a Ajustes › Acerca de.",
                ToastKind.Warning);
            return;
        }

        // La pantalla de Ajustes no viaja con el estado: se marca aquí y la pantalla lee
        // esa marca en cuanto está lista (ConsumeAboutRequest), una vez cada vez.
        _aboutRequested = true;
        _navigation.NavigateTo<SettingsViewModel>();
        // Navigation has already run by this point, so the screen must have read the flag during
        // NavigateTo; clearing it here keeps a later, unrelated visit to Settings from jumping to
        // About.
        _aboutRequested = false;
    }

    /// <summary>Que te lleven a Acerca de al entrar en Ajustes; se avisa una sola vez.</summary>
    public bool ConsumeAboutRequest()
    {
        // Reading the flag also clears it, so only the first caller after a request gets true.
        var requested = _aboutRequested;
        _aboutRequested = false;

        return requested;
    }

    private void Apply(UpdateSnapshot s)
    {
        Phase = s.Phase;
        Progress = s.Progress;
        AvailableVersion = s.AvailableVersion;
        ApplyAtCashClose = s.ApplyAtCashClose;
        // Release notes are only shown while the offered version is downloading or ready; any
        // other phase clears them.
        NotesText = s.Phase is UpdatePhase.Downloading or UpdatePhase.Ready ? PlainNotes(s.NotesMarkdown) : null;

        if (s.Feed is { } feed)
        {
            FeedText = feed.Url.ToString();
            ChannelText = feed.Channel ?? "win (predeterminado)";
        }

        // Example: a check at 14:05 on 3 March local time gives " · comprobado 3 mar 14:05"
        // (Spanish month abbreviation). An empty string is used when the service has never
        // checked.
        var checked_ = s.LastCheckedAt is { } at
            ? " · comprobado " + at.ToLocalTime().ToString("d MMM HH:mm", Spanish)
            : string.Empty;

        (StatusText, StatusIsError) = s.Phase switch
        {
            UpdatePhase.Unavailable => (s.Message ?? "Sin actualizaciones automáticas.", false),
            UpdatePhase.Idle => ("Se comprobará en unos minutos.", false),
            UpdatePhase.Checking => ("Buscando actualizaciones…", false),
            UpdatePhase.UpToDate => ("Al día" + checked_, false),
            UpdatePhase.Downloading => ($"Descargando la versión {s.AvailableVersion}… {s.Progress.ToString(CultureInfo.InvariantCulture)} %", false),
            UpdatePhase.Ready => (s.ApplyAtCashClose
                ? $"Versión {s.AvailableVersion} lista: se instalará al cerrar la caja."
                : $"Versión {s.AvailableVersion} lista para instalar.", false),
            UpdatePhase.Failed => ((s.Message ?? "No se pudo comprobar.") + checked_, true),
            _ => (string.Empty, false),
        };

        // InstallText is computed from the service rather than stored, so it has to be announced
        // by hand on each snapshot.
        OnPropertyChanged(nameof(InstallText));

        // Cada vez que aparece una versión nueva lista, mira si hay algo que lo impida
        // (caja abierta, comanda sin terminar) para avisarlo y habilitar el otro modo.
        if (s.Phase == UpdatePhase.Ready)
        {
            // This is fire-and-forget. RefreshBlockersAsync catches its own exceptions and turns
            // them into BlockersText, so nothing is left unobserved.
            _ = RefreshBlockersAsync();
        }
    }

    /// <summary>Lo que manda el servidor: si toca actualizar y desde qué versión se deja de atender.</summary>
    private void ApplyVersions()
    {
        IsOutdated = _versions.IsOutdated;
        OutdatedText = _versions.IsOutdated ? _versions.OutdatedMessage : null;

        var notices = new System.Collections.Generic.List<string>(capacity: 2);
        // "0.0.0" means there is no minimum, so it is left out of the server line.
        if (_versions.Minimum is { } minimum && minimum != "0.0.0")
        {
            notices.Add("mínima " + minimum);
        }

        if (_versions.Latest is { } latest)
        {
            notices.Add("última publicada " + latest);
        }

        // With neither version known, the line is null rather than a bare "Servidor:".
        ServerVersionsText = notices.Count == 0 ? null : "Servidor: " + string.Join(" · ", notices);

        // The warning toast is shown once per instance, however many times the policy changes or
        // stays outdated.
        if (IsOutdated && !_warnedOutdated)
        {
            // The flag is set before the toast, so a re-entrant Changed event cannot show it
            // twice.
            _warnedOutdated = true;
            _overlay.Toast(
                "Versión del TPV antigua: mesas, pedidos y clientes del servidor bloqueados hasta actualizar. La venta sigue.",
                ToastKind.Warning);
        }
    }

    /// <summary>
    /// Markdown sin los símbolos a la vista. Los textos útiles de un parche son viñetas con
    /// negritas, estructura que a un cajero le sobra, pero no su contenido. Conserva los
    /// saltos de línea: el texto es multilínea.
    /// </summary>
    internal static string? PlainNotes(string? markdown)
    {
        if (string.IsNullOrWhiteSpace(markdown))
        {
            return null;
        }

        var lines = new System.Collections.Generic.List<string>();
        var inBullet = false;
        // Carriage returns are dropped first, so CRLF and LF files split the same way.
        foreach (var raw in markdown.Replace("\r", string.Empty).Split('\n'))
        {
            // Bold and code marks are removed, leaving their text. Single-asterisk emphasis is
            // kept as written.
            var line = raw.Trim().Replace("**", string.Empty).Replace("`", string.Empty);
            if (line.Length == 0)
            {
                // Runs of blank lines collapse into one empty line, and leading blanks are
                // dropped. Example: "a\n\n\nb" becomes "a\n\nb".
                if (lines.Count > 0 && lines[^1].Length > 0)
                {
                    lines.Add(string.Empty);
                }

                inBullet = false;
            }
            else if (line.StartsWith('#'))
            {
                // A heading keeps its words without the hashes. Example: "## 2.3.0" becomes
                // "2.3.0".
                lines.Add(line.TrimStart('#').Trim());
                inBullet = false;
            }
            else if (line.StartsWith("- ", StringComparison.Ordinal)
                     || line.StartsWith("* ", StringComparison.Ordinal))
            {
                // La viñeta explica por qué vale la pena actualizar, y se conserva.
                lines.Add("• " + line[2..].Trim());
                // Indented continuation lines that follow are joined onto this bullet, until a
                // blank line, heading or new bullet.
                inBullet = true;
            }
            else if (inBullet)
            {
                // Un párrafo largo de la viñeta se cose en una sola línea.
                lines[^1] += " " + line;
            }
            else
            {
                // A plain line also sets inBullet, so the lines right after it are joined onto it
                // as one line.
                lines.Add(line);
                inBullet = true;
            }
        }

        // The final trim drops a trailing empty line left by the blank-line rule.
        var text = string.Join('\n', lines).Trim();
        // Input made only of markup, for example "**", yields null instead of an empty string.
        return text.Length == 0 ? null : text;
    }

    /// <summary>
    /// Qué trae ESTA versión, sacado de NOTAS-VERSION.md: el fichero que cada release
    /// actualiza, publicado al lado de la app.
    /// </summary>
    private static string? ReadCurrentNotes()
    {
        try
        {
            var path = Path.Combine(AppContext.BaseDirectory, "NOTAS-VERSION.md");
            if (!File.Exists(path))
            {
                return null;
            }

            var lines = File.ReadAllLines(path);
            // Only level-two headings mark a version section; "#" and "###" do not split the file.
            var start = Array.FindIndex(lines, l => l.StartsWith("## ", StringComparison.Ordinal));
            if (start < 0)
            {
                // With no section heading, the whole file is shown.
                return PlainNotes(string.Join('\n', lines));
            }

            // Hasta donde empieza la versión anterior: el fichero se apila de más nueva a más vieja.
            var next = Array.FindIndex(lines, start + 1, l => l.StartsWith("## ", StringComparison.Ordinal));
            // Example: with headings on lines 2 and 9, lines 2–8 are taken. The end is exclusive,
            // and the heading itself is kept.
            return PlainNotes(string.Join('\n', lines[start..(next < 0 ? lines.Length : next)]));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
