/*
 * Builds a new rollback orchestrator for each context it is given. Every orchestrator receives the
 * same seven collaborators, which are taken once at construction: the error and log agents, the
 * device and parameter repositories, the event handler, the language-server gateway agent and the
 * event store.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Implementations;
using AgentModel;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using DeviceSettings.Application.Messages;
using EditorModule.MessageSystem;

namespace DeviceSettings.Application.ApplicationLayer.RollbackDeviceChangesSaga;

internal sealed class RollbackDeviceChangesOrchestratorFactory: IRollbackDeviceChangesOrchestratorFactory
{
	/// <summary>
	/// Assigned only in the constructor, so every orchestrator made by Create shares these
	/// instances.
	/// </summary>
	private IAgent<Exception> errorHandler;
	private IAgent<LogMessage> logAgent;
	private IRepositoryAgent<Device> deviceRepository;
	private IRepositoryAgent<BaseParameter> parameterRepository;
	private EditorModule.MessageSystem.IEventHandler eventHandler;
	private IAgent<ILanguageServerGatewayAdapterMessage> lspGatewayAdapter;
	private IEventStore eventStore;

	public RollbackDeviceChangesOrchestratorFactory(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IRepositoryAgent<Device> deviceRepository, IRepositoryAgent<BaseParameter> parameterRepository, EditorModule.MessageSystem.IEventHandler eventHandler, IAgent<ILanguageServerGatewayAdapterMessage> lspGatewayAdapter, IEventStore eventStore)
	{
		this.errorHandler = errorHandler;
		this.logAgent = logAgent;
		this.deviceRepository = deviceRepository;
		this.parameterRepository = parameterRepository;
		this.eventHandler = eventHandler;
		this.lspGatewayAdapter = lspGatewayAdapter;
		this.eventStore = eventStore;
	}

	public IOrchestrator Create(RollbackDeviceChangesContext context)
	{
		// Each call returns a fresh orchestrator bound to its own context. Arguments follow the
		// orchestrator constructor's order, which puts the event store before the event handler.
		return new RollbackDeviceChangesOrchestrator(errorHandler, logAgent, eventStore, eventHandler, deviceRepository, parameterRepository, lspGatewayAdapter, context);
	}
}
