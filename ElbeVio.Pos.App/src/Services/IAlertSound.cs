namespace ElbeVio.Pos.App.Services;

/// <summary>Aviso sonoro de una orden entrante (la implementación es <see cref="SystemAlertSound"/>).</summary>
public interface IAlertSound
{
    void NewOrder();
}
