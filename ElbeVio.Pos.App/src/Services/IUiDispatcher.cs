namespace ElbeVio.Pos.App.Services;

/// <summary>Lleva el trabajo al hilo de la interfaz (la implementación real es <see cref="AvaloniaUiDispatcher"/>).</summary>
public interface IUiDispatcher
{
    void Post(Action action);
}
