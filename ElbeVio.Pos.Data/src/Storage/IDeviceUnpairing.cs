namespace ElbeVio.Pos.Data.Storage;

/// <summary>
/// Borra todo el estado local que depende del terminal emparejado (lo
/// operativo, lo fiscal, las cajas de venta) y deja solo lo que el
/// emparejamiento necesita para renacer: la cuenta de sync, los eventos
/// (auditoría) y la clave. La cola de sync y el tombstone volvieron aquí
/// en el PV1-37: con el emparejamiento reutilizable no debe quedar nada
/// del vínculo anterior.
/// </summary>
public interface IDeviceUnpairing
{
    /// <summary>
    /// The performedBy value names the person who ran the unpairing.
    /// </summary>
    Task UnpairLocallyAsync(string performedBy, CancellationToken cancellationToken = default);
}
