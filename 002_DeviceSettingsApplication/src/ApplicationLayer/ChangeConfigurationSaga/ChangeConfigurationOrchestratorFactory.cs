/*
 * Creates one change-configuration orchestrator per context. The constructor keeps the injected
 * error handler, log agent, device and parameter repositories, language-server adapter and event
 * handler. Every orchestrator this factory creates receives these same instances, so the factory
 * itself holds no per-request state.
 */
using System;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using DeviceSettings.Application.Messages;
using EditorModule.MessageSystem;

namespace DeviceSettings.Application.ApplicationLayer.ChangeConfigurationSaga;

internal sealed class ChangeConfigurationOrchestratorFactory : IChangeConfigurationOrchestratorFactory
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly IRepositoryAgent<Device> _deviceRepository;
    private readonly IRepositoryAgent<BaseParameter> _parameterRepository;
    private readonly IAgent<ILanguageServerGatewayAdapterMessage> _lspGatewayAdapter;
    private readonly IEventHandler _eventHandler;

    public ChangeConfigurationOrchestratorFactory(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Device> deviceRepository,
        IRepositoryAgent<BaseParameter> parameterRepository,
        IAgent<ILanguageServerGatewayAdapterMessage> lspGatewayAdapter,
        IEventHandler eventHandler)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _deviceRepository = deviceRepository;
        _parameterRepository = parameterRepository;
        _lspGatewayAdapter = lspGatewayAdapter;
        _eventHandler = eventHandler;
    }

    /// <summary>
    /// Each call returns a new orchestrator. Only the context differs between calls, while all
    /// dependencies are shared across the orchestrators this factory creates.
    /// </summary>
    public IOrchestrator Create(ChangeConfigurationContext context) =>
        new ChangeConfigurationOrchestrator(_errorHandler, _logAgent, _deviceRepository, 
            _parameterRepository, _lspGatewayAdapter, _eventHandler, context);
}
