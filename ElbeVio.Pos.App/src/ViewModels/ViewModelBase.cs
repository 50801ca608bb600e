using CommunityToolkit.Mvvm.ComponentModel;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>Base de los ViewModels: probables sin UI y compatibles con trimming.</summary>
public abstract class ViewModelBase : ObservableObject;
