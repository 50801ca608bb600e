using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Sync;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Live "a customer is asking for a person" signal for the shell.
///
/// The notice only counts the requests and can be dismissed; it takes no action on the
/// conversations themselves.
/// </summary>
public sealed partial class WhatsappNoticeViewModel : ObservableObject, IDisposable
{
    private readonly IServerOrdersService _orders;
    private readonly IUiDispatcher _ui;
    private readonly IAlertSound _sound;
    private readonly PosPreferences _preferences;

    public WhatsappNoticeViewModel(IServerOrdersService orders, IUiDispatcher ui, IAlertSound sound,
        PosPreferences preferences)
    {
        _orders = orders;
        _ui = ui;
        _sound = sound;
        _preferences = preferences;
        _orders.WhatsappHandoff += OnHandoff;
    }

    /// <summary>
    /// The setter is private; only a handoff event raises the count and only Dismiss resets it to
    /// zero.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNotice), nameof(Title), nameof(Detail))]
    public partial int Count { get; private set; }

    public bool HasNotice => Count > 0;

    /// <summary>
    /// Count 1 gives the singular wording, for example "Un cliente…"; 3 gives "3 clientes…".
    /// </summary>
    public string Title => Count > 1
        ? $"{Count} clientes de WhatsApp necesitan a una persona"
        : "Un cliente de WhatsApp necesita a una persona";

    public string Detail => "Atiéndelo desde el panel web: WhatsApp › Conversaciones.";

    [RelayCommand]
    private void Dismiss() => Count = 0;

    /// <summary>
    /// Handoffs can arrive on any thread, so the count and sound run on the UI thread; each event
    /// adds exactly one, and the sound plays only when the new-order sound preference is on.
    /// </summary>
    private void OnHandoff(object? sender, EventArgs e) => _ui.Post(() =>
    {
        Count++;
        if (_preferences.NewOrderSound)
            _sound.NewOrder();
    });

    /// <summary>
    /// Unsubscribes so the orders service no longer holds this notice alive after disposal.
    /// </summary>
    public void Dispose() => _orders.WhatsappHandoff -= OnHandoff;
}
