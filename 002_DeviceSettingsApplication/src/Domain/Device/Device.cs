/*
 * Aggregate for one project device that keeps its configuration groups, every known input/output
 * mode and which configuration and mode are current. Current configurations are stored as group id
 * to configuration id, and current modes as mode location to mode id; these ids are resolved back
 * to objects on demand through FindConfiguration and FindMode, matching ordinally. State changes
 * only through the command handlers bound in RegisterHandlers, and ChangeConfiguration and
 * ChangeMode record events. CreateSnapshot and the snapshot constructor move this state out and
 * back in.
 */
using System.Collections.Frozen;

using AgentModel;

using DeviceSettings.Application.Domain.Device.Commands;
using DeviceSettings.Application.Domain.Device.Events;

using FunctionalProgramming;

namespace DeviceSettings.Application.Domain.Device;

/// <summary>
/// Устройство
/// </summary>
/// <remarks>
/// <param name="uniqueId">Уникальный идентификатор устройства.</param>
/// <param name="componentName">Имя компонента библиотеки.</param>
/// <param name="projectComponentUId">Уникальный идентификатор компонента внутри проекта.</param>
/// <param name="fileName">Имя файла устройства.</param>
/// <param name="name">Имя устройства.</param>
/// </remarks>
public sealed class Device : AggregateRoot<Guid>
{
    /// <summary>Имя компонента библиотеки.</summary>
    public string ComponentName { get; }

    public string Name { get; }

    /// <summary>
    /// Имя файла устройства.
    /// </summary>
    public string FileName { get; }

    /// <summary> Текущие конфигурации устройства (ключ — идентификатор группы). </summary>
    private readonly Dictionary<string, string> _currentConfigurations = new(StringComparer.Ordinal);

    /// <summary>
    /// Группы конфигураций устройства.
    /// </summary>
    internal FList<ConfigurationGroup> ConfigurationGroups { get; private set; } = FList.CreateRange<ConfigurationGroup>();

    /// <summary>Уникальный идентификатор компонента внутри проекта.</summary>
    internal Guid ProjectComponentUId { get; }

    /// <summary>
    /// Текущие наборы вх./вых. сигналов устройства.
    /// </summary>
    internal FList<InputOutputMode> Modes { get; private set; } = FList.CreateRange<InputOutputMode>();

    /// <summary> Текущие режимы устройства (ключ — расположение режима). </summary>
    private readonly Dictionary<ModeLocation, string> _currentModes = new();

    /// <summary>
    /// Throws ArgumentException for an empty Guid in either identifier or a null, empty or
    /// whitespace component name, file name or name; the device starts with no groups, modes or
    /// current selections.
    /// </summary>
    internal Device(
        Guid uniqueId,
        string componentName,
        Guid projectComponentUId,
        string fileName,
        string name)
    {
        if (uniqueId == Guid.Empty)
        {
            throw new ArgumentException(null, nameof(uniqueId));
        }

        if (string.IsNullOrWhiteSpace(componentName))
        {
            throw new ArgumentException(null, nameof(componentName));
        }

        if (projectComponentUId == Guid.Empty)
        {
            throw new ArgumentException(null, nameof(projectComponentUId));
        }

        if (string.IsNullOrWhiteSpace(fileName))
        {
            throw new ArgumentException(null, nameof(fileName));
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException(null, nameof(name));
        }

        ComponentName = componentName;
        FileName = fileName;
        UniqueId = uniqueId;
        ProjectComponentUId = projectComponentUId;
        Name = name;

        // Both constructors must end with this call so that commands reach their handlers.
        RegisterHandlers();
    }

    /// <summary>
    /// Rebuilds a device from a snapshot without the checks of the other constructor; the frozen
    /// maps are copied into new dictionaries, so later commands do not alter the snapshot.
    /// </summary>
    internal Device(DeviceSnapshot snapshot)
    {
        ProjectComponentUId = snapshot.ProjectComponentUId;
        UniqueId = snapshot.UniqueId;
        ComponentName = snapshot.ComponentName;
        FileName = snapshot.FileName;
        Name = snapshot.Name;

        ConfigurationGroups = snapshot.ConfigurationGroups;
        _currentConfigurations = snapshot.CurrentConfigurations.ToDictionary();

        Modes = snapshot.Modes;
        _currentModes = snapshot.CurrentModes.ToDictionary();

        RegisterHandlers();
    }

    public override Guid UniqueId { get; }

