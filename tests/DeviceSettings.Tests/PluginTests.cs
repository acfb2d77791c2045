/*
 * Drives the device settings plugin through a headless Avalonia UI. Each test builds a Plugin
 * fixture in a using block and creates a device. It then checks the device file written under the
 * project folder, the editor tab's visual tree, or an edit-and-save round trip. File contents and
 * the tab title are polled with Plugin.WaitUntil rather than read once. Every test ends by
 * asserting that plugin.Errors stayed empty.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using DeviceSettings.Infrastructure.Adapters.ViewModels;
using DeviceSettings.Infrastructure.Details.Views;
using EditorModule.Messages.Commands;
using EditorModule.MessageSystem;

namespace DeviceSettings.Tests;

public class PluginTests
{
    [AvaloniaFact]
    public void Create_writes_the_device_file()
    {
        using var plugin = new Plugin();

        plugin.CreateDevice();

        var file = Path.Combine(plugin.ProjectFolder, "Device", "Device1.json");
        // The test passes only once the device file holds the bitMaskParameter key, not merely
        // once the file exists.
        Plugin.WaitUntil(() => Plugin.ReadFile(file).Contains("\"bitMaskParameter\""));
        Assert.Empty(plugin.Errors);
    }

    [AvaloniaFact]
    public void The_tab_shows_the_groups_and_the_first_groups_parameters()
    {
        using var plugin = new Plugin();
        // OpenTab takes the UId returned by CreateDevice and returns both the presenter and the
        // window that hosts the editor view.
        var (presenter, window) = plugin.OpenTab(plugin.CreateDevice());

        var view = window.GetVisualDescendants().OfType<DeviceEditorView>().Single();
        var groups = view.GetVisualDescendants().OfType<TreeView>().Single().Items.Cast<ConfigurationGroupViewModel>().ToList();
        Assert.Equal(["CPU settings", "I/O module slot", "Communication"], groups.Select(g => g.DisplayName));

        var grids = view.GetVisualDescendants().OfType<InputOutputConfigurationView>().Single()
            .GetVisualDescendants().OfType<TreeDataGrid>().ToList();
        // The input/output view holds exactly two grids, and grids[0] carries the first group's
        // parameters.
        Assert.Equal(2, grids.Count);
        Assert.Contains(grids[0].Rows!.Select(r => r.Model).OfType<BaseParameterViewModel>(), p => p.Name == "Cycle time, ms" && p.DefaultValue == "10");
        Assert.Equal("Device1", presenter.Title);
        Assert.Empty(plugin.Errors);
    }

    [AvaloniaFact]
    public void Save_writes_the_edited_value_and_clears_the_title_star()
    {
        using var plugin = new Plugin();
        var componentUId = plugin.CreateDevice();
        var (presenter, _) = plugin.OpenTab(componentUId);
        var cycleTime = presenter.InputOutputPresenter.ViewModel.Settings.SelectMany(s => s.Parameters).Single(p => p.Name == "Cycle time, ms");

        cycleTime.Value = "25";
        // The trailing star on the title is the dirty marker this edit is expected to produce.
        presenter.InputOutputPresenter.ChangeParameterValueCommand.Execute(cycleTime);
        Plugin.WaitUntil(() => presenter.Title.EndsWith('*'));

        // The save goes through the message system for the same component UId.
        var result = plugin.Send<SuccessfulResult>(channel => new SaveComponentCommand(channel) { ComponentUId = componentUId });

        Assert.IsAssignableFrom<SuccessfulResult>(result);
        Plugin.WaitUntil(() => presenter.Title == "Device1");
        // The value is stored as the JSON string "25".
        Plugin.WaitUntil(() => Plugin.ReadFile(Path.Combine(plugin.ProjectFolder, "Device", "Device1.json")).Contains("\"25\""));
        Assert.Empty(plugin.Errors);
    }
}
