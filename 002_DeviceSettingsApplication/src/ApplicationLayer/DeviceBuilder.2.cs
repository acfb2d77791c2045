/*
 * Builds a Device from a flat catalog of components keyed by id, starting from one root component.
 * AddConfigurations walks the root's fix connectors and turns each connected component into a
 * configuration group. AddModes then reads those groups back from the device and adds input/output
 * mode groups for the connectors of each configuration's component. Every step reaches the device
 * as a command passed to Execute, so AddConfigurations must run before AddModes, and GetResult
 * hands back the device. GenerateUniqueName gives each instance its name, numbering repeated
 * component names within a single AddConfigurations or AddModes call.
 */
using System.Collections.Frozen;
using System.Runtime.InteropServices;
using DeviceSettings.Application.Domain;
using DeviceSettings.Application.Domain.Commands;
using FunctionalProgramming;
using TargetParser;

namespace DeviceSettings.Application.ApplicationLayer;

public sealed class DeviceBuilder : IDeviceBuilder
{
    /// <summary>
    /// These connector type tags are compared case-insensitively wherever they are matched.
    /// </summary>
    private const string FixConnectorType = "fix";
    private const string SlotConnectorType = "slot";
    private readonly string _rootComponentId;
    private readonly FrozenDictionary<string, Component> _components;
    private readonly Device _device;


    /// <summary>
    /// Every id, name and Guid is validated before the device exists, and the root id must also be
    /// a key in the catalog.
    /// </summary>
    public DeviceBuilder(string rootComponentId, FrozenDictionary<string, Component> components, Guid deviceUId, Guid projectComponentUId, string componentName, string fileName, string rootComponentName)
    {
        if (string.IsNullOrWhiteSpace(rootComponentId) || !components.ContainsKey(rootComponentId))
            throw new ArgumentException(null, nameof(rootComponentId));
        if (components.Count < 1)
            throw new ArgumentException(null, nameof(components));
        if (projectComponentUId == Guid.Empty)
            throw new ArgumentException(null, nameof(projectComponentUId));
        if (deviceUId == Guid.Empty)
            throw new ArgumentException(null, nameof(deviceUId));
        if (string.IsNullOrWhiteSpace(componentName))
            throw new ArgumentException(null, nameof(componentName));
        if (string.IsNullOrWhiteSpace(fileName))
            throw new ArgumentException(null, nameof(fileName));
        if (string.IsNullOrWhiteSpace(rootComponentName))
            throw new ArgumentException(null, nameof(rootComponentName));

        _rootComponentId = rootComponentId;
        _components = components;

        // The device is created once here, and every later command is executed on this same
        // instance.
        _device = new Device(deviceUId, componentName, projectComponentUId, fileName, Translator.ToInstanceName(rootComponentName));
    }

    public IDeviceBuilder AddConfigurations()
    {
        // The name counters last only for this call and ignore case, so two names that differ only
        // in case share one counter.
        var instanceNameIndexes = new Dictionary<string, FList<int>>(StringComparer.OrdinalIgnoreCase);

        foreach (var fixConnector in FindConnectorsByType(FixConnectorType, _components[_rootComponentId]))
        {
            // Each fix connector of the root must name a default component, otherwise the build
            // stops with InvalidOperationException.
            var command = CreateConfigurationGroup(FindComponentById(fixConnector.ConnectedByDefaultComponentId ?? throw new InvalidOperationException()), instanceNameIndexes);
            _device.Execute(command);
        }

        return this;
    }

