using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>A one-tap denomination quick-fill button.</summary>
public sealed partial class QuickCashOptionViewModel : ObservableObject
{
	private readonly PaymentViewModel owner;

	/// <summary>
	/// The owner is kept so that taps on this button are routed back to the payment screen that
	/// created it.
	/// </summary>
	public QuickCashOptionViewModel(string label, long cents, PaymentViewModel owner, bool isExact = false)
	{
		this.owner = owner;
		Label = label;
		Cents = cents;
		IsExact = isExact;
	}

	public string Label { get; }
	public long Cents { get; }
	public bool IsExact { get; }
	[ObservableProperty]
	private bool isPicked;

	[RelayCommand]
	private void Apply()
	{
		// The exact option clears the tendered amount instead of adding a value, and Refresh never
		// marks it as picked.
		if (IsExact) { owner.Tendered.Clear(); return; }
		owner.ApplyQuickCash(Cents);
	}

	internal void Refresh(bool tenderedEmpty, long tenderedCents)
	{
		// A value button lights up only when the tendered amount exactly equals its value, for
		// example 2000 cents tendered against a 2000-cent button; an empty tendered amount lights
		// none.
		IsPicked = !IsExact && !tenderedEmpty && tenderedCents == Cents;
	}
}

/// <summary>A tip preset button. Select computes the amount; Other opens a sheet.</summary>
public sealed partial class TipOptionViewModel : ObservableObject
{
	private readonly PaymentViewModel owner;

	public TipOptionViewModel(string key, string label, PaymentViewModel owner)
	{
		this.owner = owner;
		Key = key;
		Label = label;
		// The shown text starts as the bare label until Refresh adds an amount to it.
		text = label;
		isAvailable = true;
	}

	public string Key { get; }
	public string Label { get; }
	[ObservableProperty]
	private string text;
	[ObservableProperty]
	private bool isSelected;
	[ObservableProperty]
	private bool isAvailable;

	[RelayCommand]
	private Task ApplyAsync() => owner.ApplyTipOptionAsync(this);

	// Round TOTAL or a percentage of the sale: show the resulting money.
	internal void Refresh(string? selectedKey, long? amount)
	{
		IsSelected = string.Equals(selectedKey, Key, StringComparison.Ordinal);
		// The other option stays enabled regardless of the amount; every other preset is disabled
		// when the amount is null or zero or less.
		IsAvailable = Key == "other" || amount is > 0;
		// Only the round and percentage presets append the computed amount after a middle dot; any
		// other key, or a null amount, shows just the label.
		Text = Key is "round" or "pct5" or "pct10" && amount is { } value
			? Label + " · " + DisplayText.Plain(value)
			: Label;
	}
}

/// <summary>Selectable integer: divides the sale into N equal payments.</summary>
public sealed partial class EqualSplitOptionViewModel : ObservableObject
{
	private readonly PaymentViewModel owner;

	public EqualSplitOptionViewModel(int parts, PaymentViewModel owner)
	{
		this.owner = owner;
		Parts = parts;
		// Invariant culture keeps the digits of the part count independent of the device locale.
		Label = parts.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}

	public int Parts { get; }
	public string Label { get; }
	[ObservableProperty]
	private bool isSelected;

	[RelayCommand]
	private void Apply() => owner.StartEqualSplit(Parts);
}

public sealed record PaymentLineViewModel(string Quantity, string Name, string Detail, string Amount)
{
	public bool HasDetail => Detail.Length > 0;
}

/// <summary>One payment covering an exact subset of the sale, added during a split.</summary>
public sealed partial class SplitPartViewModel : ObservableObject
{
	/// <summary>
	/// The callback comes from whoever owns the list of parts; Remove hands it this instance so the
	/// owner can drop it.
	/// </summary>
	private readonly Action<SplitPartViewModel> remove;

	public SplitPartViewModel(PaymentMethod method, long amountCents, Action<SplitPartViewModel> remove)
	{
		this.remove = remove;
		Method = method;
		AmountCents = amountCents;
	}

	public PaymentMethod Method { get; }
	public long AmountCents { get; }
	public string MethodText => MethodLabel(Method);
	public string AmountText => Money.FromCents(AmountCents).ToDisplayString();

