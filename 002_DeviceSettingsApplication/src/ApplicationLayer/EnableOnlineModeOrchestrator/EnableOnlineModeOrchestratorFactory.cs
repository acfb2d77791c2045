/*
 * Creates enable-online-mode orchestrators for each context, reusing the error handler, log agent,
 * device repository and presenter manager it received once at construction.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using DeviceSettings.Application.Domain.Device;

namespace DeviceSettings.Application.ApplicationLayer.EnableOnlineModeOrchestrator;


internal sealed class EnableOnlineModeOrchestratorFactory : IEnableOnlineModeOrchestratorFactory
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly AgentModel.IRepositoryAgent<Device> _deviceRepository;
    private readonly IAgent _presenterManager;
    private readonly IAgent<LogMessage> _logAgent;

    public EnableOnlineModeOrchestratorFactory(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        AgentModel.IRepositoryAgent<Device> deviceRepository,
        [InjectAgent(InjectingAgentType.PresenterManager)]
        IAgent presenterManager)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _deviceRepository = deviceRepository;
        _presenterManager = presenterManager;
    }

    /// <summary>
    /// A new orchestrator is built on each call, and only the return-channel context varies between
    /// calls.
    /// </summary>
    public IOrchestrator Create(EnableOnlineModeContext context) =>
        new EnableOnlineModeOrchestrator(
            _errorHandler,
            _logAgent,
            _deviceRepository,
            _presenterManager,
            context);
}
