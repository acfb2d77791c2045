/*
 * Backs a device editor tab. It runs a message agent whose handlers execute on the synchronization
 * context that is current during construction. It exposes two commands. One shows a configuration
 * group's settings in the input/output presenter. The other passes a selected configuration to the
 * change service along with UniqueId and _self. The ChangeConfiguration handler rebuilds a group's
 * settings from new data. Modified state compares the view model's hash with the one stored at the
 * last MarkAsSaved, and the title's trailing star follows that state. Closing the tab posts a
 * removal request to the presenter manager.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using EditorModule.MessageSystem;
using AgentModel;
using AgentModel.Contract;
using DeviceSettings.Application;
using DeviceSettings.Application.ApplicationLayer;
using DeviceSettings.Infrastructure.Adapters.ViewModels;
using UniformResourceName;
using System.Linq;
using System.Collections.ObjectModel;
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Messages.DevicePresenter;
using DeviceSettings.Application.Messages.PresenterManager;
using FunctionalProgramming;

namespace DeviceSettings.Infrastructure.Adapters.Presenters;

internal sealed class DeviceEditorPresenter : TabDocument, IAgent<IDeviceEditorPresenterMessage>
{
  /// <summary>
  /// Suffix that UpdateTitle adds to the title while the view model is modified and strips when it
  /// is not.
  /// </summary>
  private const char EditStar = '*';
  private readonly ILanguageServerGateway _languageServerGateway;
  private readonly IAgent<IDeviceEditorPresenterMessage> _self;
  private readonly ISyncAgent _presenterManager;
  private readonly IChangeConfigurationService _changeConfigurationService;
  /// <summary>
  /// View model hash captured by the last MarkAsSaved. Until then it is 0, so IsModified is true
  /// whenever the view model's hash is nonzero.
  /// </summary>
  private int _savedViewModelHash;

  public DeviceEditorPresenter(
    Guid uniqueId,
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    ISyncAgent presenterManager,
    ObservableCollection<InputOutputSettingsViewModel> settings,
    IChangeConfigurationService changeConfigurationService,
    IChangeModeService changeModeService,
    IChangeParameterPropertyService changeParameterValueService,
    ILanguageServerGateway languageServerGateway) : base(uniqueId)
  {
    DocumentUrn = Urn.FromNss(Constants.PluginName);
    _changeConfigurationService = changeConfigurationService;
    _languageServerGateway = languageServerGateway;
    var name = Agent.NameFromType<DeviceEditorPresenter>();
    var registrator = new MessageRegistrator(name);
    // FromCurrentSynchronizationContext throws when no synchronization context is current. The
    // presenter must therefore be constructed on a thread that has one, and every registered
    // handler then runs there.
    _self = Agent.Start<IDeviceEditorPresenterMessage>(name, registrator.Handle, errorHandler.Send, logAgent.Send,
      TaskScheduler.FromCurrentSynchronizationContext());
    // The child presenter gets this presenter's agent, so it can post messages back into this
    // presenter's queue.
    InputOutputPresenter = new InputOutputConfigurationPresenter(uniqueId, settings, changeModeService,
      changeParameterValueService, errorHandler, _self);
    ViewModel = new DeviceViewModel();
    _presenterManager = presenterManager;

    EditConfigurationCommand = new AsyncRelayCommand<ConfigurationGroupViewModel
    >(OnEditConfiguration);
    ChangeConfigurationCommand = new AsyncRelayCommand<SelectionChangedEventArgs>(OnChangeConfiguration);

    // Routes each message type to the matching private Handle overload below.
    registrator.RegisterHandler<UpdateTitle>(Handle);
    registrator.RegisterHandler<MarkAsSaved>(Handle);
    registrator.RegisterHandler<ChangeConfiguration>(Handle);
    registrator.RegisterHandler<UpdateCompletionList>(Handle);
  }

  public IAsyncRelayCommand EditConfigurationCommand { get; }
  public IAsyncRelayCommand ChangeConfigurationCommand { get; }
  
  public DeviceViewModel ViewModel { get; }

  public InputOutputConfigurationPresenter InputOutputPresenter { get; }

  private Task OnEditConfiguration(ConfigurationGroupViewModel? vm)
  {
    if (vm is null) { throw new InvalidOperationException(); }
    // Replaces the shown settings only when they differ from the group's collection.
    if (!Equals(InputOutputPresenter.ViewModel.Settings, vm.Settings)) { InputOutputPresenter.ViewModel.Settings = vm.Settings; }
    return Task.CompletedTask;
  }

  private Task OnChangeConfiguration(SelectionChangedEventArgs? args)
  {
    if (args is null) {throw new InvalidOperationException();}

    // SingleOrDefault throws when the selection adds more than one configuration. Zero
    // configurations gives null, which is turned into InvalidOperationException.
    var newConfiguration = args.AddedItems.OfType<ConfigurationViewModel>().SingleOrDefault()
                           ?? throw new InvalidOperationException();
    // The owning group is the one whose Configurations contain the selected item. A configuration
    // found in two groups throws.
    var group = ViewModel.ConfigurationGroups.SingleOrDefault(c => c.Configurations.Contains(newConfiguration))
                ?? throw new InvalidOperationException();

    return _changeConfigurationService.ChangeConfigurationBy(newConfiguration.ConfigurationId, group.ConfigurationGroupId, UniqueId,
      _self);

  }
  
  private Task Handle(ChangeConfiguration c)
  {
    // All incoming settings must share one group id. For example, {"g1","g1"} collapses to "g1",
    // while {"g1","g2"} throws. An empty list yields null and also throws.
    var groupId = c.NewSettings.Select(setting => setting.ConfigurationGroupId).Distinct().SingleOrDefault()
                  ?? throw new InvalidOperationException();
    var newConfigurationId = c.NewSettings.Select(setting => setting.ConfigurationId).Distinct().SingleOrDefault()
                             ?? throw new InvalidOperationException();

    var group = FindGroupBy(groupId) ?? throw new InvalidOperationException();
    var newConfiguration = FindConfigurationBy(newConfigurationId, group)
                           ?? throw new InvalidOperationException();
    // Snapshots the settings that have a configuration id before removing them, because
    // group.Settings cannot be modified while it is being enumerated. Settings with a null
    // ConfigurationId are kept.
    var oldSettings = group.Settings.Where(setting => setting.ConfigurationId is not null).ToList();
    foreach (InputOutputSettingsViewModel setting in oldSettings) { group.Settings.Remove(setting); }

    // These settings are re-stamped with the found configuration's id and group id, not the ids
    // carried in the message.
    var newSettings = c.NewSettings
      .Select(setting => From(setting, newConfiguration.ConfigurationId, group.ConfigurationGroupId));
    foreach (InputOutputSettingsViewModel newSetting in newSettings) { group.Settings.Add(newSetting); }

    // The group's displayed name follows the newly active configuration.
    group.Name = newConfiguration.Name;
    group.CurrentConfigurationId = newConfiguration.ConfigurationId;

    return Task.CompletedTask;

  }

  /// <summary>
  /// When Modes is null, the whole null-conditional chain yields null, and a null CurrentMode gives
  /// a null current mode.
  /// </summary>
  private static InputOutputSettingsViewModel From(SettingsData setting, string configurationId, string configurationGroupId)
    => new(
      setting.CatalogDisplayName,
      setting.Modes?.Select(mode => new ModeViewModel(mode.Name, mode.ModeId, mode.ComponentName)).ToImmutableArray(),
      setting.Parameters.Select(ParameterViewModel.From),
      configurationId,
      configurationGroupId,
      setting.CurrentMode is not null
        ? new ModeViewModel(setting.CurrentMode.Name, setting.CurrentMode.ModeId, setting.CurrentMode.ComponentName)
        : null);

  /// <summary>
  /// Uses ordinal comparison. Two groups with the same id make SingleOrDefault throw.
  /// </summary>
  private ConfigurationGroupViewModel? FindGroupBy(string configurationGroupId) =>
    ViewModel.ConfigurationGroups.SingleOrDefault(group =>
      string.Equals(group.ConfigurationGroupId, configurationGroupId, StringComparison.Ordinal));

  private static ConfigurationViewModel? FindConfigurationBy(string configurationId, ConfigurationGroupViewModel group) =>
    group.Configurations.SingleOrDefault(config =>
      string.Equals(config.ConfigurationId, configurationId, StringComparison.Ordinal));

  private static bool IsSettingsContainsParameter(InputOutputSettingsViewModel settings, Guid parameterUId) =>
    settings.Parameters.Any(parameter => parameter.ParameterUId == parameterUId);

  /// <summary>
  /// If no title is given, the current one is rechecked. For example, "Device" becomes "Device*"
  /// when modified, and "Device*" becomes "Device" when unmodified. Only one trailing star is ever
  /// removed.
  /// </summary>
  internal void UpdateTitle(string? newTitle = null)
  {
    newTitle ??= Title;
    var containOnEdit = newTitle.EndsWith(EditStar);
    switch (IsModified())
    {
      case true when !containOnEdit: newTitle += EditStar; break;
      case false when containOnEdit:
        var arr = newTitle.ToCharArray();
        var length = arr.Length;
        // Pre-decrementing length shrinks the array by one character, which drops the trailing
        // star.
        Array.Resize(ref arr, --length);
        newTitle = new string(arr);
        break;
    }
    Title = newTitle;
  }

  private void Handle(UpdateTitle _) { UpdateTitle(); }

  private void Handle(MarkAsSaved command)
  {
    // Stores the current hash so IsModified reports false until the view model's hash changes
    // again.
    _savedViewModelHash = ViewModel.GetHashCode();
    UpdateTitle();
  }

  /// <summary>
  /// Locates the one setting, across all groups, that holds the parameter. The location id and
  /// component name come from the setting's current mode if set, otherwise from its configuration
  /// if ConfigurationId is set, otherwise from the group. The language server's completions for
  /// that channel then replace the completion list.
  /// </summary>
  private Task Handle(UpdateCompletionList c)
  => Prelude.Some(ViewModel.ConfigurationGroups.SelectMany(group => group.Settings))
    .Map(settings => settings.SingleOrDefault(setting => IsSettingsContainsParameter(setting, c.ParameterUId)))
    .Map(setting => (setting, group: FindGroupBy(setting.ConfigurationGroupId) ?? throw new InvalidOperationException()
    , parameter: setting.Parameters.SingleOrDefault(parameter => parameter.ParameterUId == c.ParameterUId) ?? throw new InvalidOperationException()))
    .Bind(tuple => tuple.setting.CurrentMode.AsOption().Map(mode => (mode.Id, mode.ComponentName, tuple.parameter))
      .OrElse(() => tuple.setting.ConfigurationId.AsOption()
        .Map(configurationId => FindConfigurationBy(configurationId, tuple.group))
        .Map(configuration => (configuration.ConfigurationId, configuration.ComponentName, tuple.parameter)))
      .OrElse(() => (tuple.group.ConfigurationGroupId, tuple.group.ComponentName, tuple.parameter)))
    .Map(tuple => new ChannelLocation(tuple.Item1, tuple.Item2, tuple.Item3.ChannelId))
    .Map(location => _languageServerGateway.GetCompletion(location, c.Text, c.Position))
    .Tap(completionItems => InputOutputPresenter.CompletionViewModel.CompletionItems =
      new ObservableCollection<Alta.Themes.Controls.CompletionBox.CompletionItemData>(completionItems.Select(Translator.From)))
    .Ignore();


  public override Urn DocumentUrn { get; }

  /// <summary>
  /// Compares only hashes, so the result depends on what DeviceViewModel.GetHashCode covers.
  /// </summary>
  public override bool IsModified() => _savedViewModelHash != ViewModel.GetHashCode();

  /// <summary>
  /// If the base refuses to close, nothing is posted and the tab stays open.
  /// </summary>
  public override bool OnClose()
  {
    if (!base.OnClose()) { return false; }
    _presenterManager.Post(new RemovePresenterByComponentUId(UniqueId));
    return true;
  }

  /// <summary>
  /// Queues the message on this presenter's agent, so it is handled on the construction-time
  /// scheduler, not on the caller's thread.
  /// </summary>
  public Task Send(IDeviceEditorPresenterMessage message) => _self.Send(message);

  public StopWaiting Stop() => _self.Stop();

  public string Name => _self.Name;
}
