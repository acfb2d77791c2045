/*
 * Builds one initialize-editor orchestrator for each context it is given. The six collaborators
 * are received once through the constructor and shared by every orchestrator the factory creates:
 * the error handler, log agent, parameter and device repositories, language-server gateway adapter
 * and event handler. The context is the only input that changes from call to call.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using DeviceSettings.Application.Messages;
using EditorModule.MessageSystem;

namespace DeviceSettings.Application.ApplicationLayer.InitializeEditorSaga;


internal sealed class InitializeEditorOrchestratorFactory : IInitializeEditorOrchestratorFactory
{
    /// <summary>
    /// The factory holds no mutable state, because every field is set once in the constructor.
    /// </summary>
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly AgentModel.IRepositoryAgent<BaseParameter> _parameterRepository;
    private readonly AgentModel.IRepositoryAgent<Device> _deviceRepository;
    private readonly IAgent<ILanguageServerGatewayAdapterMessage> _lspGatewayAdapter;
    private readonly IEventHandler _eventHandler;

    public InitializeEditorOrchestratorFactory(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        AgentModel.IRepositoryAgent<BaseParameter> parameterRepository,
        AgentModel.IRepositoryAgent<Device> deviceRepository,
        IAgent<ILanguageServerGatewayAdapterMessage> lspGatewayAdapter,
        IEventHandler eventHandler)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _parameterRepository = parameterRepository;
        _deviceRepository = deviceRepository;
        _lspGatewayAdapter = lspGatewayAdapter;
        _eventHandler = eventHandler;
    }

    /// <summary>
    /// Each call constructs a new orchestrator, passing the shared dependencies in constructor
    /// order followed by the caller's context.
    /// </summary>
    public IOrchestrator Create(InitializeEditorContext context) =>
        new InitializeEditorOrchestrator(
            _errorHandler,
            _logAgent,
            _parameterRepository,
            _deviceRepository,
            _lspGatewayAdapter,
            _eventHandler,
            context);
}
