/*
 * Opens a device from a saved file. The serializer deserializes the parameter data, the builder
 * produces a device with configurations and modes, and the device's active configurations and
 * modes are switched to the ones that the saved parameters were located in. Parameters are then
 * built for every configuration and mode and stored together with the device in the repositories.
 * Only the parameters that match the now-active configurations and modes are registered with the
 * language server gateway. The caller's return channel receives either an open result carrying the
 * component id, or a system error when deserialization fails.
 */
using AgentModel;
using AgentModel.Contract;
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using DeviceSettings.Application.Messages;
using DeviceSettings.Application.Messages.Repositories;
using DeviceSettings.Application.Messages.Serializer;
using EditorModule.Messages;
using EditorModule.Messages.CommandResults;
using EditorModule.MessageSystem;
using FunctionalProgramming;

namespace DeviceSettings.Application.ApplicationLayer;

/// <summary>
/// Holds no state of its own beyond the four agents it messages, and each Handle call builds a
/// fresh device, so nothing carries over between commands.
/// </summary>
internal sealed class OpenDeviceFromFileService : IOpenDeviceFromFileService
{
    private readonly IRepositoryAgent<Domain.Device.Device>    _deviceRepository;
    private readonly IRepositoryAgent<Domain.Parameter.BaseParameter>       _parameterRepository;
    /// <summary>
    /// Asked for deserialization. Its Result carries either the parameter data or the exception
    /// that is routed to SystemErrorResult.
    /// </summary>
    private readonly IReplyAgent<ISerializerMessage>           _serializer;
    /// <summary>
    /// Receives RegisterParameter messages for the active parameters and for the bits of active
    /// bitmask parameters.
    /// </summary>
    private readonly IAgent<ILanguageServerGatewayAdapterMessage> _lspGatewayAdapter;

    public OpenDeviceFromFileService(IRepositoryAgent<Domain.Device.Device>    deviceRepository,
                                     IRepositoryAgent<Domain.Parameter.BaseParameter>       parameterRepository,
                                     IReplyAgent<ISerializerMessage>           serializer,
                                     IAgent<ILanguageServerGatewayAdapterMessage> lspGatewayAdapter)
    {
        _deviceRepository    = deviceRepository;
        _parameterRepository = parameterRepository;
        _serializer         = serializer;
        _lspGatewayAdapter   = lspGatewayAdapter;
    }
    
    /// <summary>
    /// The order of the success branch matters. Configurations and modes are restored before
    /// parameters are filtered for registration, because ParameterLocationSpecification reads the
    /// device's current configurations and modes at that point. Filtering earlier would register
    /// the parameters of whatever selection the builder produced.
    /// </summary>
    public Task Handle(OpenDevice command)
        => _serializer.Ask<Result<FList<DeserializedParameterData>>>(new Deserialize(command.FileName, command.DeviceUId))
                      .Match(parametersData =>
                      {
                          // Distinct locations are gathered by a Contains check on each item, so a
                          // location seen twice is kept once, and AddFirst puts them in reverse
                          // order: locations A, B, A give B, A. The snapshot is taken before any
                          // update, so both updates compare against the configurations and modes
                          // the builder produced, not against changes made earlier in the loop.
                          return Prelude.Some(command.Builder.AddConfigurations()
                                                             .AddModes()
                                                             .GetResult())
                                        .Tap(device => Prelude.Some((parametersData.Aggregate(FList<ParameterLocation>.Empty,
                                                                                              (list, parameter) => list.Contains(parameter.Location)
                                                                                                                       ? list
                                                                                                                       : list.AddFirst(parameter.Location)),
                                                                     device.CreateSnapshot()))
                                                              .Tap(tuple => UpdateDeviceCurrentConfigurationsBy(tuple.Item1,
                                                                                                                device,
                                                                                                                tuple.Item2.CurrentConfigurations))
                                                              .Tap(tuple => UpdateDeviceCurrentModesBy(tuple.Item1,
                                                                                                       device,
                                                                                                       tuple.Item2.CurrentModes)))
                                        .Map(device => (device, CreateParametersBy(parametersData, 
                                                                                   device, 
                                                                                   command.Components)))
                                        .Tap(tuple => Task.WhenAll(_deviceRepository.Send(new CreateDevice(tuple.device)),
                                                                   _parameterRepository.Send(new Initialize(tuple.Item2)),
                                                                   RegisterParameters(tuple.Item2.Where(parameter => new ParameterLocationSpecification(tuple.device.ConfigurationGroups, 
                                                                                                                                                        tuple.device.GetCurrentConfigurations(), 
                                                                                                                                                        tuple.device.GetCurrentModes(),
                                                                                                                                                        tuple.device.UniqueId)
                                                                                                                               .IsSatisfied(parameter.Location))))
                                                         )
                                        .Tap(_ =>  command.ReturnChannel.Send(new OpenComponentFromFileResult()
                                                                              {
                                                                                  Component = new ProjectComponent() { UniqueId = command.ComponentUId }
                                                                              })
                                                                         .AsTask());
                      }, ex => command.ReturnChannel.Send(new SystemErrorResult(ex))
                                                    .AsTask());
    
