using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Cash;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// A modal inside the main window. Each dialog exposes a
/// <see cref="Completion"/> task so callers can simply
/// <c>var result = await _dialogs.ShowAsync(dialog);</c>.
/// </summary>
public abstract partial class DialogViewModel : ViewModelBase
{
    public abstract string Title { get; }

    [ObservableProperty] private bool _canCancel = true;

    /// <summary>Dialog content width.</summary>
    public virtual double PanelWidth => 560;

    /// <summary>True when the dialog owns the whole shell.</summary>
    public virtual bool IsFullScreen => false;

    [RelayCommand]
    protected abstract void Cancel();
}

/// <summary>A dialog that produces a typed result; cancel completes with
/// <c>default</c> (null for nullable results, false for flags).</summary>
public abstract class DialogViewModel<TResult> : DialogViewModel
{
    /// <summary>
    /// Continuations run asynchronously so a caller awaiting Completion does not resume inside
    /// Close or Cancel while the command that completed it is still on the stack.
    /// </summary>
    private readonly TaskCompletionSource<TResult> _completion =
        new(TaskCreationOptions.RunContinuationsAsynchronously);

    public Task<TResult> Completion => _completion.Task;

    /// <summary>True once the dialog has been submitted or cancelled.</summary>
    public bool IsClosed => _completion.Task.IsCompleted;

    /// <summary>
    /// TrySetResult keeps only the first outcome; a later Confirm, Cancel or duplicate tap after
    /// closing is ignored rather than throwing.
    /// </summary>
    protected void Close(TResult result) => _completion.TrySetResult(result);

    /// <summary>
    /// Cancel answers default, so a cancelled AmountDialog yields null, a TextDialog or
    /// ChoiceDialog yields null, and a ConfirmDialog yields false, the same as declining.
    /// </summary>
    protected override void Cancel() => _completion.TrySetResult(default!);
}

/// <summary>Yes/no (or OK-only) confirmation.</summary>
public sealed partial class ConfirmDialogViewModel : DialogViewModel<bool>
{

    public ConfirmDialogViewModel(string title, string message, string confirmText, string? cancelText, bool danger)
    {
        Title = title;
        Message = message;
        ConfirmText = confirmText;
        CancelText = cancelText;
        IsDanger = danger;
        // Without cancel text the dialog is OK-only, so the generic cancel path is disabled too;
        // only Confirm can complete it.
        CanCancel = cancelText != null;
    }

    public override string Title { get; }
    public override double PanelWidth => 520;
    public string Message { get; }
    public string ConfirmText { get; }
    public string? CancelText { get; }
    public bool HasCancel => CancelText != null;
    public bool IsDanger { get; }

    [RelayCommand]
    private void Confirm() => Close(true);
}

/// <summary>
/// Money entry on a keypad, with optional one-tap amounts and an optional
/// cash count by denominations. Answers with cents, or null when cancelled.
/// </summary>
public sealed partial class AmountDialogViewModel : DialogViewModel<long?>, IKeypadHost
{
    private readonly Func<long, string?>? _validate;
    private readonly Func<CashCount, Task<CashCount?>>? _countCash;

    /// <summary>The cash count the operator typed, or null when none was
    /// taken or the total was edited afterwards.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CountText))]
    public partial CashCount? CashCount { get; private set; }

    /// <summary>The count as worth persisting: a populated count that is
    /// still the entry's value, or null.</summary>
    public CashCount? ConfirmedCount =>
        CashCount is { IsEmpty: false } count && count.TotalCents == Entry.Cents ? count : null;

    /// <summary>One-line recap of the count for the keypad area.</summary>
    public string? CountText => CashCount is not { IsEmpty: false } count
        ? null
        : $"Contado: {count.Lines.Sum(static l => l.Count)} billetes y monedas";

    /// <summary>Opens the denominations screen with the current count, and
    /// mirrors the typed total into the entry. Backing out keeps both.</summary>
    [RelayCommand]
    private async Task CountCashAsync()
    {
        if (_countCash == null)
        {
            return;
        }

        // ConfirmedCount is null whenever no count exists or the entry no longer matches it, so
        // the callback must accept a null start despite the suppressed nullability.
        var counted = await _countCash(ConfirmedCount!);
        if (counted == null)
        {
            return;
        }

        CashCount = counted;
        // The count is stored before the entry changes, so the Changed handler sees matching
        // totals and keeps it.
        Entry.SetCents(counted.TotalCents);
    }

