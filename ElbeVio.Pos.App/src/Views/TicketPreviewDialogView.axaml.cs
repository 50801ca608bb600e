/*
 * Limits the preview scroll area's height to fit its top-level window when the view joins the
 * visual tree.
 */
namespace ElbeVio.Pos.App.Views;

using System;
using Avalonia.Controls;

public partial class TicketPreviewDialogView : UserControl
{
    public TicketPreviewDialogView() => InitializeComponent();

    protected override void OnAttachedToVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);
        var top = Avalonia.Controls.TopLevel.GetTopLevel(this);
        // For example, a 900-pixel client gives 570, and clients under 590 get 260.
        if (top is not null) PreviewDialogScroll.MaxHeight = Math.Max(260, top.ClientSize.Height - 330);
    }
}
