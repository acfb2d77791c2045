/*
 * Loads the control's XAML markup at construction, so its layout and bindings exist.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System.Diagnostics.CodeAnalysis;


namespace DeviceSettings.Infrastructure.Details.Views;

public class InputOutputConfigurationView : UserControl {
  public InputOutputConfigurationView() {
    InitializeComponent();
  }

  /// <summary>
  /// Passing false skips loading and leaves the control without its markup-defined content.
  /// </summary>
  [ExcludeFromCodeCoverage]
  public void InitializeComponent(bool loadXaml = true) {
    if (loadXaml) AvaloniaXamlLoader.Load(this);
  }
}
