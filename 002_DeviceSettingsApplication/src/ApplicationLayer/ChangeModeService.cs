/*
 * Switches the mode at one location of a device and pushes the new mode's parameters to the
 * input/output configuration presenter, then asks the device presenter to update its title. Handle
 * sends the device repository an update message. Its lambda runs Domain.Commands.ChangeMode on the
 * device found for the command's project component id, and its registered ModeChanged handler does
 * the parameter lookup and the presenter messages. A location is the configuration group id,
 * configuration id and catalog display name taken from the command.
 */
using System;
using AgentModel;
using AgentModel.Contract;
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Domain;
using DeviceSettings.Application.Domain.Commands;
using DeviceSettings.Application.Domain.Converters;
using DeviceSettings.Application.Messages;
using DeviceSettings.Application.Messages.InputOutputConfigurationPresenter;
using DeviceSettings.Application.Messages.Repositories;
using FunctionalProgramming;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using DeviceSettings.Application.Domain.Events;
using DeviceSettings.Application.Messages.DevicePresenter;

namespace DeviceSettings.Application.ApplicationLayer
{
    internal sealed class ChangeModeService : BaseAgent, IChangeModeService
    {
        private readonly IRepositoryAgent<Device> _deviceRepository;
        private readonly IRepositoryAgent<Parameter> _parameterRepository;
        private readonly IDomainHandlers _domainHandlers;

        public ChangeModeService(IAgent<Exception> errorHandler, 
            IAgent<LogMessage> logAgent,
            IRepositoryAgent<Device> deviceRepository, 
            IRepositoryAgent<Parameter> parameterRepository, 
            IDomainHandlers domainHandlers) : base(errorHandler, logAgent)
        {
            _deviceRepository = deviceRepository;
            _parameterRepository = parameterRepository;
            _domainHandlers = domainHandlers;
        }

        /// <summary>
        /// If no device matches the project component id, the update lambda throws
        /// InvalidOperationException and no mode change is executed.
        /// </summary>
        public Task Handle(ChangeMode command) => _deviceRepository.Send(
            new UpdateDeviceByComponentUId(command.ProjectComponentUId, option => option.Match(device => device.Execute(new Domain.Commands.ChangeMode(new ModeLocation(
                command.ConfigurationGroupId, command.ConfigurationId, command.CatalogDisplayName), command.NewModeId)), () => throw new InvalidOperationException()),
                _domainHandlers.RegisterHandler<ModeChanged>(ev =>
                {
                    // Only the new mode from the event goes into the specification, with empty
                    // groups and configurations, so the query is limited to that mode and device.
                    var specification = new ParameterLocationSpecification(
                        FList<ConfigurationGroup>.Empty,
                        FList<Configuration>.Empty,
                        [ev.NewMode],
                        ev.DeviceUId);

                    return _parameterRepository.Ask<FList<Parameter>>(new LoadParametersBySpecification(specification))
                        .AsOption()
                        .Match(
                            async parameters =>
                            {
                                // Mode id and location come from the command captured by the
                                // closure, not from the event. Each parameter is translated, and
                                // the array from ToArray is referenced nowhere else, so
                                // ImmutableCollectionsMarshal wraps it without a copy.
                                await command.Presenter.Send(new Messages.InputOutputConfigurationPresenter.ChangeMode(
                                    command.NewModeId,
                                    command.CatalogDisplayName,
                                    command.ConfigurationId,
                                    command.ConfigurationGroupId,
                                    ImmutableCollectionsMarshal.AsImmutableArray(parameters.Select(Translator.From).ToArray())));

                                // This is sent only after the mode message. If the lookup returns
                                // nothing, InvalidOperationException is thrown and neither message
                                // goes out.
                                await command.DevicePresenter.Send(new UpdateTitle());
                            },
                            () => throw new InvalidOperationException());
                })));
    }
}
