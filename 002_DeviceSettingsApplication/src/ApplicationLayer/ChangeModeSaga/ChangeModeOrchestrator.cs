/*
 * Switches one mode of a device to a new mode, and rolls the change back if it fails or if the new
 * mode has no parameters. It then has the language server check the new mode's parameters, stores
 * the results as parameter errors and pushes them to the editor. The steps share state through the
 * fields below. The first two steps fill the Option fields and the parameter list, and later steps
 * unwrap them, so the order in which the steps are registered is what keeps those unwraps valid.
 * The diagnostics dictionary is written while pulling and read by the three steps after it.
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
using static FunctionalProgramming.EnumerableExtensions;
using static FunctionalProgramming.FListExtensions;
using static FunctionalProgramming.OptionExtensions;
using static FunctionalProgramming.Prelude;
using static FunctionalProgramming.TaskEx;
using static System.Linq.ImmutableArrayExtensions;
using static System.Linq.Enumerable;

namespace DeviceSettings.Application.ApplicationLayer.ChangeModeSaga;

internal sealed class ChangeModeOrchestrator : Orchestrator
{
    private readonly IRepositoryAgent<BaseParameter> _parameterRepository;
    private readonly IAgent<ILanguageServerGatewayAdapterMessage> _lspGatewayAdapter;
    private readonly IRepositoryAgent<Device> _deviceRepository;

    private readonly ChangeModeContext _context;
    private readonly IEventHandler _eventHandler;

    /// <summary>
    /// Whether the device had parameter errors under its mode set before the change, compared later
    /// to decide which error-state event to publish.
    /// </summary>
    private Boolean _hasErrorsBeforeChange;

    /// <summary>
    /// Set by ChangeDeviceSettingMode. The old mode id is what the rollback restores, and the new
    /// mode and specification feed the editor load and the final error check.
    /// </summary>
    private Option<Guid> _deviceUId;
    private Option<String> _oldModeId;
    private Option<InputOutputMode> _newMode;
    private Option<ParameterLocationSpecification> _currentParametersSpecification;

    /// <summary>
    /// Parameters of the new mode as loaded for the editor. It stays empty until UpdateModeOnEditor
    /// finds at least one, and every later step iterates it.
    /// </summary>
    private FList<BaseParameter> _newModeParameters = [];

    /// <summary>
    /// Language-server diagnostics keyed by parameter or bit UId. A parameter whose value equals
    /// its default gets no entry, so later steps skip it.
    /// </summary>
    private readonly Dictionary<Guid, ImmutableArray<DiagnosticData>> _lspDiagnostics = new();

    public ChangeModeOrchestrator(IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Device> deviceRepository,
        IRepositoryAgent<BaseParameter> parameterRepository,
        IAgent<ILanguageServerGatewayAdapterMessage> lspGatewayAdapter,
        IEventHandler eventHandler,
        ChangeModeContext context)
        : base(errorHandler, logAgent)
    {
        _deviceRepository = deviceRepository;
        _parameterRepository = parameterRepository;
        _lspGatewayAdapter = lspGatewayAdapter;
        _eventHandler = eventHandler;
        _context = context;

        // Only the mode change itself is compensable. An empty parameter load in the pivot step
        // calls CompensateSaga to undo it, while the repeatable steps after it have nothing to
        // undo.
        AddCompensableStep(nameof(ChangeDeviceSettingMode),
            ChangeDeviceSettingMode, RollBackChangeDeviceSettingMode);
        AddPivotingStep(nameof(UpdateModeOnEditor), UpdateModeOnEditor, null);
        AddRepeatableStep(nameof(PullDiagnostics), PullDiagnostics);
        AddRepeatableStep(nameof(UpdateParametersErrors), UpdateParametersErrors);
        AddRepeatableStep(nameof(UpdateDiagnosticsOnEditor), UpdateDiagnosticsOnEditor);
        AddRepeatableStep(nameof(NotifyDeviceErrorStateChanged), NotifyDeviceErrorStateChanged);
    }

    private Task ChangeDeviceSettingMode()
    {
        // Runs inside the device repository's update. A missing device or a missing current mode
        // throws InvalidOperationException, which routes to SagaFailure. The error check is asked
        // with the pre-change mode set and before ChangeMode executes, so it captures the old
        // state. The post-change specification is built only after the command, so it reflects the
        // new mode set.
        return _deviceRepository.Send(new UpdateDeviceByComponentUId(_context.DeviceComponentUId,
            deviceOption => deviceOption.ThrowIfNone<InvalidOperationException>()
                .Tap(device => _deviceUId = device.UniqueId)
                .Tap(device => device.GetCurrentModeBy(_context.CatalogDisplayName,
                        _context.ConfigurationId,
                        _context.ConfigurationGroupId)
                    .ThrowIfNone<InvalidOperationException>()
                    .Tap(currentMode => _oldModeId = currentMode.Id)
                    .Tap(_ => _parameterRepository.Ask<Boolean>(new HasParametersErrorsBySpecification(
                            new ParameterLocationSpecification(device.ConfigurationGroups,
                                device.GetCurrentConfigurations(), device.GetCurrentModes(), device.UniqueId)))
                        .AsOption()
                        .Tap(hasErrors => _hasErrorsBeforeChange = hasErrors))
                    .Tap(_ => device.Execute(new Domain.Device.Commands.ChangeMode(
                        new ModeLocation(_context.ConfigurationGroupId, _context.ConfigurationId,
                            _context.CatalogDisplayName), _context.NewModeId)))
                    .Tap(_ => _newMode = device.GetCurrentModeBy(_context.CatalogDisplayName,
                        _context.ConfigurationId,
                        _context.ConfigurationGroupId))
                    .Tap(_ => _currentParametersSpecification = new ParameterLocationSpecification(
                        device.ConfigurationGroups, device.GetCurrentConfigurations(), device.GetCurrentModes(),
                        device.UniqueId)).Ignore()),
            handler: null,
            ContinueSaga,
            _ => SagaFailure()));
    }

    private Task RollBackChangeDeviceSettingMode()
    {
        // Reapplies the remembered old mode id at the same group, configuration and catalog
        // location. It then calls CompensateSaga rather than ContinueSaga to keep unwinding.
        return _deviceRepository.Send(new UpdateDeviceByComponentUId(_context.DeviceComponentUId,
            option => option.ThrowIfNone<InvalidOperationException>()
                .Tap(device => device.Execute(new Domain.Device.Commands.ChangeMode(
                    new ModeLocation(_context.ConfigurationGroupId, _context.ConfigurationId,
                        _context.CatalogDisplayName), _oldModeId.Unwrap()))),
            handler: null,
            CompensateSaga,
            _ => SagaFailure()));
    }

    private Task UpdateModeOnEditor()
    {
        // Loads only the new mode's parameters: the specification passes empty groups and
        // configurations and a single mode.
        return _parameterRepository.Send(
            new LoadParametersBySpecification(new ParameterLocationSpecification(FList<ConfigurationGroup>.Empty,
                FList<Configuration>.Empty, [_newMode.Unwrap()], _deviceUId.Unwrap()),
            parameters =>
            {
                // An empty load rolls the mode change back. Otherwise the list is kept for the
                // later steps, and the editor gets the mode switch before the title update, in
                // that order, before the saga continues.
                return parameters.IsEmpty
                    ? CompensateSaga()
                    : (_newModeParameters = parameters).AsOption()
                        .Tap(_ => SendToDeviceEditor(
                            new Messages.DevicePresenter.ChangeMode(_context.NewModeId, _context.CatalogDisplayName,
                                _context.ConfigurationId,
                                _context.ConfigurationGroupId,
                                ImmutableCollectionsMarshal.AsImmutableArray(
                                    parameters.Select(Translator.From).ToArray())),
                            new UpdateTitle()))
                        .Tap(_ => ContinueSaga());
            }));
    }

    private Task PullDiagnostics()
    {
        // The trigger expects one signal per new-mode parameter; with three parameters,
        // ContinueSaga runs after the third signal and any SignalError runs SagaFailure.
        // Unregistering the old mode's parameters runs alongside but is not counted. Parameter
        // types other than Parameter or BitMaskParameter throw NotSupportedException.
        return Some(Trigger.CreateByCount(_newModeParameters.Count(), ContinueSaga, SagaFailure))
            .Tap(trigger => Task.WhenAll(_context.OldModeParameterUIds
                .Select(oldParameterUId => _lspGatewayAdapter.Send(
                    new UnregisterParameter(oldParameterUId, _ => Task.CompletedTask, null)))
                .Concat(_newModeParameters.Select(baseParameter =>
                    baseParameter switch
                    {
                        Parameter parameter => PullParameterDiagnostics(parameter.UniqueId,
                            parameter.ChannelInformation, parameter.Value, trigger),
                        BitMaskParameter bitMask => PullBitMaskDiagnostics(bitMask, trigger),
                        _ => throw new NotSupportedException()
                    }))));
    }

    private Task UpdateParametersErrors()
    {
        // One signal per new-mode parameter, as in PullDiagnostics. A bit mask signals only after
        // all of its bits are handled, through UpdateBitParametersErrors.
        return Some(Trigger.CreateByCount(_newModeParameters.Count(), ContinueSaga, SagaFailure))
            .Tap(parametersTrigger => _newModeParameters.ForEach(parameter =>
            {
                // Without stored diagnostics the parameter is left unchanged, and for a bit mask
                // its bits are skipped too.
                if (!_lspDiagnostics.TryGetValue(parameter.UniqueId, out var diagnostics))
                {
                    return parametersTrigger.Signal();
                }

                // Replaces the parameter's invalid-value errors with those built from its
                // diagnostics. Only after the repository update completes does a bit mask go on to
                // its bits.
                return _parameterRepository.Send(new UpdateParameterByUId(parameter.UniqueId,
                    parameterOption => parameterOption.Tap(baseParameter =>
                        baseParameter.Execute(new UpdateInvalidValueParameterErrors(
                            CreateParameterErrorsBy(diagnostics)))),
                    handler: null,
                    _ =>
                        (parameter as BitMaskParameter).AsOption()
                            .Match(
                                bitMask => UpdateBitParametersErrors(bitMask, parametersTrigger),
                                parametersTrigger.Signal),
                    parametersTrigger.SignalError));
            }));
    }

    private Task UpdateBitParametersErrors(BitMaskParameter bitMask, Trigger parametersTrigger)
    {
        // An inner trigger counts the mask's bits and converts their completion into one signal on
        // the outer trigger, so a mask with four bits still counts once there.
        return Some(Trigger.CreateByCount(bitMask.GetBitUIds().Count(), () => parametersTrigger.Signal(),
                parametersTrigger.SignalError))
            .Tap(bitMaskTrigger => bitMask.GetBitUIds().ForEach(bitParameterUId =>
            {
                if (!_lspDiagnostics.TryGetValue(bitParameterUId, out var diagnostics))
                {
                    return bitMaskTrigger.Signal();
                }

                // Bit errors are stored on the owning mask, addressed by the mask's UId with the
                // bit UId inside the command.
                return _parameterRepository.Send(new UpdateParameterByUId(bitMask.UniqueId,
                    parameterOption => parameterOption.Tap(baseParameter =>
                        baseParameter.Execute(new UpdateInvalidValueBitErrors(bitParameterUId,
                            CreateParameterErrorsBy(diagnostics)))),
                    handler: null,
                    _ => bitMaskTrigger.Signal(),
                    bitMaskTrigger.SignalError));
            }))
            .Ignore();
    }

    private Task UpdateDiagnosticsOnEditor()
    {
        // Sends each parameter's diagnostics merged with its errors. A bit mask's bits are sent
        // only after the mask's own diagnostics and only when the mask has an entry. The saga
        // continues once all sends finish.
        return Task.WhenAll(_newModeParameters
                .Select(baseParameter =>
                {
                    switch (baseParameter)
                    {
                        case Parameter parameter:
                            return _lspDiagnostics.TryGetValue(parameter.UniqueId, out var diagnostics)
                                ? SendDiagnosticsToEditor(parameter.UniqueId, diagnostics, parameter.Errors)
                                : Task.CompletedTask;
                        case BitMaskParameter bitMask:
                            return _lspDiagnostics.TryGetValue(bitMask.UniqueId, out var bitMaskDiagnostics)
                                ? SendDiagnosticsToEditor(bitMask.UniqueId, bitMaskDiagnostics, bitMask.Errors)
                                    .Then(() =>
                                        bitMask.GetBitUIds().ForEach(bitUId => _lspDiagnostics.TryGetValue(bitUId,
                                            out var bitDiagnostics)
                                            ? SendDiagnosticsToEditor(bitUId, bitDiagnostics,
                                                bitMask.GetBitErrorsBy(bitUId))
                                            : Task.CompletedTask))
                                : Task.CompletedTask;
                    }

                    return Task.CompletedTask;
                }))
            .Then(ContinueSaga);
    }

    private Task NotifyDeviceErrorStateChanged()
    {
        // Re-asks with the post-change specification and compares with the earlier answer. Only a
        // change of state publishes: no errors to errors sends ComponentErrorDetectedEvent, errors
        // to none sends ComponentErrorFixedEvent. An unchanged state sends nothing, and the saga
        // continues in every case.
        return _parameterRepository.Ask<Boolean>(
                new HasParametersErrorsBySpecification(_currentParametersSpecification.Unwrap()))
            .AsOption()
            .Map(hasErrors => (CurrentHasErrors: hasErrors, BeforeHasErrors: _hasErrorsBeforeChange))
            .Tap(tuple =>
            {
                if (tuple.CurrentHasErrors)
                {
                    if (!tuple.BeforeHasErrors)
                    {
                        return _eventHandler.Send(new ComponentErrorDetectedEvent
                        {
                            ComponentUId = _context.DeviceComponentUId,
                            SenderPluginUrn = Urn.FromNss(Constants.PluginName)
                        });
                    }
                }
                else
                {
                    if (tuple.BeforeHasErrors)
                    {
                        return _eventHandler.Send(new ComponentErrorFixedEvent
                        {
                            ComponentUId = _context.DeviceComponentUId,
                            SenderPluginUrn = Urn.FromNss(Constants.PluginName)
                        });
                    }
                }

                return Task.CompletedTask;
            })
            .MatchAll(ContinueSaga);
    }

    /// <summary>
    /// No extra work on completion or failure; every editor and repository effect happens inside
    /// the steps.
    /// </summary>
    protected override Task OnSagaCompleted()
    {
        return Task.CompletedTask;
    }

    protected override Task OnSagaFailed()
    {
        return Task.CompletedTask;
    }

    private Task SendDiagnosticsToEditor(Guid parameterUId, ImmutableArray<DiagnosticData> diagnostics,
        FList<ParameterError> parameterErrors)
    {
        // Appends each MultipleEntryBitMaskError as an error-type diagnostic to the
        // language-server diagnostics. Other error types are not appended. The new array is
        // wrapped as an ImmutableArray without copying.
        return SendToDeviceEditor(new UpdateParameterDiagnostics(parameterUId,
            ImmutableCollectionsMarshal.AsImmutableArray(diagnostics.Concat(parameterErrors
                    .OfType<MultipleEntryBitMaskError>()
                    .Select(error => new DiagnosticData(error.Message, DiagnosticType.Error)))
                .ToArray())));
    }

    private Task SendToDeviceEditor(params IDeviceEditorPresenterMessage[] messages)
    {
        // Messages reach the editor only when the context holds one, and they go out in argument
        // order.
        return _context.Editor.AsOption()
            .Tap(presenter => messages.ForEach(presenter.Send))
            .Ignore();
    }

    private Task PullBitMaskDiagnostics(BitMaskParameter bitMask, Trigger trigger)
    {
        // The inner trigger waits for every bit's pull. When all bits have signalled, it registers
        // and pulls the mask itself against the outer trigger, so the outer trigger gets exactly
        // one signal per mask. Any error goes straight to the outer trigger.
        return bitMask.GetBitUIds().AsOption()
            .Map(bitUIds => (BitUIds: bitUIds,
                BitTrigger: Trigger.CreateByCount(bitUIds.Count(),
                    () => PullParameterDiagnostics(bitMask.UniqueId, bitMask.ChannelInformation, bitMask.Value,
                        trigger), trigger.SignalError)))
            .Tap(tuple => Task.WhenAll(tuple.BitUIds
                .Select(bitUId =>
                    PullParameterDiagnostics(bitUId, bitMask.GetBitChannelInfoBy(bitUId), bitMask.GetBitValueBy(bitUId),
                        tuple.BitTrigger))))
            .Ignore();
    }

    private Task PullParameterDiagnostics(Guid parameterUId, ChannelInfo channelInfo, ParameterValue value,
        Trigger trigger)
    {
        // Registers the parameter with its channel property and current value, and pulls only
        // after the registration reply. A registration error signals an error instead.
        return _lspGatewayAdapter.Send(new RegisterParameter(parameterUId, Translator.ToChannelProperty(channelInfo),
            value.GetCurrentValue(),
            _ =>
            {
                // A value equal to its default signals without pulling, so it never gets a
                // dictionary entry.
                if (value.IsValueEqualDefault())
                {
                    return trigger.Signal();
                }

                // Both outcomes signal once. Received diagnostics are stored first (the indexer
                // overwrites an earlier entry for the same UId) and then signalled; the second
                // callback signals without storing.
                return _lspGatewayAdapter.Send(
                    new PullDiagnostic(parameterUId, diagnostics =>
                        AsTask(_lspDiagnostics[parameterUId] = diagnostics).Then(trigger.Signal),
                        () => trigger.Signal()));
            },
            trigger.SignalError));
    }

    private static FList<ParameterError> CreateParameterErrorsBy(ImmutableArray<DiagnosticData> diagnostics)
    {
        // Keeps only error-type diagnostics as InvalidValueError. Because AddFirst prepends,
        // [Error a, Warning b, Error c] yields [c, a], and an empty input yields the empty list.
        return diagnostics.Aggregate(FList<ParameterError>.Empty,
            (acc, current) => current.Type switch
            {
                DiagnosticType.Error => acc.AddFirst(new InvalidValueError(current.Message)),
                _ => acc
            });
    }
}
