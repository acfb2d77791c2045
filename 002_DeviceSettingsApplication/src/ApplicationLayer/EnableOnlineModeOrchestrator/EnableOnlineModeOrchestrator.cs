/*
 * Switches the editor into online mode as a one-step saga and reports the outcome on the caller's
 * return channel. The step asks the device repository for the device component identifiers, stores
 * them, tells the presenter manager to enable online mode and continues the saga. Any failure is
 * stored and turns the saga into a failure. On completion the stored identifiers are sent back
 * with no breakpoints and a fresh variable channel; on failure the stored exception is sent as a
 * system error.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Messages;
using DeviceSettings.Application.Messages.DevicePresenter;
using DeviceSettings.Application.Messages.Repositories;
using EditorModule.Messages.CommandResults.OnlineMode;
using EditorModule.Messages.OnlineMode;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using System.Collections.Immutable;
using System.Threading.Channels;

namespace DeviceSettings.Application.ApplicationLayer.EnableOnlineModeOrchestrator;


public readonly struct EnableOnlineModeContext
{
    public IMessageChannel<EnableOnlineModeResult> ReturnChannel { get; }

    public EnableOnlineModeContext(
        IMessageChannel<EnableOnlineModeResult> returnChannel)
    {
        ReturnChannel = returnChannel;
    }
}

internal sealed class EnableOnlineModeOrchestrator : Orchestrator
{
    private readonly IAgent _presenterManager;
    private readonly EnableOnlineModeContext _context;
    private readonly IRepositoryAgent<Device> _deviceRepository;
    /// <summary>
    /// Only HandleError sets this field, and OnSagaFailed unwraps it, so it must be filled before
    /// the saga is failed.
    /// </summary>
    private Option<Exception> _failedReason;
    private FList<Guid> _deviceComponentUIds = [];

    public EnableOnlineModeOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        AgentModel.IRepositoryAgent<Device> deviceRepository,
        IAgent presenterManager,
        EnableOnlineModeContext context)
        : base(errorHandler, logAgent)
    {
        _deviceRepository = deviceRepository;
        _presenterManager = presenterManager;
        _context = context;

        AddPivotingStep("EnableOnlineMode", EnableOnlineMode);
    }

    public Task EnableOnlineMode()
    {
        // The identifiers are stored before ContinueSaga so that OnSagaCompleted reads the loaded
        // list, and the presenter message is sent only after a successful load.
        return _deviceRepository.Ask<FList<Guid>>(new LoadDeviceComponentUIds())
                        .AsOption()
                        .ToResult(() => new InvalidOperationException())
                        .Tap(deviceUIds => _deviceComponentUIds = deviceUIds)
                        .Tap(_ => _presenterManager.Send(new Messages.DevicePresenter.EnableOnlineMode()))
                        .Tap(_ => ContinueSaga())
                        .OnFailure(HandleError);
    }

    private Task HandleError(Exception ex)
    {
        _failedReason = ex;

        return _failedReason.MatchAll(SagaFailure);
    }

    /// <summary>
    /// Each completion creates its own unbounded variable channel, and the breakpoints it sends are
    /// always empty.
    /// </summary>
    protected override Task OnSagaCompleted() =>
        _context.ReturnChannel.Send(
            new EnableOnlineModeResult
            {
                ComponentUIds = _deviceComponentUIds.ToImmutableArray(),
                Breakpoints = ImmutableArray<Breakpoint>.Empty,
                VariableChannel = Channel.CreateUnbounded<OnlineVariable>()
            })
        .AsTask();

    protected override Task OnSagaFailed() =>
        _context
            .ReturnChannel
            .Send(new SystemErrorResult(_failedReason.Unwrap()))
            .AsTask();
}
