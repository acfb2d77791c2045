/*
 * Runs a two-step saga that checks a device. A read-only step loads the device by component id and
 * its current parameters into a list the orchestrator keeps. A pivoting step then validates each
 * bit-mask parameter through the parameter repository and swaps the validated instance into that
 * list. On completion it replies success and, if any kept parameter has parameter errors,
 * publishes a component-error event naming this plugin. On failure it replies with a system error
 * result, and the context struct carries the component id and reply channel in.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using DeviceSettings.Application.Messages.Repositories;
using EditorModule.Messages.Events;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using UniformResourceName;
using static FunctionalProgramming.Prelude;

namespace DeviceSettings.Application.ApplicationLayer.VerifyDeviceSaga;

public readonly struct VerifyDeviceContext
{
    public Guid DeviceComponentUId { get; }
    public IMessageChannel<SuccessfulResult> ReturnChannel { get; }

    public VerifyDeviceContext(Guid deviceComponentUId, IMessageChannel<SuccessfulResult> returnChannel)
    {
        DeviceComponentUId = deviceComponentUId;
        ReturnChannel = returnChannel;
    }
}

internal sealed class VerifyDeviceOrchestrator : Orchestrator
{
    private readonly IRepositoryAgent<Device> _deviceRepository;
    private readonly IRepositoryAgent<BaseParameter> _parameterRepository;
    private readonly VerifyDeviceContext _context;
    private readonly IEventHandler _eventHandler;
    /// <summary>
    /// Shared by every step: filled by LoadCurrentParameters, rewritten as each bit mask is
    /// validated, and read by OnSagaCompleted for the error check.
    /// </summary>
    private FList<BaseParameter> _currentDeviceParameters = FList.CreateRange<BaseParameter>();

    public VerifyDeviceOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Device> deviceRepository,
        IRepositoryAgent<BaseParameter> parameterRepository,
        IEventHandler eventHandler,
        VerifyDeviceContext context)
        : base(errorHandler, logAgent)
    {
        _deviceRepository = deviceRepository;
        _parameterRepository = parameterRepository;
        _context = context;
        _eventHandler = eventHandler;

        // Validation filters the list that the load step fills, so it depends on the load having
        // stored its result first.
        AddReadOnlyStep("LoadCurrentParameters", LoadCurrentParameters);
        AddPivotingStep("ValidateBitMaskParameters", ValidateBitMaskParameters);
    }

    /// <summary>
    /// The step advances only from the repository callback, after the loaded list is stored. A
    /// missing device throws InvalidOperationException.
    /// </summary>
    private Task LoadCurrentParameters()
    {
        return _deviceRepository.Ask<Device>(new LoadDeviceByComponentUId(_context.DeviceComponentUId))
            .AsOption()
            .Match(device => _parameterRepository.Send(new LoadParametersBySpecification(
                new ParameterLocationSpecification(
                    device.ConfigurationGroups,
                    device.GetCurrentConfigurations(),
                    device.GetCurrentModes(),
                    device.UniqueId),
                parameters => (_currentDeviceParameters = parameters).AsOption()
                    .Tap(_ => ContinueSaga()))),
                () => throw new InvalidOperationException());
    }

    /// <summary>
    /// With no bit-mask parameters, the saga continues at once. Otherwise a trigger is built with
    /// the bit-mask count, ContinueSaga and SagaFailure, and every update reports back through
    /// Signal on success or SignalError on error.
    /// </summary>
    private Task ValidateBitMaskParameters()
    {
        return Some(_currentDeviceParameters.Where(parameter => parameter is BitMaskParameter))
            .Where(bitmasks => !bitmasks.IsEmpty)
            .Match(bitMasks => CreateTriggerAndSendAsync(bitMasks), ContinueSaga);

        // Per bit mask, the update callback throws if no parameter has that id, then runs the
        // ValidateBitMask command. It then replaces the entry with the same UniqueId in the kept
        // list so the completion check sees the validated instance. Choose keeps every other entry
        // unchanged because both branches return Some.
        Task CreateTriggerAndSendAsync(FList<BaseParameter> bitMasks)
        {
            return Some(Trigger.CreateByCount(
                    count: bitMasks.Count(),
                    ContinueSaga,
                    SagaFailure))
                .Tap(trigger => bitMasks.ForEach(bitMask => _parameterRepository.Send(new UpdateParameterByUId(
                    bitMask.UniqueId,
                    maskOption => maskOption
                        .ThrowIfNone<InvalidOperationException>()
                        .Tap(mask => mask.Execute(new Domain.Parameter.Commands.ValidateBitMask()))
                        .Tap(mask => _currentDeviceParameters = _currentDeviceParameters.Choose(
                            baseParameter => baseParameter.UniqueId == mask.UniqueId
                                ? Some<BaseParameter>(mask)
                                : Some(baseParameter)
                        )),
                    null,
                    _ => trigger.Signal(),
                    trigger.SignalError))));
        }
    }

    /// <summary>
    /// The success reply is sent before the error check, so the caller gets success even when a
    /// component-error event follows. The event goes out only when at least one kept parameter has
    /// ParameterError errors.
    /// </summary>
    protected override Task OnSagaCompleted()
    {
        return _context.ReturnChannel.Send(SuccessfulResult.Instance)
            .AsTask()
            .Then(() =>
            {
                if (!_currentDeviceParameters.Any(parameter => parameter.HasErrors<ParameterError>()))
                {
                    return Task.CompletedTask;
                }
                
                return _eventHandler.Send(new ComponentErrorDetectedEvent
                {
                    ComponentUId = _context.DeviceComponentUId,
                    SenderPluginUrn = Urn.FromNss(Constants.PluginName)
                });
            });
    }

    /// <summary>
    /// The failure reply wraps a new InvalidOperationException and carries no detail of which step
    /// failed.
    /// </summary>
    protected override Task OnSagaFailed()
    {
        return _context.ReturnChannel.Send(new SystemErrorResult(new InvalidOperationException())).AsTask();
    }
}
