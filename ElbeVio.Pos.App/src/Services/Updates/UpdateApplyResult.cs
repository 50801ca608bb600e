namespace ElbeVio.Pos.App.Services.Updates;

/// <summary>Outcome of trying to apply a staged update, decided at cash-close time.</summary>
/// <param name="Started"><b>true</b> when the app is being replaced.</param>
/// <param name="Blockers">Why not, if <paramref name="Started"/> is false.</param>
/// <param name="Message">Operator message; <b>null</b> when the result speaks for itself.</param>
public sealed record UpdateApplyResult(bool Started, UpdateBlockers? Blockers = null, string? Message = null);
