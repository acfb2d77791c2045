/*
 * Keeps a map from parameter ids to the control ids the language server hands out, and routes
 * parameter messages to the gateway through an agent. The constructor starts the agent and
 * registers one handler per message type, and Send forwards to that agent. A parameter must be
 * registered before diagnostics, text changes or completion are asked for it; otherwise the
 * handler throws InvalidOperationException, which goes to the error handler. Commands reply
 * through OnSuccess or OnFailure, while ParameterValueChanged is a message that gets no reply.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Messages;
using FunctionalProgramming;
using LanguageServerGateway.Contract;
using EditorModule.Messages;

namespace DeviceSettings.Infrastructure.Adapters
{
    internal sealed class LanguageServerGatewayAdapter : IAgent<ILanguageServerGatewayAdapterMessage>
    {
        private readonly IAgent<ILanguageServerGatewayAdapterMessage> _self;
        private readonly ILanguageServerGateway _languageServerGateway;
        private readonly IAgent<Exception> _errorHandler;

        /// <summary>
        /// Parameter id to control id returned by RegisterControl; an entry lives from registration
        /// until UnregisterParameter or Reset removes it.
        /// </summary>
        private readonly Dictionary<Guid, Guid> _controlUIds = new();
        
        public LanguageServerGatewayAdapter(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, ILanguageServerGateway languageServerGateway)
        {
            _errorHandler = errorHandler;
            _languageServerGateway = languageServerGateway;
            var name = Agent.NameFromType<LanguageServerGatewayAdapter>();
            var registrator = new MessageRegistrator(name);
            _self = Agent.Start<ILanguageServerGatewayAdapterMessage>(name, registrator.Handle, errorHandler.Send, logAgent.Send);

            registrator.RegisterHandler<RegisterParameter>(Handle);
            registrator.RegisterHandler<UnregisterParameter>(Handle);
            registrator.RegisterHandler<PullDiagnostic>(Handle);
            registrator.RegisterHandler<ParameterValueChanged>(Handle);
            registrator.RegisterHandler<Reset>(Handle);
            registrator.RegisterHandler<GetCompletion>(Handle);
        }

        /// <summary>
        /// Runs the work and replies with its result; when TryCatch captures a failure, the command
        /// gets OnFailure first and the exception is then sent to the error handler.
        /// </summary>
        private Task Handle<TResult>(Command<TResult> command, Func<Task<TResult>> handleFunc)
        {
            return Prelude.TryCatch(handleFunc).Match(
                result => command.OnSuccess(result),
                ex => command.OnFailure().Then(() => _errorHandler.Send(ex)));
        }

        private Task Handle(RegisterParameter command)
        {
            return Handle(command, () =>
            {
                // Registering the same parameter twice throws, so the second command fails and the
                // existing control id is kept.
                if(!_controlUIds.TryGetValue(command.ParameterUId, out _))
                    return _languageServerGateway.RegisterControl(command.ChannelProperty, command.Value)
                        .Then(controlUId => _controlUIds[command.ParameterUId] = controlUId)
                        .Then(() => Unit.Default);

                throw new InvalidOperationException();
            });
        }

        private Task Handle(UnregisterParameter command)
        {
            return Handle(command, () =>
            {
                // Unregistering a parameter that was never registered still succeeds, with no call
                // to the gateway.
                if(_controlUIds.TryGetValue(command.ParameterUId, out var controlUId))
                {
                    return _languageServerGateway.UnregisterControl(controlUId)
                        .Then(() => _controlUIds.Remove(command.ParameterUId))
                        .Then(() => Unit.Default);
                }
                
                return Task.FromResult(Unit.Default);

            });
        }

        /// <summary>
        /// Diagnostics from the server are translated one by one into an immutable array for the
        /// reply.
        /// </summary>
        private Task Handle(PullDiagnostic command)
        {
            return Handle(command, () =>
            {
                if(!_controlUIds.TryGetValue(command.ParameterUId, out var controlUId))
                   throw new InvalidOperationException();

                return _languageServerGateway.PullDiagnostic(controlUId)
                    .Then(lspDiagnostics => lspDiagnostics.Select(Translator.From).ToImmutableArray());
            });
        }

        /// <summary>
        /// Only errors are reported here, because the message has no reply channel.
        /// </summary>
        private Task Handle(ParameterValueChanged message)
        {
            return Prelude.TryCatch(() =>
            {
                if(!_controlUIds.TryGetValue(message.ParameterUId, out var controlUId))
                    throw new InvalidOperationException();

                return _languageServerGateway.TextChanged(controlUId, message.NewValue);
            }).MatchError(ex => _errorHandler.Send(ex));
        }

        /// <summary>
        /// The reply is sent first; then every known control is unregistered in parallel, and the
        /// map is cleared only after all of those calls complete.
        /// </summary>
        private Task Handle(Reset command)
        {
            return command.OnSuccess(Unit.Default)
                .Then(() => Task.WhenAll(_controlUIds.Values.Select(controlUId => _languageServerGateway.UnregisterControl(controlUId))))
                .Then(() =>
                {
                    _controlUIds.Clear();
                    return Task.CompletedTask;
                });
        }

        /// <summary>
        /// Asks the server for completion at the given position in the registered control.
        /// </summary>
        private Task Handle(GetCompletion command)
        {
            return Handle(command, () =>
            {
                if(!_controlUIds.TryGetValue(command.ParameterUId, out var controlUId))
                    throw new InvalidOperationException();

                return _languageServerGateway.GetCompletion(controlUId, command.Position);
            });
        }

        public Task Send(ILanguageServerGatewayAdapterMessage message) => _self.Send(message);

        public StopWaiting Stop() => _self.Stop();

        public string Name => _self.Name;
    }
}
