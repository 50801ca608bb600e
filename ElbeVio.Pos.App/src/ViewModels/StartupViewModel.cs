/*
 * Runs the startup sequence each time the screen is shown. It initializes the local POS database,
 * recovers a backed-up cart and checks the VeriFactu hash self-test. It starts the sync engine
 * only when the shared runtime state's TryBeginSyncStart succeeds, then goes to login or pairing
 * depending on whether the device is paired. A failed self-test shows an error and stops before
 * sync or navigation. Any exception clears the sync-start flag and shows an error, and the retry
 * command reruns the whole sequence.
 */
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core.Verifactu;
using ElbeVio.Pos.Data;
using ElbeVio.Pos.App.Navigation;
using ElbeVio.Pos.Sync;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>Pantalla de arranque: crea la base de datos local y decide el destino.</summary>
public sealed partial class StartupViewModel : ViewModelBase, INavigationAware {
	private readonly IServiceProvider _services;
	private readonly INavigationService _navigation;
	private readonly ISyncEngine _syncEngine;
	private readonly IPairingService _pairing;
	private readonly IHostApplicationLifetime _lifetime;
	private readonly AppRuntimeState _runtime;

	public StartupViewModel(IServiceProvider services, INavigationService navigation, ISyncEngine syncEngine, IPairingService pairing, IHostApplicationLifetime lifetime, AppRuntimeState runtime) {
		_services = services;
		_navigation = navigation;
		_syncEngine = syncEngine;
		_pairing = pairing;
		_lifetime = lifetime;
		_runtime = runtime;
		_status = "Preparando la base de datos local…";
	}

	[ObservableProperty] private string _status;

	[ObservableProperty] private string? _error;

	public async Task OnNavigatedToAsync() {
		try {
			// Task.Run moves database initialization off the calling thread, so the screen is not
			// blocked while it runs.
			await Task.Run(() => _services.InitializePosDataAsync());
			await _services.GetRequiredService<CartBackupService>().RecoverOnceAsync();
			// A failed check returns before the sync engine starts and before any navigation, so
			// the user stays on this screen until Retry.
			if (!VerifactuHash.RunSelfTest().Passed) {
				Error = "La huella VeriFactu no supera la autocomprobación. Avisa a soporte antes de vender.";
				return;
			}
			if (_runtime.TryBeginSyncStart()) {
				Status = "Conectando con el servidor…";
				// Passing ApplicationStopping ties the sync engine to host shutdown.
				await _syncEngine.StartAsync(_lifetime.ApplicationStopping);
			}
			if (await _pairing.IsPairedAsync()) _navigation.NavigateTo<LoginViewModel>();
			else _navigation.NavigateTo<PairingViewModel>();
		} catch (Exception ex) {
			// Clearing the flag lets a later Retry try to start sync again.
			_runtime.ResetSyncStart();
			Error = "No se pudo abrir la base de datos local: " + ex.Message;
		}
	}

	[RelayCommand]
	private Task RetryAsync() {
		// Clearing Error first hides the old message while the sequence runs again.
		Error = null;
		return OnNavigatedToAsync();
	}
}
