/*
 * Builds a component result for one device. It loads the device by its component id, then loads
 * the parameters that match the device's current configurations and modes, translates both and
 * sends the result back on the caller's return channel. The two lookups run in sequence because
 * the parameter query is built from data read from the device. A missing device or parameter list
 * throws InvalidOperationException instead of replying.
 */
using DeviceSettings.Application.Domain;
using DeviceSettings.Application.Messages.Repositories;
using FunctionalProgramming;
using AgentModel;
using AgentModel.Contract;
using EditorModule.Messages;
using EditorModule.Messages.CommandResults;
using EditorModule.MessageSystem.CommandHeaders;
using System.Collections.Immutable;

namespace DeviceSettings.Application.ApplicationLayer
{
    internal sealed class BuildDeviceSettingsService : IBuildDeviceSettingsService
    {
        private readonly IRepositoryAgent<Device> _deviceRepository;
        private readonly IRepositoryAgent<Parameter> _parameterRepository;

        public BuildDeviceSettingsService(IRepositoryAgent<Device> deviceRepository, IRepositoryAgent<Parameter> parameterRepository)
        {
            _deviceRepository = deviceRepository;
            _parameterRepository = parameterRepository;
        }

        public Task Build(Guid componentUId, ReturnAddressHeader<BuildComponentResult> header)
            => _deviceRepository.Ask<Device>(new LoadDeviceByComponentUId(componentUId))
                .AsOption()
                .Match(
                    device =>
                    {
                        // The query gets all configuration groups of the device but only its
                        // current configurations and modes, plus the device's unique id.
                        var specification = new ParameterLocationSpecification(device.ConfigurationGroups, device.GetCurrentConfigurations(), device.GetCurrentModes(), device.UniqueId);
                        return _parameterRepository.Ask<FList<Parameter>>(new LoadParametersBySpecification(specification))
                            .AsOption()
                            .Match(
                                parameters =>
                                {
                                    // Translator.To merges device and parameters into the built
                                    // component, and the reply carries nothing else.
                                    var componentResult = Translator.To(device, parameters);
                                    return header.ReturnChannel.Send(new()
                                    {
                                        BuildedComponent = componentResult
                                    });
                                },
                                () => throw new InvalidOperationException());
                    },
                    () => throw new InvalidOperationException());
    }
}
