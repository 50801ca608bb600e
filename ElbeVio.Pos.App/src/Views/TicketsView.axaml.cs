/*
 * Loads the tickets view and sets its list's row template.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Platform;

namespace ElbeVio.Pos.App.Views;

public partial class TicketsView : UserControl
{
    public TicketsView()
    {
        // Must run first so TicketsList exists.
        InitializeComponent();
        TicketsList.ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)TicketRowBuilder.BuildTicketRow(null!));
    }
}
