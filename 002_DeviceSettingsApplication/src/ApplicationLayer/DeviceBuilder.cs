/*
 * Turns a parsed component catalog into a device settings model in two passes run through the
 * builder. AddConfigurations follows each "fix" connector on the root component to a component and
 * turns it into a configuration group. AddModes then walks those groups on the device and turns
 * the connectors of each configuration's component into input/output mode groups. Both passes
 * execute commands on the single Device created in the constructor, which GetResult returns.
 * Instance names come from GenerateUniqueName, numbered per component name within one pass.
 */
using System.Collections.Frozen;
using System.Runtime.CompilerServices;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Device.Commands;
using EditorModule.Messages.CommandResults;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using TargetParser;

namespace DeviceSettings.Application.ApplicationLayer;

public sealed class DeviceBuilder : IDeviceBuilder
{
    private const string FixConnectorType = "fix";
    private const string SlotConnectorType = "slot";

    private readonly string _rootComponentId;
    private readonly FrozenDictionary<string, Component> _components;
    private readonly Domain.Device.Device _device;

    /// <summary>
    /// Every argument is checked before any field is set, so a failed check throws
    /// ArgumentException and no builder exists; the root id must also be a key of components.
    /// </summary>
    public DeviceBuilder(string rootComponentId, FrozenDictionary<string, Component> components, Guid deviceUId, Guid projectComponentUId, string componentName, string fileName, string rootComponentName)
    {
        if (string.IsNullOrWhiteSpace(rootComponentId) || components.ContainsKey(rootComponentId) == false)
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
        // Both Add passes execute commands against this one instance, so calling them again adds
        // to it rather than starting over.
        _device = new Domain.Device.Device(deviceUId, componentName, projectComponentUId, fileName, Translator.ToInstanceName(rootComponentName));
    }

    public IDeviceBuilder AddConfigurations()
    {
        // This counter is shared by all groups of this pass and compares names case-insensitively,
        // so "Cpu" then "CPU" give Device_Cpu and Device_CPU1.
        var instanceNameIndexes = new Dictionary<string, FList<int>>(StringComparer.OrdinalIgnoreCase);
        // Every fix connector on the root must name a default component, or
        // InvalidOperationException is thrown; each group is executed on the device at once, in
        // connector order.
        foreach (var fix in FindConnectorsByType(FixConnectorType, _components[_rootComponentId]))
            _device.Execute(CreateConfigurationGroup(FindComponentById(fix.ConnectedByDefaultComponentId ?? throw new InvalidOperationException()), instanceNameIndexes));

        return this;
    }

    /// <summary>
    /// Reads _device.ConfigurationGroups, so it only finds groups that AddConfigurations has
    /// already added; call it afterwards.
    /// </summary>
    public IDeviceBuilder AddModes()
    {
        // A group qualifies when it has more than one configuration or its one configuration's Id
        // differs from the group Id. SingleOrDefault only runs when Count is at most 1, so it
        // cannot throw here.
        bool IsConfigurationBasedOnSecondLevelComponent(ConfigurationGroup group)
            => group.Configurations.Count() > 1 || group.Configurations.SingleOrDefault(configuration => string.Equals(group.Id, configuration.Id, StringComparison.Ordinal) == false) is not null;

        // Mode names get their own counter with the default case-sensitive keys, so a mode and a
        // configuration from the same component name can both get Device_X.
        var instanceNameIndexes = new Dictionary<string, FList<int>>();
        foreach (var group in _device.ConfigurationGroups)
        {
            if (IsConfigurationBasedOnSecondLevelComponent(group) == false)
                continue;

            foreach (var configuration in group.Configurations)
            {
                if (_components.TryGetValue(configuration.Id, out var component) == false)
                    throw new InvalidOperationException();

                // CreateModes is lazy, so each mode group is built just before it is executed, and
                // names are handed out in connector order.
                foreach (var mode in CreateModes(component, configuration.Id, group.Id, instanceNameIndexes))
                    _device.Execute(mode);
            }
        }

        return this;
    }

    public Domain.Device.Device GetResult() => _device ?? throw new InvalidOperationException();

