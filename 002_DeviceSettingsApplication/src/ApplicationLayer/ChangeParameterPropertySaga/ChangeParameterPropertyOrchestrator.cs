/*
 * Runs a saga that changes a device parameter, or one bit of a bit-mask parameter, and then brings
 * diagnostics and the device's error state up to date. A configure command chooses the steps. A
 * value change stores the new value, pushes it to the language-server gateway and pulls
 * diagnostics, turns error diagnostics into invalid-value errors, refreshes the editor, and
 * announces whether any parameter of the device still has errors. A description change only stores
 * the text. The steps share state through private fields that each step fills for the next, and
 * each step moves the saga on by calling ContinueSaga or SagaFailure, mostly from repository or
 * gateway callbacks.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.ExecutionChains;
using AgentModel.Implementations.Saga;
using FunctionalProgramming;
using UniformResourceName;
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using DeviceSettings.Application.Domain.Parameter.Commands;
using DeviceSettings.Application.Domain.Parameter.Events;
using DeviceSettings.Application.Messages;
using DeviceSettings.Application.Messages.DevicePresenter;
using DeviceSettings.Application.Messages.Repositories;
using EditorModule.Messages.Commands;
using EditorModule.Messages.Events;
using EditorModule.MessageSystem;
using static FunctionalProgramming.Prelude;

namespace DeviceSettings.Application.ApplicationLayer.ChangeParameterPropertySaga;

/// <summary>
/// Holds per-run state in mutable fields, so one instance serves one configured change; the handler
/// that receives the configure command fixes both the step sequence and the UIds those steps read.
/// </summary>
internal sealed class ChangeParameterPropertyOrchestrator : Orchestrator
{
    private readonly IRepositoryAgent<BaseParameter> _parameterRepository;
    private readonly IAgent<ILanguageServerGatewayAdapterMessage> _lspGatewayAdapter;
    private readonly IRepositoryAgent<Device> _deviceRepository;
    private readonly ChangeParameterPropertyContext _context;
    private readonly IEventHandler _eventHandler;
    private readonly IDomainHandlers _domainHandlers;
    private readonly IAgent<Exception> _errorHandler;

    /// <summary>
    /// UId of the item being changed: the parameter itself, or for bit commands the bit inside the
    /// mask; every step fails with InvalidOperationException when it is unset.
    /// </summary>
    private Option<Guid> _changingParameterUId;
    /// <summary>
    /// Set only by the two bit commands; the bit steps call Unwrap on it because the repository
    /// loads and saves the whole mask, not the single bit.
    /// </summary>
    private Option<Guid> _bitMaskUId;
    /// <summary>
    /// Written by the update step and read by the diagnostics step; while it stays empty the
    /// diagnostics step skips the gateway and simply continues.
    /// </summary>
    private Option<ParameterValue> _newParameterValue;
    /// <summary>
    /// Errors of the changed parameter or bit, replaced after the value update and again after
    /// diagnostics; the editor step sends them in place of the server's own error diagnostics.
    /// </summary>
    private FList<ParameterError> _actualParameterErrors = FList.CreateRange<ParameterError>();
    /// <summary>
    /// Filled only when the gateway delivers diagnostics; while empty, the editor step skips the
    /// parameter-diagnostics message.
    /// </summary>
    private Option<ImmutableArray<DiagnosticData>> _lspDiagnostics;
    /// <summary>
    /// Snapshot of the affected bit mask, taken after each change; the editor step uses it to
    /// resend error lists for the mask or its bits.
    /// </summary>
    private Option<BitMaskParameterSnapshot> _bitMaskWithChangedErrors;

    public ChangeParameterPropertyOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<BaseParameter> parameterRepository,
        IAgent<ILanguageServerGatewayAdapterMessage> lspGatewayAdapter,
        IRepositoryAgent<Device> deviceRepository,
        IEventHandler eventHandler,
        IDomainHandlers domainHandlers,
        ChangeParameterPropertyContext context) : base(errorHandler, logAgent)
    {
        _parameterRepository = parameterRepository;
        _deviceRepository = deviceRepository;
        _context = context;
        _lspGatewayAdapter = lspGatewayAdapter;
        _eventHandler = eventHandler;
        _domainHandlers = domainHandlers;
        _errorHandler = errorHandler;

        // Each configure command registers its own step list; only value changes pull diagnostics
        // and notify the device's error status.
        RegisterHandler<ConfigureForChangeParameterValue>(Handle);
        RegisterHandler<ConfigureForChangeBitParameterValue>(Handle);
        RegisterHandler<ConfigureForChangeParameterDescription>(Handle);
        RegisterHandler<ConfigureForChangeBitDescription>(Handle);
    }

    /// <summary>
    /// Step order matters: the update captures the value and errors that the diagnostics, editor
    /// and notification steps read.
    /// </summary>
    private void Handle(ConfigureForChangeParameterValue command)
    {
        _changingParameterUId = command.ParameterUId;
        AddPivotingStep(nameof(UpdateParameter), UpdateParameter);
        AddRepeatableStep(nameof(PullParameterDiagnostics), PullParameterDiagnostics);
        AddRepeatableStep(nameof(UpdateDiagnosticOnEditor), UpdateDiagnosticOnEditor);
        AddRepeatableStep(nameof(NotifyDeviceErrorStatusChanged), NotifyDeviceErrorStatusChanged);
    }

    private void Handle(ConfigureForChangeBitParameterValue command)
    {
        _changingParameterUId = command.BitParameterUId;
        _bitMaskUId = command.BitMaskUId;
        AddPivotingStep(nameof(UpdateBitParameter), UpdateBitParameter);
        AddRepeatableStep(nameof(PullBitDiagnostics), PullBitDiagnostics);
        AddRepeatableStep(nameof(UpdateDiagnosticOnEditor), UpdateDiagnosticOnEditor);
        AddRepeatableStep(nameof(NotifyDeviceErrorStatusChanged), NotifyDeviceErrorStatusChanged);
    }

    private void Handle(ConfigureForChangeParameterDescription command)
    {
        _changingParameterUId = command.ParameterUId;
        AddPivotingStep(nameof(UpdateParameterDescription), UpdateParameterDescription);
    }

    private void Handle(ConfigureForChangeBitDescription command)
    {
        _changingParameterUId = command.BitParameterUId;
        _bitMaskUId = command.BitMaskUId;
        AddPivotingStep(nameof(UpdateBitDescription), UpdateBitDescription);
    }

    /// <summary>
    /// Empty or whitespace input becomes None, so clearing the text clears the value instead of
    /// storing blank text. On ParameterChanged, a transactional handler asks the presenter to
    /// update the title. A missing UId or a failed send goes to the error handler and then to
    /// SagaFailure.
    /// </summary>
    private Task UpdateParameter()
    {
        return _changingParameterUId
            .ToResult(() => new InvalidOperationException())
            .Tap(parameterUId => _parameterRepository.Send(new UpdateParameterByUId(parameterUId, parameterOption =>
            {
                parameterOption
                    .ThrowIfNone<InvalidOperationException>()
                    .Tap(baseParameter =>
                        baseParameter.Execute(new ChangeParameterValue(
                            string.IsNullOrWhiteSpace(_context.NewPropertyValue) ? None : _context.NewPropertyValue)))
                    .Tap(baseParameter => _newParameterValue = baseParameter.Value)
                    .Tap(baseParameter => _actualParameterErrors = baseParameter.Errors!)
                    .Tap(baseParameter => _bitMaskWithChangedErrors = (baseParameter as BitMaskParameter)?.CreateSnapshot());
            },
            _domainHandlers
                .RegisterTransactionalHandler<ParameterChanged>(_ => _context.DevicePresenter.Send(new UpdateTitle())),
                _ => ContinueSaga(),
                SagaFailure)))
            .OnFailure(ex => _errorHandler.Send(ex)
                .AsOption()
                .Tap(_ => SagaFailure()));
    }

    /// <summary>
    /// Loads the owning mask by _bitMaskUId and changes only the bit with bitUId. It records that
    /// bit's value and errors but snapshots the whole mask, because bit and mask errors are resent
    /// separately later.
    /// </summary>
    private Task UpdateBitParameter()
    {
        return _changingParameterUId
            .ToResult(() => new InvalidOperationException())
            .Tap(bitUId => _parameterRepository.Send(new UpdateParameterByUId(_bitMaskUId.Unwrap(), parameterOption =>
                {
                    parameterOption
                        .Map(parameter => parameter as BitMaskParameter)
                        .ThrowIfNone<InvalidOperationException>()
                        .Tap(bitMask =>
                            bitMask.Execute(new ChangeBitParameterValue(
                                string.IsNullOrWhiteSpace(_context.NewPropertyValue)
                                    ? None
                                    : _context.NewPropertyValue,
                                bitUId)))
                        .Tap(bitMask => _newParameterValue = bitMask.GetBitValueBy(bitUId))
                        .Tap(bitMask => _actualParameterErrors = bitMask.GetBitErrorsBy(bitUId))
                        .Tap(bitMask => _bitMaskWithChangedErrors = bitMask.CreateSnapshot());
                },
                _domainHandlers
                    .RegisterTransactionalHandler<ParameterChanged>(_ => _context.DevicePresenter.Send(new UpdateTitle())),
                    _ => ContinueSaga(),
                    SagaFailure)))
            .OnFailure(ex => _errorHandler.Send(ex)
                .AsOption()
                .Tap(_ =>SagaFailure()));
    }

    /// <summary>
    /// The new value is sent before the pull so the diagnostics reflect it. The callback stores the
    /// diagnostics, rebuilds the parameter's invalid-value errors from the error diagnostics and
    /// refreshes the errors and snapshot. No domain handlers are passed, so this save does not
    /// update the title again. The gateway also receives ContinueSaga directly, and with no new
    /// value the step continues at once.
    /// </summary>
    private Task PullParameterDiagnostics()
    {
        return _changingParameterUId.ThrowIfNone<InvalidOperationException>()
            .Tap(parameterUId => _newParameterValue
                .Tap(value => _lspGatewayAdapter.Send(new ParameterValueChanged(parameterUId, value.GetCurrentValue()))
                    .AsOption()
                    .Tap(_ => 
                        _lspGatewayAdapter.Send(new PullDiagnostic(parameterUId,
                            diagnostics => _parameterRepository.Send(new UpdateParameterByUId(parameterUId, parameterOption =>
                                {
                                    parameterOption
                                        .ToResult(() => new InvalidOperationException())
                                        .Tap(_ => _lspDiagnostics = diagnostics)
                                        .Tap(parameter => parameter.Execute(new UpdateInvalidValueParameterErrors(CreateInvalidValueErrorsBy(diagnostics))))
                                        .Tap(parameter => _actualParameterErrors = parameter.Errors)
                                        .Tap(parameter => _bitMaskWithChangedErrors = (parameter as BitMaskParameter)?.CreateSnapshot());
                                },
                                null,
                                _ => ContinueSaga(),
                                SagaFailure)),
                            ContinueSaga))))
                        .IfNone(ContinueSaga));
    }

    /// <summary>
    /// Diagnostics are pulled for the bit's UId, but the result is stored on the mask that owns it:
    /// only that bit's invalid-value errors are replaced, and the snapshot is taken again so the
    /// editor step sees the new bit errors.
    /// </summary>
    private Task PullBitDiagnostics()
    {
        return _changingParameterUId
            .ThrowIfNone<InvalidOperationException>()
            .Tap(bitUId => _newParameterValue
                .Tap(value => _lspGatewayAdapter.Send(new ParameterValueChanged(bitUId, value.GetCurrentValue()))
                    .AsOption()
                    .Tap(_ =>
                        _lspGatewayAdapter.Send(new PullDiagnostic(bitUId,
                            diagnostics => _parameterRepository.Send(new UpdateParameterByUId(_bitMaskUId.Unwrap(),
                                parameterOption =>
                                {
                                    parameterOption
                                        .ThrowIfNone<InvalidOperationException>()
                                        .Map(parameter => parameter as BitMaskParameter)
                                        .Tap(_ => _lspDiagnostics = diagnostics)
                                        .Tap(bitMask => bitMask.Execute(new UpdateInvalidValueBitErrors(bitUId, CreateInvalidValueErrorsBy(diagnostics))))
                                        .Tap(bitMask => _actualParameterErrors = bitMask.GetBitErrorsBy(_changingParameterUId.Unwrap()))
                                        .Tap(bitMask => _bitMaskWithChangedErrors = bitMask.CreateSnapshot());
                                },
                                null,
                                _ => ContinueSaga(),
                                SagaFailure)),
                            ContinueSaga))))
                            .IfNone(ContinueSaga));
    }

    /// <summary>
    /// The editor gets the server's non-error diagnostics plus the domain errors translated by
    /// Translator.From. Server errors are dropped because they already appear among the domain
    /// errors as invalid-value errors. Without the filter they would show twice.
    /// </summary>
    private Task UpdateDiagnosticOnEditor()
    {
        return _changingParameterUId
            .ThrowIfNone<InvalidOperationException>()
            .Tap(changedParameterUId => _lspDiagnostics
                .Map(diagnostics => diagnostics
                    .Where(diagnostic => diagnostic.Type != DiagnosticType.Error)
                    .Concat(_actualParameterErrors.Select(Translator.From))
                    .ToImmutableArray())
                .Tap(diagnostics => _context.DevicePresenter
                    .Send(new UpdateParameterDiagnostics(changedParameterUId, diagnostics))))
            .Tap(changedParameterUId => Some(Fun<Guid, ImmutableArray<DiagnosticData>, Task>((parameterId, errors) =>
                    _context.DevicePresenter.Send(new UpdateParameterErrorDiagnostics(parameterId, errors))))
                .Tap(sendDiagnosticErrors => _bitMaskWithChangedErrors
                    .IfElse(bitMask => bitMask.UniqueId == changedParameterUId,
                        bitMask => bitMask.BitParameters.ForEach(bit => sendDiagnosticErrors(bit.UniqueId,
                            ImmutableCollectionsMarshal.AsImmutableArray(bit.Errors.Select(Translator.From).ToArray()))),
                        bitMask => sendDiagnosticErrors(bitMask.UniqueId,
                            ImmutableCollectionsMarshal.AsImmutableArray(bitMask.Errors.Select(Translator.From).ToArray())))))
            .Tap(_ => ContinueSaga())
            .Ignore();
    }

    /// <summary>
    /// Loads the device by component UId, then every parameter that its configuration groups and
    /// its current configurations and modes select. It always sends exactly one event:
    /// ComponentErrorDetectedEvent if any parameter has errors, otherwise ComponentErrorFixedEvent,
    /// even if the status did not change. A missing device or parameter list ends in SagaFailure.
    /// </summary>
    private Task NotifyDeviceErrorStatusChanged()
    {
        return _deviceRepository
            .Ask<Device>(new LoadDeviceByComponentUId(_context.DeviceComponentUId))
            .AsOption()
            .ToResult(() => new InvalidOperationException())
            .Bind(device => _parameterRepository
                    .Ask<FList<BaseParameter>>(new LoadParametersBySpecification(
                        new ParameterLocationSpecification(device.ConfigurationGroups,
                        device.GetCurrentConfigurations(),
                        device.GetCurrentModes(),
                        device.UniqueId),
                        _ => Task.CompletedTask))
                    .AsOption()
                    .ToResult(() => new InvalidOperationException()))
                    .Map(HasParametersErrors)
                    .Map(hasParameterErrors => hasParameterErrors
                        ? new ComponentErrorDetectedEvent { ComponentUId = _context.DeviceComponentUId }
                            .With(@event => @event.SenderPluginUrn = Urn.FromNss(Constants.PluginName))
                        : (Event)new ComponentErrorFixedEvent { ComponentUId = _context.DeviceComponentUId }
                            .With(@event => @event.SenderPluginUrn = Urn.FromNss(Constants.PluginName)))
                    .Tap(@event => _eventHandler.Send(@event))
                    .Match(_ => ContinueSaga(),
                    ex => SagaFailure());
    }

    /// <summary>
    /// The description is passed as given, so blank text is stored rather than turned into None; a
    /// missing parameter throws inside the repository callback.
    /// </summary>
    private Task UpdateParameterDescription()
    {
        return _changingParameterUId
            .ThrowIfNone<InvalidOperationException>()
            .Tap(parameterUId => _parameterRepository.Send(new UpdateParameterByUId(parameterUId, option =>
            {
                option.Match(parameter => parameter.Execute(new ChangeParameterDescription(_context.NewPropertyValue)), () => throw new InvalidOperationException());
            },
            _domainHandlers
                .RegisterTransactionalHandler<ParameterChanged>(_ => _context.DevicePresenter.Send(new UpdateTitle())),
                _ => ContinueSaga(),
                SagaFailure)));
    }

    /// <summary>
    /// Loads the owning mask and changes only the description of the bit with bitUId; the same
    /// title-update handler runs on ParameterChanged.
    /// </summary>
    private Task UpdateBitDescription()
    {
        return _changingParameterUId
            .ThrowIfNone<InvalidOperationException>()
            .Tap(bitUId => _parameterRepository.Send(new UpdateParameterByUId(_bitMaskUId.Unwrap(), option =>
            {
                option.Match(
                bitMask => bitMask.Execute(new ChangeBitDescription(_context.NewPropertyValue, bitUId)), 
                () => throw new InvalidOperationException());
            },
            _domainHandlers
                .RegisterTransactionalHandler<ParameterChanged>(_ => _context.DevicePresenter.Send(new UpdateTitle())),
                _ => ContinueSaga(),
                SagaFailure)));
    }

    /// <summary>
    /// Neither completion nor failure needs cleanup, because all effects were sent by the steps
    /// themselves.
    /// </summary>
    protected override Task OnSagaCompleted()
    {
        return Task.CompletedTask;
    }

    protected override Task OnSagaFailed()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Keeps only Error-type diagnostics and makes an InvalidValueError from each message. AddFirst
    /// reverses their order: [E1, Warning, E2] gives [E2, E1]. No error diagnostics give an empty
    /// list, which clears earlier invalid-value errors.
    /// </summary>
    private static FList<ParameterError> CreateInvalidValueErrorsBy(ImmutableArray<DiagnosticData> diagnostics)
    {
        return diagnostics.Aggregate(FList<ParameterError>.Empty, (acc, current) =>
            current.Type == DiagnosticType.Error
                ? acc.AddFirst(new InvalidValueError(current.Message))
                : acc);
    }

    /// <summary>
    /// A bit mask counts as faulty if it has errors of its own or any of its bits has errors; other
    /// parameters answer through HasErrors. An empty list yields false, which leads to the fixed
    /// event.
    /// </summary>
    private static bool HasParametersErrors(FList<BaseParameter> allParameters)
    {
       return allParameters.Any(parameter => parameter is BitMaskParameter bitMask
            ? !bitMask.Errors.IsEmpty || bitMask.GetBitUIds().Any(bitUId => !bitMask.GetBitErrorsBy(bitUId).IsEmpty)
            : parameter.HasErrors<ParameterError>());
    }
}
