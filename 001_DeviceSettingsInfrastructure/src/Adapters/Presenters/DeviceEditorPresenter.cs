/*
 * Runs the device editor tab as a message agent whose handlers run on the UI synchronization
 * context. UI commands (load, pick a group, pick a configuration) start orchestrators that receive
 * this agent as their reply target. The orchestrators' replies come back as messages whose
 * handlers rewrite the configuration groups, settings and parameters held by the view model.
 * Diagnostics messages update a parameter and then recompute error flags on its owning bit mask
 * and configuration group. Unsaved state is the view model hash differing from the one recorded at
 * the last save, shown as a trailing star in the title, and the online-mode flag is mirrored into
 * both view models.
 */
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Windows.Input;
using AgentModel;
using AgentModel.Contract;
using Alta.Themes.Controls.CompletionBox;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using DeviceSettings.Application;
using DeviceSettings.Application.ApplicationLayer;
using DeviceSettings.Application.ApplicationLayer.ChangeConfigurationSaga;
using DeviceSettings.Application.ApplicationLayer.ChangeModeSaga;
using DeviceSettings.Application.ApplicationLayer.ChangeParameterPropertySaga;
using DeviceSettings.Application.ApplicationLayer.InitializeEditorSaga;
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Messages;
using DeviceSettings.Application.Messages.DevicePresenter;
using DeviceSettings.Application.Messages.PresenterManager;
using DeviceSettings.Infrastructure.Adapters.ViewModels;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using UniformResourceName;

namespace DeviceSettings.Infrastructure.Adapters.Presenters;

internal sealed class DeviceEditorPresenter : TabDocument, IAgent<IDeviceEditorPresenterMessage>
{
    /// <summary>
    /// Marker appended to the tab title while the editor is modified, and stripped again once it is
    /// not.
    /// </summary>
    private const char EditStar = '*';
    private readonly IAgent<ILanguageServerGatewayAdapterMessage> _lspGatewayAdapter;
    private readonly IAgent<IDeviceEditorPresenterMessage> _self;
    private readonly ISyncAgent _presenterManager;
    private readonly IInitializeEditorOrchestratorFactory _initializeEditorOrchestratorFactory;
    private readonly IChangeConfigurationOrchestratorFactory _changeConfigurationOrchestratorFactory;
    /// <summary>
    /// View model hash recorded at the last MarkAsSaved; IsModified compares the current hash
    /// against it, and it starts at zero until the first save message arrives.
    /// </summary>
    private int _savedViewModelHash;

    public IAsyncRelayCommand EditConfigurationCommand { get; }
    public IAsyncRelayCommand ChangeConfigurationCommand { get; }
    public ICommand LoadedCommand { get; }
    public DeviceViewModel ViewModel { get; }
    public InputOutputConfigurationPresenter InputOutputPresenter { get; }

