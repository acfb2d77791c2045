/*
 * Keeps one device editor presenter per component UId and answers messages to add, look up and
 * remove them. Adding builds a configuration group view model for each incoming group, pairing it
 * with the settings whose ConfigurationGroupId matches ordinally. It then creates a presenter from
 * the shared services held in the fields and stores it in the dictionary. Lookups and removals go
 * through the same dictionary, so a later add for the same UId replaces the earlier presenter.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using DeviceSettings.Application.ApplicationLayer;
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Messages.PresenterManager;
using DeviceSettings.Infrastructure.Adapters.ViewModels;
using AgentModel;
using AgentModel.Contract;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using Message = AgentModel.Contract.Message;

namespace DeviceSettings.Infrastructure.Adapters;

internal class DeviceEditorPresenterManager : BaseReplyAgent
{
    private readonly Dictionary<Guid, Presenters.DeviceEditorPresenter> _presenters;
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly ISyncAgent _syncAgent;
    private readonly IChangeConfigurationService _changeConfigurationService;
    private readonly IChangeModeService _changeModeService;
    private readonly IChangeParameterPropertyService _changeParameterValueService;
    private readonly ILanguageServerGateway _languageServerGateway;

    /// <summary>
    /// Removing an absent UId only makes the dictionary return false, so repeated removals do not
    /// throw.
    /// </summary>
    private void Handle(RemovePresenterByComponentUId c)
    {
        _presenters.Remove(c.ComponentUId);
    }

    private Task Handle(AddNewDevicePresenter c)
    {
        // Settings whose group id matches no group are dropped; e.g. groups A and B with settings
        // in A, A and C give A two settings and B none.
        var viewModels = c
            .ConfigurationGroups.Select(configurationGroup =>
                From(configurationGroup, c.Settings.Where(s => 
                    string.Equals(s.ConfigurationGroupId, configurationGroup.ConfigurationGroupId, StringComparison.Ordinal)))
            )
            .ToImmutableList();


        // The presenter starts with the first group's settings, or an empty list when no groups
        // arrive, while its view model gets every group.
        var presenter = new Presenters.DeviceEditorPresenter(
            c.ComponentUId,
            _errorHandler,
            _logAgent,
            _syncAgent,
            viewModels.FirstOrDefault()?.Settings ?? [],
            _changeConfigurationService,
            _changeModeService,
            _changeParameterValueService, 
            _languageServerGateway
        )
        {
            ViewModel = { ConfigurationGroups = viewModels }
        };

        // Indexer assignment replaces any presenter already stored for this UId instead of
        // throwing.
        _presenters[c.ComponentUId] = presenter;

        presenter.UpdateTitle(c.Title);

        // With no sender the add completes without a reply; otherwise the sender receives the new
        // presenter in DevicePresenterCreated.
        return c.Sender is null 
            ? Task.CompletedTask 
            : c.Sender.Send(
            new DevicePresenterCreated(
                c.ComponentUId,
                presenter
            )
        );
    }

    private Presenters.DeviceEditorPresenter? Handle(GetPresenterByComponentUId c)
    {
        // Returns null when no presenter is registered for the UId.
        return _presenters.GetValueOrDefault(c.ComponentUId);
    }

    private static ConfigurationGroupViewModel From(
        ConfigurationGroupData configurationGroup,
        IEnumerable<SettingsData> settings
    )
    {
        var displayConfigurationGroupName = configurationGroup.DisplayName;

        var configurations = configurationGroup.Configurations
            .Select(config => new ConfigurationViewModel(config.DisplayName, config.ConfigurationId, config.Name))
            .ToImmutableList();

        var mutableSettings = new List<InputOutputSettingsViewModel>();

        // The lazily filtered settings are enumerated here once per group; a null Modes list
        // yields null rather than an empty array, and a null CurrentMode yields a null mode.
        foreach (var setting in settings.Select(setting => new InputOutputSettingsViewModel(
                     setting.CatalogDisplayName,
                     setting.Modes?.Select(m => new ModeViewModel(m.Name, m.ModeId, m.ComponentName)).ToImmutableArray(),
                     setting.Parameters.Select(ParameterViewModel.From).ToImmutableList(),
                     setting.ConfigurationId,
                     setting.ConfigurationGroupId,
                     setting.CurrentMode == null
                         ? null
                         : new ModeViewModel(setting.CurrentMode.Name, setting.CurrentMode.ModeId, setting.CurrentMode.ComponentName)
                 )))
        {
            mutableSettings.Add(setting);
        }


        return new ConfigurationGroupViewModel(
            displayConfigurationGroupName,
            configurations,
            [..mutableSettings],
            configurationGroup.CurrentConfigurationId,
            configurationGroup.ConfigurationGroupId,
            configurationGroup.Name
        );
    }
}
