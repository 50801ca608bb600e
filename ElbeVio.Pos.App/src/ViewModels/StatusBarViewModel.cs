/*
 * Feeds the status bar from four sources. Sync snapshots and printer status arrive through Changed
 * events and are posted to the UI dispatcher. Session changes are applied to the user fields
 * directly. A timer refreshes the clock text every 10 seconds. Apply and ApplyPrinter map each
 * snapshot onto observable properties. Because HasIssues is computed, those two methods raise its
 * change notification themselves. Dispose stops only the timer.
 */
using System.Globalization;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Printing;
using ElbeVio.Pos.Sync;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Datos de la barra de estado: estado de conexión, pendientes de subir, alertas, hora y operador.
/// Se actualizan con los avisos de sincronización, impresora y sesión, y con un reloj cada 10 s.
/// </summary>
public sealed partial class StatusBarViewModel : ViewModelBase, IDisposable {
	private readonly TimeProvider _clock;
	private readonly ITimer _timer;

	/// <summary>
	/// Each source's current value is applied before subscribing, so every field is filled before
	/// the first event arrives.
	/// </summary>
	public StatusBarViewModel(ISyncStatus sync, IPrinterStatusProvider printer, PosSession session, TimeProvider clock, IUiDispatcher ui) {
		_clock = clock;
		Apply(sync.Current);
		ApplyPrinter(printer.Current);
		ApplyUser(session.CurrentUser);
		UpdateTime();
		sync.Changed += (_, s) => ui.Post(() => Apply(s));
		printer.Changed += (_, s) => ui.Post(() => ApplyPrinter(s));
		session.PropertyChanged += (_, _) => ApplyUser(session.CurrentUser);
		// Both due time and period are 10 s, so until the first tick the time shown comes from the
		// UpdateTime call above.
		_timer = clock.CreateTimer(_ => ui.Post(UpdateTime), null, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10));
	}

	[ObservableProperty] public partial string ConnectionText { get; private set; } = string.Empty;

	/// <summary>ok | warn | error | muted.</summary>
	[ObservableProperty, NotifyPropertyChangedFor(nameof(IsConnectionOk), nameof(IsConnectionWarn), nameof(IsConnectionError), nameof(IsConnectionMuted))]
	public partial string ConnectionKind { get; private set; } = "muted";

	/// <summary>
	/// These flags are derived from ConnectionKind and are announced through its
	/// NotifyPropertyChangedFor list.
	/// </summary>
	public bool IsConnectionOk => ConnectionKind == "ok";
	public bool IsConnectionWarn => ConnectionKind == "warn";
	public bool IsConnectionError => ConnectionKind == "error";
	public bool IsConnectionMuted => ConnectionKind == "muted";

	[ObservableProperty] public partial string PendingText { get; private set; } = string.Empty;
	[ObservableProperty] public partial bool HasPending { get; private set; }
	/// <summary>Forma breve del texto de pendientes.</summary>
	[ObservableProperty] public partial string PendingShortText { get; private set; } = string.Empty;

	[ObservableProperty] public partial string RejectedText { get; private set; } = string.Empty;
	[ObservableProperty] public partial bool HasRejected { get; private set; }

	[ObservableProperty] public partial bool ClockWarning { get; private set; }
	[ObservableProperty] public partial string ClockText { get; private set; } = string.Empty;

	[ObservableProperty] public partial bool PrinterProblem { get; private set; }
	[ObservableProperty] public partial string PrinterText { get; private set; } = string.Empty;

	[ObservableProperty] public partial string? UserName { get; private set; }
	[ObservableProperty] public partial string? UserRole { get; private set; }
	[ObservableProperty] public partial string UserInitials { get; private set; } = string.Empty;

	/// <summary>
	/// No notification is generated for this property. Apply and ApplyPrinter raise it after they
	/// change its inputs.
	/// </summary>
	public bool HasIssues => HasRejected || ClockWarning || PrinterProblem;
	[ObservableProperty] public partial bool HasUser { get; private set; }
	[ObservableProperty] public partial string TimeText { get; private set; } = string.Empty;

	public void Apply(SyncSnapshot s) {
		ArgumentNullException.ThrowIfNull(s);
		(ConnectionText, ConnectionKind) = s.Connection switch {
			ConnectionState.Online => ("En línea", "ok"),
			ConnectionState.Offline => ("Sin conexión", "warn"),
			ConnectionState.Unpaired => ("Sin emparejar", "muted"),
			ConnectionState.Revoked => ("Equipo revocado", "error"),
			_ => ("Conectando…", "muted"),
		};
		var pending = s.PendingSales + s.PendingCash;
		HasPending = pending > 0;
		PendingText = pending == 0 ? "Todo subido" : pending == 1 ? "1 pendiente de subir" : $"{pending} pendientes de subir";
		PendingShortText = pending == 1 ? "1 pendiente" : $"{pending} pendientes";

		var rejected = s.RejectedSales + s.RejectedCash;
		HasRejected = rejected > 0;
		// The text is set even at zero ("0 rechazadas"). HasRejected decides whether it applies.
		RejectedText = rejected == 1 ? "1 rechazada" : $"{rejected} rechazadas";

		ClockWarning = s.ClockWarning;
		OnPropertyChanged(nameof(HasIssues));
		// The text is built whether or not ClockWarning is set. Without an offset, only the plain
		// label is shown. For example, an offset of −90 s gives "Reloj desfasado −1 min".
		ClockText = s.ClockOffset is { } o ? "Reloj desfasado " + FormatOffset(o) : "Reloj desfasado";
	}

	/// <summary>
	/// A fixed es-ES culture is used to format the HH:mm time.
	/// </summary>
	private static readonly CultureInfo Spanish = CultureInfo.GetCultureInfo("es-ES");

	private void ApplyPrinter(PrinterStatus s) {
		PrinterProblem = !s.Ok;
		PrinterText = s.Ok ? string.Empty : "Impresora con error";
		OnPropertyChanged(nameof(HasIssues));
	}

	private void ApplyUser(PosUser? user) {
		HasUser = user is not null;
		UserName = user?.Name;
		UserRole = user?.RoleLabel;
		UserInitials = user?.Initials ?? string.Empty;
	}

	/// <summary>
	/// GetLocalNow reads the TimeProvider's local time zone, so an injected provider controls the
	/// displayed time.
	/// </summary>
	private void UpdateTime() => TimeText = _clock.GetLocalNow().ToString("HH:mm", Spanish);

	/// <summary>
	/// The sign is taken separately from the absolute duration. One minute or more shows truncated
	/// whole minutes, so 150 s gives "+2 min". Less than a minute shows whole seconds, so −45 s
	/// gives "−45 s" and zero gives "+0 s". The negative sign is the Unicode minus, not a hyphen.
	/// </summary>
	internal static string FormatOffset(TimeSpan offset) {
		var abs = offset.Duration();
		var sign = offset < TimeSpan.Zero ? "−" : "+";
		return abs.TotalMinutes >= 1 ? $"{sign}{(int)abs.TotalMinutes} min" : $"{sign}{(int)abs.TotalSeconds} s";
	}

	/// <summary>
	/// Stops the periodic clock updates.
	/// </summary>
	public void Dispose() => _timer.Dispose();
}
