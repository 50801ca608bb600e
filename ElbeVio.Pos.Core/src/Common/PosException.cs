namespace ElbeVio.Pos.Core;

/// <summary>Error de negocio del TPV con un código estable (<see cref="Code"/>) y un mensaje para el usuario.</summary>
public class PosException : Exception
{
    public PosException(string code, string message) : base(message) => Code = code;

    public PosException(string code, string message, Exception? innerException) : base(message, innerException) => Code = code;

    /// <summary>Código estable del error, p. ej. <c>CASH_INVALID</c>.</summary>
    public string Code { get; }
}

/// <summary>No hay ninguna sesión de caja abierta para emitir o registrar.</summary>
public sealed class NoOpenCashSessionException(string message) : PosException("NO_OPEN_CASH_SESSION", message);

/// <summary>El equipo no está emparejado con el servidor.</summary>
public sealed class DeviceNotPairedException()
    : PosException("DEVICE_NOT_PAIRED", "Este equipo no está emparejado con el servidor.");

/// <summary>La numeración está bloqueada por un conflicto con el servidor.</summary>
public sealed class NumberingConflictException(string invoiceNumber, string code)
    : PosException(code, $"La numeración está bloqueada por un conflicto en {invoiceNumber}. Avisa a soporte antes de seguir emitiendo.")
{
    public string InvoiceNumber { get; } = invoiceNumber;
}

/// <summary>La serie ha agotado sus números en el año fiscal.</summary>
public sealed class InvoiceSequenceExhaustedException(string series, int fiscalYear)
    : PosException("INVOICE_SEQUENCE_EXHAUSTED", $"La serie {series} no tiene más números en {fiscalYear}.");
