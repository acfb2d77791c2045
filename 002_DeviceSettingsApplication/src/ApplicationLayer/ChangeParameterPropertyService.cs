/*
 * Changes a single parameter's value or description through the parameter repository, then asks
 * the device editor presenter to update its title. Each method sends an update message holding
 * three things: the parameter id, a lambda that runs the matching domain command on the found
 * parameter, and a ParameterChanged handler registered for that one call.
 */
using AgentModel;
using AgentModel.Contract;
using DeviceSettings.Application.Domain;
using DeviceSettings.Application.Domain.Commands;
using DeviceSettings.Application.Domain.Events;
using DeviceSettings.Application.Messages.DevicePresenter;
using DeviceSettings.Application.Messages.Repositories;
using FunctionalProgramming;

namespace DeviceSettings.Application.ApplicationLayer
{
    internal sealed class ChangeParameterPropertyService : IChangeParameterPropertyService
    {
        private readonly IRepositoryAgent<Parameter> _parameterRepository;
        private readonly IDomainHandlers _domainHandlers;

        public ChangeParameterPropertyService(IRepositoryAgent<Parameter> parameterRepository, IDomainHandlers domainHandlers)
        {
            _parameterRepository = parameterRepository;
            _domainHandlers = domainHandlers;
        }

        /// <summary>
        /// If no parameter matches the id, the lambda throws InvalidOperationException. The handler
        /// ignores the event's content and only triggers a title update.
        /// </summary>
        public Task ChangeParameterValueBy(Guid parameterUId, string value, IAgent<IDeviceEditorPresenterMessage> devicePresenter) => _parameterRepository.Send(
            new UpdateParameterByUId(parameterUId, option => option.Match(parameter => parameter.Execute(new ChangeParameterValue(value)), () => throw new InvalidOperationException()),
                _domainHandlers.RegisterHandler<ParameterChanged>(_ => devicePresenter.Send(new UpdateTitle()))));

        /// <summary>
        /// This follows the same flow as the value change and registers the same kind of
        /// ParameterChanged handler, so both edits end in the same title refresh.
        /// </summary>
        public Task ChangeParameterDescriptionBy(Guid parameterUId, string description, IAgent<IDeviceEditorPresenterMessage> devicePresenter) => _parameterRepository.Send(
            new UpdateParameterByUId(parameterUId, option => option.Match(parameter => parameter.Execute(new ChangeParameterDescription(description)), () => throw new InvalidOperationException()),
                _domainHandlers.RegisterHandler<ParameterChanged>(_ => devicePresenter.Send(new UpdateTitle()))));
    }
}
