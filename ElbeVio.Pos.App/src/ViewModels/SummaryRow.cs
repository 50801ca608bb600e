namespace ElbeVio.Pos.App.ViewModels;

/// <summary>One label/value line of a summary, optionally emphasised.</summary>
public sealed record SummaryRow(string Label, string Value, bool IsStrong = false);
