/*
 * Code-behind for the toolbar view; construction only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace DeviceSettings.Infrastructure.Details.Views;

public partial class ToolBarView : UserControl
{
    public ToolBarView()
    {
        InitializeComponent();
    }
}
