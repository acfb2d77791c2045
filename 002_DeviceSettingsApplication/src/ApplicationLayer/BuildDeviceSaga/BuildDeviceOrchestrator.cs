/*
 * Builds one project component from a device as a saga of four steps, run in the order they are
 * registered. The steps load the device and its current parameters, collect user errors from
 * bitmask errors and language-server diagnostics, translate the device and parameters into a built
 * component only when no user errors were found, and send an error-state event. Steps finish
 * asynchronously, often from repository or adapter callbacks, by calling ContinueSaga or
 * SagaFailure. The outcome leaves through the context's return channel as the collected user
 * errors, the built component, or the stored exception.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using DeviceSettings.Application.Messages;
using DeviceSettings.Application.Messages.Repositories;
using EditorModule.Messages;
using EditorModule.Messages.CommandResults;
using EditorModule.Messages.Events;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using UniformResourceName;
using static FunctionalProgramming.Prelude;

namespace DeviceSettings.Application.ApplicationLayer.BuildDeviceSaga
{
    internal sealed class BuildDeviceOrchestrator : Orchestrator
    {
        private readonly IEventHandler _eventHandler;
        private readonly IRepositoryAgent<Device> _deviceRepository;
        private readonly IRepositoryAgent<BaseParameter> _parameterRepository;
        private readonly IAgent<ILanguageServerGatewayAdapterMessage> _lspGatewayAdapter;
        private readonly BuildDeviceContext _context;
        /// <summary>
        /// Set by the load step. BuildDevice and OnSagaCompleted unwrap it, so both rely on the
        /// load having succeeded.
        /// </summary>
        private Option<Device> _device;
        private FList<BaseParameter> _currentDeviceParameters = [];
        /// <summary>
        /// Filled only on error paths, and read by OnSagaFailed to build the SystemErrorResult.
        /// </summary>
        private Option<Exception> _failedReason;
        /// <summary>
        /// Set only when BuildDevice actually translated the device. OnSagaCompleted unwraps it
        /// only when _userErrors is empty, which is exactly the case in which BuildDevice built it.
        /// </summary>
        private Option<BuildedProjectComponent> _buildedDevice;
        /// <summary>
        /// Replaced with a larger array from several asynchronous callbacks. Error code 1 marks
        /// bitmask multiple-entry errors, and code 2 marks language-server error diagnostics.
        /// </summary>
        private ImmutableArray<UserProjectError> _userErrors = ImmutableArray<UserProjectError>.Empty;

        public BuildDeviceOrchestrator(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IEventHandler eventHandler,
            IRepositoryAgent<Device> deviceRepository,
            IRepositoryAgent<BaseParameter> parameterRepository,
            IAgent<ILanguageServerGatewayAdapterMessage> lspGatewayAdapter,
            BuildDeviceContext context)
            : base(errorHandler, logAgent)
        {
            _deviceRepository = deviceRepository;
            _parameterRepository = parameterRepository;
            _lspGatewayAdapter = lspGatewayAdapter;
            _context = context;
            _eventHandler = eventHandler;
            
            // The order matters: error collection needs the loaded parameters, and BuildDevice
            // decides whether to build from the errors collected before it.
            AddReadOnlyStep(nameof(LoadCurrentParameters), LoadCurrentParameters);
            AddReadOnlyStep(nameof(GetParametersErrors), GetParametersErrors);
            AddPivotingStep(nameof(BuildDevice), BuildDevice);
            AddReadOnlyStep(nameof(NotifyAboutErrorStateChanged), NotifyAboutErrorStateChanged);
        }

        /// <summary>
        /// Loads the device for the context's component UId and then its parameters. Any error on
        /// this path is stored in _failedReason and fails the saga.
        /// </summary>
        private Task LoadCurrentParameters() =>
            _deviceRepository
                .Ask<Device>(new LoadDeviceByComponentUId(_context.ComponentUId))
                .AsOption()
                .ToResult(() => new InvalidOperationException())
                .Tap(device => _device = device)
                .Tap(device => _parameterRepository
                    .Send(new LoadParametersBySpecification(
                        new ParameterLocationSpecification(
                            device.ConfigurationGroups,
                            device.GetCurrentConfigurations(),
                            device.GetCurrentModes(),
                            device.UniqueId),
                        parameters => (_currentDeviceParameters = parameters)
                            .AsOption()
                            .Tap(_ => ContinueSaga()))))
                .MatchError(ex => (_failedReason = ex)
                    .MatchAll(SagaFailure));

        /// <summary>
        /// Builds a checker for one parameter and runs it on every loaded parameter. A bitmask is
        /// checked bit by bit and then as a whole, while any other parameter is checked once.
        /// </summary>
        private Task GetParametersErrors() =>
            Some<Func<BaseParameter, Trigger, Task>>((parameter, trigger) =>
                    (parameter as BitMaskParameter)
                        .AsOption()
                        .Match(
                            bitMask => bitMask.GetBitUIds()
                                .Some()
                                .Map(bitUIds => (bitUIds, bitTrigger: Trigger
                                    .CreateByCount(bitUIds.Count(),
                                        () => GetParameterErrors(bitMask.UniqueId, bitMask.Value,
                                            bitMask.Errors, trigger),
                                        trigger.SignalError)))
                                .Tap(tuple => tuple.bitUIds.ForEach(bitUId =>
                                    GetParameterErrors(bitUId, bitMask.GetBitValueBy(bitUId),
                                        bitMask.GetBitErrorsBy(bitUId), tuple.bitTrigger))),
                            () => GetParameterErrors(parameter.UniqueId, parameter.Value, parameter.Errors, trigger)))
                .Tap(getParameterErrors =>
                    Some(Trigger.CreateByCount(_currentDeviceParameters.Count(), ContinueSaga,
                            () => (_failedReason = new InvalidOperationException()).MatchAll(SagaFailure)))
                        .Tap(mainTrigger =>
                            _currentDeviceParameters.ForEach(
                                parameter => getParameterErrors(parameter, mainTrigger))))
                .Ignore();

        /// <summary>
        /// Translates only when no user errors were collected. When there are user errors, the step
        /// skips building and simply continues, so OnSagaCompleted reports those errors instead of
        /// a component.
        /// </summary>
        private Task BuildDevice() =>
            Some()
                .Where(_ => _userErrors.IsEmpty)
                .Tap(_ => TryCatch(() => Task.FromResult(Translator.To(_device.Unwrap(), _currentDeviceParameters)))
                    .Match(
                        deviceBuild => (_buildedDevice = deviceBuild)
                            .Tap(_ => ContinueSaga()),
                        ex => (_failedReason = ex)
                            .MatchAll(SagaFailure)))
                .IfNone(ContinueSaga);

        /// <summary>
        /// Compares the collected user errors with whether any parameter carries a ParameterError,
        /// sends an event only when the two disagree, and then continues the saga.
        /// </summary>
        private Task NotifyAboutErrorStateChanged() =>
            Some((HasUserErrors: !_userErrors.IsEmpty,
                    HasParameterErrors: _currentDeviceParameters.Any(parameter => parameter.HasErrors<ParameterError>())))
                .Tap(tuple => 
                {
                    switch (tuple)
                    {
                        case (true, true):
                            return Task.CompletedTask;
                        // Parameters still carry errors, but none of them produced a user error,
                        // so this is reported as fixed.
                        case (false, true):
                            return _eventHandler
                                .Send(new ComponentErrorFixedEvent
                                {
                                    ComponentUId = _context.ComponentUId,
                                    SenderPluginUrn = Urn.FromNss(Constants.PluginName)
                                });
                        // User errors were collected although no parameter is flagged, so this is
                        // reported as detected.
                        case (true, false):
                            return _eventHandler
                                .Send(new ComponentErrorDetectedEvent
                                {
                                    ComponentUId = _context.ComponentUId,
                                    SenderPluginUrn = Urn.FromNss(Constants.PluginName)
                                });
                        default:
                            return Task.CompletedTask;
                    }
                })
                .MatchAll(ContinueSaga);

        /// <summary>
        /// Reports the user errors together with the device's component name when any were
        /// collected, and otherwise the built component.
        /// </summary>
        protected override Task OnSagaCompleted() =>
        !_userErrors.IsEmpty
            ? _context.ReturnChannel.Send(new UserProjectErrorResult(_userErrors, Constants.PluginName,
                _device.Unwrap().ComponentName)).AsTask()
            : _context.ReturnChannel.Send(new BuildComponentResult
            {
                BuildedComponent = _buildedDevice.Unwrap()
            }).AsTask();

        /// <summary>
        /// _failedReason is set on every path in this class that calls SagaFailure.
        /// </summary>
        protected override Task OnSagaFailed() =>
            _context.ReturnChannel.Send(new SystemErrorResult(_failedReason.Unwrap())).AsTask();

        /// <summary>
        /// Keeps only MultipleEntryBitMaskError entries from the parameter's errors. For example,
        /// one such error plus one other error adds a single code-1 user error. It then pulls the
        /// language-server diagnostics.
        /// </summary>
        private Task GetParameterErrors(Guid parameterUId, ParameterValue value, FList<ParameterError> currentErrors, Trigger trigger) =>
            (_userErrors = _userErrors.AddRange(
                    currentErrors.Aggregate(ImmutableArray<UserProjectError>.Empty,
                        (acc, current) => current is not MultipleEntryBitMaskError multipleEntryError
                            ? acc
                            : acc.Add(new UserProjectError(multipleEntryError.Message, string.Empty,
                                new ErrorCode(ErrorCategory.Project, 1))))))
                .AsTask()
                .Then(() => PullParameterErrors(parameterUId, value, trigger));

        private Task PullParameterErrors(Guid parameterUId, ParameterValue value, Trigger trigger)
        {
            // A value equal to its default is not sent to the language server; the trigger is
            // signalled at once.
            if (value.IsValueEqualDefault())
                return trigger.Signal();
            
            // Keeps only diagnostics of type Error as code-2 user errors, then signals the
            // trigger. The second callback also just signals, so either callback counts this
            // parameter as done.
            return _lspGatewayAdapter.Send(new PullDiagnostic(parameterUId, diagnostics =>
                (_userErrors = _userErrors.AddRange(
                        diagnostics.Aggregate(ImmutableArray<UserProjectError>.Empty,
                            (acc, current) => current.Type != DiagnosticType.Error
                                ? acc
                                : acc.Add(new UserProjectError(current.Message, string.Empty,
                                    new ErrorCode(ErrorCategory.Project, 2))))))
                    .AsTask()
                    .Then(trigger.Signal),
                trigger.Signal));
        }
    }
}