    public NumericEntry KeypadEntry => Entry;

    public AmountDialogViewModel(string title, string subtitle, string confirmText,
        long? initialCents = null, Func<long, string?>? validate = null, bool allowZero = true,
        IEnumerable<long>? quickAmounts = null, Func<CashCount, Task<CashCount?>>? countCash = null)
    {
        _countCash = countCash;
        Title = title;
        Subtitle = subtitle;
        ConfirmText = confirmText;
        AllowZero = allowZero;
        _validate = validate;
        Entry = NumericEntry.ForMoney();
        if (initialCents is { } cents)
        {
            Entry.SetCents(cents);
        }

        Entry.Changed += (_, _) =>
        {
            Error = null;
            // Editing the total by hand invalidates a count taken before.
            if (CashCount is { } count && count.TotalCents != Entry.Cents)
            {
                CashCount = null;
            }
            // CanConfirm depends on Entry.Cents, so the command must be re-queried after every
            // edit or the confirm button keeps a stale enabled state.
            ConfirmCommand.NotifyCanExecuteChanged();
        };
        Entry.Submitted += (_, _) =>
        {
            // The keypad's submit key goes through the same CanExecute gate as the button, so a
            // zero amount is not submitted when AllowZero is false.
            if (ConfirmCommand.CanExecute(null))
            {
                ConfirmCommand.Execute(null);
            }
        };

        // Common quick-set amounts. Applying one resets validation feedback
        // so the new value is checked fresh.
        QuickAmounts = (quickAmounts ?? Array.Empty<long>())
            .Select(c => new QuickAmount(Money.FromCents(c).ToDisplayString(), c,
                cents => Entry.SetCents(cents)))
            .ToList();
    }

    public override string Title { get; }

    public override double PanelWidth => 460;
    public string Subtitle { get; }
    public string ConfirmText { get; }
    public bool AllowZero { get; }
    public NumericEntry Entry { get; }

    /// <summary>One-tap shortcut amounts; empty when the caller offers none.</summary>
    public IReadOnlyList<QuickAmount> QuickAmounts { get; }

    public bool HasQuickAmounts => QuickAmounts.Count > 0;

    public bool CanCountCash => _countCash != null;

    /// <summary>Inline validation message, set when a validator rejects the entry.</summary>
    [ObservableProperty]
    private string? _error;

    /// <summary>
    /// With AllowZero false only positive amounts pass; negative cents are blocked too.
    /// </summary>
    private bool CanConfirm() => AllowZero || Entry.Cents > 0;

    [RelayCommand(CanExecute = nameof(CanConfirm))]
    private void Confirm()
    {
        // A validator returns null to accept or a message to reject; a rejection leaves the dialog
        // open and shows the message until the next edit clears it.
        var rejection = _validate?.Invoke(Entry.Cents);
        if (rejection != null)
        {
            Error = rejection;
            return;
        }
        // The value is boxed to long? so zero is returned as zero and stays distinct from the null
        // of a cancel.
        Close((long?)Entry.Cents);
    }
}

/// <summary>A one-tap amount shown beside the keypad.</summary>
public sealed partial class QuickAmount : ObservableObject
{
    private readonly Action<long> _apply;

    public QuickAmount(string label, long cents, Action<long> apply)
    {
        _apply = apply;
        Label = label;
        Cents = cents;
    }

    public string Label { get; }
    public long Cents { get; }

    [RelayCommand]
    private void Apply() => _apply(Cents);
}

/// <summary>
/// Free text entry with one-tap suggestions, so a name typed once can be
/// reused. An empty entry is allowed when <see cref="Required"/> is false.
/// </summary>
public sealed partial class TextDialogViewModel : DialogViewModel<string?>
{

    public TextDialogViewModel(string title, string subtitle, string confirmText,
        string? initial, IReadOnlyList<string> suggestions, bool required, int maxLength = 200)
    {
        Title = title;
        Subtitle = subtitle;
        ConfirmText = confirmText;
        Required = required;
        MaxLength = maxLength;
        Text = initial ?? string.Empty;
        Suggestions = suggestions.Select(s => new TextSuggestionViewModel(s, this)).ToList();
    }