    public DeviceEditorPresenter(
        Guid uniqueId,
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        ISyncAgent presenterManager,
        ObservableCollection<InputOutputSettingsViewModel> settings,
        IAgent<ILanguageServerGatewayAdapterMessage> lspGatewayAdapter,
        IInitializeEditorOrchestratorFactory initializeEditorOrchestratorFactory,
        IChangeParameterPropertyOrchestratorFactory changeParameterPropertyOrchestratorFactory,
        IChangeConfigurationOrchestratorFactory changeConfigurationOrchestratorFactory,
        IChangeModeOrchestratorFactory changeModeOrchestratorFactory,
        IChangeParameterExpandingService changeParameterExpandingService,
        bool isOnlineModeEnabled) : base(uniqueId)
    {
        DocumentUrn = Urn.FromNss(Constants.PluginName);

        _lspGatewayAdapter = lspGatewayAdapter;
        _initializeEditorOrchestratorFactory = initializeEditorOrchestratorFactory;
        _changeConfigurationOrchestratorFactory = changeConfigurationOrchestratorFactory;
        _presenterManager = presenterManager;
        var name = Agent.NameFromType<DeviceEditorPresenter>();
        var messageRegistrator = new MessageRegistrator(name);
        // The scheduler comes from the current synchronization context, so the constructor must
        // run on the UI thread for the handlers to touch view models there.
        _self = Agent.Start<IDeviceEditorPresenterMessage>(
            name,
            messageRegistrator.Handle,
            errorHandler.Send,
            logAgent.Send,
            TaskScheduler.FromCurrentSynchronizationContext(),
            false);

        // The child presenter gets this agent so the orchestrators it starts can post their
        // replies back to the handlers registered below.
        InputOutputPresenter = new InputOutputConfigurationPresenter(
            uniqueId,
            settings,
            errorHandler,
            _self,
            changeParameterPropertyOrchestratorFactory,
            changeModeOrchestratorFactory,
            changeParameterExpandingService);

        ViewModel = new DeviceViewModel(isOnlineModeEnabled);

        InputOutputPresenter.ViewModel.IsOnlineModeEnabled = isOnlineModeEnabled;
        EditConfigurationCommand = new AsyncRelayCommand<ConfigurationGroupViewModel>(OnEditConfiguration);
        // Configuration switching is refused while online mode is on, through the command's
        // CanExecute predicate.
        ChangeConfigurationCommand = new AsyncRelayCommand<SelectionChangedEventArgs>(OnChangeConfiguration, _ => !ViewModel.IsOnlineModeEnabled);
        LoadedCommand = new AsyncRelayCommand(OnLoaded);

        // Each message type is dispatched to the Handle overload for that type; a type not
        // registered here has no handler.
        messageRegistrator.RegisterHandler<UpdateTitle>(Handle);
        messageRegistrator.RegisterHandler<MarkAsSaved>(Handle);
        messageRegistrator.RegisterHandler<ChangeConfiguration>(Handle);
        messageRegistrator.RegisterHandler<UpdateCompletionList>(Handle);
        messageRegistrator.RegisterHandler<UpdateParameterDiagnostics>(Handle);
        messageRegistrator.RegisterHandler<UpdateParameterErrorDiagnostics>(Handle);
        messageRegistrator.RegisterHandler<ChangeMode>(Handle);
        messageRegistrator.RegisterHandler<EnableOnlineMode>(Handle);
        messageRegistrator.RegisterHandler<DisableOnlineMode>(Handle);
    }

    /// <summary>
    /// A null group throws; if that group's settings are already the ones shown, the filter drops
    /// it and nothing changes; otherwise the current group is set first and the settings panel is
    /// then switched to it.
    /// </summary>
    private Task OnEditConfiguration(ConfigurationGroupViewModel? vm) =>
        vm.AsOption()
            .ThrowIfNone<InvalidOperationException>()
            .Where(model => !Equals(InputOutputPresenter.ViewModel.Settings, model.Settings))
            .Tap(model => ViewModel.CurrentGroup = model)
            .AsTask()
            .Tap(model => InputOutputPresenter.ViewModel.Settings = model.Settings)
            .Ignore();

    /// <summary>
    /// Needs exactly one added and one removed configuration in the selection change: none throws
    /// through the null check, and more than one throws from SingleOrDefault. The group is the one
    /// containing the added configuration, and the UIds of the removed configuration's parameters
    /// go to the orchestrator. Example: switching group G from A to B sends the UIds of A's
    /// parameters, B's id and G's id.
    /// </summary>
    private Task OnChangeConfiguration(SelectionChangedEventArgs? args) =>
        args.AsOption()
            .ThrowIfNone<InvalidOperationException>()
            .Map(eventArgs => (
                AddedConfig: eventArgs.AddedItems.OfType<ConfigurationViewModel>().SingleOrDefault() ?? throw new InvalidOperationException(),
                RemovedConfig: eventArgs.RemovedItems.OfType<ConfigurationViewModel>().SingleOrDefault() ?? throw new InvalidOperationException()))
            .Map(tuple => (
                tuple.AddedConfig,
                tuple.RemovedConfig,
                Group: ViewModel.ConfigurationGroups.SingleOrDefault(c => c.Configurations.Contains(tuple.AddedConfig)) ?? throw new InvalidOperationException()))
            .Map(tuple => new ChangeConfigurationContext(
                UniqueId,
                FindParameterUIdsBy(tuple.Group, tuple.RemovedConfig),
                tuple.AddedConfig.ConfigurationId,
                tuple.Group.ConfigurationGroupId,
                _self))
            .Tap(context => _changeConfigurationOrchestratorFactory.Create(context).Start())
            .Ignore();

    /// <summary>
    /// Starts editor initialization when the view loads, with this agent as the target for its
    /// replies.
    /// </summary>
    private Task OnLoaded() =>
        _initializeEditorOrchestratorFactory.Create(new InitializeEditorContext(UniqueId, _self)).Start();

