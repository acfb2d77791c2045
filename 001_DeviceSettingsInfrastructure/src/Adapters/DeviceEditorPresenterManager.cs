/*
 * Keeps one editor presenter per device component id and serves messages about them as an agent.
 * AddNewDevicePresenter groups settings into configuration-group view models, creates a presenter
 * showing the first group, stores it and notifies the sender. Lookup and removal work on the same
 * dictionary. Online mode commands go to every stored presenter, and the resulting flag is kept so
 * presenters created later start in the same mode. All presenters share the one sync agent created
 * here.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using DeviceSettings.Application.ApplicationLayer.ChangeConfigurationSaga;
using DeviceSettings.Infrastructure.Adapters.Presenters;
using DeviceSettings.Application.Messages;
using DeviceSettings.Application.Messages.DevicePresenter;
using DeviceSettings.Application.Messages.PresenterManager;
using DeviceSettings.Application.ApplicationLayer;
using DeviceSettings.Application.ApplicationLayer.InitializeEditorSaga;
using DeviceSettings.Application.ApplicationLayer.ChangeParameterPropertySaga;
using DeviceSettings.Application.ApplicationLayer.ChangeModeSaga;
using DeviceSettings.Infrastructure.Adapters.ViewModels;
using FunctionalProgramming;

namespace DeviceSettings.Infrastructure.Adapters;

internal class DeviceEditorPresenterManager : BaseReplyAgent
{
    private readonly Dictionary<Guid, DeviceEditorPresenter> _presenters;
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly ISyncAgent _syncAgent;
    private readonly IAgent<ILanguageServerGatewayAdapterMessage> _lspGatewayAdapter;
    private readonly IInitializeEditorOrchestratorFactory _initializeEditorOrchestratorFactory;
    private readonly IChangeParameterPropertyOrchestratorFactory _changeParameterPropertyOrchestratorFactory;
    private readonly IChangeConfigurationOrchestratorFactory _changeConfigurationOrchestratorFactory;
    private readonly IChangeModeOrchestratorFactory _changeModeOrchestratorFactory;
    private readonly IChangeParameterExpandingService _changeParameterExpandingService;
    /// <summary>
    /// Given to each new presenter's constructor; it is updated only in the step after a mode
    /// command has been forwarded.
    /// </summary>
    private bool _isOnlineModeEnabled;

    /// <summary>
    /// The base agent gets a scheduler from the synchronization context current while this
    /// constructor runs, so construction must happen on a thread that has one.
    /// </summary>
    public DeviceEditorPresenterManager(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IAgent<ILanguageServerGatewayAdapterMessage> lspGatewayAdapter,
        IInitializeEditorOrchestratorFactory initializeEditorOrchestratorFactory,
        IChangeParameterPropertyOrchestratorFactory changeParameterPropertyOrchestratorFactory,
        IChangeConfigurationOrchestratorFactory changeConfigurationOrchestratorFactory,
        IChangeModeOrchestratorFactory changeModeOrchestratorFactory,
        IChangeParameterExpandingService changeParameterExpandingService) : base(errorHandler, logAgent, TaskScheduler.FromCurrentSynchronizationContext())
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _lspGatewayAdapter = lspGatewayAdapter;
        _initializeEditorOrchestratorFactory = initializeEditorOrchestratorFactory;
        _changeParameterPropertyOrchestratorFactory = changeParameterPropertyOrchestratorFactory;
        _changeConfigurationOrchestratorFactory = changeConfigurationOrchestratorFactory;
        _changeModeOrchestratorFactory = changeModeOrchestratorFactory;
        _changeParameterExpandingService = changeParameterExpandingService;
        
        _presenters = new Dictionary<Guid, DeviceEditorPresenter>();
        // The sync agent routes its messages back to this manager through Self.Send and reports
        // failures to the error handler; this single instance is handed to every presenter.
        _syncAgent = Agent.StartSync(Agent.NameAsChild<DeviceEditorPresenterManager>("Sync"), Self.Send, errorHandler.Send);

        RegisterAskHandler<GetPresenterByComponentUId, DeviceEditorPresenter>(Handle);
        RegisterHandler<RemovePresenterByComponentUId>(Handle);
        RegisterHandler<AddNewDevicePresenter>(Handle);    
        RegisterHandler<EnableOnlineMode>(Handle);
        RegisterHandler<DisableOnlineMode>(Handle);
    }

    private void Handle(RemovePresenterByComponentUId c)
    {
        // Removing an unknown id does nothing, since Dictionary.Remove returns false rather than
        // throwing.
        _presenters.Remove(c.ComponentUId);
    }

    private Task Handle(AddNewDevicePresenter c)
    {
        // Each group gets only the settings whose ConfigurationGroupId equals its own exactly and
        // case-sensitively, so a setting matching no group appears nowhere; group order follows
        // c.ConfigurationGroups.
        var configurationGroupViewModels = c.ConfigurationGroups
            .Select(configurationGroup => Translator
                .From(configurationGroup, c.Settings
                    .Where(s => string.Equals(s.ConfigurationGroupId, configurationGroup.ConfigurationGroupId, StringComparison.Ordinal))))
            .ToImmutableList();
        // With no groups this is null, so the presenter starts with an empty settings list and no
        // current group.
        var firstConfigurationGroup = configurationGroupViewModels.FirstOrDefault();
        
        var presenter = new DeviceEditorPresenter(
            c.ComponentUId,
            _errorHandler,
            _logAgent,
            _syncAgent,
            firstConfigurationGroup?.Settings ?? [],
            _lspGatewayAdapter,
            _initializeEditorOrchestratorFactory,
            _changeParameterPropertyOrchestratorFactory,
            _changeConfigurationOrchestratorFactory,
            _changeModeOrchestratorFactory,
            _changeParameterExpandingService,
            _isOnlineModeEnabled)
        {
            ViewModel =
            {
                ConfigurationGroups = configurationGroupViewModels,
                CurrentGroup = firstConfigurationGroup
            }
        };
        
        // Indexer assignment replaces any presenter already stored for the same id instead of
        // throwing.
        _presenters[c.ComponentUId] = presenter;
        presenter.UpdateTitle(c.Title);

        // The creation notice goes only to a supplied sender; without one the handler completes at
        // once.
        return c.Sender is not null ? c.Sender.Send(
                new DevicePresenterCreated(c.ComponentUId, presenter))
            : Task.CompletedTask;
    }

    private Task Handle(EnableOnlineMode cmd)
    {
        // Every stored presenter receives the same command; the flag is set in the following Then
        // step, after forwarding.
        return _presenters.Values
            .ForEach(deviceEditor => deviceEditor.Send(cmd))
            .Then(() => _isOnlineModeEnabled = true);
    }

    private Task Handle(DisableOnlineMode cmd)
    {
        // Same pattern as enabling: forward to every presenter, then clear the flag used for
        // presenters created later.
        return _presenters.Values
            .ForEach(deviceEditor => deviceEditor.Send(cmd))
            .Then(() => _isOnlineModeEnabled = false);
    }

    private DeviceEditorPresenter? Handle(GetPresenterByComponentUId c)
    {
        // Yields null for an unknown id, which the document factory turns into an exception.
        return _presenters.GetValueOrDefault(c.ComponentUId);
    }
}
