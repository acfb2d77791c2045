/*
 * Models one device as an aggregate that tracks which configuration is active in each
 * configuration group and which input/output mode is active at each mode location. Commands reach
 * it through the handlers that both constructors register. Each handler checks or resolves ids
 * against ConfigurationGroups and Modes and updates the two maps, and two of them record
 * ConfigurationChanged or ModeChanged events. Reads resolve the stored ids back into Configuration
 * and InputOutputMode objects. A device can be rebuilt from a DeviceSnapshot and turned back into
 * one.
 */
using AgentModel;
using DeviceSettings.Application.Domain.Commands;
using DeviceSettings.Application.Domain.Events;
using FunctionalProgramming;
using System.Collections.Frozen;

namespace DeviceSettings.Application.Domain;

public sealed class Device : AggregateRoot<Guid>
{
    /// <summary>
    /// Maps a configuration group id to the id of its active configuration, with keys compared
    /// ordinally.
    /// </summary>
    private readonly Dictionary<string, string> _currentConfigurations =
        new(StringComparer.Ordinal);
    /// <summary>
    /// Maps each mode location to the id of the mode active there.
    /// </summary>
    private readonly Dictionary<ModeLocation, string> _currentModes = [];

    public string ComponentName { get; }
    public string Name { get; }
    public string FileName { get; }
    internal FList<ConfigurationGroup> ConfigurationGroups { get; private set; } =
        [];
    internal FList<InputOutputMode> Modes { get; private set; } =
        [];
    internal Guid ProjectComponentUId { get; }

    /// <summary>
    /// Every argument is required, so an empty Guid or a blank string throws ArgumentException.
    /// Groups, modes and both maps start empty and are filled by commands.
    /// </summary>
    internal Device(
        Guid uniqueId,
        string componentName,
        Guid projectComponentUId,
        string fileName,
        string name)
    {
        if (uniqueId == Guid.Empty) throw new ArgumentException(
            null, nameof(uniqueId));
        if (string.IsNullOrWhiteSpace(componentName))
            throw new ArgumentException(null, nameof(componentName));
        if (projectComponentUId == Guid.Empty)
            throw new ArgumentException(null, nameof(projectComponentUId));
        if (string.IsNullOrWhiteSpace(fileName)) throw new ArgumentException(
            null, nameof(fileName));
        if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException(
            null, nameof(name));
        ComponentName = componentName;
        FileName = fileName;
        UniqueId = uniqueId;
        ProjectComponentUId = projectComponentUId;
        Name = name;
        RegisterHandlers();
    }

    /// <summary>
    /// Restores state without argument checks. The two maps are copied into new dictionaries, so
    /// this device can change them without touching the snapshot's frozen maps.
    /// </summary>
    internal Device(DeviceSnapshot snapshot)
    {
        ProjectComponentUId = snapshot.ProjectComponentUId;
        UniqueId = snapshot.UniqueId;
        ComponentName = snapshot.ComponentName;
        FileName = snapshot.FileName;
        Name = snapshot.Name;
        ConfigurationGroups = snapshot.ConfigurationGroups;
        _currentConfigurations = snapshot.CurrentConfigurations
            .ToDictionary();
        Modes = snapshot.Modes;
        _currentModes = snapshot.CurrentModes.ToDictionary();
        RegisterHandlers();
    }

    public override Guid UniqueId { get; }

    /// <summary>
    /// The maps are frozen copies, so later commands on this device do not show through the
    /// snapshot. The FLists are passed on directly.
    /// </summary>
    internal DeviceSnapshot CreateSnapshot() => new (
        UniqueId,
        ComponentName,
        FileName,
        ProjectComponentUId,
        ConfigurationGroups,
        _currentConfigurations.ToFrozenDictionary(),
        Modes,
        _currentModes.ToFrozenDictionary(),
        Name);
    /// <summary>
    /// Resolves every group's active configuration. Each item is prepended with AddFirst, so the
    /// result runs opposite to the dictionary's enumeration order.
    /// </summary>
    internal FList<Configuration> GetCurrentConfigurations() =>
        _currentConfigurations.Aggregate(
            FList<Configuration>.Empty,
            GetCurrentConfigurationsAggregator);

