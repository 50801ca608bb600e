namespace ElbeVio.Pos.Data.Storage;

/// <summary>Backup opaco de la cesta del cajero.</summary>
public 
sealed record 
CartBackup(string TpvUserId, int ItemCount, long TotalCents, string PayloadJson)
{
    /// <summary>Mesa a la que está ligada la cesta, o null.</summary>
    public string? TableId { get; init; }

    /// <summary>Nombre de la mesa en la que está la cesta (snapshot), o null si la cesta no está ligada.</summary>
    public string? TableName { get; init; }

    /// <summary>Venta que se está cobrando, o null si no hay un cobro en curso.</summary>
    public string? ChargingSaleId { get; init; }
}