    /// <summary>
    /// The dictionaries are copied into frozen ones, so the snapshot stays fixed while this device
    /// handles later commands; the group and mode lists are passed as they are.
    /// </summary>
    internal DeviceSnapshot CreateSnapshot() =>
        new(
            uniqueId: UniqueId,
            componentName: ComponentName,
            fileName: FileName,
            projectComponentUId: ProjectComponentUId,
            configurationGroups: ConfigurationGroups,
            currentConfigurations: _currentConfigurations.ToFrozenDictionary(),
            modes: Modes,
            currentModes: _currentModes.ToFrozenDictionary(),
            name: Name);

    /// <summary>
    /// Resolves every group's current configuration id; AddFirst puts each result in front, so the
    /// list is in reverse of the dictionary's enumeration order. An id that does not resolve throws
    /// InvalidOperationException.
    /// </summary>
    internal FList<Configuration> GetCurrentConfigurations() => _currentConfigurations
        .Aggregate(FList<Configuration>.Empty, (subResult, current) => FindConfiguration(current.Value, current.Key).Match(
            subResult.AddFirst, () => throw new InvalidOperationException()));

    /// <summary>
    /// An unknown group id throws KeyNotFoundException from the indexer before any lookup.
    /// </summary>
    internal Configuration GetCurrentConfigurationBy(string configurationGroupId) =>
        FindConfiguration(_currentConfigurations[configurationGroupId], configurationGroupId).Match(
            configuration => configuration, () => throw new InvalidOperationException());

    /// <summary>
    /// Unlike GetCurrentConfigurations this uses AddLast and keeps enumeration order; only the
    /// modes of each group's current configuration count, and a current id with no matching mode at
    /// its location throws InvalidOperationException.
    /// </summary>
    internal FList<InputOutputMode> GetCurrentModes() => _currentModes
        .Where(current => string.Equals(_currentConfigurations.GetValueOrDefault(current.Key.ConfigurationGroupId), current.Key.ConfigurationId, StringComparison.Ordinal))
        .Aggregate(FList<InputOutputMode>.Empty, (subResult, current) => FindMode(current.Key, current.Value).Match(
            subResult.AddLast, () => throw new InvalidOperationException()));

    /// <summary>
    /// Keeps only current modes whose location names both the given group and configuration, e.g.
    /// group G and configuration C keep the entry at (G, C, X) and skip (G, D, X); each kept id
    /// must resolve or InvalidOperationException is thrown.
    /// </summary>
    internal FList<InputOutputMode> GetCurrentModesBy(string configurationGroupId, string configurationId) =>
        _currentModes.Aggregate(FList<InputOutputMode>.Empty, (list, mode) =>
            !string.Equals(mode.Key.ConfigurationId, configurationId, StringComparison.Ordinal)
            || !string.Equals(mode.Key.ConfigurationGroupId, configurationGroupId, StringComparison.Ordinal)
                ? list
                : list.AddLast(FindMode(mode.Key, mode.Value).GetOrElse(() => throw new InvalidOperationException())));

    /// <summary>
    /// Returns every known mode under the configuration, current or not; arguments go configuration
    /// first, then group, the reverse of GetCurrentModesBy.
    /// </summary>
    internal FList<InputOutputMode> GetConfigurationModes(string configurationId, string configurationGroupId)
        => Modes.Where(mode => string.Equals(mode.Location.ConfigurationId, configurationId, StringComparison.Ordinal)
                               && string.Equals(mode.Location.ConfigurationGroupId, configurationGroupId, StringComparison.Ordinal));

    /// <summary>
    /// The location is built first, so a blank argument throws ArgumentException; the result is
    /// None when no mode at that location carries the id currently selected there.
    /// </summary>
    internal Option<InputOutputMode> GetCurrentModeBy(string catalogDisplayName, string configurationId, string configurationGroupId)
        => Some(new ModeLocation(configurationGroupId, configurationId, catalogDisplayName))
                .Map(desiredLocation
                    => Modes.SingleOrDefault(mode => desiredLocation == mode.Location
                                                     && _currentModes.TryGetValue(desiredLocation, out var currentId)
                                                     && string.Equals(currentId, mode.Id, StringComparison.Ordinal)));

