namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Reason tokens carried alongside <see cref="PosStreamEvents"/>.
/// </summary>
public static class PosStreamReasons
{
    /// <summary>
    /// Lowercase token carried beside a stream event to say why it fired.
    /// </summary>
    public const string WhatsappHandoff = "whatsapp_handoff";
}
