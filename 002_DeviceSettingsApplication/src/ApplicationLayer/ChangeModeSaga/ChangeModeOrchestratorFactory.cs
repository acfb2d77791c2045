/*
 * Builds the saga orchestrator that carries out one device mode change. The factory is given six
 * collaborators once, through its constructor: error, log and language-server gateway agents,
 * device and parameter repositories, and an event handler. Each `Create` call passes those same
 * instances, together with that request's `ChangeModeContext`, into a new
 * `ChangeModeOrchestrator`.
 */
using System;
using AgentModel;
using AgentModel.Contract;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using DeviceSettings.Application.Messages;
using EditorModule.MessageSystem;

namespace DeviceSettings.Application.ApplicationLayer.ChangeModeSaga
{
    internal sealed class ChangeModeOrchestratorFactory : IChangeModeOrchestratorFactory
    {
        private readonly IAgent<Exception> _errorHandler;
        private readonly IAgent<LogMessage> _logAgent;
        private readonly IRepositoryAgent<Device> _deviceRepository;
        private readonly IRepositoryAgent<BaseParameter> _parameterRepository;
        private readonly IAgent<ILanguageServerGatewayAdapterMessage> _lspGatewayAdapter;
        private readonly IEventHandler _eventHandler;

        /// <summary>
        /// Stores each collaborator as given, with no null checks, and keeps it for the factory's
        /// lifetime.
        /// </summary>
        public ChangeModeOrchestratorFactory(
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
        /// The context is the only per-call input, so every orchestrator this factory returns
        /// shares one set of collaborators and differs only in its context.
        /// </summary>
        public AgentModel.Implementations.Saga.IOrchestrator Create(ChangeModeContext context)
        {
            return new ChangeModeOrchestrator(
                _errorHandler,
                _logAgent,
                _deviceRepository,
                _parameterRepository,
                _lspGatewayAdapter,
                _eventHandler,
                context);
        }
    }
}
