namespace ElbeVio.Pos.App.ViewModels;

/// <summary>KPI compacto del panel Turno.</summary>
public sealed record ShiftKpi(string Label, string Value, string? Detail = null);

/// <summary>Barra horizontal compacta del panel Turno.</summary>
public sealed record ShiftBar(string Label, string ValueText, string CountText, double Percent);
