namespace ElbeVio.Pos.Sync;

/// <summary>
/// Latest snapshot of the kitchen-printer drain worker:
/// whether at least one kitchen printer (effective target set) printed its last drained
/// docket, plus a short failure message when there's a gap. Drives the footer pill.
/// </summary>
public interface IPrinterHealth
{
    (bool AnyOk, string Message) Current { get; }
}
