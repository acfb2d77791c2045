/*
 * Tests that drive the device settings plug-in through the host's command messages, headlessly
 * under Avalonia, using the Plugin helper. Each test builds its own Plugin, with its own kernel
 * and temporary project folder, and disposes it at the end. Most tests follow one order: create a
 * device, open its tab, edit values through the presenter, then send a host command such as build,
 * save, open, verify, rollback, reset or online mode. They check the typed reply, the events the
 * host receives and that the error queue stays empty.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using DeviceSettings.Infrastructure.Adapters.ViewModels;
using EditorModule.Messages.CommandResults;
using EditorModule.Messages.CommandResults.OnlineMode;
using EditorModule.Messages.Commands;
using EditorModule.Messages.Commands.OnlineMode;
using EditorModule.Messages.Events;
using EditorModule.MessageSystem;

namespace DeviceSettings.Tests;

public class HostCommandTests
{
    [AvaloniaFact]
    public void Build_gives_the_build_tree_with_the_edited_value()
    {
        using var plugin = new Plugin();
        var componentUId = plugin.CreateDevice();
        var (presenter, _) = plugin.OpenTab(componentUId);
        plugin.EditValue(presenter, "Cycle time, ms", "25");

        var values = plugin.Build(componentUId);

        // Dictionary equality requires this to be the only entry. The key is Build's path form
        // "/Name:" followed by the parameter id, so the edited value sits in nested component
        // Device_Cpu under id 1.
        Assert.Equal(new Dictionary<string, string?> { ["/Device_Cpu:1"] = "25" }, values);
        Assert.Empty(plugin.Errors);
    }

    [AvaloniaFact]
    public void Build_reports_a_user_project_error_while_a_value_has_an_error()
    {
        using var plugin = new Plugin();
        var componentUId = plugin.CreateDevice();
        var (presenter, _) = plugin.OpenTab(componentUId);
        plugin.EditValue(presenter, "Cycle time, ms", "5000");

        // Send returns whatever result the reply carries, so a result other than the requested
        // BuildComponentResult can be asserted here.
        var result = plugin.Send<BuildComponentResult>(channel => new BuildComponentCommand(channel) { ComponentUId = componentUId });

        Assert.IsType<UserProjectErrorResult>(result);
    }

    [AvaloniaFact]
    public void Open_from_file_shows_the_saved_values_bits_and_descriptions()
    {
        string file;
        // The first plug-in saves and is disposed before the second one starts, so the second can
        // only see these values by reading the saved file.
        using (var first = new Plugin())
        {
            var componentUId = first.CreateDevice();
            var (presenter, _) = first.OpenTab(componentUId);
            // The description is edited first because EditDescription waits for the title's star,
            // which only appears while the tab has no unsaved change.
            presenter.EditDescription("Watchdog", "checked");
            first.EditValue(presenter, "Cycle time, ms", "25");
            first.EditValue(presenter, "Log errors", "TRUE");
            first.Send<SuccessfulResult>(channel => new SaveComponentCommand(channel) { ComponentUId = componentUId });
            file = Path.Combine(first.ProjectFolder, "Device", "Device1.json");
            // The save reply can arrive before the file is fully written; ReadFile gives ""
            // meanwhile, so this polls until the description shows up in the text.
            Plugin.WaitUntil(() => Plugin.ReadFile(file).Contains("checked"));
        }

        using var plugin = new Plugin();
        // A fresh id, so the opened component cannot collide with any id the first plug-in used.
        var openedUId = Guid.NewGuid();
        var result = plugin.Send<SuccessfulResult>(channel => new OpenComponentFromFileCommand(channel)
        {
            ComponentUId = openedUId, FileNames = [file], TargetComponents = Plugin.Catalog(),
        });

        Assert.IsType<OpenComponentFromFileResult>(result);
        var (opened, _) = plugin.OpenTab(openedUId);
        var parameters = opened.InputOutputPresenter.ViewModel.Settings.SelectMany(s => s.Parameters).ToList();
        Assert.Equal("25", parameters.Single(p => p.Name == "Cycle time, ms").Value);
        Assert.Equal("checked", parameters.Single(p => p.Name == "Watchdog").Description);
        // The bit is not among the top-level parameters; it is reached through the single bit
        // mask's BitParameters.
        Assert.Equal("TRUE", parameters.OfType<BitMaskParameterViewModel>().Single().BitParameters.Single(b => b.Name == "Log errors").Value);
        Assert.Empty(plugin.Errors);
    }

    [AvaloniaFact]
    public void Verify_reports_an_error_event_for_a_bit_mask_with_a_multiple_entry()
    {
        using var plugin = new Plugin();
        var componentUId = plugin.CreateDevice();
        var (presenter, _) = plugin.OpenTab(componentUId);
        plugin.EditValue(presenter, "Options", "3");
        plugin.EditValue(presenter, "Log errors", "TRUE");
        // Clearing the queue makes the wait below see only events raised after Verify, not the
        // ones produced by the edits.
        plugin.Events.Clear();

        var result = plugin.Send<SuccessfulResult>(channel => new VerifyComponentCommand(channel) { ComponentUId = componentUId });

        // Verify still replies with success; the problem is reported separately as a
        // ComponentErrorDetectedEvent, which may arrive after the reply.
        Assert.IsAssignableFrom<SuccessfulResult>(result);
        Plugin.WaitUntil(() => plugin.Events.OfType<ComponentErrorDetectedEvent>().Any());
    }

    [AvaloniaFact]
    public void Rollback_brings_back_the_saved_values()
    {
        using var plugin = new Plugin();
        var componentUId = plugin.CreateDevice();
        var (presenter, _) = plugin.OpenTab(componentUId);
        plugin.EditValue(presenter, "Cycle time, ms", "25");

        var result = plugin.Send<RollbackComponentChangesResult>(channel => new RollbackComponentChangesCommand(channel) { ComponentUId = componentUId });

        Assert.IsType<RollbackComponentChangesResult>(result);
        // No build entry holds "25" any more, so the rollback dropped the unsaved edit.
        Assert.DoesNotContain(plugin.Build(componentUId), v => v.Value == "25");
        Assert.Empty(plugin.Errors);
    }

    [AvaloniaFact]
    public void Reset_clears_the_plugins_devices()
    {
        using var plugin = new Plugin();
        var componentUId = plugin.CreateDevice();

        var result = plugin.Send<SuccessfulResult>(channel => new ResetCommand(channel));

        Assert.IsAssignableFrom<SuccessfulResult>(result);
        // After Reset the old id no longer builds, so the reply is some other CommandResult.
        Assert.IsNotType<BuildComponentResult>(plugin.Send<BuildComponentResult>(channel => new BuildComponentCommand(channel) { ComponentUId = componentUId }));
    }

    [AvaloniaFact]
    public void A_second_device_in_the_same_project_gets_and_saves_its_own_parameters()
    {
        using var plugin = new Plugin();
        var first = plugin.CreateDevice();
        var second = plugin.CreateDevice("Device2");
        var (presenter, _) = plugin.OpenTab(second);
        plugin.EditValue(presenter, "Cycle time, ms", "25");

        plugin.Send<SuccessfulResult>(channel => new SaveComponentCommand(channel) { ComponentUId = second });

        Plugin.WaitUntil(() => Plugin.ReadFile(Path.Combine(plugin.ProjectFolder, "Device", "Device2.json")).Contains("\"25\""));
        // The first device's build stays empty, which shows the second device's edit and save did
        // not touch the first one.
        Assert.Equal("25", plugin.Build(second)["/Device_Cpu:1"]);
        Assert.Empty(plugin.Build(first));
        Assert.Empty(plugin.Errors);
    }

    [AvaloniaFact]
    public void Online_mode_locks_editing_until_it_is_disabled()
    {
        using var plugin = new Plugin();
        var (presenter, window) = plugin.OpenTab(plugin.CreateDevice());
        var parameter = presenter.InputOutputPresenter.ViewModel.Settings.SelectMany(s => s.Parameters).First();
        // The menu is found in the shown window's visual tree, so it only exists once OpenTab has
        // displayed the tab.
        var configurationMenu = window.GetVisualDescendants().OfType<ComboBox>().First(c => c.Classes.Contains("WithImage") && c.IsVisible);

        Assert.IsType<EnableOnlineModeResult>(plugin.Send<EnableOnlineModeResult>(channel => new EnableOnlineModeCommand(channel)));
        // The reply can come before the presenter notices the mode change, so the checks wait for
        // its flag first.
        Plugin.WaitUntil(() => presenter.ViewModel.IsOnlineModeEnabled);
        Assert.False(presenter.InputOutputPresenter.ChangeParameterValueCommand.CanExecute(parameter));
        Assert.False(configurationMenu.IsEnabled);

        Assert.IsType<DisableOnlineModeResult>(plugin.Send<DisableOnlineModeResult>(channel => new DisableOnlineModeCommand(channel)));
        // Editing and the menu must become available again once the flag clears.
        Plugin.WaitUntil(() => !presenter.ViewModel.IsOnlineModeEnabled);
        Assert.True(presenter.InputOutputPresenter.ChangeParameterValueCommand.CanExecute(parameter));
        Assert.True(configurationMenu.IsEnabled);
    }
}
