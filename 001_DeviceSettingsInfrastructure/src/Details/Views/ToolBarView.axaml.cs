/*
 * Code-behind for the toolbar view; its constructor only loads the markup layout of four image
 * buttons.
 */
using Avalonia.Controls;

namespace DeviceSettings.Infrastructure.Details.Views;

/// <summary>
/// Interaction logic for ToolBarView.axaml
/// </summary>
public partial class ToolBarView : UserControl
{    
    public ToolBarView()
    {
        InitializeComponent();
    }
}
