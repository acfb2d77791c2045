/*
 * Adds a new device to a project. The device is built from the command's builder and stored in the
 * device repository. Next its parameters are created from the component definitions and sent to
 * the parameter repository. The active subset is then serialized to the device file and registered
 * with the language server. Last, the caller gets back the project component id and the device
 * file name.
 */
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Messages;
using DeviceSettings.Application.Messages.Repositories;
using DeviceSettings.Application.Messages.Serializer;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;

using FunctionalProgramming;
using AgentModel.Contract;
using AgentModel;
using TargetParser;
using EditorModule.Messages.CommandResults;
using EditorModule.Messages;
using System.Runtime.InteropServices;
using System.Collections.Frozen;

namespace DeviceSettings.Application.ApplicationLayer;

internal sealed class AddNewDeviceService : IAddNewDeviceService
{
    /// <summary>
    /// Receives CreateDevice for each new device.
    /// </summary>
    private readonly IRepositoryAgent<Device> _deviceRepository;
    /// <summary>
    /// Receives every created parameter, including those not active in the current configurations
    /// and modes.
    /// </summary>
    private readonly IRepositoryAgent<BaseParameter> _parameterRepository;
    /// <summary>
    /// Receives one Serialize message holding the active parameter snapshots and the device
    /// snapshot.
    /// </summary>
    private readonly IAgent<ISerializerMessage> _serializer;
    /// <summary>
    /// Receives one RegisterParameter per active parameter and per bit of each active bit mask.
    /// </summary>
    private readonly IAgent<ILanguageServerGatewayAdapterMessage> _lspGatewayAdapter;

    public AddNewDeviceService(
        IRepositoryAgent<Device> deviceRepository,
        IRepositoryAgent<BaseParameter> parameterRepository,
        IAgent<ISerializerMessage> serializer,
        IAgent<ILanguageServerGatewayAdapterMessage> lspGatewayAdapter)
    {
        _deviceRepository = deviceRepository;
        _parameterRepository = parameterRepository;
        _serializer = serializer;
        _lspGatewayAdapter = lspGatewayAdapter;
    }

    /// <summary>
    /// Chains the steps in this order: build the device with configurations and then modes, store
    /// it, initialize its parameters, then reply. The reply is last, so the caller hears of the
    /// component only after the earlier steps are chained.
    /// </summary>
    public Task Handle(AddDevice command)
    {
        return Prelude
            .Some(command.Builder.AddConfigurations()
                                    .AddModes()
                                    .GetResult())
            .Tap(device => _deviceRepository.Send(new CreateDevice(device)))
            .Tap(device => InitializeParametersBy(device, command.Components))
            .Tap(device => command.ReturnChannel.Send(new CreateComponentResult
            {
                Component = new ProjectComponent { UniqueId = device.ProjectComponentUId },
                FileNames = [Path.ChangeExtension(device.FileName, Constants.DeviceFileExtension)]
            }).AsTask());
    }

    /// <summary>
    /// Creates all parameters and initializes the repository with the full set. It then keeps only
    /// those whose location fits the device's current configurations and modes. Only that filtered
    /// set is serialized and registered.
    /// </summary>
    private Task InitializeParametersBy(Device device,
        FrozenDictionary<string, Component> components)
    {
        return Prelude
            .Some(CreateParametersBy(device, components))
            .Tap(parameters => _parameterRepository.Send(new Initialize(parameters)))
            .Map(parameters =>
            {
                // A location passes when it matches the device's configuration groups, its current
                // configurations, its current modes and its unique id. Parameters of inactive
                // configurations or modes stay in the repository but are neither written to the
                // file nor registered.
                return parameters.Where(parameter =>
                            new ParameterLocationSpecification(
                                    device.ConfigurationGroups,
                                    device.GetCurrentConfigurations(),
                                    device.GetCurrentModes(),
                                    device.UniqueId
                                )
                                .IsSatisfied(parameter.Location)
                                );
            })
            .Tap(currentParameters => _serializer.Send(new Serialize(currentParameters.Select(parameter => parameter.CreateSnapshot()), device.FileName, device.CreateSnapshot())))
            .Tap(RegisterParameters)
            .Ignore();
    }

    /// <summary>
    /// Each parameter is registered under its UniqueId with its channel property, its current value
    /// and a callback that does nothing. An empty list sends nothing.
    /// </summary>
    private Task RegisterParameters(FList<BaseParameter> parameters)
    {
        return Prelude
            .Some()
            .Tap(_ => parameters.ForEach(parameter =>
                _lspGatewayAdapter.Send(new RegisterParameter(parameter.UniqueId,
                                                             parameter.ChannelInformation.ToChannelProperty(),
                                                             parameter.Value.GetCurrentValue(),
                                                             _ => Task.CompletedTask)
                )
                .Then(() =>
                {
                    // A bit mask's bits are registered only after the mask's own registration,
                    // chained by Then.
                    if (parameter is BitMaskParameter bitMask)
                    {
                        // Every bit gets its own registration under its bit id, with the channel
                        // info and current value looked up by that id.
                        return bitMask.GetBitUIds().ForEach(bitUId =>
                            _lspGatewayAdapter.Send(new RegisterParameter(bitUId,
                                                                         bitMask.GetBitChannelInfoBy(bitUId).ToChannelProperty(),
                                                                         bitMask.GetBitValueBy(bitUId).GetCurrentValue(),
                                                                         _ => Task.CompletedTask))
                        );
                    }

                    // Parameters that are not bit masks need no further registration.
                    return Task.CompletedTask;
                })
            ))
            .Ignore();
    }

    /// <summary>
    /// Builds the parameters for the whole device from the component definitions. Every
    /// configuration group adds its own parameters plus those of each of its configurations, which
    /// are also given the group id. Every mode adds its own as well. Each Translator.From call gets
    /// an empty list of deserialized data.
    /// </summary>
    private static FList<BaseParameter> CreateParametersBy(Device device,
        FrozenDictionary<string, Component> components)
    {
        return device.ConfigurationGroups.Aggregate(FList<BaseParameter>.Empty,
            (subResult, configurationGroup)
                => subResult
                    .AddRangeFirst(Translator.From(configurationGroup, components, FList.CreateRange<DeserializedParameterData>(), device.UniqueId))
                    .AddRangeFirst(configurationGroup.Configurations
                                    .Aggregate(FList<BaseParameter>.Empty,
                                        (list, configuration) =>
                                            list.AddRangeFirst(Translator.From(configuration, components, configurationGroup.Id, FList.CreateRange<DeserializedParameterData>(), device.UniqueId))
                                    )
        )).AddRangeFirst(
            device.Modes.Aggregate(FList<BaseParameter>.Empty,
            (list, mode)
                => list.AddRangeFirst(Translator.From(mode, components, FList.CreateRange<DeserializedParameterData>(), device.UniqueId))
        ));
    }
}
