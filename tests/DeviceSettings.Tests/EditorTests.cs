using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Messages.PresenterManager;
using DeviceSettings.Infrastructure.Adapters.Presenters;
using DeviceSettings.Infrastructure.Adapters.ViewModels;
using EditorModule.Messages.Commands;
using EditorModule.MessageSystem;
using Ninject;

namespace DeviceSettings.Tests;

public class EditorTests
{
    private static ConfigurationGroupViewModel Group(DeviceEditorPresenter presenter, string name) =>
        presenter.ViewModel.ConfigurationGroups.Single(g => g.DisplayName == name);

    private static SelectionChangedEventArgs Selection(object removed, object added) =>
        new(SelectingItemsControl.SelectionChangedEvent, new[] { removed }, new[] { added });

    [AvaloniaFact]
    public void Picking_a_group_shows_its_settings()
    {
        using var plugin = new Plugin();
        var (presenter, _) = plugin.OpenTab(plugin.CreateDevice());

        presenter.EditConfigurationCommand.Execute(Group(presenter, "Communication"));
        Plugin.WaitUntil(() => true);

        Assert.Equal(["Network"], presenter.InputOutputPresenter.ViewModel.Settings.Select(s => s.Name));
    }

    [AvaloniaTheory]
    [InlineData("slot")]
    [InlineData("Slot")]
    public void Changing_a_configuration_shows_its_settings_and_modes_and_switching_back_works(string slotType)
    {
        using var plugin = new Plugin();
        var catalog = Plugin.Catalog(text => text.Replace("\"Type\": \"slot\"", $"\"Type\": \"{slotType}\""));
        var (presenter, _) = plugin.OpenTab(plugin.CreateDevice(catalog: catalog));
        var slot = Group(presenter, "I/O module slot");
        presenter.EditConfigurationCommand.Execute(slot);
        var digital = slot.Configurations.Single(c => c.ConfigurationId == "io_digital");
        var analog = slot.Configurations.Single(c => c.ConfigurationId == "io_analog");
        Assert.DoesNotContain(slot.Settings, s => s.Name == "Measuring mode");

        presenter.ChangeConfigurationCommand.Execute(Selection(digital, analog));
        Plugin.WaitUntil(() => slot.CurrentConfigurationId == "io_analog");

        Assert.Equal(["Analog inputs", "Measuring mode", "Settings", "Slot settings"], slot.Settings.Select(s => s.Name).Order());
        Assert.Equal(["Voltage 0..10 V", "Current 4..20 mA"], slot.Settings.Single(s => s.Name == "Measuring mode").Modes.Select(m => m.Name).OrderDescending());

        presenter.ChangeConfigurationCommand.Execute(Selection(analog, digital));
        Plugin.WaitUntil(() => slot.CurrentConfigurationId == "io_digital");

        Assert.Equal(["Inputs", "Outputs", "Slot settings"], slot.Settings.Select(s => s.Name).Order());
        Assert.Empty(plugin.Errors);
    }

    [AvaloniaFact]
    public void Changing_a_mode_shows_that_modes_parameters()
    {
        using var plugin = new Plugin();
        var (presenter, _) = plugin.OpenTab(plugin.CreateDevice());
        var slot = Group(presenter, "I/O module slot");
        presenter.EditConfigurationCommand.Execute(slot);
        presenter.ChangeConfigurationCommand.Execute(Selection(slot.Configurations.Single(c => c.ConfigurationId == "io_digital"), slot.Configurations.Single(c => c.ConfigurationId == "io_analog")));
        Plugin.WaitUntil(() => slot.Settings.Any(s => s.Name == "Measuring mode"));
        var modes = slot.Settings.Single(s => s.Name == "Measuring mode");

        presenter.InputOutputPresenter.ChangeInputOutputModeCommand.Execute(Selection(modes.CurrentMode!, modes.Modes.Single(m => m.Id == "mode_current")));
        Plugin.WaitUntil(() => modes.CurrentMode!.Id == "mode_current");

        Assert.Equal(["Lower limit, mA", "Measured current", "Wire break detection"], modes.Parameters.Select(p => p.Name));
        Assert.Empty(plugin.Errors);

        // A cleared selection holds no mode: the error goes to the host's error handler, the mode stays.
        presenter.InputOutputPresenter.ChangeInputOutputModeCommand.Execute(
            new SelectionChangedEventArgs(SelectingItemsControl.SelectionChangedEvent, new[] { modes.CurrentMode! }, Array.Empty<object>()));
        Plugin.WaitUntil(() => plugin.Errors.Count == 1);

        Assert.IsType<InvalidOperationException>(Assert.Single(plugin.Errors));
        Assert.Equal("mode_current", modes.CurrentMode!.Id);
    }

