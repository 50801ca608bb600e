/*
 * Avalonia user control whose only behaviour is loading its markup.
 */
using Avalonia.Controls;

namespace ElbeVio.Pos.App.Views
{
    public partial class StartupView : UserControl
    {
        public StartupView()
        {
            // Named child controls are set only after this call.
            InitializeComponent();
        }
    }
}
