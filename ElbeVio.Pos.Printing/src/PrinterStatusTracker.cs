using System;
using System.Threading;

namespace ElbeVio.Pos.Printing;

/// <see cref="IPrinterStatusProvider"/>
/// <remarks>
/// The last print outcome with the time of that attempt. Before anything has
/// printed, <see cref="Ok"/> is <c>true</c> and <see cref="Message"/> and
/// <see cref="LastAttemptAt"/> are <c>null</c>.
/// </remarks>
public sealed record PrinterStatus(bool Ok, string Message, DateTimeOffset? LastAttemptAt)
{
	/// <summary>Nothing printed yet: OK, no message, no time.</summary>
	public static PrinterStatus Unknown { get; } = new(Ok: true, Message: null, LastAttemptAt: null);
}

/// <summary>
/// Tracks the last print outcome and notifies subscribers when it changes.
/// </summary>
/// <remarks>
/// <see cref="Current"/> is an atomic snapshot read (thread-safe). Consumers
/// that must update screens subscribe to <see cref="Changed"/> and marshal to
/// the UI thread themselves. Raises only on a status <em>change</em>, so a
/// printer that keeps failing with the same error does not spam watchers.
/// </remarks>
public sealed class PrinterStatusTracker : IPrinterStatusProvider
{
	private TimeProvider clock;
	private PrinterStatus _current;

	/// <param name="clock">Stamps the last attempt.</param>
	public PrinterStatusTracker(TimeProvider clock)
	{
		this.clock = clock;
		// Starts as Unknown, which counts as OK, so a first successful print raises no event and a
		// first failure does.
		_current = PrinterStatus.Unknown;
	}

	/// <summary>The current status. Atomic read.</summary>
	public PrinterStatus Current => Volatile.Read(in _current);

	/// <summary>Raised only when the printer went OK↔failing or its message changed.</summary>
	public event EventHandler<PrinterStatus> Changed;

	/// <summary>
	/// Reports a print outcome from a transport or a document print.
	/// </summary>
	/// <param name="result">The outcome of one transport call.</param>
	public void Report(PrintResult result)
	{
		ArgumentNullException.ThrowIfNull(result);
		// A success clears the message, so two successes compare equal and a recovery after any
		// error always raises Changed.
		var next = new PrinterStatus(result.Ok, result.Ok ? null : result.Error, clock.GetUtcNow());
		// The swap and the read of the previous value happen as one atomic step, so two concurrent
		// reports cannot both miss a change.
		var previous = Interlocked.Exchange(ref _current, next);
		// String equality here: the same error text repeated does not raise, but a different text
		// does even while still failing.
		if (previous.Ok != next.Ok || previous.Message != next.Message)
			Changed?.Invoke(this, next);
	}
}