    /// <summary>
    /// SingleOrDefault throws InvalidOperationException when a component has two connectors of the
    /// same type, so each component may carry at most one fix and one slot connector.
    /// </summary>
    private static Connector? FindConnectorByType(string type, Component component)
        => component.Connectors.SingleOrDefault(connector => string.Equals(connector.Type, type, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Unlike the single lookup, this returns every connector of the type, matched
    /// case-insensitively.
    /// </summary>
    private static IEnumerable<Connector> FindConnectorsByType(string type, Component component)
        => component.Connectors.Where(connector => string.Equals(connector.Type, type, StringComparison.OrdinalIgnoreCase));

    private Component FindComponentById(string componentId)
    {
        if (_components.TryGetValue(componentId, out var component) == false)
            throw new InvalidOperationException();

        return component;
    }

    private AddConfigurationGroup CreateConfigurationGroup(Component component, Dictionary<string, FList<int>> instanceNameIndexes)
    {
        // The group's shape depends on the connectors present. With none, the component is its own
        // single configuration. A fix connector gives one configuration from its default
        // component. A slot connector gives one per member of its connection group. Having both
        // throws.
        var (fixConnector, slotConnector) = (FindConnectorByType(FixConnectorType, component), FindConnectorByType(SlotConnectorType, component));
        return (fixConnector, slotConnector) switch
        {
            (null, null) => CreateConfigurationGroupByLevel1Component(component, instanceNameIndexes),
            (not null, null) => CreateConfigurationGroupByFixConnector(fixConnector, component, instanceNameIndexes),
            (null, not null) => CreateConfigurationGroupBySlotConnector(slotConnector, component, instanceNameIndexes),
            _ => throw new InvalidOperationException(),
        };
    }

    private static AddConfigurationGroup CreateConfigurationGroupByLevel1Component(Component configurationGroupComponent, Dictionary<string, FList<int>> instanceNameIndexes)
    {
        // A display name is required. The configuration has an empty string list, is the group's
        // only entry, and its own Id goes in as the second argument.
        var displayName = Translator.ToDisplayName(configurationGroupComponent) ?? throw new InvalidOperationException();
        var instanceName = GenerateUniqueName(configurationGroupComponent.Name, instanceNameIndexes);
        var configuration = new Configuration(configurationGroupComponent.Id, instanceName, displayName, FList.CreateRange<string>([]));
        return new AddConfigurationGroup(Translator.From(configurationGroupComponent, FList.CreateRange([configuration])), configuration.Id);
    }

    private AddConfigurationGroup CreateConfigurationGroupByFixConnector(Connector fixConnector, Component configurationGroupComponent, Dictionary<string, FList<int>> instanceNameIndexes)
    {
        // The default component supplies the configuration and its name, while the group itself is
        // still built from configurationGroupComponent.
        var fixComponent = FindComponentById(fixConnector.ConnectedByDefaultComponentId ?? throw new InvalidOperationException());
        var instanceName = GenerateUniqueName(fixComponent.Name, instanceNameIndexes);
        var configuration = Translator.From(fixComponent, instanceName);
        return new AddConfigurationGroup(Translator.From(configurationGroupComponent, FList.CreateRange([configuration])), fixConnector.ConnectedByDefaultComponentId ?? throw new InvalidOperationException());
    }

    private AddConfigurationGroup CreateConfigurationGroupBySlotConnector(Connector slotConnector, Component configurationGroupComponent, Dictionary<string, FList<int>> instanceNameIndexes)
    {
        // Every catalog component listing the slot's connection group becomes a configuration.
        // ToFList runs the Select at once, so two members named "Io" give Device_Io and Device_Io1
        // in catalog order.
        var configurations = FindComponentsByConnectionGroup(slotConnector.ConnectionsGroup ?? throw new InvalidOperationException())
            .Select(component => Translator.From(component, GenerateUniqueName(component.Name, instanceNameIndexes)))
            .ToFList();

        return new AddConfigurationGroup(Translator.From(configurationGroupComponent, configurations), slotConnector.ConnectedByDefaultComponentId ?? throw new InvalidOperationException());
    }

    private AddInputOutputModeGroup CreateModeGroupByFixConnector(Connector fix, string configurationGroupId, string configurationId, Dictionary<string, FList<int>> instanceNameIndexes)
    {
        // Needs a non-blank connector display name for the location and a non-blank default
        // component id. The group holds only that mode, whose Id and location are passed along
        // with it.
        return CreateModeLocation(fix, configurationGroupId, configurationId)
            .Match(location => fix
                .ConnectedByDefaultComponentId.AsOption()
                .Where(defaultModeComponentId => string.IsNullOrWhiteSpace(defaultModeComponentId) == false)
                .ThrowIfNone<InvalidOperationException>()
                .Map(FindComponentById)
                .Map(defaultModeComponent => CreateInputOutputMode(defaultModeComponent, instanceNameIndexes, location))
                .Map(defaultMode => new AddInputOutputModeGroup(FList.CreateRange([defaultMode]), defaultMode.Id, defaultMode.Location))
                .GetOrElse(() => throw new InvalidOperationException()),
                () => throw new InvalidOperationException());
    }

    private AddInputOutputModeGroup CreateModeGroupBySlotConnector(Connector slot, string configurationGroupId, string configurationId, Dictionary<string, FList<int>> instanceNameIndexes)
    {
        // Every member of the slot's connection group becomes a mode at the same location. An
        // empty group gives an empty list, and the default id comes from the slot and must not be
        // null.
        return CreateModeLocation(slot, configurationGroupId, configurationId)
            .Match(location => slot.ConnectionsGroup
                .AsOption()
                .Where(modesConnectionGroup => string.IsNullOrWhiteSpace(modesConnectionGroup) == false)
                .ThrowIfNone<InvalidOperationException>()
                .Map(FindComponentsByConnectionGroup)
                .Map(modesComponents => modesComponents.Select(modeComponent => CreateInputOutputMode(modeComponent, instanceNameIndexes, location)))
                .Map(modes => (modes, slot.ConnectedByDefaultComponentId ?? throw new InvalidOperationException()))
                .Map(tuple => tuple.Apply((modes, defaultModeId) => new AddInputOutputModeGroup(modes.ToFList(), defaultModeId, location)))
                .GetOrElse(() => throw new InvalidOperationException()),
                () => throw new InvalidOperationException());
    }

    /// <summary>
    /// A blank display name throws rather than returning None, so the result always holds a
    /// location when this returns.
    /// </summary>
    private static Option<ModeLocation> CreateModeLocation(Connector connectorToMode, string configurationGroupId, string configurationId)
    {
        return connectorToMode.DisplayName
            .AsOption()
            .Where(modeCatalogDisplayName => string.IsNullOrWhiteSpace(modeCatalogDisplayName) == false)
            .ThrowIfNone<InvalidOperationException>()
            .Map(modeCatalogDisplayName => new ModeLocation(configurationGroupId, configurationId, modeCatalogDisplayName));
    }

    /// <summary>
    /// A display name is required. The instance name comes from the same counter as the other modes
    /// of this AddModes pass.
    /// </summary>
    private static InputOutputMode CreateInputOutputMode(Component modeComponent, Dictionary<string, FList<int>> instanceNameIndexes, ModeLocation modeLocation)
        => Translator.ToDisplayName(modeComponent)
            .AsOption()
            .ThrowIfNone<InvalidOperationException>()
            .Map(displayName => (displayName, GenerateUniqueName(modeComponent.Name, instanceNameIndexes)))
            .Map(tuple => tuple.Apply((displayName, instanceName) => new InputOutputMode(modeComponent.Id, instanceName, displayName, modeLocation)))
            .GetOrElse(() => throw new InvalidOperationException());

    /// <summary>
    /// Components whose Groups is null are never members; matching is ordinal, and results follow
    /// _components.Values order.
    /// </summary>
    private IEnumerable<Component> FindComponentsByConnectionGroup(string connectionGroup)
        => _components.Values
            .Where(component => component.Groups?.Contains(connectionGroup, StringComparer.Ordinal) ?? false);

    /// <summary>
    /// First "X" stores [0] and gives Device_X. The next call prepends 1 to get [1,0], stores it
    /// back, and gives Device_X1. Then [2,1,0] gives Device_X2. Head is the newest index, and 0
    /// adds no suffix.
    /// </summary>
    private static string GenerateUniqueName(string componentName, Dictionary<string, FList<int>> instanceNameIndexes)
        => instanceNameIndexes
            .GetValueOrDefault(componentName)
            .AsOption()
            .Match(
                indexes => Prelude
                            .Some(indexes)
                            .Map(_ => indexes.AddFirst(indexes.Head + 1))
                            .Tap(newIndexes => instanceNameIndexes[componentName] = newIndexes),
                () => Prelude
                    .Some(componentName)
                    .Tap(_ => instanceNameIndexes.Add(componentName, FList.CreateRange([0])))
                    .Map(_ => instanceNameIndexes[componentName]))
            .Map(newIndexes => newIndexes.Head is 0 ? string.Empty : newIndexes.Head.ToString())
            .Map(lastIndexAsString => $"Device_{componentName}{lastIndexAsString}")
            .GetOrElse(() => throw new InvalidOperationException());

    /// <summary>
    /// Only connectors typed "fix" or "slot" (ignoring case, as for configurations) yield a mode
    /// group; other types are skipped.
    /// </summary>
    private IEnumerable<AddInputOutputModeGroup> CreateModes(Component component, string configurationId, string configurationGroupId, Dictionary<string, FList<int>> instanceNameIndexes)
    {
        foreach (var connector in component.Connectors)
        {
            if (string.Equals(connector.Type, FixConnectorType, StringComparison.OrdinalIgnoreCase))
                yield return CreateModeGroupByFixConnector(connector, configurationGroupId, configurationId, instanceNameIndexes);

            if (string.Equals(connector.Type, SlotConnectorType, StringComparison.OrdinalIgnoreCase))
                yield return CreateModeGroupBySlotConnector(connector, configurationGroupId, configurationId, instanceNameIndexes);
        }
    }
}