    public override string Title { get; }
    public override double PanelWidth => 620;
    public string Subtitle { get; }
    public string ConfirmText { get; }
    public bool Required { get; }
    public int MaxLength { get; }

    public IReadOnlyList<TextSuggestionViewModel> Suggestions { get; }
    public bool HasSuggestions => Suggestions.Count > 0;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
    private string _text = string.Empty;

    /// <summary>
    /// When text is required, whitespace alone does not enable confirm, since the result is trimmed
    /// and would come back empty.
    /// </summary>
    private bool CanConfirm() => !Required || !string.IsNullOrWhiteSpace(Text);

    [RelayCommand(CanExecute = nameof(CanConfirm))]
    private void Confirm() => Close(Text.Trim());

    [RelayCommand]
    private void Clear() => Text = string.Empty;
}

public sealed partial class TextSuggestionViewModel : ObservableObject
{
    private TextDialogViewModel _owner;

    public TextSuggestionViewModel(string text, TextDialogViewModel owner)
    {
        _owner = owner;
        Text = text;
    }

    public string Text { get; }

    /// <summary>Replaces the text when it is empty or the entry is required;
    /// otherwise appends the suggestion after a comma.</summary>
    [RelayCommand]
    private void Pick() => _owner.Text = string.IsNullOrWhiteSpace(_owner.Text) || _owner.Required
        ? Text
        : _owner.Text.TrimEnd() + ", " + Text;
}

/// <summary>One pickable answer in a <see cref="ChoiceDialogViewModel"/>:
/// an action the operator takes rather than a yes/no question, so it
/// carries its own label and tone.</summary>
public sealed partial record ChoiceOption(
    string Key,
    string Label,
    string? Description = null,
    ChoiceKind Kind = ChoiceKind.Neutral,
    bool IsSelected = false);

/// <summary>Picks one of several actions.</summary>
public sealed partial class ChoiceDialogViewModel : DialogViewModel<string?>
{

    public ChoiceDialogViewModel(string title, string message, IEnumerable<ChoiceOption> options, string? cancelText = "Cancelar")
    {
        Title = title;
        Message = message;
        CancelText = cancelText;
        // Cancel stays enabled even when cancelText is null, which only hides the cancel button.
        CanCancel = true;
        // Every option closes the dialog with its own key, so the caller's result is that key or
        // null on cancel.
        Options = options.Select(o => new ChoiceOptionViewModel(o, key => Close(key))).ToList();
    }

    public override string Title { get; }
    public override double PanelWidth => 520;
    public string Message { get; }
    public bool HasMessage => !string.IsNullOrWhiteSpace(Message);
    public string? CancelText { get; }
    public bool HasCancel => CancelText != null;
    public IReadOnlyList<ChoiceOptionViewModel> Options { get; }

    /// <summary>Invokes one option's command by key.</summary>
    public void Pick(string key) =>
        Options.Single(o => o.Key == key).PickCommand.Execute(null);
}

/// <summary>Presentation of a <see cref="ChoiceOption"/>: wraps it so the
/// view can bind the pick command and so the data object stays a plain
/// record without ObservableObject plumbing.</summary>
public sealed partial class ChoiceOptionViewModel(ChoiceOption option, Action<string> pick) : ObservableObject
{
    public string Key => option.Key;
    public string Label => option.Label;
    public string? Description => option.Description;
    public bool HasDescription => !string.IsNullOrWhiteSpace(option.Description);
    public bool IsPrimary => option.Kind == ChoiceKind.Primary;
    public bool IsSecondary => option.Kind == ChoiceKind.Secondary;
    public bool IsDanger => option.Kind == ChoiceKind.Danger;
    public bool IsSelected => option.IsSelected;

    [RelayCommand]
    private void Pick() => pick(option.Key);
}

/// <summary>Cómo se pinta una opción: neutra, destacada, secundaria o peligrosa.</summary>
public enum ChoiceKind
{
    Neutral,
    Primary,
    Secondary,
    Danger,
}
