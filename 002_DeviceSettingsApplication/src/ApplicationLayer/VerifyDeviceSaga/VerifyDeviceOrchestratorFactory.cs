/*
 * Builds a verify-device orchestrator for each request. It keeps the error handler, log agent,
 * both repositories and event handler it was constructed with. On every Create call, it passes
 * these, together with the caller's context, to a new orchestrator. Each orchestrator holds its
 * own parameter list, so a fresh instance per verification keeps requests from sharing that state.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using EditorModule.MessageSystem;

namespace DeviceSettings.Application.ApplicationLayer.VerifyDeviceSaga;

internal sealed class VerifyDeviceOrchestratorFactory : IVerifyDeviceOrchestratorFactory
{
    private IAgent<Exception> _errorHandler;
    private IAgent<LogMessage> _logAgent;
    private IRepositoryAgent<Device> _deviceRepository;
    private IRepositoryAgent<BaseParameter> _parameterRepository;
    private IEventHandler _eventHandler;

    public VerifyDeviceOrchestratorFactory(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Device> deviceRepository,
        IRepositoryAgent<BaseParameter> parameterRepository,
        IEventHandler eventHandler)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _deviceRepository = deviceRepository;
        _parameterRepository = parameterRepository;
        _eventHandler = eventHandler;
    }

    public IOrchestrator Create(VerifyDeviceContext context) =>
        new VerifyDeviceOrchestrator(_errorHandler, _logAgent, _deviceRepository, _parameterRepository, _eventHandler, context);
}