    private FList<Configuration> GetCurrentConfigurationsAggregator(
        FList<Configuration> subResult,
        KeyValuePair<string, string> current)
    {
        Option<Configuration> option = FindConfiguration(
            current.Value,
            current.Key);
        return option.Match(
            subResult.AddFirst,
            () => throw new InvalidOperationException());
    }

    /// <summary>
    /// Throws KeyNotFoundException when the map has no entry for the group, and
    /// InvalidOperationException when the group or the configuration cannot be found.
    /// </summary>
    internal Configuration GetCurrentConfigurationBy(string configurationGroupId) =>
        FindConfiguration(_currentConfigurations[configurationGroupId], configurationGroupId)
            .Match(
                configuration => configuration,
                () => throw new InvalidOperationException());
    /// <summary>
    /// Unlike GetCurrentConfigurations, this appends each item, so the result follows the
    /// dictionary's enumeration order. An id that cannot be resolved throws
    /// InvalidOperationException.
    /// </summary>
    internal FList<InputOutputMode> GetCurrentModes() =>
        _currentModes.Aggregate(
            FList<InputOutputMode>.Empty,
            GetCurrentModesAggregator);

    private FList<InputOutputMode> GetCurrentModesAggregator(
        FList<InputOutputMode> subResult,
        KeyValuePair<ModeLocation, string> current)
    {
        Option<InputOutputMode> option = FindMode(current.Key, current.Value);
        return option.Match(
            subResult.AddLast,
            () => throw new InvalidOperationException());
    }

    /// <summary>
    /// Keeps only the locations whose group id and configuration id both match ordinally, then
    /// resolves each one. For example, with modes active in group G1 for configuration C1 and for
    /// configuration C2, a call for G1 and C1 returns only the first.
    /// </summary>
    internal FList<InputOutputMode> GetCurrentModesBy(
        string configurationGroupId,
        string configurationId) =>
        _currentModes.Aggregate(
            FList<InputOutputMode>.Empty,
            (list, mode) =>
            {
                if (!string.Equals(
                    mode.Key.ConfigurationId,
                    configurationId,
                    StringComparison.Ordinal) ||
                    !string.Equals(
                        mode.Key.ConfigurationGroupId,
                        configurationGroupId,
                        StringComparison.Ordinal)) return list;
                return list.AddLast(FindMode(
                    mode.Key,
                    mode.Value).GetOrElse(
                        () => throw new InvalidOperationException()));
            });

    /// <summary>
    /// The current entry changes before the event is built. currentConfigurationModes is the subset of the new
    /// configuration's modes already selected at their locations, not the modes of the previous
    /// configuration.
    /// </summary>
    private void Handle(
        DeviceSettings.Application.Domain.Commands.ChangeConfiguration
            command)
    {
        // FindConfiguration throws when the group or the configuration is missing, so the current
        // map is only written for an id that resolves.
        Option<Configuration> currentConfiguration = FindConfiguration(
            command.NewConfigurationId,
            command.ConfigurationGroupId);
        currentConfiguration.Match(
            newConfiguration =>
            {
                _currentConfigurations[command.ConfigurationGroupId] =
                    newConfiguration.Id;
                FList<InputOutputMode> modes =
                    FindConfigurationModes(
                        command.NewConfigurationId,
                        command.ConfigurationGroupId);
                // Example: the new configuration has modes a and b at L1 and c at L2, and the map
                // holds L1 -> a and L3 -> x. The result is just a at L1.
                FList<InputOutputMode> currentConfigurationModes = _currentModes
                    .SelectMany(current => modes
                        .Where(mode => mode.Location == current.Key &&
                            string.Equals(
                                mode.Id,
                                current.Value,
                                StringComparison.Ordinal)))
                    .ToFList();
                RecordEvent(new ConfigurationChanged(
                    modes,
                    currentConfigurationModes,
                    newConfiguration,
                    UniqueId));
            },
            () => throw new InvalidOperationException());
    }

