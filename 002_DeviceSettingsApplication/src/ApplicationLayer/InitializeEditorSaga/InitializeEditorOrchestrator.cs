/*
 * Runs a saga whose steps share two fields: the first step fills _currentDeviceParameters, and the
 * second fills _lspDiagnostics, keyed by parameter or bit UId. The third step writes error
 * diagnostics onto the stored parameters. The last two steps read both fields to update the editor
 * and to raise a component event. Most steps spread work across many asynchronous callbacks, and
 * each uses a Trigger that counts the expected signals before calling ContinueSaga. A failed count
 * goes to SagaFailure while diagnostics are being pulled, and to CompensateSaga while errors are
 * being stored.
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
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using DeviceSettings.Application.Domain.Parameter.Commands;
using DeviceSettings.Application.Messages;
using DeviceSettings.Application.Messages.DevicePresenter;
using DeviceSettings.Application.Messages.Repositories;
using EditorModule.Messages.Events;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using UniformResourceName;
using static FunctionalProgramming.Prelude;
using static FunctionalProgramming.OptionExtensions;
using static FunctionalProgramming.FListExtensions;
using static System.Linq.ImmutableArrayExtensions;
using DeviceSettings.Application.BoundaryObjects;

namespace DeviceSettings.Application.ApplicationLayer.InitializeEditorSaga;

internal sealed class InitializeEditorOrchestrator : Orchestrator
{
  private readonly IRepositoryAgent<BaseParameter> _parameterRepository;
  private readonly IRepositoryAgent<Device> _deviceRepository;
  private readonly InitializeEditorContext _context;
  private readonly IEventHandler _eventHandler;
  private readonly IAgent<ILanguageServerGatewayAdapterMessage> _lspGatewayAdapter;
  /// <summary>
  /// Holds entries only for UIds whose value differed from its default and whose pull reported back
  /// successfully, so a missing key means "nothing to report" to every later step.
  /// </summary>
  private readonly Dictionary<Guid, ImmutableArray<DiagnosticData>> _lspDiagnostics = [];
  private FList<BaseParameter> _currentDeviceParameters = [];

  public InitializeEditorOrchestrator(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    IRepositoryAgent<BaseParameter> parameterRepository,
    IRepositoryAgent<Device> deviceRepository,
    IAgent<ILanguageServerGatewayAdapterMessage> lspGatewayAdapter,
    IEventHandler eventHandler,
    InitializeEditorContext context) : base(errorHandler, logAgent)
  {
    _parameterRepository = parameterRepository;
    _deviceRepository = deviceRepository;
    _eventHandler = eventHandler;
    _context = context;
    _lspGatewayAdapter = lspGatewayAdapter;

    // The steps depend on each other in this order: diagnostics need the loaded parameters, and
    // error updates, editor updates and the event all read the diagnostics.
    AddReadOnlyStep(nameof(LoadCurrentParameters), LoadCurrentParameters);
    AddReadOnlyStep(nameof(PullDiagnostics), PullDiagnostics);
    AddPivotingStep(nameof(UpdateParameterErrors), UpdateParameterErrors);
    AddRepeatableStep(nameof(UpdateDiagnosticOnEditor), UpdateDiagnosticOnEditor);
    AddRepeatableStep(nameof(NotifyAboutComponentError), NotifyAboutComponentError);
  }

  /// <summary>
  /// Throws when the device cannot be found; otherwise the saga continues only when the repository
  /// invokes the callback that stores the loaded parameters.
  /// </summary>
  private Task LoadCurrentParameters() =>
    _deviceRepository
      .Ask<Device>(new LoadDeviceByComponentUId(_context.DeviceComponentUId))
      .AsOption()
      .Match(
        device => _parameterRepository.Send(new LoadParametersBySpecification(
          new ParameterLocationSpecification(
            device.ConfigurationGroups,
            device.GetCurrentConfigurations(),
            device.GetCurrentModes(),
            device.UniqueId),
          parameters => (_currentDeviceParameters = parameters)
            .AsOption()
            .Tap(_ => ContinueSaga()))),
        () => throw new InvalidOperationException());

  /// <summary>
  /// The main trigger expects one signal per top-level parameter. A bit mask first pulls every bit
  /// under an inner trigger, then pulls its own value once all bits have signalled, and only that
  /// last pull signals the main trigger. For example, 3 parameters where one is a 4-bit mask gives
  /// a main count of 3 and an inner count of 4.
  /// </summary>
  private Task PullDiagnostics() =>
    Some<Func<BaseParameter, Trigger, Task>>((parameter, trigger) =>
        (parameter as BitMaskParameter)
          .AsOption()
          .Match(
            bitMask => Some(bitMask
              .GetBitUIds())
              .Map(bitUIds => (bitUIds, bitTrigger: Trigger.CreateByCount(
                bitUIds.Count(),
                () => PullParameterDiagnostics(bitMask.UniqueId, bitMask.Value, trigger),
                trigger.SignalError)))
              .Tap(tuple => Task.WhenAll(tuple.bitUIds
                .Select(bitUId => PullParameterDiagnostics(bitUId, bitMask.GetBitValueBy(bitUId), tuple.bitTrigger)))),
            () => PullParameterDiagnostics(parameter.UniqueId, parameter.Value, trigger)))
      .Tap(pullDiagnosticsFunc =>
        Some(Trigger.CreateByCount(
          _currentDeviceParameters.Count(),
          ContinueSaga,
          SagaFailure))
        .Tap(mainTrigger =>
          _currentDeviceParameters
            .ForEach(parameter => pullDiagnosticsFunc(parameter, mainTrigger))))
      .Ignore();

  /// <summary>
  /// Each top-level parameter signals the trigger exactly once: immediately if it has no
  /// diagnostics entry, otherwise after its update and, for a bit mask, after all of its bit
  /// updates.
  /// </summary>
  private Task UpdateParameterErrors() =>
    Some(Trigger.CreateByCount(
        _currentDeviceParameters.Count(),
        ContinueSaga,
        CompensateSaga))
      .Tap(parametersTrigger =>
        _currentDeviceParameters
          .ForEach(parameter =>
          {
            // A bit mask without its own diagnostics entry also returns here, so its bits' errors
            // are not updated in this step.
            if (!_lspDiagnostics.TryGetValue(parameter.UniqueId, out var diagnostics))
              return parametersTrigger.Signal();

            // The fourth callback runs after the update, and only from there do bit masks go on to
            // update their bits.
            return _parameterRepository.Send(new UpdateParameterByUId(
              parameter.UniqueId,
              parameterOption => parameterOption.Tap(baseParameter =>
                baseParameter.Execute(new UpdateInvalidValueParameterErrors(
                  CreateParameterErrorsBy(diagnostics)))),
              null,
              _ => (parameter as BitMaskParameter)
                .AsOption()
                .Match(
                  bitMask => UpdateBitParametersErrors(bitMask, parametersTrigger),
                  parametersTrigger.Signal),
              parametersTrigger.SignalError));
          }));

  /// <summary>
  /// Bit diagnostics are sent only after the mask's own diagnostics, and only when the mask itself
  /// has an entry.
  /// </summary>
  private Task UpdateDiagnosticOnEditor() =>
    Task.WhenAll(_currentDeviceParameters
      .Select(baseParameter => baseParameter switch
      {
        Parameter parameter when _lspDiagnostics.TryGetValue(parameter.UniqueId, out var diagnostics) =>
          SendDiagnosticsToEditor(parameter.UniqueId, diagnostics, parameter.Errors),
        BitMaskParameter bitMask when _lspDiagnostics.TryGetValue(bitMask.UniqueId, out var diagnostics) =>
          SendDiagnosticsToEditor(bitMask.UniqueId, diagnostics, bitMask.Errors)
            .Then(() =>
              bitMask.GetBitUIds().ForEach(bitUId =>
                _lspDiagnostics.TryGetValue(bitUId, out var diagnostics)
                  ? SendDiagnosticsToEditor(bitUId, diagnostics, bitMask.GetBitErrorsBy(bitUId))
                  : Task.CompletedTask)),
        _ => Task.CompletedTask
      }))
      .Then(ContinueSaga);

  /// <summary>
  /// When any parameter carries a MultipleEntryBitMaskError, no event is sent, but the saga still
  /// continues through MatchAll.
  /// </summary>
  private Task NotifyAboutComponentError() =>
    Some()
      .Where(_ => _currentDeviceParameters.All(parameter => !parameter.HasErrors<MultipleEntryBitMaskError>()))
      .Map(_ => (withInvalidValueErrors: _currentDeviceParameters
          .Where(p => p.HasErrors<InvalidValueError>()), withoutInvalidValueErrors: _currentDeviceParameters
          .Where(p => !p.HasErrors<InvalidValueError>())))
      .Map(tuple => (
        hasErrors: !tuple.withInvalidValueErrors.IsEmpty,
        errorsResolved: !tuple.withInvalidValueErrors.IsEmpty && tuple.withInvalidValueErrors.All(p => !HasDiagnosticError(p)),
        hasDiagErrors: !tuple.withoutInvalidValueErrors.IsEmpty && tuple.withoutInvalidValueErrors.Any(HasDiagnosticError)))
      .Tap(tuple =>
        _ = tuple switch
        {
          { hasErrors: true, errorsResolved: true, hasDiagErrors: false } =>
            _eventHandler.Send(new ComponentErrorFixedEvent
              { ComponentUId = _context.DeviceComponentUId, SenderPluginUrn = Urn.FromNss(Constants.PluginName) }),
          { hasErrors: false, errorsResolved: false, hasDiagErrors: true } =>
            _eventHandler.Send(new ComponentErrorDetectedEvent
              { ComponentUId = _context.DeviceComponentUId, SenderPluginUrn = Urn.FromNss(Constants.PluginName) }),
          _ => Task.CompletedTask
        })
      .MatchAll(ContinueSaga);

  /// <summary>
  /// No work is needed when the saga completes.
  /// </summary>
  protected override Task OnSagaCompleted()
  {
    return Task.CompletedTask;
  }

  /// <summary>
  /// No work is needed when the saga fails.
  /// </summary>
  protected override Task OnSagaFailed()
  {
    return Task.CompletedTask;
  }

  /// <summary>
  /// A value equal to its default is never sent to the language server. The failure callback
  /// signals normally rather than with an error, so a failed pull counts as done and only leaves no
  /// entry.
  /// </summary>
  private Task PullParameterDiagnostics(Guid parameterUId, ParameterValue value, Trigger trigger)
  {
    return value.IsValueEqualDefault()
      ? trigger.Signal()
      : _lspGatewayAdapter.Send(new PullDiagnostic(
        parameterUId,
        diagnostics => (_lspDiagnostics[parameterUId] = diagnostics)
          .AsTask()
          .Then(trigger.Signal),
        trigger.Signal));
  }

  /// <summary>
  /// Every update targets the mask's UId and names the bit inside the command. The parent trigger
  /// is signalled once, when all bits have signalled.
  /// </summary>
  private Task UpdateBitParametersErrors(BitMaskParameter bitMask, Trigger parametersTrigger)
  {
    return Some(Trigger.CreateByCount(
        bitMask.GetBitUIds().Count(),
        () => parametersTrigger.Signal(),
        parametersTrigger.SignalError))
      .Tap(bitMaskTrigger => bitMask
        .GetBitUIds()
        .ForEach(bitParameterUId =>
        {
          if (!_lspDiagnostics.TryGetValue(bitParameterUId, out var diagnostics))
            return bitMaskTrigger.Signal();

          return _parameterRepository.Send(new UpdateParameterByUId(
            bitMask.UniqueId,
            parameterOption => parameterOption.Tap(baseParameter =>
              baseParameter.Execute(new UpdateInvalidValueBitErrors(bitParameterUId,
                CreateParameterErrorsBy(diagnostics)))),
            null,
            _ => bitMaskTrigger.Signal(),
            bitMaskTrigger.SignalError));
        }))
      .Ignore();
  }

  /// <summary>
  /// A bit mask counts as having a diagnostic error if the mask or any of its bits has an
  /// Error-type diagnostic.
  /// </summary>
  private bool HasDiagnosticError(BaseParameter parameter) =>
    (parameter is BitMaskParameter bitMask
      ? bitMask.GetBitUIds().AddFirst(parameter.UniqueId)
      : [parameter.UniqueId])
    .Any(parameterUId => _lspDiagnostics.TryGetValue(parameterUId, out var diagnostics)
      && diagnostics.Any(diagnostic => diagnostic.Type == DiagnosticType.Error));

  /// <summary>
  /// Keeps only Error diagnostics. AddFirst reverses their order, so [Error a, Warning b, Error c]
  /// becomes [c, a].
  /// </summary>
  private static FList<ParameterError> CreateParameterErrorsBy(ImmutableArray<DiagnosticData> diagnostics) =>
    diagnostics.Aggregate(FList<ParameterError>.Empty, (acc, current) =>
      current.Type switch
      {
        DiagnosticType.Error => acc.AddFirst(new InvalidValueError(current.Message)),
        _ => acc
      });

  /// <summary>
  /// Multiple-entry errors are stored on the parameter rather than coming from the server, so they
  /// are appended as Error diagnostics to keep them visible in the editor. AsImmutableArray wraps
  /// the freshly built array without copying it.
  /// </summary>
  private Task SendDiagnosticsToEditor(
    Guid parameterUId,
    ImmutableArray<DiagnosticData> diagnostics,
    FList<ParameterError> parameterErrors) =>
    _context.DevicePresenter.Send(new UpdateParameterDiagnostics(
      parameterUId,
      ImmutableCollectionsMarshal.AsImmutableArray(diagnostics
        .Concat(parameterErrors
          .OfType<MultipleEntryBitMaskError>()
          .Select(error => new DiagnosticData(error.Message, DiagnosticType.Error)))
        .ToArray())));
}
