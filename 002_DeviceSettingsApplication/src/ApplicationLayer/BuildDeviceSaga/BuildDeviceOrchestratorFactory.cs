/*
 * Creates one build-device orchestrator per request. The constructor keeps the injected error
 * handler, log agent, repositories, event handler and language-server adapter. Create hands these
 * same shared instances to each new orchestrator together with that request's context.
 */
using System;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using DeviceSettings.Application.Messages;
using EditorModule.MessageSystem;

namespace DeviceSettings.Application.ApplicationLayer.BuildDeviceSaga;

internal sealed class BuildDeviceOrchestratorFactory : IBuildDeviceOrchestratorFactory
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly IRepositoryAgent<Device> _deviceRepository;
    private readonly IRepositoryAgent<BaseParameter> _parameterRepository;
    private readonly IEventHandler _eventHandler;
    private readonly IAgent<ILanguageServerGatewayAdapterMessage> _lspGatewayAdapter;

    public BuildDeviceOrchestratorFactory(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Device> deviceRepository,
        IRepositoryAgent<BaseParameter> parameterRepository,
        IEventHandler eventHandler,
        IAgent<ILanguageServerGatewayAdapterMessage> lspGatewayAdapter)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _deviceRepository = deviceRepository;
        _parameterRepository = parameterRepository;
        _eventHandler = eventHandler;
        _lspGatewayAdapter = lspGatewayAdapter;
    }
    
    /// <summary>
    /// Arguments follow the orchestrator constructor's order, which differs from this factory's own
    /// parameter order: there the event handler comes before the repositories.
    /// </summary>
    public IOrchestrator Create(BuildDeviceContext context) =>
        new BuildDeviceOrchestrator(_errorHandler, _logAgent, _eventHandler, _deviceRepository,
            _parameterRepository, _lspGatewayAdapter, context);
}
