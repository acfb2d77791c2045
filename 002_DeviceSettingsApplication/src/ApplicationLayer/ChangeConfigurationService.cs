/*
 * Switches a device's active configuration in one configuration group and then refreshes the
 * device editor presenter. ChangeConfigurationBy sends the device repository an update message
 * that carries two things: the command to run on the device and a handler registered for
 * ConfigurationChanged. Handle, called by that handler, loads the parameters for the new
 * configuration and the current modes. It translates them into settings data and sends that to the
 * presenter, followed by a title update. The configuration group id comes from the original call,
 * captured in the handler closure.
 */
using System;
using AgentModel;
using AgentModel.Contract;
using EditorModule.Messages;
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Domain;
using DeviceSettings.Application.Domain.Commands;
using DeviceSettings.Application.Domain.Converters;
using DeviceSettings.Application.Domain.Events;
using DeviceSettings.Application.Messages;
using DeviceSettings.Application.Messages.DevicePresenter;
using DeviceSettings.Application.Messages.Repositories;
using FunctionalProgramming;

namespace DeviceSettings.Application.ApplicationLayer
{
    internal sealed class ChangeConfigurationService : BaseAgent, IChangeConfigurationService
    {
        private readonly IRepositoryAgent<Device> _deviceRepository;
        private readonly IRepositoryAgent<Parameter> _parameterRepository;
        private readonly IDomainHandlers _domainHandlers;

        public ChangeConfigurationService(
            IAgent<Exception> errorHandler, 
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
        /// If no device is found for the component id, the update lambda throws
        /// InvalidOperationException and the ChangeConfiguration command is not executed.
        /// </summary>
        public Task ChangeConfigurationBy(
            string newConfigurationId, 
            string configurationGroupId, 
            Guid deviceComponentUId, 
            IAgent<IDeviceEditorPresenterMessage> presenter) 
            => _deviceRepository.Send(
                new UpdateDeviceByComponentUId(
                    deviceComponentUId,
                    option => option.Match(device => device.Execute(new Domain.Commands.ChangeConfiguration(newConfigurationId, configurationGroupId)), () => throw new InvalidOperationException()),
                    _domainHandlers.RegisterHandler<ConfigurationChanged>(ev => Handle(ev, configurationGroupId, presenter))
                    ));

        private Task Handle(ConfigurationChanged ev, string configurationGroupId, IAgent<IDeviceEditorPresenterMessage> presenter)
        {
            // Groups stay empty and only the new configuration is listed, so the query covers that
            // configuration together with the modes the event reports as current.
            var specification = new ParameterLocationSpecification(
                FList<ConfigurationGroup>.Empty,
                [ev.NewConfiguration],
                ev.CurrentConfigurationModes,
                ev.DeviceUId);

            return _parameterRepository.Ask<FList<Parameter>>(new LoadParametersBySpecification(specification))
                .AsOption()
                .Match(
                    async parameters =>
                    {
                        // Each current mode is translated against the full ConfigurationModes list
                        // from the event. These mode entries are added in front of the
                        // configuration entry through AddRangeFirst, and all entries are built
                        // from the same parameter list.
                        var settingsData = Translator.From(ev.NewConfiguration, configurationGroupId, parameters).AddRangeFirst(
                            ev.CurrentConfigurationModes.Select(current => Translator.From(current, parameters, ev.ConfigurationModes)));

                        // The title update is sent only after the settings change has gone out. If
                        // the lookup returns nothing, InvalidOperationException is thrown and the
                        // presenter gets neither message.
                        await presenter.Send(new Messages.DevicePresenter.ChangeConfiguration(settingsData));
                        await presenter.Send(new UpdateTitle());
                    },
                    () => throw new InvalidOperationException());
        }
    }
}