    /// <summary>
    /// Sends one RegisterParameter per parameter with its channel property and current value. For a
    /// BitMaskParameter, after the parameter's own send, each bit is also registered under its own
    /// bit UId, channel info and value. The reply callbacks do nothing, so registration outcomes
    /// are not reported back, and an empty list sends nothing.
    /// </summary>
    private Task RegisterParameters(FList<Domain.Parameter.BaseParameter> parameters)
    {
        return Prelude.Some()
                      .Tap(_ => parameters.ForEach(parameter => _lspGatewayAdapter.Send(new RegisterParameter(parameter.UniqueId, 
                                                                                                              Translator.ToChannelProperty(parameter.ChannelInformation),
                                                                                                              parameter.Value.GetCurrentValue(),
                                                                                                              _ => Task.CompletedTask))
                                                                                  .Then(() => parameter is Domain.Parameter.BitMaskParameter bitMask
                                                                                                  ? bitMask.GetBitUIds().ForEach(bitUId => _lspGatewayAdapter.Send(new RegisterParameter(bitUId, 
                                                                                                                                                                                   Translator.ToChannelProperty(bitMask.GetBitChannelInfoBy(bitUId)), 
                                                                                                                                                                                   bitMask.GetBitValueBy(bitUId).GetCurrentValue(), 
                                                                                                                                                                                   _ => Task.CompletedTask)))
                                                                                                  : Task.CompletedTask)))
                      .Ignore();
    }

    /// <summary>
    /// Builds parameters for every configuration of every group and for every device mode, not only
    /// the active ones. Group-level parameters come from the group overload, and configuration
    /// parameters also receive the owning group id. Each Translator call gets the whole
    /// deserialized list and the device id so it can match saved data.
    /// </summary>
    private static FList<Domain.Parameter.BaseParameter> CreateParametersBy(FList<DeserializedParameterData> deserialized,
                                                                               Domain.Device.Device device,
                                                                               System.Collections.Frozen.FrozenDictionary<string, global::TargetParser.Component> components)
    {
        return device.ConfigurationGroups.Aggregate(FList<Domain.Parameter.BaseParameter>.Empty,
                                                   (subResult, configurationGroup) => subResult.AddRangeFirst(Translator.From(configurationGroup,
                                                                                                                              components, 
                                                                                                                              deserialized, 
                                                                                                                              device.UniqueId))
                                                                                               .AddRangeFirst(configurationGroup.Configurations.Aggregate(FList<Domain.Parameter.BaseParameter>.Empty,
                                                                                                                                           (list, configuration) => list.AddRangeFirst(Translator.From(configuration, 
                                                                                                                                                                                                       components,
                                                                                                                                                                                                       configurationGroup.Id,
                                                                                                                                                                                                       deserialized, 
                                                                                                                                                                                                       device.UniqueId)))))
                             .AddRangeFirst(device.Modes.Aggregate(FList<Domain.Parameter.BaseParameter>.Empty,
                                                                   (list, mode) => list.AddRangeFirst(Translator.From(mode, components, 
                                                                                                                      deserialized, device.UniqueId))));
    }

    /// <summary>
    /// Switches a group to the configuration a saved parameter lives in whenever it differs, by
    /// ordinal comparison, from the snapshot's current one. Locations without a ConfigurationId are
    /// skipped, and the group id must be a key of currentConfigurations or the frozen dictionary
    /// indexer throws KeyNotFoundException. Example: the snapshot maps group G to C1 and a location
    /// sits in G/C2, so ChangeConfiguration(C2, G) runs. A further location in G/C3 would also run,
    /// and the last one executed decides.
    /// </summary>
    private static void UpdateDeviceCurrentConfigurationsBy(FList<ParameterLocation> parametersLocation,
                                                               Domain.Device.Device device, 
                                                               System.Collections.Frozen.FrozenDictionary<string, string> currentConfigurations)
    {
        foreach (var parameterLocation in parametersLocation.Where(l => l.ConfigurationId is not null))
            if (!string.Equals(parameterLocation.ConfigurationId, currentConfigurations[parameterLocation.ConfigurationGroupId], StringComparison.Ordinal))
                device.Execute(new Domain.Device.Commands.ChangeConfiguration(parameterLocation.ConfigurationId!, parameterLocation.ConfigurationGroupId));
    }

    /// <summary>
    /// Does the same for modes, keyed by a ModeLocation built from the group id, configuration id
    /// and catalog display name. Only locations carrying both a ModeId and a ConfigurationId are
    /// considered, and a ModeLocation absent from currentModes makes the indexer throw
    /// KeyNotFoundException.
    /// </summary>
    private static void UpdateDeviceCurrentModesBy(FList<ParameterLocation> parametersLocation,
                                                      Domain.Device.Device device, 
                                                      System.Collections.Frozen.FrozenDictionary<ModeLocation, string> currentModes)
    {
        foreach (var parameterLocation in parametersLocation.Where(l => l is not null && l.ModeId is not null && l.ConfigurationId is not null))
        {
            var modeLocation = new ModeLocation(parameterLocation.ConfigurationGroupId,
                                                parameterLocation.ConfigurationId!,
                                                parameterLocation.CatalogDisplayName);
            // The baseline is the snapshot's mode, so a mode changed earlier in this loop is still
            // compared against its original value.
            if (!string.Equals(parameterLocation.ModeId, currentModes[modeLocation], StringComparison.Ordinal))
                device.Execute(new Domain.Device.Commands.ChangeMode(modeLocation, parameterLocation.ModeId!));
        }
    }
} 