    /// <summary>
    /// Every new setting must carry the same group id and the same configuration id: two distinct
    /// ids make SingleOrDefault throw, and an empty list yields null and throws.
    /// </summary>
    private Task Handle(ChangeConfiguration c)
    {
        var targetConfigurationGroupId = c.NewSettings
                                              .Select(setting => setting.ConfigurationGroupId).Distinct()
                                              .SingleOrDefault()
                                         ?? throw new InvalidOperationException();

        var targetConfigurationId = c.NewSettings
                                         .Select(setting => setting.ConfigurationId).Distinct()
                                         .SingleOrDefault()
                                    ?? throw new InvalidOperationException();

        var group = FindGroupBy(targetConfigurationGroupId) ?? throw new InvalidOperationException();
        var newConfiguration = FindConfigurationBy(targetConfigurationId, group) ?? throw new InvalidOperationException();

        // Only settings bound to a configuration are removed, and those with a null
        // ConfigurationId stay; ToList takes a copy so the collection is not changed while it is
        // being enumerated.
        foreach (var s in group.Settings.Where(setting => setting.ConfigurationId != null).ToList())
        {
            group.Settings.Remove(s);
        }

        // Rebuilt settings take their ids from the resolved configuration and group, not from the
        // incoming data.
        foreach (var newSetting in c.NewSettings.Select(setting => From(setting, newConfiguration.ConfigurationId, group.ConfigurationGroupId)))
        {
            group.Settings.Add(newSetting);
        }

        // The group's current name and id are updated only after its settings have been replaced.
        group.CurrentConfigurationName = newConfiguration.Name;
        group.CurrentConfigurationId = newConfiguration.ConfigurationId;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Finds the setting by group id, catalog display name and configuration id, all compared
    /// ordinally; a missing setting or mode id throws, and the parameter list is replaced as a
    /// whole rather than merged.
    /// </summary>
    private void Handle(ChangeMode command)
    {
        var settings = FindSettingsBy(command.CatalogDisplayName, command.ConfigurationId, command.ConfigurationGroupId);

        if (settings is null)
        {
            throw new InvalidOperationException();
        }

        var mode = settings.Modes.SingleOrDefault(mode => string.Equals(mode.Id, command.NewModeId, StringComparison.Ordinal))
                   ?? throw new InvalidOperationException();

        settings.CurrentMode = mode;
        settings.Parameters = command.NewParameters.Select(From).ToList();
    }

    /// <summary>
    /// A null argument reuses the current title, and the call can be repeated safely: a modified
    /// "Device" becomes "Device*", a modified "Device*" stays as it is, and an unmodified "Device*"
    /// becomes "Device".
    /// </summary>
    internal void UpdateTitle(string? newTitle = null)
    {
        newTitle ??= Title;
        var containsEditStarInTitle = newTitle.EndsWith(EditStar);
        if (IsModified())
        {
            if (!containsEditStarInTitle)
            {
                newTitle += EditStar;
            }
        }
        else
        {
            if (containsEditStarInTitle)
            {
                newTitle = newTitle[..^1];
            }
        }

        Title = newTitle;
    }

    private void Handle(UpdateTitle c) =>
        UpdateTitle();

    /// <summary>
    /// Records the current hash as the saved state, so IsModified turns false until the view model
    /// hash changes again.
    /// </summary>
    private void Handle(MarkAsSaved command)
    {
        _savedViewModelHash = ViewModel.GetHashCode();

        UpdateTitle();
    }

    /// <summary>
    /// Both view models get the flag, because the configuration command and the input/output panel
    /// read it separately.
    /// </summary>
    private void Handle(EnableOnlineMode c)
    {
        ViewModel.IsOnlineModeEnabled = true;
        InputOutputPresenter.ViewModel.IsOnlineModeEnabled = true;
    }

    private void Handle(DisableOnlineMode c)
    {
        ViewModel.IsOnlineModeEnabled = false;
        InputOutputPresenter.ViewModel.IsOnlineModeEnabled = false;
    }

    /// <summary>
    /// A parameter UId that is not found sends nothing. Otherwise the new text is sent before the
    /// completion request, and the callback replaces the completion list with a new collection
    /// built from the returned items.
    /// </summary>
    private Task Handle(UpdateCompletionList c) =>
        FindParameterBy(c.ParameterUId)
            .Tap(parameter => _lspGatewayAdapter.Send(new ParameterValueChanged(parameter.ParameterUId, c.Text)))
            .Tap(parameter => _lspGatewayAdapter.Send(new GetCompletion(
                parameter.ParameterUId,
                c.Position,
                completionItems =>
                    (InputOutputPresenter.CompletionViewModel.CompletionItems =
                        new ObservableCollection<CompletionItemData>(completionItems.Select(Translator.From))).AsTask()))).Ignore();

    /// <summary>
    /// Replaces all diagnostics of the parameter, whatever their type.
    /// </summary>
    private void Handle(UpdateParameterDiagnostics c) =>
        UpdateDiagnostics(
            c.ParameterUId,
            parameter =>
            {
                parameter.Diagnostics = [.. c.Diagnostics.Select(DiagnosticViewModel.From)];
            });

    /// <summary>
    /// Keeps the non-error diagnostics and swaps out only the errors: [Warning, Error1] with new
    /// errors [Error2] becomes [Warning, Error2].
    /// </summary>
    private void Handle(UpdateParameterErrorDiagnostics c) =>
        UpdateDiagnostics(
            c.ParameterUId,
            parameter =>
            {
                parameter.Diagnostics = parameter.Diagnostics
                    .Where(diagnostic => diagnostic.Type != DiagnosticType.Error)
                    .ToImmutableArray()
                    .AddRange(c.Errors.Select(DiagnosticViewModel.From));
            });

    /// <summary>
    /// If the parameter is not found, none of the updates run. Otherwise the update is applied
    /// first, then the owning mask's HasBitErrors is recomputed, then the group's HasErrors. That
    /// order lets the group check, which counts a mask with bit errors as erroneous, see the fresh
    /// mask flag.
    /// </summary>
    private void UpdateDiagnostics(Guid parameterUId, Action<BaseParameterViewModel> updateAction)
    {
        static bool ContainsErrors(BaseParameterViewModel parameter)
        {
            var hasDiagnosticErrors = parameter.Diagnostics.Any(d => d.Type == DiagnosticType.Error);
            var hasBitErrors = parameter is BitMaskParameterViewModel { HasBitErrors: true };
            return hasDiagnosticErrors || hasBitErrors;
        }

        // Wraps the error predicate in an option only so it can be passed into the chained Tap
        // calls below.
        Prelude.Some(Prelude.Fun((BaseParameterViewModel parameter) => ContainsErrors(parameter)))
            .Tap(containsErrors =>
            {
                FindParameterBy(parameterUId)
                    .Tap(updateAction)
                    .Tap(_ => FindBitMaskBy(parameterUId).Tap(bitMask => bitMask.HasBitErrors = bitMask.BitParameters.Any(containsErrors)))
                    .Tap(_ =>
                    {
                        FindConfigurationGroupBy(parameterUId)
                            .Tap(configurationGroup => configurationGroup.HasErrors = configurationGroup.Settings
                                .Any(setting => setting.Parameters.Any(containsErrors)));
                    });
            });
    }

    /// <summary>
    /// Returns a value only when the UId belongs to a bit inside a mask, so a mask's own UId or a
    /// plain parameter gives none; SingleOrDefault throws if two masks contain that bit UId.
    /// </summary>
    private Option<BitMaskParameterViewModel> FindBitMaskBy(Guid bitUId) =>
        ViewModel.ConfigurationGroups
            .SelectMany(group => group.Settings)
            .SelectMany(ioSetting => ioSetting.Parameters)
            .OfType<BitMaskParameterViewModel>()
            .SingleOrDefault(mask => mask.BitParameters.Any(bit => bit.ParameterUId == bitUId))
            .AsOption();

    /// <summary>
    /// Flattens masks together with their bits, so a bit's UId also finds its group; the first
    /// matching group wins.
    /// </summary>
    private Option<ConfigurationGroupViewModel> FindConfigurationGroupBy(Guid parameterUId) =>
        ViewModel.ConfigurationGroups.FirstOrDefault(group => group.Settings
                .SelectMany(setting => setting.Parameters)
                .SelectMany(parameter => parameter is BitMaskParameterViewModel mask
                    ? mask.BitParameters.Prepend<BaseParameterViewModel>(mask)
                    : [parameter])
                .Any(p => p.ParameterUId == parameterUId));

    /// <summary>
    /// Null modes in the data stay null in the view model, and a null current mode gives a null
    /// current mode.
    /// </summary>
    private static InputOutputSettingsViewModel From(SettingsData setting, string configurationId, string configurationGroupId) =>
        new(setting.CatalogDisplayName, setting.Modes?.Select(mode => new ModeViewModel(mode.Name, mode.ModeId, mode.ComponentName)).ToImmutableArray(),
            setting.Parameters.Select(ParameterViewModel.From), configurationId,
            configurationGroupId, setting.CurrentMode == null ? null : new ModeViewModel(setting.CurrentMode.Name, setting.CurrentMode.ModeId, setting.CurrentMode.ComponentName));

    private ConfigurationGroupViewModel? FindGroupBy(string configurationGroupId) =>
        ViewModel.ConfigurationGroups.SingleOrDefault(group => string.Equals(group.ConfigurationGroupId, configurationGroupId, StringComparison.Ordinal));

    private static ConfigurationViewModel? FindConfigurationBy(string configurationId, ConfigurationGroupViewModel group) =>
        group.Configurations.SingleOrDefault(config => string.Equals(config.ConfigurationId, configurationId, StringComparison.Ordinal));

    /// <summary>
    /// Searches plain parameters, masks and the bits inside masks; a UId that appears more than
    /// once makes SingleOrDefault throw.
    /// </summary>
    private Option<BaseParameterViewModel> FindParameterBy(Guid parameterUId) =>
        ViewModel.ConfigurationGroups
            .SelectMany(group => group.Settings)
            .SelectMany(ioSetting => ioSetting.Parameters)
            .SelectMany(parameter => parameter is BitMaskParameterViewModel mask
                ? mask.BitParameters.Prepend<BaseParameterViewModel>(mask)
                : [parameter])
            .SingleOrDefault(p => p.ParameterUId == parameterUId)
            .AsOption();

    /// <summary>
    /// All three keys must match ordinally; more than one match throws.
    /// </summary>
    private InputOutputSettingsViewModel? FindSettingsBy(string catalogDisplayName, string configurationId, string configurationGroupId) =>
        ViewModel.ConfigurationGroups
            .SelectMany(group => group.Settings)
            .SingleOrDefault(setting => string.Equals(setting.ConfigurationGroupId, configurationGroupId, StringComparison.Ordinal) &&
                                        string.Equals(setting.Name, catalogDisplayName, StringComparison.Ordinal) &&
                                        string.Equals(setting.ConfigurationId, configurationId, StringComparison.Ordinal));

    /// <summary>
    /// Collects the UIds of the top-level parameters of every setting in the group that belongs to
    /// the configuration; bits inside masks are not added separately. Settings of other
    /// configurations pass the accumulator through unchanged.
    /// </summary>
    private static ImmutableArray<Guid> FindParameterUIdsBy(ConfigurationGroupViewModel group, ConfigurationViewModel configuration) =>
        group.Settings.Aggregate(ImmutableArray<Guid>.Empty, (acc, current) =>
                               {
                                   if (!string.Equals(current.ConfigurationId, configuration.ConfigurationId, StringComparison.Ordinal))
                                   {
                                       return acc;
                                   }

                                   return acc.AddRange(current.Parameters.Select(parameter => parameter.ParameterUId));
                               });

    /// <summary>
    /// Mask data becomes a mask view model, other non-null data becomes a plain parameter, and null
    /// throws NotSupportedException.
    /// </summary>
    private static BaseParameterViewModel From(ParameterData parameter) =>
        parameter switch
        {
            BitMaskParameterData b => BitMaskParameterViewModel.From(b),
            not null => ParameterViewModel.From(parameter),
            _ => throw new NotSupportedException(),
        };

    public override Urn DocumentUrn { get; }

    public override bool IsModified()
    {
        return _savedViewModelHash != ViewModel.GetHashCode();
    }

    /// <summary>
    /// If the base class refuses to close, the presenter manager is not told; otherwise a removal
    /// request for this tab's UId is posted.
    /// </summary>
    public override bool OnClose()
    {
        if (!base.OnClose())
        {
            return false;
        }

        _presenterManager.Post(new RemovePresenterByComponentUId(UniqueId));
        return true;
    }

    /// <summary>
    /// External messages go through the agent, so they are handled on the UI scheduler like
    /// internal ones.
    /// </summary>
    public Task Send(IDeviceEditorPresenterMessage message) => _self.Send(message);

    public StopWaiting Stop() => _self.Stop();

    public string Name => _self.Name;
}