    [AvaloniaFact]
    public void Editing_a_value_and_a_bit_stores_them_and_the_diagnostics_follow()
    {
        using var plugin = new Plugin();
        var componentUId = plugin.CreateDevice();
        var (presenter, _) = plugin.OpenTab(componentUId);

        plugin.EditValue(presenter, "Cycle time, ms", "5000");
        Plugin.WaitUntil(() => presenter.Shown("Cycle time, ms").Diagnostics.Any(d => d.Type == DiagnosticType.Error));
        Assert.True(Group(presenter, "CPU settings").HasErrors);

        plugin.EditValue(presenter, "Cycle time, ms", "25");
        Plugin.WaitUntil(() => presenter.Shown("Cycle time, ms").Diagnostics.IsEmpty);
        plugin.EditValue(presenter, "Retain memory", "TRUE");

        Assert.Equal(new Dictionary<string, string?> { ["/Device_Cpu:1"] = "25", ["/Device_Cpu:4.1"] = "TRUE" }, plugin.Build(componentUId));
        Assert.False(Group(presenter, "CPU settings").HasErrors);
    }

    [AvaloniaFact]
    public void A_writing_mask_with_a_value_and_a_bit_value_shows_the_multiple_entry_error_until_fixed()
    {
        using var plugin = new Plugin();
        var (presenter, _) = plugin.OpenTab(plugin.CreateDevice());
        var mask = (BitMaskParameterViewModel)presenter.Shown("Options");

        plugin.EditValue(presenter, "Options", "3");
        plugin.EditValue(presenter, "Log errors", "TRUE");
        Plugin.WaitUntil(() => mask.HasBitErrors && mask.Diagnostics.Any(d => d.Type == DiagnosticType.Error));
        Assert.Contains(presenter.Shown("Log errors").Diagnostics, d => d.Type == DiagnosticType.Error);

        plugin.EditValue(presenter, "Options", "");
        Plugin.WaitUntil(() => !mask.HasBitErrors && mask.Diagnostics.IsEmpty);
    }

    [AvaloniaFact]
    public void Descriptions_of_a_parameter_and_a_bit_are_stored()
    {
        using var plugin = new Plugin();
        var componentUId = plugin.CreateDevice();
        var (presenter, _) = plugin.OpenTab(componentUId);
        var file = Path.Combine(plugin.ProjectFolder, "Device", "Device1.json");
        foreach (var (name, description) in new[] { ("Watchdog", "watch it"), ("Auto start", "on power up") })
        {
            presenter.EditDescription(name, description);

            plugin.Send<SuccessfulResult>(channel => new SaveComponentCommand(channel) { ComponentUId = componentUId });

            Plugin.WaitUntil(() => Plugin.ReadFile(file).Contains(description) && presenter.Title == "Device1");
        }
        Assert.Contains("watch it", Plugin.ReadFile(file));
    }

    [AvaloniaFact]
    public void The_expanded_state_of_a_bit_mask_stays_when_the_tab_opens_again()
    {
        using var plugin = new Plugin();
        var componentUId = plugin.CreateDevice();
        var (presenter, window) = plugin.OpenTab(componentUId);

        var source = window.GetVisualDescendants().OfType<TreeDataGrid>().Select(g => g.Source).OfType<HierarchicalTreeDataGridSource<object>>()
            .Single(s => s.Items.Contains(presenter.Shown("Options")));
        source.Expand(new IndexPath(source.Items.ToList().IndexOf(presenter.Shown("Options"))));
        Plugin.WaitUntil(() => ((BitMaskParameterViewModel)presenter.Shown("Options")).IsExpanded);
        Assert.True(presenter.OnClose());
        window.Close();

        var (reopened, _) = plugin.OpenTab(componentUId);
        Assert.True(((BitMaskParameterViewModel)reopened.Shown("Options")).IsExpanded);
    }

    [AvaloniaFact]
    public void A_reopened_tab_still_shows_its_unsaved_changes_with_a_star()
    {
        using var plugin = new Plugin();
        var componentUId = plugin.CreateDevice();
        var (presenter, window) = plugin.OpenTab(componentUId);
        plugin.EditValue(presenter, "Cycle time, ms", "25");
        Assert.True(presenter.OnClose());
        window.Close();

        var (reopened, _) = plugin.OpenTab(componentUId, saved: false);

        Assert.Equal("Device1*", reopened.Title);
    }

    [AvaloniaFact]
    public void Typing_in_a_value_box_offers_the_completions_of_its_type()
    {
        using var plugin = new Plugin();
        var (presenter, _) = plugin.OpenTab(plugin.CreateDevice());

        presenter.InputOutputPresenter.UpdateCompletionListCommand.Execute(((object)presenter.Shown("Watchdog"), "t", 1u));
        Plugin.WaitUntil(() => presenter.InputOutputPresenter.CompletionViewModel.CompletionItems?.Count > 0);

        Assert.Equal(["TRUE"], presenter.InputOutputPresenter.CompletionViewModel.CompletionItems.Select(i => i.Name));
    }

    [AvaloniaFact]
    public void Closing_the_tab_removes_its_presenter()
    {
        using var plugin = new Plugin();
        var componentUId = plugin.CreateDevice();
        var (presenter, _) = plugin.OpenTab(componentUId);

        Assert.True(presenter.OnClose());

        var manager = plugin.Kernel.GetAll<AgentModel.Contract.IReplyAgent>().Single();
        Plugin.WaitUntil(() => Plugin.Wait(manager.Ask<DeviceEditorPresenter>(new GetPresenterByComponentUId(componentUId))) is null);
    }
}
