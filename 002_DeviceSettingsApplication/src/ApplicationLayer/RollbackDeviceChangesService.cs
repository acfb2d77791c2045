/*
 * Restores a device and its parameters to the latest snapshots held in the event store.
 * RollbackDeviceChangesBy starts two independent chains and waits for both. One chain sends an
 * update to the device repository that reapplies the saved configurations and then the saved
 * modes. The other loads the device's parameters and sends one update per parameter to restore its
 * saved value and description. State changes only through domain commands executed on the objects
 * that the repository update callbacks receive, and only where the current value differs from the
 * saved one; a missing device, parameter list, parameter or snapshot raises
 * InvalidOperationException.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Messages.EventStore;
using DeviceSettings.Application.Domain;
using DeviceSettings.Application.Domain.Commands;
using DeviceSettings.Application.Messages.Repositories;
using FunctionalProgramming;
using System.Diagnostics.CodeAnalysis;

namespace DeviceSettings.Application.ApplicationLayer;

internal sealed class RollbackDeviceChangesService : IRollbackDeviceChangesService
{
    /// <summary>
    /// Supplies the latest DeviceSnapshot or ParameterSnapshot, keyed by the string form of the
    /// object's UniqueId.
    /// </summary>
    private readonly IEventStore _eventStore;
    private readonly IRepositoryAgent<Device> _deviceRepository;
    private readonly IRepositoryAgent<Parameter> _parameterRepository;

    public RollbackDeviceChangesService(IEventStore eventStore,
                                        IRepositoryAgent<Device> deviceRepository,
                                        IRepositoryAgent<Parameter> parameterRepository)
    {
        _eventStore = eventStore;
        _deviceRepository = deviceRepository;
        _parameterRepository = parameterRepository;
    }

    /// <summary>
    /// Both helpers are called before Task.WhenAll, settings first, so both are already running and
    /// no order is imposed between their repository messages. The returned task completes when both
    /// finish and faults if either does, and a failure in one half does not stop the other.
    /// </summary>
    [SuppressMessage("Style", "VSTHRD200:Используйте суффикс \"Async\" для имен асинхронных методов", Justification = "Данный метод непосредственно реализует интерфейсный контракт")]
    public Task RollbackDeviceChangesBy(Guid deviceComponentUId) => Task.WhenAll(RollbackDeviceSettingsBy(deviceComponentUId), RollbackDeviceParametersBy(deviceComponentUId));

    /// <summary>
    /// The change happens inside an UpdateDeviceByComponentUId callback, which receives the stored
    /// device as an option and mutates it through Execute. The snapshot is looked up by
    /// device.UniqueId, not by the component UId. Configurations are restored before modes, so the
    /// mode comparisons run against a device whose saved configurations have already been
    /// reapplied.
    /// </summary>
    private Task RollbackDeviceSettingsBy(Guid deviceComponentUId) =>
            _deviceRepository.Send
            (
                new UpdateDeviceByComponentUId
                (
                    deviceComponentUId,
                    deviceOption =>
                        deviceOption.IfNone(() => throw new InvalidOperationException())
                                    .Tap(device => _eventStore.Ask<DeviceSnapshot>(new GetLatestSnapshot(device.UniqueId.ToString())).AsOption()
                                                              .IfNone(() => throw new InvalidOperationException())
                                                              .Tap(lastSavedSnapshot => RollbackConfigurations(device, lastSavedSnapshot))
                                                              .Tap(lastSavedSnapshot => RollbackModes(device, lastSavedSnapshot))
                                   )
                                   .Ignore()
                )
            );

    /// <summary>
    /// The device is loaded only to get its UniqueId for the parameter query. The specification
    /// passes empty group, configuration and mode lists with that UniqueId, unlike
    /// SaveDeviceService, which passes the device's groups and its current configurations and
    /// modes. Each loaded parameter then gets its own UpdateParameterByUId message.
    /// </summary>
    private Task RollbackDeviceParametersBy(Guid deviceComponentUId) =>
        _deviceRepository.Ask<Device>(new LoadDeviceByComponentUId(deviceComponentUId)).AsOption()
                         .IfNone(() => throw new InvalidOperationException())
                         .Tap
                         (
                            device =>
                                _parameterRepository.Ask<FList<Parameter>>
                                (
                                    new LoadParametersBySpecification
                                    (
                                        new ParameterLocationSpecification
                                        (
                                            FList.CreateRange<ConfigurationGroup>([]),
                                            FList.CreateRange<Configuration>([]),
                                            FList.CreateRange<InputOutputMode>([]),
                                            device.UniqueId
                                        )
                                    )
                                ).AsOption()
                                 .IfNone(() => throw new InvalidOperationException())
                                 .Tap
                                 (
                                    parameters =>
                                        parameters.ForEach
                                        (
                                            deviceParameter =>
                                                _parameterRepository.Send
                                                (
                                                    new UpdateParameterByUId
                                                    (
                                                        deviceParameter.UniqueId,
                                                        parameterOption =>
                                                        {
                                                            // Compares the saved snapshot with a snapshot of the
                                                            // loaded parameter and issues up to two independent
                                                            // commands. Values are Options read with an
                                                            // empty-string fallback, so a missing value and an
                                                            // empty string count as equal. For example, a saved
                                                            // none against a current empty value issues nothing,
                                                            // while a saved '5' against a current '7' executes
                                                            // ChangeParameterValue with the saved Option.
                                                            // Descriptions are compared ordinally and replaced
                                                            // when they differ.
                                                            return parameterOption.IfNone(() => throw new InvalidOperationException())
                                                                                  .Tap
                                                                                  (
                                                                                     parameter =>
                                                                                         _eventStore.Ask<ParameterSnapshot>(new GetLatestSnapshot(deviceParameter.UniqueId.ToString()))
                                                                                                    .AsOption()
                                                                                                    .IfNone(() => throw new InvalidOperationException())
                                                                                                    .Map(lastSavedParameter => (lastSavedParameter, currentParameter: deviceParameter.CreateSnapshot()))
                                                                                                    .If
                                                                                                     (
                                                                                                        tuple =>
                                                                                                            !string.Equals(tuple.lastSavedParameter.Value.GetOrElse(() => string.Empty),
                                                                                                                           tuple.currentParameter.Value.GetOrElse(() => string.Empty),
                                                                                                                           StringComparison.Ordinal),
                                                                                                        tuple => parameter.Execute(new ChangeParameterValue(tuple.lastSavedParameter.Value))
                                                                                                     )
                                                                                                    .If
                                                                                                     (
                                                                                                        tuple =>
                                                                                                            !string.Equals(tuple.lastSavedParameter.Description,
                                                                                                                           tuple.currentParameter.Description,
                                                                                                                           StringComparison.Ordinal),
                                                                                                        tuple => parameter.Execute(new ChangeParameterDescription(tuple.lastSavedParameter.Description))
                                                                                                     )
                                                                                 );
                                                        }
                                                    )
                                                )
                                        )
                                 )
                         )
                         .Ignore();

    /// <summary>
    /// Walks the saved configuration id for each key and skips keys whose current configuration id
    /// already matches ordinally. For each remaining key it executes ChangeConfiguration with the
    /// saved id first and the key second. Example: saved {G1: A, G2: B} against current G1 = A, G2
    /// = C executes only ChangeConfiguration(B, G2).
    /// </summary>
    private static void RollbackConfigurations(Device device, DeviceSnapshot lastSavedSnapshot) =>
        lastSavedSnapshot.CurrentConfigurations
                         .Where(lastSavedConfiguration =>
                                    !string.Equals(device.GetCurrentConfigurationBy(lastSavedConfiguration.Key).Id, lastSavedConfiguration.Value, StringComparison.Ordinal))
                         .ForEach(currentConfiguration => device.Execute(new ChangeConfiguration(currentConfiguration.Value, currentConfiguration.Key)));

    /// <summary>
    /// Each saved mode key names a configuration group, a configuration and a catalog display name.
    /// The device's current modes for that group and configuration are searched for the single mode
    /// with that display name. No match throws InvalidOperationException, and SingleOrDefault also
    /// throws one if several match. Example: a saved key (G1, C1, Input) with mode M2, against a
    /// current Input mode with Id M1, executes ChangeMode(key, M2); equal ids leave the mode
    /// unchanged.
    /// </summary>
    private static void RollbackModes(Device device, DeviceSnapshot lastSavedSnapshot) =>
        lastSavedSnapshot.CurrentModes
                         .Where
                         (
                            lastSavedMode =>
                                !string.Equals(lastSavedMode.Value,
                                               (device.GetCurrentModesBy(lastSavedMode.Key.ConfigurationGroupId, lastSavedMode.Key.ConfigurationId)
                                                      .SingleOrDefault(mode => mode.Location.CatalogDisplayName == lastSavedMode.Key.CatalogDisplayName)
                                             ?? throw new InvalidOperationException()).Id,
                                               StringComparison.Ordinal)
                         )
                         .ForEach(currentMode => device.Execute(new ChangeMode(currentMode.Key, currentMode.Value)));
}
