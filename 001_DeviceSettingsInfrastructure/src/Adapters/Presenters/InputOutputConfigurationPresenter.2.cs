/*
 * Presents a device component's input and output settings and also acts as a message agent. View
 * commands turn a selected mode, an edited parameter value or description, or a completion request
 * into calls on the mode and parameter services or into messages to the device presenter. The
 * agent's one registered message, ChangeMode, is applied back to the matching settings entry by
 * setting its current mode and replacing its parameter list. The presenter hands its own agent,
 * together with the device presenter, to the mode service. Send, Stop and Name forward to that
 * agent.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeviceSettings.Application.ApplicationLayer;
using DeviceSettings.Application.Messages.DevicePresenter;
using DeviceSettings.Application.Messages.InputOutputConfigurationPresenter;
using DeviceSettings.Infrastructure.Adapters.ViewModels;
using FunctionalProgramming;
using AgentModel;
using AgentModel.Contract;

namespace DeviceSettings.Infrastructure.Adapters.Presenters
{
    internal sealed class InputOutputConfigurationPresenter : ObservableObject, IAgent
    {
        /// <summary>
        /// The agent that this presenter wraps, so that outside callers reach the registered
        /// handler through it.
        /// </summary>
        private readonly IAgent _self;
        private readonly IAgent<IDeviceEditorPresenterMessage> _devicePresenter;
        private readonly Guid _deviceComponentUId;
        private readonly IChangeModeService _changeModeService;
        private readonly IChangeParameterPropertyService _changeParameterValueService;

        public AutoCompletionViewModel CompletionViewModel { get; }

        public IAsyncRelayCommand UpdateCompletionListCommand { get; }

        public IAsyncRelayCommand ChangeInputOutputModeCommand { get; }

        public IAsyncRelayCommand ChangeParameterValueCommand { get; }

        public IAsyncRelayCommand ChangeParameterDescriptionCommand { get; }

        public InputOutputConfigurationViewModel ViewModel { get; }

        public InputOutputConfigurationPresenter(
            Guid deviceComponentUId,
            ObservableCollection<InputOutputSettingsViewModel> settings,
            IChangeModeService changeModeService,
            IChangeParameterPropertyService changeParameterValueService,
            IAgent<Exception> errorHandler,
            IAgent<IDeviceEditorPresenterMessage> devicePresenter)
        {
            _deviceComponentUId = deviceComponentUId;
            _changeModeService = changeModeService;
            _devicePresenter = devicePresenter;
            _changeParameterValueService = changeParameterValueService;

            ViewModel = new InputOutputConfigurationViewModel(settings);

            var name = AgentModel.Agent.NameFromType<InputOutputConfigurationPresenter>();
            var registrator = new AgentModel.MessageRegistrator(name);
            // FromCurrentSynchronizationContext throws when the constructing thread has no
            // synchronization context. The presenter must therefore be built on the UI thread, and
            // handlers then run there, where view models can be changed.
            _self = AgentModel.Agent.Start(
                name,
                registrator.Handle,
                errorHandler.Send,
                messageSink: null,
                TaskScheduler.FromCurrentSynchronizationContext());

            ChangeInputOutputModeCommand = new AsyncRelayCommand<SelectionChangedEventArgs>(OnChangeInputOutputMode);
            ChangeParameterValueCommand = new AsyncRelayCommand<ParameterViewModel>(OnChangeParameterValue);
            ChangeParameterDescriptionCommand = new AsyncRelayCommand<ParameterViewModel>(OnChangeParameterDescription);
            UpdateCompletionListCommand =
                new AsyncRelayCommand<(object parameter, string value, uint)>(OnUpdateCompletionList);
            CompletionViewModel = new AutoCompletionViewModel();

            // Registration happens after Start, and ChangeMode is the only message type registered
            // with this agent.
            registrator.RegisterHandler<Application.Messages.InputOutputConfigurationPresenter.ChangeMode>(Handle);
        }

        /// <summary>
        /// The unnamed third tuple element is passed through unchanged as the third argument of
        /// UpdateCompletionList. A parameter that is not a ParameterViewModel throws
        /// InvalidOperationException.
        /// </summary>
        private Task OnUpdateCompletionList((object parameter, string value, uint) args)
        {
            if (args.parameter is not ParameterViewModel parameter) throw new InvalidOperationException();
            return _devicePresenter.Send(
                new UpdateCompletionList(parameter.ParameterUId, args.value, args.Item3));
        }

        private Task OnChangeParameterValue(ParameterViewModel? parameter)
        {
            // A null parameter throws InvalidOperationException through IfNone. Otherwise the
            // service receives the parameter's id, its current Value and the device presenter.
            return parameter.AsOption()
                .IfNone(() => throw new InvalidOperationException())
                .Tap(p => _changeParameterValueService.ChangeParameterValueBy(p.ParameterUId, p.Value, _devicePresenter))
                .Ignore();
        }

        private Task OnChangeParameterDescription(ParameterViewModel? parameter)
        {
            // This works like the value change, but forwards Description instead of Value.
            return parameter.AsOption()
                .IfNone(() => throw new InvalidOperationException())
                .Tap(p => _changeParameterValueService.ChangeParameterDescriptionBy(p.ParameterUId, p.Description,
                    _devicePresenter))
                .Ignore();
        }

        private Task OnChangeInputOutputMode(SelectionChangedEventArgs? args)
        {
            if (args == null)
            {
                throw new InvalidOperationException();
            }

            // SingleOrDefault throws when two modes are added, and no added mode gives null, which
            // then throws. For example, switching from one mode to another adds exactly one
            // ModeViewModel and passes.
            var selectedMode = args.AddedItems.OfType<ModeViewModel>().SingleOrDefault()
                               ?? throw new InvalidOperationException();
            // The owning settings entry is the one whose Modes list holds this exact mode. An
            // entry that matches no list, or more than one, throws.
            var inputOutputSettingsViewModel = ViewModel.Settings.SingleOrDefault(s => s.Modes.Contains(selectedMode))
                                               ?? throw new InvalidOperationException();

            return _changeModeService.Handle(new Application.ApplicationLayer.ChangeMode(
                inputOutputSettingsViewModel.Name,
                inputOutputSettingsViewModel.ConfigurationId ?? throw new InvalidOperationException(),
                inputOutputSettingsViewModel.ConfigurationGroupId,
                selectedMode.Id,
                _deviceComponentUId,
                _self,
                _devicePresenter));
        }

        /// <summary>
        /// Looks up the entry by ordinal matches on name, configuration id and group id, then looks
        /// up the mode inside it. A missing entry or mode throws InvalidOperationException.
        /// </summary>
        private void Handle(Application.Messages.InputOutputConfigurationPresenter.ChangeMode command)
        {
            var inputOutputSettingsViewModel =
                FindSettingsBy(command.CatalogDisplayName, command.ConfigurationId, command.ConfigurationGroupId)
                ?? throw new InvalidOperationException();
            var modeViewModel = FindModeBy(command.NewModeId, inputOutputSettingsViewModel)
                                ?? throw new InvalidOperationException();

            // The whole parameter list is replaced with new view models built from the command,
            // not merged into the old one.
            inputOutputSettingsViewModel.CurrentMode = modeViewModel;
            inputOutputSettingsViewModel.Parameters = command.NewParameters
                .Select(ParameterViewModel.From)
                .ToList();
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
        /// All three keys must match exactly, including case. More than one matching entry makes
        /// SingleOrDefault throw.
        /// </summary>
        private InputOutputSettingsViewModel? FindSettingsBy(string catalogDisplayName, string configurationId,
            string configurationGroupId)
        {
            return ViewModel.Settings
                .SingleOrDefault(setting =>
                    string.Equals(setting.ConfigurationGroupId, configurationGroupId, StringComparison.Ordinal) &&
                    string.Equals(setting.Name, catalogDisplayName, StringComparison.Ordinal) &&
                    string.Equals(setting.ConfigurationId, configurationId, StringComparison.Ordinal));
        }

        private static ModeViewModel? FindModeBy(string modeId, InputOutputSettingsViewModel settingsViewModel)
        {
            // Mode ids are compared ordinally within the one entry, and duplicate ids there throw.
            return settingsViewModel.Modes
                .SingleOrDefault(mode => string.Equals(mode.Id, modeId, StringComparison.Ordinal));
        }
    }
}
