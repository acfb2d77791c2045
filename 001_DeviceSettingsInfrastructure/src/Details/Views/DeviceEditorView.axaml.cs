/*
 * Avalonia user control whose constructor loads its paired markup layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DeviceSettings.Infrastructure.Details.Views;

public partial class DeviceEditorView : UserControl
{
    public DeviceEditorView()
    {
        // Controls declared in the markup exist only after this call.
        InitializeComponent();
    }
}
