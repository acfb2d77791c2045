/*
 * Avalonia user control whose constructor builds its layout from XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DeviceSettings.Infrastructure.Details.Views
{
    public partial class InputOutputConfigurationView : UserControl
    {
        public InputOutputConfigurationView()
        {
            // Loads the markup and creates its child controls.
            InitializeComponent();
        }
    }
}
