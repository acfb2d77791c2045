/*
 * Opens a device from a saved file. The serializer's parameter data decides which configurations
 * and modes become current on a newly built device. The device and its parameters are then stored,
 * and the caller is answered on the command's return channel. Handle runs in a fixed order:
 * deserialize, build, collect distinct locations, snapshot, switch configurations, switch modes,
 * persist, reply. Both update helpers compare against one snapshot taken before any switch.
 * CreateParametersBy walks the device's groups, configurations and modes to build the parameter
 * list. If deserialization fails, none of these steps run and a SystemErrorResult is sent instead.
 */
using System.Collections.Frozen;
using AgentModel;
using AgentModel.Contract;
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Domain;
using DeviceSettings.Application.Domain.Commands;
using DeviceSettings.Application.Messages.Repositories;
using DeviceSettings.Application.Messages.Serializer;
using EditorModule.Messages;
using EditorModule.Messages.CommandResults;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using TargetParser;

namespace DeviceSettings.Application.ApplicationLayer;

internal sealed class OpenDeviceFromFileService : IOpenDeviceFromFileService
{
    public OpenDeviceFromFileService(
        IRepositoryAgent<Device> deviceRepository,
        IRepositoryAgent<Parameter> parameterRepository,
        IReplyAgent<ISerializerMessage> serializer)
    {
        _deviceRepository = deviceRepository;
        _parameterRepository = parameterRepository;
        _serializer = serializer;
    }

    private readonly IRepositoryAgent<Device> _deviceRepository;
    private readonly IRepositoryAgent<Parameter> _parameterRepository;
    private readonly IReplyAgent<ISerializerMessage> _serializer;

    public Task Handle(OpenDevice command)
    {
        // Deserialization is keyed by both the file name and the device UId. The returned Result
        // decides which of the two Match branches below runs.
        var deserializeResult = _serializer.Ask<Result<FList<DeserializedParameterData>>>(new Deserialize(command.FileName, command.DeviceUId));
        return deserializeResult.Match(
            async parametersData =>
            {
                Device device = command.Builder.AddConfigurations().AddModes().GetResult();
                // Keeps one entry per distinct location. Because AddFirst prepends, locations A,
                // B, A produce the list [B, A].
                FList<ParameterLocation> parametersLocation = parametersData.Aggregate(
                    FList<ParameterLocation>.Empty,
                    (list, parameter) => list.Contains(parameter.Location) ? list : list.AddFirst(parameter.Location));
                // The snapshot is taken before any change. Both update helpers therefore compare
                // file values with the device's initial selections, not with selections switched
                // earlier in this method.
                DeviceSnapshot snapshot = device.CreateSnapshot();

                UpdateDeviceCurrentConfigurationsBy(parametersLocation, device, snapshot.CurrentConfigurations);
                UpdateDeviceCurrentModesBy(parametersLocation, device, snapshot.CurrentModes);

                // The device and its parameters are stored concurrently. The reply below waits
                // until both sends have completed.
                await Task.WhenAll(
                    _deviceRepository.Send(new CreateDevice(device)),
                    _parameterRepository.Send(new Initialize(CreateParametersBy(parametersData, device, command.Components))));

                await command.ReturnChannel.Send(
                    new OpenComponentFromFileResult
                    {
                        Component = new ProjectComponent
                        {
                            UniqueId = device.ProjectComponentUId
                        }
                    });
            },
            async ex => await command.ReturnChannel.Send(new SystemErrorResult(ex)));
    }

    private static FList<Parameter> CreateParametersBy(
        FList<DeserializedParameterData> deserialized,
        Device device,
        FrozenDictionary<string, Component> components)
    {
        // Prepending places each group's configuration parameters ahead of that group's own
        // parameters. The mode parameters added last end up at the front of the whole result.
        return device.ConfigurationGroups.Aggregate(
            FList<Parameter>.Empty,
            (subResult, configurationGroup) =>
            {
                return subResult
                    .AddRangeFirst(Translator.From(configurationGroup, components, deserialized, device.UniqueId))
                    .AddRangeFirst(
                        configurationGroup.Configurations.Aggregate(
                            FList<Parameter>.Empty,
                            (list, configuration) =>
                                list.AddRangeFirst(Translator.From(configuration, components, configurationGroup.Id, deserialized, device.UniqueId))));
            })
            .AddRangeFirst(
                device.Modes.Aggregate(
                    FList<Parameter>.Empty,
                    (list, mode) => list.AddRangeFirst(Translator.From(mode, components, deserialized, device.UniqueId))));
    }

    private static void UpdateDeviceCurrentConfigurationsBy(
        FList<ParameterLocation> parametersLocation,
        Device device,
        FrozenDictionary<string, string> currentConfigurations)
    {
        foreach(ParameterLocation location in parametersLocation.Where(l => l.ConfigurationId != null))
        {
            // The indexer throws KeyNotFoundException when the location's group is missing from
            // the snapshot. When the values are equal, the file already agrees with the device and
            // no command is executed.
            if(!string.Equals(location.ConfigurationId, currentConfigurations[location.ConfigurationGroupId], StringComparison.Ordinal))
            {
                device.Execute(new ChangeConfiguration(location.ConfigurationId!, location.ConfigurationGroupId));
            }
        }
    }

    private static void UpdateDeviceCurrentModesBy(
        FList<ParameterLocation> parametersLocation,
        Device device,
        FrozenDictionary<ModeLocation, string> currentModes)
    {
        // Only locations naming both a mode and a configuration can form a ModeLocation key. Null
        // locations and all others are skipped.
        foreach(ParameterLocation location in parametersLocation.Where(l => l != null && l.ModeId != null && l.ConfigurationId != null))
        {
            var modeLocation = new ModeLocation(location.ConfigurationGroupId, location.ConfigurationId!, location.CatalogDisplayName);

            if(!string.Equals(location.ModeId, currentModes[modeLocation], StringComparison.Ordinal))
            {
                device.Execute(new ChangeMode(modeLocation, location.ModeId!));
            }
        }
    }
}
