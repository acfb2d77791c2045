/*
 * Loads the control's XAML markup at construction, so its layout and bindings exist. The
 * parameter grid's source and columns are built here from the cell templates in the grid's
 * resources, since the grid takes neither items nor column definitions from XAML.
 */
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using DeviceSettings.Infrastructure.Adapters.ViewModels;
using TextResources = DeviceSettings.Infrastructure.Properties.Resources;


namespace DeviceSettings.Infrastructure.Details.Views;

public partial class InputOutputConfigurationView : UserControl {
  public InputOutputConfigurationView() {
    InitializeComponent();
  }

  /// <summary>
  /// Each grid keeps one source for its settings entry, whose items follow the entry's Parameters.
  /// </summary>
  private void OnParametersDataContextChanged(object? sender, EventArgs e) {
    if (sender is not TreeDataGrid { DataContext: InputOutputSettingsViewModel settings } grid) return;
    var source = grid.Source as HierarchicalTreeDataGridSource<object> ?? CreateSource();
    source.Items = settings.Parameters;
    grid.Source = source;
    settings.PropertyChanged += (_, args) => {
      if (args.PropertyName == nameof(InputOutputSettingsViewModel.Parameters) && grid.DataContext == settings) source.Items = settings.Parameters;
    };
  }

  private static HierarchicalTreeDataGridSource<object> CreateSource() {
    static TemplateColumnOptions<object> Options(double minWidth, bool canUserResize = true) =>
      new() { MinWidth = new GridLength(minWidth), CanUserResizeColumn = canUserResize };

    return new HierarchicalTreeDataGridSource<object>(Array.Empty<object>()) {
      Columns = {
        new HierarchicalExpanderColumn<object>(
          new TemplateColumn<object>(TextResources.Parameter, "ParameterName", null, new GridLength(200), Options(150)),
          parameter => (parameter as BitMaskParameterViewModel)?.BitParameters,
          parameter => parameter is BitMaskParameterViewModel,
          parameter => ((BitMaskParameterViewModel)parameter).IsExpanded),
        new TemplateColumn<object>(TextResources.ValueOrVariable, "ParameterValue", "ParameterEditValue", new GridLength(200), Options(200)),
        new TemplateColumn<object>(TextResources.ModeType, "ParameterMode", null, new GridLength(200), Options(150)),
        new TemplateColumn<object>(TextResources.DataType, "ParameterDataType", null, new GridLength(200), Options(150)),
        new TemplateColumn<object>(TextResources.DefaultValue, "ParameterDefaultValue", null, new GridLength(200), Options(150)),
        new TemplateColumn<object>(TextResources.MinMaxValues, "ParameterMinMaxValues", null, new GridLength(200), Options(150)),
        new TemplateColumn<object>(TextResources.Description, "ParameterDescription", "ParameterEditDescription", GridLength.Star, Options(200, false)),
      },
    };
  }
}
