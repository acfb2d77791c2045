/*
 * Switches one configuration group of a device to a new configuration and then takes the device
 * through a fixed chain of steps. The steps show the new configuration and its parameters in the
 * device editor, register those parameters with the language server gateway, and pull their
 * diagnostics. They then write error diagnostics onto the stored parameters, send the diagnostics
 * to the editor, and raise an event when the device's error state flips. The steps share state
 * through the orchestrator's fields: the first step captures device data, the editor step loads
 * the parameter list, and the pull step fills a diagnostics map that the last steps read. Each
 * step hands control on through ContinueSaga, CompensateSaga or SagaFailure.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Device.Commands;
using DeviceSettings.Application.Domain.Parameter;
using DeviceSettings.Application.Domain.Parameter.Commands;
using DeviceSettings.Application.Messages;
using DeviceSettings.Application.Messages.DevicePresenter;
using DeviceSettings.Application.Messages.Repositories;
using EditorModule.Messages.Events;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using UniformResourceName;
using FList = FunctionalProgramming.FList;
using ChangeConfiguration = DeviceSettings.Application.Domain.Device.Commands.ChangeConfiguration;

namespace DeviceSettings.Application.ApplicationLayer.ChangeConfigurationSaga;

/// <summary>
/// One instance runs one change, described by the injected ChangeConfigurationContext; its mutable
/// fields are filled by earlier steps and read by later ones, so they are meaningful only in step
/// order.
/// </summary>
internal sealed class ChangeConfigurationOrchestrator : Orchestrator {
    private readonly IRepositoryAgent<BaseParameter> _parameterRepository;
    private readonly IAgent<ILanguageServerGatewayAdapterMessage> _lspGatewayAdapter;
    private readonly IRepositoryAgent<Device> _deviceRepository;
    private readonly ChangeConfigurationContext _context;
    private readonly IEventHandler _eventHandler;
    /// <summary>
    /// Read before the configuration is changed, so NotifyDeviceErrorStateChanged can compare it
    /// with the error state afterwards.
    /// </summary>
    private bool _hasErrorsBeforeChange;
    private Option<System.Guid> _deviceUId;
    /// <summary>
    /// Captured before ChangeConfiguration executes; the rollback step unwraps it to restore the
    /// group's previous configuration.
    /// </summary>
    private Option<string> _oldConfigurationId;
    private Option<Configuration> _newConfiguration;
    private FList<InputOutputMode> _newCurrentConfigurationModes = FList<InputOutputMode>.Empty;
    private FList<InputOutputMode> _newConfigurationModes = FList<InputOutputMode>.Empty;
    /// <summary>
    /// Set only when the parameter load in UpdateConfigurationOnEditor returns a non-empty list;
    /// its count sizes the triggers of the pull and error-update steps.
    /// </summary>
    private FList<BaseParameter> _newConfigurationParameters = FList<BaseParameter>.Empty;
    /// <summary>
    /// Built after the change, so it locates the device's parameters under the new current
    /// configurations and modes.
    /// </summary>
    private Option<ParameterLocationSpecification> _currentParametersSpecification;

    /// <summary>
    /// Keyed by parameter UId or bit UId. An entry exists only when the server returned diagnostics
    /// for a value that differs from its default, so a missing key means "nothing to report".
    /// </summary>
    private readonly Dictionary<System.Guid, ImmutableArray<DiagnosticData>> _lspDiagnostics = new Dictionary<System.Guid, ImmutableArray<DiagnosticData>>();

    public ChangeConfigurationOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Device> deviceRepository,
        IRepositoryAgent<BaseParameter> parameterRepository,
        IAgent<ILanguageServerGatewayAdapterMessage> lspGatewayAdapter,
        IEventHandler eventHandler,
        ChangeConfigurationContext context
    ) : base(errorHandler, logAgent) {
        _deviceRepository = deviceRepository;
        _parameterRepository = parameterRepository;
        _eventHandler = eventHandler;
        _context = context;
        _lspGatewayAdapter = lspGatewayAdapter;

        // Registration order is run order. Only the first step can be undone; after the editor
        // step, later failures have no compensation.
        AddCompensableStep(nameof(ChangeDeviceConfiguration), ChangeDeviceConfiguration, RollBackChangeDeviceConfiguration);
        AddPivotingStep(nameof(UpdateConfigurationOnEditor), UpdateConfigurationOnEditor, null);
        AddRepeatableStep(nameof(PullDiagnostics), PullDiagnostics);
        AddRepeatableStep(nameof(UpdateParametersErrors), UpdateParametersErrors);
        AddRepeatableStep(nameof(UpdateDiagnosticsOnEditor), UpdateDiagnosticsOnEditor);
        AddRepeatableStep(nameof(NotifyDeviceErrorStateChanged), NotifyDeviceErrorStateChanged);
    }

    /// <summary>
    /// The order inside the update lambda matters: the old configuration id and the pre-change
    /// error state are read before ChangeConfiguration executes. The new configuration, its modes
    /// and the location specification are read after it. A missing device throws
    /// InvalidOperationException instead of continuing with empty fields.
    /// </summary>
    private Task ChangeDeviceConfiguration() => _deviceRepository.Send(
        new UpdateDeviceByComponentUId(
            _context.DeviceComponentUId,
            deviceOption =>
                deviceOption
                    .ThrowIfNone<InvalidOperationException>()
                    .Tap(device => _deviceUId = device.UniqueId)
                    .Tap(device => _oldConfigurationId = device.GetCurrentConfigurationBy(_context.ConfigurationGroupId).Id)
                    .Tap(device => _parameterRepository.Ask<bool>(new HasParametersErrorsBySpecification(new ParameterLocationSpecification(device.ConfigurationGroups, device.GetCurrentConfigurations(), device.GetCurrentModes(), device.UniqueId))).AsOption().Tap(hasErrors => _hasErrorsBeforeChange = hasErrors))
                    .Tap(device => device.Execute(new ChangeConfiguration(_context.NewConfigurationId, _context.ConfigurationGroupId)))
                    .Tap(device => _newConfiguration = device.GetCurrentConfigurationBy(_context.ConfigurationGroupId))
                    .Tap(device => _newCurrentConfigurationModes = device.GetCurrentModesBy(_context.ConfigurationGroupId, _context.NewConfigurationId))
                    .Tap(device => _newConfigurationModes = device.GetConfigurationModes(_context.NewConfigurationId, _context.ConfigurationGroupId))
                    .Tap(device => _currentParametersSpecification = new ParameterLocationSpecification(device.ConfigurationGroups, device.GetCurrentConfigurations(), device.GetCurrentModes(), device.UniqueId)),
            null,
            onSuccess: ContinueSaga,
            e => SagaFailure()
        )
    );

    /// <summary>
    /// Re-executes ChangeConfiguration with the id captured by the forward step, then calls
    /// CompensateSaga so the rollback continues.
    /// </summary>
    private Task RollBackChangeDeviceConfiguration() => _deviceRepository.Send(
        new UpdateDeviceByComponentUId(
            _context.DeviceComponentUId,
            option => option.ThrowIfNone<InvalidOperationException>().Tap(device => device.Execute(new ChangeConfiguration(_oldConfigurationId.Unwrap(), _context.ConfigurationGroupId))),
            null,
            onSuccess: CompensateSaga,
            e => SagaFailure()
        )
    );

    /// <summary>
    /// Loads parameters for only the new configuration and its current modes, with no groups. On a
    /// non-empty result, it stores the list and sends the editor the translated configuration, with
    /// mode entries added in front. It also sends a title update, then continues. An empty result
    /// calls CompensateSaga, which rolls the device back to the old configuration.
    /// </summary>
    private Task UpdateConfigurationOnEditor()
        => _parameterRepository.Send(
            new LoadParametersBySpecification(
                new ParameterLocationSpecification(FList<ConfigurationGroup>.Empty, FList.CreateRange<Configuration>(new[] { _newConfiguration.Unwrap() }), _newCurrentConfigurationModes, _deviceUId.Unwrap()),
                parameters =>
                    !parameters.IsEmpty
                        ? (_newConfigurationParameters = parameters).AsOption().Tap(_ => SendToDeviceEditor(
                            new Messages.DevicePresenter.ChangeConfiguration(Translator.From(_newConfiguration.Unwrap(), _context.ConfigurationGroupId, parameters)
                                .AddRangeFirst(_newCurrentConfigurationModes.Select(current => Translator.From(current, parameters, _newConfigurationModes)))),
                            new UpdateTitle()))
                            .Tap(_ => ContinueSaga())
                        : CompensateSaga()
            )
        );

    /// <summary>
    /// Unregisters the old configuration's parameter UIds and registers each new one. The trigger
    /// expects one signal per top-level parameter. A bitmask signals once only after all its bits
    /// are done. Example: three parameters, one of them a bitmask with four bits, give an outer
    /// count of three; the mask's four bit signals make it register itself, and its own signal
    /// counts once. Any type other than Parameter or BitMaskParameter throws NotSupportedException.
    /// </summary>
    private Task PullDiagnostics() =>
        Trigger.CreateByCount(_newConfigurationParameters.Count(), ContinueSaga, SagaFailure)
            .Some()
            .Tap(trigger => Task.WhenAll(
                _context.OldConfigurationParameterUIds
                    .Select(oldParameterUId => _lspGatewayAdapter.Send(new UnregisterParameter(oldParameterUId, _ => Task.CompletedTask)))
                    .Concat(_newConfigurationParameters.Select(baseParameter =>
                            baseParameter switch {
                                Parameter parameter => PullParameterDiagnostics(parameter.UniqueId, parameter.ChannelInformation, parameter.Value, trigger),
                                BitMaskParameter bit => PullBitMaskDiagnostics(bit, trigger),
                                _ => throw new NotSupportedException()
                            }
                        )
                    )
            ));

    /// <summary>
    /// Writes error diagnostics onto the stored parameters and continues once every parameter has
    /// signalled.
    /// </summary>
    private Task UpdateParametersErrors()
        => Trigger.CreateByCount(_newConfigurationParameters.Count(), ContinueSaga, SagaFailure)
            .Some()
            .Tap(parametersTrigger =>
                _newConfigurationParameters.ForEach(parameter => {
                    // No diagnostics for this parameter means no update, and its bits are skipped
                    // as well, but it still counts toward the trigger.
                    if (!_lspDiagnostics.TryGetValue(parameter.UniqueId, out var diagnostics)) {
                        return parametersTrigger.Signal();
                    }

                    // For a bitmask, the outer signal comes only after its bits are updated,
                    // through the nested trigger in UpdateBitParametersErrors.
                    return _parameterRepository.Send(
                        new UpdateParameterByUId(
                            parameter.UniqueId,
                            parameterOption =>
                                parameterOption.Tap(baseParameter =>
                                    baseParameter.Execute(new UpdateInvalidValueParameterErrors(CreateParameterErrorsBy(diagnostics)))),
                            null,
                            _ =>
                                (parameter as BitMaskParameter).AsOption()
                                    .Match(
                                        bitMask => UpdateBitParametersErrors(bitMask, parametersTrigger),
                                        parametersTrigger.Signal
                                    ),
                            parametersTrigger.SignalError
                        )
                    );
                })
            );

    /// <summary>
    /// A nested trigger counts the mask's bits and signals the caller's trigger once when all bits
    /// are done, or forwards an error.
    /// </summary>
    private Task UpdateBitParametersErrors(BitMaskParameter bitMask, Trigger parametersTrigger)
        => Trigger.CreateByCount(bitMask.GetBitUIds().Count(), parametersTrigger.Signal, parametersTrigger.SignalError)
            .Some()
            .Tap(bitMaskTrigger =>
                bitMask.GetBitUIds().ForEach(bitParameterUId => {
                    // Bits without diagnostics signal at once, so the nested count still reaches
                    // the number of bits.
                    if (!_lspDiagnostics.TryGetValue(bitParameterUId, out var diagnostics)) {
                        return bitMaskTrigger.Signal();
                    }

                    // Bit errors are stored on the owning mask, so the update targets
                    // bitMask.UniqueId and names the bit inside the command.
                    return _parameterRepository.Send(
                        new UpdateParameterByUId(
                            bitMask.UniqueId,
                            parameterOption =>
                                parameterOption.Tap(baseParameter =>
                                    baseParameter.Execute(new UpdateInvalidValueBitErrors(bitParameterUId, CreateParameterErrorsBy(diagnostics)))),
                            null,
                            _ => bitMaskTrigger.Signal(),
                            bitMaskTrigger.SignalError
                        )
                    );
                })
            )
            .Ignore();

    /// <summary>
    /// Sends diagnostics only for parameters that have a map entry. For a mask, its own diagnostics
    /// go first and then those of each bit that has an entry. The step continues after all sends
    /// finish.
    /// </summary>
    private Task UpdateDiagnosticsOnEditor() =>
        Task.WhenAll(
                _newConfigurationParameters.Select(baseParameter => {
                    // The switch tests only the top-level list entry; bit UIds are reached through
                    // their mask.
                    switch (baseParameter) {
                        case Parameter parameter when _lspDiagnostics.TryGetValue(parameter.UniqueId, out var diagnostics):
                            return SendDiagnosticsToEditor(parameter.UniqueId, diagnostics, parameter.Errors);
                        // Bit diagnostics carry the errors the mask keeps for that bit, read
                        // through GetBitErrorsBy.
                        case BitMaskParameter bitMask when _lspDiagnostics.TryGetValue(bitMask.UniqueId, out var diagnostics):
                            return SendDiagnosticsToEditor(bitMask.UniqueId, diagnostics, bitMask.Errors).Then(() => bitMask.GetBitUIds().ForEach(bitUId =>
                                _lspDiagnostics.TryGetValue(bitUId, out var bitDiagnostics)
                                    ? SendDiagnosticsToEditor(bitUId, bitDiagnostics, bitMask.GetBitErrorsBy(bitUId))
                                    : Task.CompletedTask));
                        default:
                            return Task.CompletedTask;
                    }
                })
            )
            .Then(ContinueSaga);

    /// <summary>
    /// Re-asks the repository with the post-change specification and compares the answer with the
    /// pre-change flag. It continues the saga whether or not an event was sent.
    /// </summary>
    private Task NotifyDeviceErrorStateChanged()
        => _parameterRepository.Ask<bool>(new HasParametersErrorsBySpecification(_currentParametersSpecification.Unwrap())).AsOption()
            .Map(hasErrors => (hasErrors, hadErrorsBefore: _hasErrorsBeforeChange))
            .Tap(tuple => {
                // The errors existed before and none remain, so the fix is reported.
                if (!tuple.hasErrors && tuple.hadErrorsBefore)
                {
                    return _eventHandler.Send(new ComponentErrorFixedEvent { ComponentUId = _context.DeviceComponentUId, SenderPluginUrn = Urn.FromNss(Constants.PluginName) });
                }

                // No errors existed before and some exist now; when the state is unchanged, no
                // event is sent.
                if (tuple.hasErrors && !tuple.hadErrorsBefore)
                {
                    return _eventHandler.Send(new ComponentErrorDetectedEvent { ComponentUId = _context.DeviceComponentUId, SenderPluginUrn = Urn.FromNss(Constants.PluginName) });
                }

                return Task.CompletedTask;
            })
            .MatchAll(ContinueSaga);

    protected override Task OnSagaCompleted() => Task.CompletedTask;

    protected override Task OnSagaFailed() => Task.CompletedTask;

    /// <summary>
    /// Messages are sent only when the context provides an editor presenter; without one, the
    /// editor updates are skipped.
    /// </summary>
    private Task SendToDeviceEditor(params IDeviceEditorPresenterMessage[] messages) => _context.Editor
        .AsOption()
        .Tap(presenter => messages.ForEach(presenter.Send))
        .Ignore();

    /// <summary>
    /// Registers and pulls every bit first. When the bit trigger reaches its count, it registers
    /// the mask itself with the caller's trigger. A bit error goes straight to the outer trigger's
    /// SignalError.
    /// </summary>
    private Task PullBitMaskDiagnostics(BitMaskParameter bitMask, Trigger trigger)
        => bitMask.GetBitUIds()
            .AsOption()
            .Map(bitUIds => (bitUIds, bitTrigger: Trigger.CreateByCount(bitUIds.Count(), () => PullParameterDiagnostics(bitMask.UniqueId, bitMask.ChannelInformation, bitMask.Value, trigger), trigger.SignalError)))
            .Tap(tuple => Task.WhenAll(tuple.bitUIds.Select(bitUId => PullParameterDiagnostics(bitUId, bitMask.GetBitChannelInfoBy(bitUId), bitMask.GetBitValueBy(bitUId), tuple.bitTrigger))))
            .Ignore();

    /// <summary>
    /// Registration must succeed before the pull. A value equal to its default skips the pull and
    /// leaves no map entry. The pulled diagnostics overwrite any earlier entry for the UId before
    /// the trigger is signalled. Either pull callback signals, so each registration signals exactly
    /// once.
    /// </summary>
    private Task PullParameterDiagnostics(System.Guid parameterUId, ChannelInfo channelInfo, ParameterValue value, Trigger trigger)
        => _lspGatewayAdapter.Send(
            new RegisterParameter(
                parameterUId,
                Translator.ToChannelProperty(channelInfo),
                value.GetCurrentValue(),
                _ => {
                    if (value.IsValueEqualDefault()) {
                        return trigger.Signal();
                    }

                    return _lspGatewayAdapter.Send(
                        new PullDiagnostic(
                            parameterUId,
                            diagnostics => (_lspDiagnostics[parameterUId] = diagnostics)
                                .AsTask()
                                .Then(trigger.Signal),
                            () => trigger.Signal()
                        )
                    );
                },
                trigger.SignalError
            )
        );

    /// <summary>
    /// Appends every MultipleEntryBitMaskError message from the stored errors as an Error
    /// diagnostic after the server's diagnostics. The freshly built array is wrapped without a
    /// copy.
    /// </summary>
    private Task SendDiagnosticsToEditor(System.Guid parameterUId, ImmutableArray<DiagnosticData> diagnostics, FList<ParameterError> parameterErrors)
        => SendToDeviceEditor(
            new UpdateParameterDiagnostics(
                parameterUId,
                ImmutableCollectionsMarshal.AsImmutableArray(
                    diagnostics
                        .Concat(parameterErrors
                            .OfType<MultipleEntryBitMaskError>()
                            .Select(error => new DiagnosticData(error.Message, DiagnosticType.Error)))
                        .ToArray()
                )
            )
        );

    /// <summary>
    /// Keeps only Error-type diagnostics, each as an InvalidValueError. Because AddFirst prepends,
    /// the order is reversed: [E1, warning, E2] gives [E2, E1], and a list of only warnings gives
    /// an empty list.
    /// </summary>
    private static FList<ParameterError> CreateParameterErrorsBy(ImmutableArray<DiagnosticData> diagnostics)
        => diagnostics.Aggregate(FList<ParameterError>.Empty, (acc, current) => current.Type == DiagnosticType.Error
            ? acc.AddFirst(new InvalidValueError(current.Message))
            : acc
        );
}