	/// <summary>
	/// Any method other than cash or card falls through to the generic label.
	/// </summary>
	public static string MethodLabel(PaymentMethod method) => method switch
	{
		PaymentMethod.Cash => "Efectivo",
		PaymentMethod.Card => "Tarjeta",
		_ => "Otro",
	};

	[RelayCommand]
	private void Remove() => remove(this);
}

/// <summary>The lines and method of one validated partial refund.</summary>
public sealed record RefundSelection(
	IReadOnlyList<RefundLineRequest> Lines,
	PaymentMethod Method,
	long TotalCents,
	bool IsComplete);

/// <summary>
/// One refundable product line. Quantity 0 keeps it out of the refund; the sale's
/// modifiers are returned too and only ever go back together with the product.
/// </summary>
public sealed partial class RefundLineViewModel : ObservableObject
{
	/// <summary>
	/// Invoked on every quantity change so the owner can recompute the refund, including from the
	/// constructor whenever remaining is above zero, since that assignment moves the quantity off
	/// its default of zero.
	/// </summary>
	private readonly Action _changed;

	public RefundLineViewModel(SaleLine line, int remaining, Action changed)
	{
		Line = line;
		Remaining = remaining;
		_changed = changed;
		Quantity = remaining; // a full refund is the default: return everything available
	}

	public SaleLine Line { get; }
	public string Name => Line.Name;
	public string? Details => Line.Modifiers.Count > 0
		? string.Join(", ", Line.Modifiers.Select(m => m.Name))
		: null;

	public bool HasDetails => Details is not null;
	/// <summary>
	/// The absolute value makes the sold count positive even when the line's quantity is stored as
	/// negative.
	/// </summary>
	public int Sold => Math.Abs(Line.Quantity);
	public int Remaining { get; }
	public bool IsAvailable => Remaining > 0;
	public bool IsDone => Remaining == 0;

	/// <summary>
	/// The guard compares remaining with sold, so a line with nothing refunded yet shows the count
	/// times the unit price plus all modifier prices, while a partly refunded one such as 1 of 3
	/// shows the remaining count.
	/// </summary>
	public string StatusText => Remaining switch
	{
		0 => "Ya abonada",
		var sold when sold == Sold => Sold.ToString(CultureInfo.InvariantCulture) + " × " +
			Money.FromCents(Line.UnitPriceCents + Line.Modifiers.Sum(m => m.PriceCents)).ToDisplayString(),
		_ => "Quedan " + Remaining.ToString(CultureInfo.InvariantCulture) + " de " + Sold.ToString(CultureInfo.InvariantCulture),
	};

	/// <summary>
	/// Each change re-checks whether the increment and decrement commands can run and refreshes the
	/// text and selection flags.
	/// </summary>
	[ObservableProperty]
	[NotifyCanExecuteChangedFor(nameof(IncrementCommand))]
	[NotifyCanExecuteChangedFor(nameof(DecrementCommand))]
	[NotifyPropertyChangedFor(nameof(QuantityText), nameof(IsSelected))]
	private int quantity;

	partial void OnQuantityChanged(int value) => _changed();

	public string QuantityText => Quantity.ToString(CultureInfo.InvariantCulture);
	public bool IsSelected => Quantity > 0;

	/// <summary>
	/// Increment stops at the remaining quantity, so the refund can never exceed what is still
	/// available.
	/// </summary>
	private bool CanIncrement() => Quantity < Remaining;

	[RelayCommand(CanExecute = nameof(CanIncrement))]
	private void Increment() => Quantity++;

	/// <summary>
	/// Decrement stops at zero, which means the line is left out of the refund.
	/// </summary>
	private bool CanDecrement() => Quantity > 0;

	[RelayCommand(CanExecute = nameof(CanDecrement))]
	private void Decrement() => Quantity--;

	/// <summary>
	/// Toggling a selected line clears it to zero; toggling an unselected one selects everything
	/// still remaining.
	/// </summary>
	[RelayCommand]
	private void Toggle() => Quantity = Quantity > 0 ? 0 : Remaining;
}
