/*
 * Avalonia user control that builds its visual tree by loading its XAML markup at runtime when it
 * is constructed.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.Core;

namespace ElbeVio.Pos.App.Views;

/// <summary>
/// Binds to UpdatesViewModel with compiled bindings, so renamed view-model properties fail the
/// build.
/// </summary>
public partial class AboutUpdatesPanel : UserControl
{
    public AboutUpdatesPanel()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Loading XAML at runtime relies on reflection and dynamic code, which the trimming and AOT
    /// analyzers flag, so these attributes silence both warnings for this method only.
    /// </summary>
    [UnconditionalSuppressMessage(
        "Trimming",
        "IL2026:RequiresUnreferencedCode",
        Justification = "Loads XAML at runtime in the source-built desktop app.")]
    [UnconditionalSuppressMessage(
        "AOT",
        "IL3050:RequiresDynamicCode",
        Justification = "Loads XAML at runtime in the source-built desktop app.")]
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