    public IDeviceBuilder AddModes()
    {
        // This is a fresh counter with the default case-sensitive comparer, so mode names are
        // numbered apart from configuration names.
        var instanceNameIndexes = new Dictionary<string, FList<int>>();

        foreach (var configurationGroup in _device.ConfigurationGroups)
        {
            var configurationBasedOnSecondLevelComponent = IsConfigurationBasedOnSecondLevelComponent(configurationGroup);
            if (!configurationBasedOnSecondLevelComponent)
                continue;

            foreach (var configuration in configurationGroup.Configurations)
            {
                // A configuration id must also be a catalog component id, because its modes are
                // read from that component's connectors.
                if (!_components.TryGetValue(configuration.Id, out var component))
                    throw new InvalidOperationException();

                // CreateModes is lazy, so each mode group command is built only when this loop
                // pulls it and is executed before the next one is built.
                var commands = CreateModes(component, configuration.Id, configurationGroup.Id, instanceNameIndexes);
                foreach (var command in commands)
                    _device.Execute(command);
            }


            // The result is true when the group has two or more configurations, or exactly one
            // whose Id differs from the group Id, and false when it has none. The Count test
            // short-circuits first, so SingleOrDefault only ever sees one element and cannot throw
            // for duplicates.
            bool IsConfigurationBasedOnSecondLevelComponent(ConfigurationGroup group)
            {
                return group.Configurations.Count() > 1 || group.Configurations.SingleOrDefault(configuration => !string.Equals(group.Id, configuration.Id, StringComparison.Ordinal)) != null;
            }
        }

        return this;
    }

    public Device GetResult()
    {
        // Returns the device holding whatever commands have run so far, even if neither Add method
        // was called.
        return _device ?? throw new InvalidOperationException();
    }

