/*
 * The plug-in's view mapping: draws the device editor tab and its input/output panel with their
 * views, the presenter being the view's data context.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using DeviceSettings.Infrastructure.Adapters.Presenters;

namespace DeviceSettings.Infrastructure.Details.Views;

public sealed class ViewLocator : IDataTemplate
{
    public Control? Build(object? param) => param switch
    {
        DeviceEditorPresenter => new DeviceEditorView(),
        InputOutputConfigurationPresenter => new InputOutputConfigurationView(),
        _ => null,
    };

    public bool Match(object? data) => data is DeviceEditorPresenter or InputOutputConfigurationPresenter;
}
