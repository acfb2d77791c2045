/*
 * Turns user actions on the input/output configuration screen into orchestrator runs and messages
 * to the device presenter. The constructor builds all commands. The mode, value, description and
 * completion commands are blocked while online mode is on; expanding is not. Value and description
 * edits choose a configure command by parameter kind, looking up the owning bit mask when a single
 * bit is edited. They then create a change-parameter-property orchestrator, send it that command
 * and start it. Agent messages pass through an inner agent that runs on the scheduler captured at
 * construction.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeviceSettings.Application.ApplicationLayer;
using DeviceSettings.Application.ApplicationLayer.ChangeModeSaga;
using DeviceSettings.Application.ApplicationLayer.ChangeParameterPropertySaga;
using DeviceSettings.Application.Messages.DevicePresenter;
using DeviceSettings.Infrastructure.Adapters.ViewModels;
using System.Collections.ObjectModel;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using System.Collections.Immutable;
using System.Runtime.InteropServices;

using static FunctionalProgramming.Prelude;

namespace DeviceSettings.Infrastructure.Adapters.Presenters;

internal sealed class InputOutputConfigurationPresenter : ObservableObject, IAgent
{
    /// <summary>
    /// Inner agent that Send, Stop and Name forward to; messages are handled by a
    /// MessageRegistrator and handler failures go to the error handler.
    /// </summary>
    private readonly IAgent _self;
    private readonly IAgent<IDeviceEditorPresenterMessage> _devicePresenter;
    /// <summary>
    /// Identifies the device component and is passed into every orchestrator context built here.
    /// </summary>
    private readonly Guid _deviceComponentUId;
    private readonly IChangeParameterPropertyOrchestratorFactory _changeParameterPropertyOrchestratorFactory;
    private readonly IChangeModeOrchestratorFactory _changeModeOrchestratorFactory;
    private readonly IChangeParameterExpandingService _changeParameterExpandingService;
    private readonly IAgent<Exception> _errorHandler;

    public AutoCompletionViewModel CompletionViewModel { get; }

    public IAsyncRelayCommand UpdateCompletionListCommand { get; }

    public IAsyncRelayCommand ChangeInputOutputModeCommand { get; }

    public IAsyncRelayCommand ChangeParameterValueCommand { get; }

    public IAsyncRelayCommand ChangeParameterDescriptionCommand { get; }

    public IAsyncRelayCommand ChangeParameterExpandingCommand { get; }

    public InputOutputConfigurationViewModel ViewModel { get; }

    public InputOutputConfigurationPresenter(
        Guid deviceComponentUId,
        ObservableCollection<InputOutputSettingsViewModel> settings,
        IAgent<Exception> errorHandler,
        IAgent<IDeviceEditorPresenterMessage> devicePresenter,
        IChangeParameterPropertyOrchestratorFactory changeParameterPropertyOrchestratorFactory,
        IChangeModeOrchestratorFactory changeModeOrchestratorFactory,
        IChangeParameterExpandingService changeParameterExpandingService
    )
    {
        _deviceComponentUId = deviceComponentUId;
        _devicePresenter = devicePresenter;
        _changeParameterPropertyOrchestratorFactory = changeParameterPropertyOrchestratorFactory;
        _changeModeOrchestratorFactory = changeModeOrchestratorFactory;
        _changeParameterExpandingService = changeParameterExpandingService;
        _errorHandler = errorHandler;

        // Wraps the given settings collection; mode lookup and FindBitMaskBy both search
        // ViewModel.Settings.
        ViewModel = new InputOutputConfigurationViewModel(settings);
        string name = Agent.NameFromType<InputOutputConfigurationPresenter>();
        MessageRegistrator messageRegistrator = new(name);
        // FromCurrentSynchronizationContext throws InvalidOperationException when there is no
        // synchronization context, so the presenter must be built on the UI thread, where messages
        // will then be handled.
        _self = Agent.Start(name, messageRegistrator.Handle, errorHandler.Send, scheduler: TaskScheduler.FromCurrentSynchronizationContext());

        // canExecute reads IsOnlineModeEnabled each time the command is queried; AsyncRelayCommand
        // queries it again only after NotifyCanExecuteChanged.
        ChangeInputOutputModeCommand = new AsyncRelayCommand<SelectionChangedEventArgs>(
            execute: OnChangeInputOutputMode,
            canExecute: _ => !ViewModel.IsOnlineModeEnabled
        );

        ChangeParameterValueCommand = new AsyncRelayCommand<BaseParameterViewModel>(
            execute: OnChangeParameterValue,
            canExecute: _ => !ViewModel.IsOnlineModeEnabled
        );

        ChangeParameterDescriptionCommand = new AsyncRelayCommand<BaseParameterViewModel>(
            execute: OnChangeParameterDescription,
            canExecute: _ => !ViewModel.IsOnlineModeEnabled
        );

        UpdateCompletionListCommand = new AsyncRelayCommand<(object sender, string filter, uint level)>(
            execute: OnUpdateCompletionList,
            canExecute: _ => !ViewModel.IsOnlineModeEnabled
        );

        CompletionViewModel = new();

        // No canExecute, so parameters can be expanded or collapsed even in online mode.
        ChangeParameterExpandingCommand = new AsyncRelayCommand<BaseParameterViewModel>(execute: OnChangeParameterExpanding);
    }

    private Task OnUpdateCompletionList((object sender, string filter, uint level) args)
    {
        // Senders that are not parameters are ignored and a completed task is returned; otherwise
        // the parameter id, filter text and level go to the device presenter.
        if (args.sender is BaseParameterViewModel baseParameter)
        {
            var message = new UpdateCompletionList(baseParameter.ParameterUId, args.filter, args.level);

            return _devicePresenter.Send(message);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// A null parameter raises InvalidOperationException inside TryCatch, so it reaches
    /// _errorHandler like any other failure. The bit arm comes first because the base arm matches
    /// every node. For a bit, the command carries both the bit id and the id of the mask that owns
    /// it. The orchestrator is created with node.Value as the new value, the configure command is
    /// sent to it, and only then is Start awaited.
    /// </summary>
    private Task OnChangeParameterValue(BaseParameterViewModel baseParameter)
    {
        return TryCatch(() =>
            baseParameter
                .AsOption()
                .ThrowIfNone<InvalidOperationException>()
                .Tap(node =>
                    Some()
                        .Bind(_ => node switch
                        {
                            BitParameterViewModel bit => Some<object>(
                                new ConfigureForChangeBitParameterValue(
                                    bit.ParameterUId,
                                    FindBitMaskBy(bit.ParameterUId).Unwrap().ParameterUId
                                )),
                            BaseParameterViewModel => Some<object>(new ConfigureForChangeParameterValue(node.ParameterUId)),
                            _ => throw new NotSupportedException()
                        })
                        .AsTask()
                        .Map(configurationCommand => (configurationCommand,
                            _changeParameterPropertyOrchestratorFactory.Create(
                                new ChangeParameterPropertyContext(_deviceComponentUId, _devicePresenter, node.Value))))
                        .Tap(tuple => tuple.Item2.Send(tuple.Item1))
                        .Tap(async tuple => await tuple.Item2.Start())
                )
            .Ignore())
            .MatchError(ex => _errorHandler.Send(ex));
    }

    /// <summary>
    /// Same flow as value edits, but it builds the description configure commands and passes
    /// node.Description to the orchestrator. For a bit, this also relies on exactly one mask in
    /// Settings owning it.
    /// </summary>
    private Task OnChangeParameterDescription(BaseParameterViewModel baseParameter)
    {
        return TryCatch(() =>
            baseParameter
                .AsOption()
                .ThrowIfNone<InvalidOperationException>()
                .Tap(node =>
                    Some()
                        .Bind(_ => node switch
                        {
                            BitParameterViewModel bit => Some<object>(
                                new ConfigureForChangeBitDescription(
                                    bit.ParameterUId,
                                    FindBitMaskBy(bit.ParameterUId).Unwrap().ParameterUId)),
                            BaseParameterViewModel => Some<object>(new ConfigureForChangeParameterDescription(node.ParameterUId)),
                            _ => throw new NotSupportedException()
                        })
                        .AsTask()
                        .Map(configurationCommand => (configurationCommand,
                            _changeParameterPropertyOrchestratorFactory.Create(
                                new ChangeParameterPropertyContext(_deviceComponentUId, _devicePresenter, node.Description))))
                        .Tap(tuple => tuple.Item2.Send(tuple.Item1))
                        .Tap(async tuple => await tuple.Item2.Start())
                )
            .Ignore())
            .MatchError(ex => _errorHandler.Send(ex));
    }

    /// <summary>
    /// Exactly one ModeViewModel must be among the newly selected items, and exactly one setting
    /// must list it in Modes; otherwise InvalidOperationException is thrown. Example: picking mode
    /// m in a setting with parameters p1 and p2 builds a context with [p1, p2], the setting's name,
    /// configuration id and group id, and m.Id. A setting without ConfigurationId also throws. The
    /// exception is raised inside TryCatch, so it reaches _errorHandler like any other failure.
    /// </summary>
    private Task OnChangeInputOutputMode(SelectionChangedEventArgs args)
    {
        return TryCatch(() => args
            .AsOption()
            .ThrowIfNone<InvalidOperationException>()
            .Map(eventArgs => eventArgs.AddedItems.OfType<ModeViewModel>().SingleOrDefault() ?? throw new InvalidOperationException())
            .Map(newMode => (newMode, ViewModel.Settings.SingleOrDefault(s => s.Modes.Contains(newMode)) ?? throw new InvalidOperationException()))
            .Map(tuple => new ChangeModeContext(
                _deviceComponentUId,
                ImmutableCollectionsMarshal.AsImmutableArray(tuple.Item2.Parameters.Select(parameter => parameter.ParameterUId).ToArray()),
                tuple.Item2.Name,
                tuple.Item2.ConfigurationId ?? throw new InvalidOperationException(),
                tuple.Item2.ConfigurationGroupId,
                tuple.Item1.Id,
                _devicePresenter
            ))
            .Tap(async context =>
                await _changeModeOrchestratorFactory
                    .Create(context)
                    .Start())
            .Ignore())
            .MatchError(ex => _errorHandler.Send(ex));
    }

    /// <summary>
    /// Calls the service from the current IsExpanded value and only then flips the flag, so the
    /// flag shows the state after the call. Example: a collapsed mask is sent to Expand and then
    /// IsExpanded becomes true.
    /// </summary>
    private Task OnChangeParameterExpanding(BaseParameterViewModel? parameter)
    {
        return parameter
            .AsOption()
            .Map(baseParameter => baseParameter as BitMaskParameterViewModel)
            .Tap(bitMask => bitMask.IsExpanded
                ? _changeParameterExpandingService.Collapse(bitMask.ParameterUId)
                : _changeParameterExpandingService.Expand(bitMask.ParameterUId))
            .Tap(bitMask => bitMask.IsExpanded = !bitMask.IsExpanded)
            .Ignore();
    }

    public Task Send(object message)
    {
        return _self.Send(message);
    }

    public StopWaiting Stop()
    {
        return _self.Stop();
    }

    public string Name => _self.Name;

    /// <summary>
    /// Searches every parameter of every setting for the bit mask whose BitParameters contain the
    /// id. SingleOrDefault throws InvalidOperationException if two masks contain it and yields null
    /// when none does, which AsOption then wraps.
    /// </summary>
    private Option<BitMaskParameterViewModel> FindBitMaskBy(Guid bitParameterUId)
    {
        return ViewModel.Settings
            .SelectMany(ioSetting => ioSetting.Parameters)
            .OfType<BitMaskParameterViewModel>()
            .SingleOrDefault(parameter => parameter.BitParameters.Any(bit => bit.ParameterUId == bitParameterUId))
            .AsOption();
    }
}