    private void Handle(ChangeConfiguration command)
    {
        // An unknown group or configuration id throws InvalidOperationException here, before any
        // state changes.
        var configuration = FindConfiguration(command.NewConfigurationId, command.ConfigurationGroupId);
        configuration.Match(newConfiguration =>
        {
            _currentConfigurations[command.ConfigurationGroupId] = newConfiguration.Id;

            // configurationModes is every known mode of the new configuration, whether current or not.
            var configurationModes = GetConfigurationModes(command.NewConfigurationId, command.ConfigurationGroupId);
            // Keeps those modes of the new configuration that are the current selection at their
            // own location; e.g. with m1 and m2 at (G, C2, X) and m2 current there, configurationModes
            // is [m1, m2] and currentConfigurationModes is [m2]. The current-mode map is not changed.
            var currentConfigurationModes = _currentModes
                .SelectMany(current => configurationModes.Where(mode
                    => mode.Location == current.Key && string.Equals(mode.Id, current.Value, StringComparison.Ordinal)))
                .ToFList();

            // No comparison with the previous configuration is made, so the event is recorded even
            // when it stays the same.
            RecordEvent(new ConfigurationChanged(
                configurationModes: configurationModes,
                currentConfigurationModes: currentConfigurationModes,
                newConfiguration: newConfiguration,
                deviceUId: UniqueId));
        }, () => throw new InvalidOperationException());
    }

    private void Handle(AddConfigurationGroup command)
    {
        // A group id counts as taken when it is in the list or already has a current
        // configuration.
        if (ConfigurationGroups.Any(group => string.Equals(group.Id, command.NewGroup.Id, StringComparison.Ordinal))
            || _currentConfigurations.ContainsKey(command.NewGroup.Id))
        {
            throw new InvalidOperationException();
        }

        ConfigurationGroups = ConfigurationGroups.AddLast(command.NewGroup);
        // The configuration id is stored unchecked and must belong to the new group, or later
        // resolution through FindConfiguration throws.
        _currentConfigurations[command.NewGroup.Id] = command.CurrentConfigurationId;
    }

    private void Handle(AddInputOutputModeGroup command)
    {
        // Each location holds one current mode, so adding modes for a location that already has
        // one throws.
        if (_currentModes.ContainsKey(command.CurrentModeLocation))
        {
            throw new InvalidOperationException();
        }

        // Distinct drops modes equal to ones already held, so a mode added twice appears once.
        Modes = Modes.AddRangeLast(command.Modes).Distinct().ToFList();
        // The mode id is stored unchecked and must name a mode at CurrentModeLocation, or
        // GetCurrentModes throws later.
        _currentModes[command.CurrentModeLocation] = command.CurrentModeId;
    }

    private void Handle(ChangeMode command)
    {
        // Only a location registered by AddInputOutputModeGroup can be switched.
        if (!_currentModes.ContainsKey(command.Location))
        {
            throw new InvalidOperationException();
        }

        // This lookup must find a mode with the new id at the location; otherwise
        // InvalidOperationException is thrown before the current mode changes and no ModeChanged
        // is recorded.
        var mode = FindMode(command.Location, command.NewModeId).Match(mode => mode, () => throw new InvalidOperationException());

        _currentModes[command.Location] = command.NewModeId;
        RecordEvent(new ModeChanged(
            newMode: mode,
            deviceUId: UniqueId));
    }

    private void RegisterHandlers()
    {
        RegisterHandler<ChangeConfiguration>(Handle);
        RegisterHandler<AddConfigurationGroup>(Handle);
        RegisterHandler<AddInputOutputModeGroup>(Handle);
        RegisterHandler<ChangeMode>(Handle);
    }

    private Option<ConfigurationGroup> FindGroupById(string groupId)
        => ConfigurationGroups.SingleOrDefault(group => string.Equals(group.Id, groupId, StringComparison.Ordinal));

    /// <summary>
    /// Throws InvalidOperationException instead of returning None when the group id, or the
    /// configuration id within that group, is not found.
    /// </summary>
    private Option<Configuration> FindConfiguration(string configurationId, string groupId)
        => FindGroupById(groupId).Match(
            group => group.Configurations.SingleOrDefault(configuration
                => string.Equals(configuration.Id, configurationId, StringComparison.Ordinal)).AsOption().Match(
                    configuration => configuration, () => throw new InvalidOperationException()),
            () => throw new InvalidOperationException());

    /// <summary>
    /// A mode matches only when both its location and its id are equal; the same id at another
    /// location does not match.
    /// </summary>
    private Option<InputOutputMode> FindMode(ModeLocation location, string id)
        => Modes.SingleOrDefault(mode => mode.Location == location
                                         && string.Equals(mode.Id, id, StringComparison.Ordinal));
}