    /// <summary>
    /// SingleOrDefault returns null when no connector matches and throws when a component has more
    /// than one connector of that type.
    /// </summary>
    private static Connector? FindConnectorByType(string type, Component component)
    {
        return component.Connectors.SingleOrDefault(connector => string.Equals(connector.Type, type, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Unlike FindConnectorByType, this allows any number of matches, including none.
    /// </summary>
    private static IEnumerable<Connector> FindConnectorsByType(string type, Component component)
    {
        return component.Connectors.Where(connector => string.Equals(connector.Type, type, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A dangling id means the catalog is inconsistent, and it raises InvalidOperationException
    /// instead of KeyNotFoundException.
    /// </summary>
    private Component FindComponentById(string componentId)
    {
        if (!_components.TryGetValue(componentId, out var component))
            throw new InvalidOperationException();

        return component;
    }

    private AddConfigurationGroup CreateConfigurationGroup(Component component, Dictionary<string, FList<int>> instanceNameIndexes)
    {
        // The pair of connectors picks the case. With neither, the component itself is the only
        // configuration. With a fix connector, its default component is the configuration. With a
        // slot, every component in its connection group becomes one. Having both throws.
        return (FindConnectorByType(FixConnectorType, component), FindConnectorByType(SlotConnectorType, component)) switch
        {
            (null, null) => CreateConfigurationGroupByLevel1Component(component, instanceNameIndexes),
            ({ } fixConnector, null) => CreateConfigurationGroupByFixConnector(fixConnector, component, instanceNameIndexes),
            (null, { } slotConnector) => CreateConfigurationGroupBySlotConnector(slotConnector, component, instanceNameIndexes),
            _ => throw new InvalidOperationException()
        };
    }

    private static AddConfigurationGroup CreateConfigurationGroupByLevel1Component(
        Component configurationGroupComponent,
        Dictionary<string, FList<int>> instanceNameIndexes)
    {
        // A component without a display name throws. The sole configuration reuses the group
        // component's Id, and that Id is also passed on as the default.
        var displayName = Translator.ToDisplayName(configurationGroupComponent) ?? throw new InvalidOperationException();
        var instanceName = GenerateUniqueName(configurationGroupComponent.Name, instanceNameIndexes);

        var defaultConfiguration = new Configuration(configurationGroupComponent.Id, instanceName, displayName, FList.CreateRange<string>([]));
        var configurationGroup = Translator.From(configurationGroupComponent, FList.CreateRange<Configuration>([defaultConfiguration]));

        return new AddConfigurationGroup(configurationGroup, defaultConfiguration.Id);
    }

    private AddConfigurationGroup CreateConfigurationGroupByFixConnector(
        Connector fixConnector,
        Component configurationGroupComponent,
        Dictionary<string, FList<int>> instanceNameIndexes)
    {
        // The configuration is built from the fix connector's default component, which must exist
        // in the catalog.
        var defaultConfigurationComponent = FindComponentById(fixConnector.ConnectedByDefaultComponentId ?? throw new InvalidOperationException());
        var instanceName = GenerateUniqueName(defaultConfigurationComponent.Name, instanceNameIndexes);
        var defaultConfiguration = Translator.From(defaultConfigurationComponent, instanceName);
        var configurationGroup = Translator.From(configurationGroupComponent, FList.CreateRange<Configuration>([defaultConfiguration]));

        // The default configuration id is that same connector default id, so it matches the
        // configuration just built.
        return new AddConfigurationGroup(configurationGroup, fixConnector.ConnectedByDefaultComponentId ?? throw new InvalidOperationException());
    }

    private AddConfigurationGroup CreateConfigurationGroupBySlotConnector(
        Connector slotConnector,
        Component configurationGroupComponent,
        Dictionary<string, FList<int>> instanceNameIndexes)
    {
        // Every catalog component in the slot's connection group becomes a configuration, named in
        // catalog enumeration order. ToFList forces those names to be generated here.
        var configurationsComponents = FindComponentsByConnectionGroup(slotConnector.ConnectionsGroup ?? throw new InvalidOperationException());
        var configurations = configurationsComponents
            .Select(component => Translator.From(component, GenerateUniqueName(component.Name, instanceNameIndexes)))
            .ToFList();

        // The slot's default component id becomes the group's default, and a null value throws.
        return new AddConfigurationGroup(Translator.From(configurationGroupComponent, configurations), slotConnector.ConnectedByDefaultComponentId ?? throw new InvalidOperationException());
    }

    private IEnumerable<AddInputOutputModeGroup> CreateModes(Component component, string configurationId, string configurationGroupId, Dictionary<string, FList<int>> instanceNameIndexes)
    {
        // Each fix or slot connector yields one mode group, and connectors of any other type are
        // passed over.
        foreach (var connector in component.Connectors)
        {
            // Connector types match case-insensitively, as in FindConnectorByType.
            if (string.Equals(connector.Type, FixConnectorType, StringComparison.OrdinalIgnoreCase))
                yield return CreateModeGroupByFixConnector(connector, configurationGroupId, configurationId, instanceNameIndexes);

            if (string.Equals(connector.Type, SlotConnectorType, StringComparison.OrdinalIgnoreCase))
                yield return CreateModeGroupBySlotConnector(connector, configurationGroupId, configurationId, instanceNameIndexes);
        }
    }

    private AddInputOutputModeGroup CreateModeGroupByFixConnector(Connector fix, string configurationGroupId, string configurationId, Dictionary<string, FList<int>> instanceNameIndexes)
    {
        // The location comes from the connector's display name. The fix connector's default
        // component becomes both the single mode and the group's default, and a missing or blank
        // default id leads into the throwing handlers.
        return CreateModeLocation(fix, configurationGroupId, configurationId).Match(
                   location => fix.ConnectedByDefaultComponentId.AsOption()
                       .Where(defaultModeComponentId => !string.IsNullOrWhiteSpace(defaultModeComponentId))
                       .IfNone(() => throw new InvalidOperationException())
                       .Map(FindComponentById)
                       .Map(defaultModeComponent => CreateInputOutputMode(defaultModeComponent, instanceNameIndexes, location))
                       .Map(defaultMode => new AddInputOutputModeGroup([defaultMode], defaultMode.Id, defaultMode.Location))
                       .GetOrElse(() => throw new InvalidOperationException()),
                   () => throw new InvalidOperationException());
    }

    private AddInputOutputModeGroup CreateModeGroupBySlotConnector(Connector slot, string configurationGroupId, string configurationId, Dictionary<string, FList<int>> instanceNameIndexes)
    {
        // All components in the slot's connection group become modes in catalog order, and they
        // share one location. The default mode id is the slot's own default component id, and a
        // null one throws.
        return CreateModeLocation(slot, configurationGroupId, configurationId).Match(
                   location =>
                       slot.ConnectionsGroup.AsOption()
                           .Where(modesConnectionGroup => !string.IsNullOrWhiteSpace(modesConnectionGroup))
                           .IfNone(() => throw new InvalidOperationException())
                           .Map(FindComponentsByConnectionGroup)
                           .Map(modesComponents => modesComponents.Select(modeComponent => CreateInputOutputMode(modeComponent, instanceNameIndexes, location)))
                           .Map(modes => (modes, slot.ConnectedByDefaultComponentId ?? throw new InvalidOperationException()))
                           .Map(tuple => tuple.Apply((modes, defaultModeId) => new AddInputOutputModeGroup(modes.ToFList(), defaultModeId, location)))
                           .GetOrElse(() => throw new InvalidOperationException()),
                   () => throw new InvalidOperationException());
    }

    private static Option<ModeLocation> CreateModeLocation(Connector connectorToMode, string configurationGroupId, string configurationId)
    {
        // A missing or blank display name leads into the throwing IfNone handler. Otherwise the
        // location combines the group id, the configuration id and that name.
        return connectorToMode.DisplayName.AsOption()
            .Where(modeCatalogDisplayName => !string.IsNullOrWhiteSpace(modeCatalogDisplayName))
            .IfNone(() => throw new InvalidOperationException())
            .Map(modeCatalogDisplayName => new ModeLocation(configurationGroupId, configurationId, modeCatalogDisplayName));
    }

    private static InputOutputMode CreateInputOutputMode(Component modeComponent, Dictionary<string, FList<int>> instanceNameIndexes, ModeLocation modeLocation)
    {
        // A mode component without a display name throws. Otherwise the mode takes the component
        // Id, the next unique instance name and the given location.
        return Translator.ToDisplayName(modeComponent).AsOption()
            .IfNone(() => throw new InvalidOperationException())
            .Map(displayName => (displayName, GenerateUniqueName(modeComponent.Name, instanceNameIndexes)))
            .Map(tuple => tuple.Apply((displayName, instanceName) => new InputOutputMode(modeComponent.Id, instanceName, displayName, modeLocation)))
            .GetOrElse(() => throw new InvalidOperationException());
    }

    private IEnumerable<Component> FindComponentsByConnectionGroup(string connectionGroup)
    {
        // Components whose Groups is null never match, and group names are compared ordinally, so
        // case matters here.
        return _components.Values.Where(component => component.Groups?.Contains(connectionGroup, StringComparer.Ordinal) ?? false);
    }

    private static string GenerateUniqueName(string componentName, Dictionary<string, FList<int>> instanceNameIndexes)
    {
        // Keeps a list of used indexes for each component name, newest first. The first call for
        // "Relay" stores [0] and returns "Device_Relay". The next call prepends Head + 1 and
        // returns "Device_Relay1", and the one after that returns "Device_Relay2". The list
        // returned by AddFirst is written back, so the following call sees the new head.
        return instanceNameIndexes.GetValueOrDefault(componentName).AsOption()
            .Match(
                indexes => Prelude.Some(indexes).Map(_ => indexes.AddFirst(indexes.Head + 1)).Tap(newIndexes => instanceNameIndexes[componentName] = newIndexes),
                () => Prelude.Some(componentName).Tap(_ => instanceNameIndexes.Add(componentName, FList.CreateRange<int>([0]))).Map(_ => instanceNameIndexes[componentName])
            )
            .Map(newIndexes =>
            {
                var index = newIndexes.Head;
                // Index 0 adds no suffix, so the first instance keeps the bare component name.
                var lastIndexAsString = index == 0 ? string.Empty : index.ToString();
                var newDeviceName = $"Device_{componentName}{lastIndexAsString}";
                return newDeviceName;
            }).GetOrElse(() => throw new InvalidOperationException());
    }
}
