using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Data.Storage;

/// <summary>
/// PV1-42 (Gestión de perdidas de ventas): lee el «resume» del numerador del
/// servidor (último código numérico + último servidor + máx. TSYSMODIFIED) y
/// detecta si el servidor va por delante del dispositivo, cruzándolo con la
/// monotonía local de <c>last_numeric_code</c>.
/// </summary>
public interface INumberingResume
{
    /// <summary>
    /// null si el numerador del servidor está al día (no hay pérdida); si va por
    /// delante, el aviso de recuperación. Sin red o sin emparejar, null en silencio.
    /// </summary>
    /// <exception cref="DeviceNumberingException">Identidad fiscal del dispositivo cambiada.</exception>
    Task<string?> DetectServerAheadAsync(
        TerminalResume resume,
        CancellationToken cancellationToken = default);
}
