/*
 * Converts language-server and application boundary data into the editor's completion and display
 * types. Completion items keep their icon, name and type, and their text edit is rebuilt range by
 * range. A configuration group becomes a group view model with its configurations and one settings
 * view model per setting, and each parameter goes through the private parameter overload.
 * Diagnostic severities map one-to-one, and a string extension puts a dash in place of blank
 * values.
 */
using System.Collections.Immutable;
using AgentModel.Contract;
using LanguageServerGateway.Contract;
using Alta.Themes.Controls.CompletionBox;
using CompletionItem = LanguageServerGateway.Contract.CompletionItem;
using Position = Alta.Themes.Controls.CompletionBox.Position;
using Range = Alta.Themes.Controls.CompletionBox.Range;
using TextEdit = Alta.Themes.Controls.CompletionBox.TextEdit;
using DeviceSettings.Application;
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Infrastructure.Adapters.ViewModels;
using DiagnosticSeverity = LanguageServerGateway.Contract.DiagnosticSeverity;
using ModeViewModel = DeviceSettings.Infrastructure.Adapters.ViewModels.ModeViewModel;
using ParameterViewModel = DeviceSettings.Infrastructure.Adapters.ViewModels.ParameterViewModel;
using DiagnosticType = DeviceSettings.Application.BoundaryObjects.DiagnosticType;

namespace DeviceSettings.Infrastructure;

internal static class Translator
{
    internal static Alta.Themes.Controls.CompletionBox.CompletionItemData From(CompletionItem item)
    {
        // Stays null when the item carries no edit, so the completion data is then built without
        // one.
        TextEdit? textEdit = null;
        if (item.TextEdit is not null)
        {
            var value = item.TextEdit.Value;
            // Each range is copied on its own and a missing one stays null; an edit with only
            // Range set yields null insert and replace ranges, while lines and characters pass
            // through unchanged.
            textEdit = new TextEdit(
                value.Range is null ? null :  new Range(new Position(value.Range.Value.Start.Line, value.Range.Value.Start.Character), new Position(value.Range.Value.End.Line, value.Range.Value.End.Character)),
                value.InsertRange is null ? null : new Range(new Position(value.InsertRange.Value.Start.Line, value.InsertRange.Value.Start.Character),new Position(value.InsertRange.Value.End.Line, value.InsertRange.Value.End.Character)),
                value.ReplaceRange is null ? null : new Range(new Position(value.ReplaceRange.Value.Start.Line, value.ReplaceRange.Value.Start.Character), new Position(value.ReplaceRange.Value.End.Line, value.ReplaceRange.Value.End.Character)));
        }

        return new Alta.Themes.Controls.CompletionBox.CompletionItemData(
            item.ImageSource,
            item.Name,
            item.Type,
            textEdit);
    }

    /// <summary>
    /// Configurations and settings keep their input order; the settings are materialised into an
    /// immutable list by the collection expression.
    /// </summary>
    internal static ConfigurationGroupViewModel From(
        ConfigurationGroupData configurationGroup,
        IEnumerable<SettingsData> settings)
    {
        return new ConfigurationGroupViewModel(
            configurationGroup.CurrentConfigurationName,
            configurationGroup.DisplayName,
            configurationGroup
                .Configurations
                .Select(config => new ConfigurationViewModel(
                    config.DisplayName,
                    config.ConfigurationId,
                    config.Name))
                .ToImmutableList(),
            
            [
                ..settings
                    .Select(setting => new InputOutputSettingsViewModel(
                        setting.CatalogDisplayName,
                        setting
                            .Modes?.Select(m => new ModeViewModel(m.Name,m.ModeId,m.ComponentName))
                            .ToImmutableArray(),
                        setting.Parameters.Select(From).ToImmutableList(),
                        setting.ConfigurationId,
                        setting.ConfigurationGroupId,
                        setting.CurrentMode is { } mode
                            ? new ModeViewModel(mode.Name,mode.ModeId,mode.ComponentName)
                            : null))
            ],
            configurationGroup.CurrentConfigurationId,
            configurationGroup.ConfigurationGroupId,
            configurationGroup.Name);
    }

    internal static DiagnosticData From(Diagnostic diagnostic)
    {
        var message = diagnostic.Message;
        // Any severity outside these four throws NotSupportedException, which aborts the
        // conversion of that diagnostic.
        var severity = diagnostic.Severity switch
        {
            DiagnosticSeverity.Information => DiagnosticType.Information,
            DiagnosticSeverity.Warning     => DiagnosticType.Warning,
            DiagnosticSeverity.Hint        => DiagnosticType.Hint,
            DiagnosticSeverity.Error       => DiagnosticType.Error,
            _                              => throw new NotSupportedException(),
        };

        return new DiagnosticData(message, severity);
    }
    
    /// <summary>
    /// The bit-mask arm must come before the discard arm so those parameters get their own view
    /// model, and a null parameter throws instead of reaching the general ParameterViewModel.
    /// </summary>
    private static BaseParameterViewModel From(ParameterData parameter) =>
        parameter switch
        {
            BitMaskParameterData x => BitMaskParameterViewModel.From(x),
            null                   => throw new NotSupportedException(),
            _                      => ParameterViewModel.From(parameter)
        };
    
    /// <summary>
    /// Null and whitespace-only strings both give the dash: "  " returns "—", while " a " is
    /// returned unchanged.
    /// </summary>
    internal static string DefaultIfEmpty(this string value) => string.IsNullOrWhiteSpace(value) ? "—" : value;
}