    private void Handle(AddConfigurationGroup command)
    {
        // A group id already in the list or in the map is rejected, so adding the same group twice
        // throws InvalidOperationException before any state changes.
        if (ConfigurationGroups.Any(
            group => string.Equals(
                group.Id,
                command.NewGroup.Id,
                StringComparison.Ordinal)) ||
            _currentConfigurations.ContainsKey(command.NewGroup.Id))
            throw new InvalidOperationException();
        ConfigurationGroups = ConfigurationGroups.AddLast(command.NewGroup);
        // The current configuration id is stored without a lookup. It must belong to the new
        // group, because later reads resolve it through FindConfiguration and throw otherwise.
        _currentConfigurations[command.NewGroup.Id] =
            command.CurrentConfigurationId;
    }

    private void Handle(AddInputOutputModeGroup command)
    {
        // Only one mode group may be added per location. A second one for the same location throws
        // before Modes changes.
        if (_currentModes.ContainsKey(command.CurrentModeLocation))
            throw new InvalidOperationException();
        // Distinct uses the modes' own equality, so overlapping mode sets are not listed twice.
        // The current mode id is stored as given, and later reads resolve it through FindMode.
        Modes = Modes.AddRangeLast(
            command.Modes).Distinct().ToFList();
        _currentModes[command.CurrentModeLocation] = command.CurrentModeId;
    }

    /// <summary>
    /// The location must already exist. The new id is resolved before it is written, so an unknown
    /// mode id throws and leaves the map unchanged.
    /// </summary>
    private void Handle(
        Application.Domain.Commands.ChangeMode command)
    {
        if (!_currentModes.ContainsKey(command.Location))
            throw new InvalidOperationException();
        var newMode = FindMode(command.Location,
                command.NewModeId).Match(mode => mode,
                () => throw new InvalidOperationException());
        _currentModes[command.Location] = command.NewModeId;
        RecordEvent(new ModeChanged(
            newMode,
            UniqueId));
    }

    /// <summary>
    /// Both constructors call this, so a new device and a restored device accept the same four
    /// command types.
    /// </summary>
    private void RegisterHandlers()
    {
        RegisterHandler<DeviceSettings.Application.Domain.Commands.ChangeConfiguration>(
            Handle);
        RegisterHandler<AddConfigurationGroup>(
            Handle);
        RegisterHandler<AddInputOutputModeGroup>(
            Handle);
        RegisterHandler<Application.Domain.Commands.ChangeMode>(
            Handle);
    }
    /// <summary>
    /// SingleOrDefault throws InvalidOperationException if two groups share the id.
    /// </summary>
    private Option<ConfigurationGroup> FindGroupById(
        string groupId) =>
        ConfigurationGroups
            .SingleOrDefault(group =>
                string.Equals(
                    group.Id,
                    groupId,
                    StringComparison.Ordinal))
            .AsOption();

    /// <summary>
    /// A missing group and a missing configuration both throw InvalidOperationException instead of
    /// yielding an empty Option. Duplicate configuration ids in a group also throw, from
    /// SingleOrDefault.
    /// </summary>
    private Option<Configuration> FindConfiguration(
        string configurationId,
        string groupId) =>
        FindGroupById(groupId)
            .Match(
                group => group.Configurations.SingleOrDefault(
                    configuration => string.Equals(
                        configuration.Id,
                        configurationId,
                        StringComparison.Ordinal))
                    .AsOption()
                    .Match(
                        configuration => configuration,
                        () => throw new InvalidOperationException()),
                () => throw new InvalidOperationException());

    /// <summary>
    /// A mode is identified by its location and its id together, so the same id may appear at
    /// several locations. Two modes with the same pair make SingleOrDefault throw.
    /// </summary>
    private Option<InputOutputMode> FindMode(
        ModeLocation location,
        string id) =>
        Modes.SingleOrDefault(mode =>
            mode.Location == location &&
            string.Equals(
                mode.Id,
                id,
                StringComparison.Ordinal)).AsOption();

    /// <summary>
    /// Selects every mode whose location belongs to the given configuration in the given group,
    /// whichever mode is currently active there.
    /// </summary>
    private FList<InputOutputMode> FindConfigurationModes(
        string configurationId,
        string configurationGroupId) =>
        Modes
            .Where(mode =>
                string.Equals(
                    mode.Location.ConfigurationId,
                    configurationId,
                    StringComparison.Ordinal) &&
                string.Equals(
                    mode.Location.ConfigurationGroupId,
                    configurationGroupId,
                    StringComparison.Ordinal));
}
