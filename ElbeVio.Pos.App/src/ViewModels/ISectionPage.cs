namespace ElbeVio.Pos.App.ViewModels;

/// <summary>Las secciones de la barra de navegación.</summary>
public enum PosSection
{
    Sale,
    Tables,
    ServerOrders,
    Tickets,
    Cash,
    Settings,
}

/// <summary>Una pantalla de la barra de navegación: con ella la barra se muestra y marca su sección.</summary>
public interface ISectionPage
{
    PosSection Section { get; }
}

/// <summary>Un diálogo que arranca su trabajo en cuanto se muestra.</summary>
public interface INavigationAwareDialog
{
    Task OnShownAsync();
}

/// <summary>Una pantalla o diálogo con teclado numérico: la ventana le pasa los dígitos, el borrado y el Intro del teclado físico.</summary>
public interface IKeypadHost
{
    NumericEntry? KeypadEntry { get; }
}
