/*
 * Converts catalog components into domain objects, domain objects into boundary data for the
 * settings UI, and domain parameters into the editor's component tree. Parameters are built per
 * location from the channels of a catalog (an InputOutputConfiguration). Each channel takes its
 * saved value and description from deserialized data when an entry matches its channel id and
 * location. The same flat parameter list is later filtered by the parts of ParameterLocation to
 * produce SettingsData per catalog, or the nested tree of group, current configuration and current
 * modes. Names fall back from DisplayName to Name, and missing required data or failed lookups end
 * in InvalidOperationException.
 */
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Domain;
using EditorModule.Messages;
using FunctionalProgramming;
using System.Collections.Frozen;
using System.Collections.Immutable;
using TargetParser;
using DeviceSettings.Application.Properties;
using Parameter = DeviceSettings.Application.Domain.Parameter;

namespace DeviceSettings.Application
{
    /// <summary>
    /// Stateless set of static mappings. Every overload is chosen by argument types, so the many
    /// From and To methods differ only in what they take and return.
    /// </summary>
    internal class Translator
    {
        /// <summary>
        /// Builds the instance name by prefixing the component name, so "Pump" becomes
        /// "Device_Pump". The group overload of From uses this for ConfigurationGroup.Name.
        /// </summary>
        internal static string ToInstanceName(string name) => $"Device_{name}";

        /// <summary>
        /// Returns DisplayName unless it is null or whitespace, then Name under the same rule,
        /// otherwise null.
        /// </summary>
        internal static string? ToDisplayName(Component component) => FindNonNullValue(component.DisplayName, component.Name);

        /// <summary>
        /// Builds a parameter for a channel with no saved data. It gets a new Guid, takes its
        /// description from the catalog channel, and passes null as the value. Mode and type use
        /// the channel's own setting first and fall back to the catalog's, and a missing name, mode
        /// or type throws.
        /// </summary>
        internal static Parameter From(Channel channel, ParameterLocation location, InputOutputConfiguration catalog)
        {
            return new Parameter(Guid.NewGuid(),
                                 location,
                                 FindNonNullValue(channel.DisplayName, channel.Name) ?? throw new InvalidOperationException(),
                                 ToModeType(FindNonNullValue(channel.Mode, catalog.Mode) ?? throw new InvalidOperationException()),
                                 FindNonNullValue(channel.Type, catalog.Type) ?? throw new InvalidOperationException(),
                                 channel.DefaultValue,
                                 channel.MinValue,
                                 channel.MaxValue,
                                 GetChannelId(channel),
                                 channel.Description,
                                 null);
        }

        /// <summary>
        /// The configuration keeps the component Id, and its display name must resolve through
        /// ToDisplayName or the call throws.
        /// </summary>
        internal static Configuration From(Component component, string instanceName) =>
            new(component.Id,
                instanceName,
                ToDisplayName(component) ?? throw new InvalidOperationException(),
                ToCatalogNames(component));

        /// <summary>
        /// Unlike the configuration overload, the group name is always derived from component.Name
        /// through ToInstanceName and never from the display name.
        /// </summary>
        internal static ConfigurationGroup From(Component component, FList<Configuration> configurations) =>
            new(component.Id,
                ToInstanceName(component.Name),
                configurations,
                ToCatalogNames(component));

        /// <summary>
        /// Exposes every configuration of the group as ConfigurationData, plus the display name and
        /// Id of the one given as current.
        /// </summary>
        internal static ConfigurationGroupData From(ConfigurationGroup group, Configuration current) => new(
            current.DisplayName,
            FListExtensions.ToImmutableArray(group.Configurations.Select(From)),
            current.Id,
            group.Id,
            group.Name);

        /// <summary>
        /// Reads one snapshot so that all copied fields come from the same state. Mode is turned
        /// into a localized resource text, and any mode other than Writing is shown as reading.
        /// </summary>
        internal static ParameterData From(Parameter parameter)
        {
            var snapshot = parameter.CreateSnapshot();
            return new ParameterData
            {
                ParameterUId = parameter.UniqueId,
                Name = snapshot.DisplayName,
                Mode = snapshot.Mode == ModeType.Writing ? Resources.Writing : Resources.Reading,
                DataType = snapshot.DataType,
                Value = snapshot.Value,
                Description = snapshot.Description,
                DefaultValue = snapshot.DefaultValue,
                MinValue = snapshot.MinValue,
                MaxValue = snapshot.MaxValue,
                ChannelId = snapshot.ChannelId
            };
        }

        /// <summary>
        /// Builds the settings view of one mode. The mode list keeps every mode whose Location
        /// equals the current mode's Location, compared with ==, and AddLast keeps their input
        /// order.
        /// </summary>
        internal static SettingsData From(InputOutputMode currentMode,
                                          FList<Parameter> allParameters,
                                          FList<InputOutputMode> configurationModes)
        {
            var allModes = configurationModes.Aggregate(
                FList<ModeData>.Empty,
                (FList<ModeData> list, InputOutputMode mode) =>
                    mode.Location == currentMode.Location ? list.AddLast(From(mode)) : list
            );

            // A parameter belongs to the current mode only when group id, configuration id,
            // catalog display name and mode id all match ordinally. Matching only the group and
            // configuration would pull in parameters of other catalogs or other modes.
            var allConfigurationParamsData = allParameters.Aggregate(
                FList<ParameterData>.Empty,
                (FList<ParameterData> list, Parameter p) =>
                    string.Equals(p.Location.ConfigurationGroupId, currentMode.Location.ConfigurationGroupId, StringComparison.Ordinal)
                    && string.Equals(p.Location.ConfigurationId, currentMode.Location.ConfigurationId, StringComparison.Ordinal)
                    && string.Equals(p.Location.CatalogDisplayName, currentMode.Location.CatalogDisplayName, StringComparison.Ordinal)
                    && string.Equals(p.Location.ModeId, currentMode.Id, StringComparison.Ordinal)
                    ? list.AddLast(From(p)) : list
            );

            // The current mode is passed again as ModeData so the view can mark which of the
            // listed modes is active.
            return new SettingsData(allModes,
                                    allConfigurationParamsData,
                                    currentMode.Location.ConfigurationGroupId,
                                    currentMode.Location.ConfigurationId,
                                    currentMode.Location.CatalogDisplayName,
                                    From(currentMode));
        }

        /// <summary>
        /// Yields one SettingsData per catalog display name of the configuration. Each holds the
        /// configuration-level parameters of that catalog, meaning those with no ModeId, and the
        /// mode list and current mode are left null. AddFirst builds each list in reverse of
        /// allParameters order.
        /// </summary>
        internal static FList<SettingsData> From(Configuration configuration,
                                                 string configurationGroupId,
                                                 FList<Parameter> allParameters) =>
            configuration
                .CatalogDisplayNames
                .Select(
                    (string catalogDisplayName) => (
                        catalogDisplayName: catalogDisplayName,
                        parameters: allParameters.Aggregate(
                            FList<ParameterData>.Empty,
                            (FList<ParameterData> list, Parameter p) =>
                                p.Location.ModeId is null
                                && string.Equals(p.Location.ConfigurationGroupId, configurationGroupId, StringComparison.Ordinal)
                                && string.Equals(p.Location.ConfigurationId, configuration.Id, StringComparison.Ordinal)
                                && string.Equals(p.Location.CatalogDisplayName, catalogDisplayName, StringComparison.Ordinal)
                                ? list.AddFirst(From(p)) : list
                        )
                    )
                )
                .Select((e) => new SettingsData(null,
                                                e.parameters,
                                                configurationGroupId,
                                                configuration.Id,
                                                e.catalogDisplayName,
                                                null));

        /// <summary>
        /// Group-level counterpart of the overload above. Only parameters with neither
        /// ConfigurationId nor ModeId are taken, so configuration and mode parameters of the same
        /// group never appear here. The configuration id in each result is null.
        /// </summary>
        internal static IEnumerable<SettingsData> From(ConfigurationGroup group, FList<Parameter> allParameters) =>
            group
            .CatalogDisplayNames
            .Select(
                (string catalogDisplayName) => (
                     catalogDisplayName: catalogDisplayName,
                     parameters: allParameters.Aggregate(
                        FList<ParameterData>.Empty,
                        (FList<ParameterData> list, Parameter p) =>
                            p.Location.ConfigurationId is null
                            && p.Location.ModeId is null
                            && string.Equals(p.Location.ConfigurationGroupId, group.Id, StringComparison.Ordinal)
                            && string.Equals(p.Location.CatalogDisplayName, catalogDisplayName, StringComparison.Ordinal)
                            ? list.AddFirst(From(p)) : list
                    ))
            )
            .Select((e) => new SettingsData(null,
                                            e.parameters,
                                            group.Id,
                                            null,
                                            e.catalogDisplayName,
                                            null));

        /// <summary>
        /// Root of the editor tree. The device itself has no properties, and its children are one
        /// node per configuration group, each built from the full parameter list.
        /// </summary>
        internal static BuildedStandardComponent To(
          Device device,
          FList<Parameter> parameters)
        {
            var buildedDevice = new BuildedStandardComponent
            {
                UniqueId = device.ProjectComponentUId,
                Name = device.Name,
                Properties = ImmutableArray<EditorModule.Messages.Parameter>.Empty,
                Children = device.ConfigurationGroups
                    .Select((configurationGroup) => To(device, configurationGroup, parameters))
                    .ToList().ToImmutableArray<BuildedNestedComponent>()
            };
            return buildedDevice;
        }

        /// <summary>
        /// Builds a group node. Parameters are first narrowed to the group, and that subset is
        /// reused below so the deeper levels only scan the group's own parameters.
        /// </summary>
        private static NamedBuildedNestedComponent To(
            Device device,
            ConfigurationGroup configurationGroup,
            FList<Parameter> parameters)
        {
            var allConfigurationGroupParameters = FListExtensions.Where(
                parameters,
                (Parameter parameter) => string.Equals(parameter.Location.ConfigurationGroupId, configurationGroup.Id, StringComparison.Ordinal)
            );

            // Group properties are the group-level parameters of all catalogs together, meaning
            // those with no ConfigurationId. The catalog display name is not checked here.
            var groupProperties = FListExtensions.ToImmutableArray(
                    FListExtensions.Aggregate<Parameter, FList<EditorModule.Messages.Parameter>>(
                        allConfigurationGroupParameters,
                        FList<EditorModule.Messages.Parameter>.Empty,
                        (FList<EditorModule.Messages.Parameter> list, Parameter p) =>
                            p.Location.ConfigurationId is null ? list.AddFirst(To(p)) : list
                    )
                );

            // The current configuration decides the only configuration child this node can get.
            // Other configurations of the group are not added to the tree.
            var currentConfiguration = device.GetCurrentConfigurationBy(configurationGroup.Id);

            // When the current configuration's Id equals the group's Id, the group gets no
            // configuration child at all. Otherwise it gets exactly one node for the current
            // configuration.
            var buildedGroup = new NamedBuildedNestedComponent
            {
                Name = configurationGroup.Name,
                Properties = groupProperties,
                TargetComponentId = configurationGroup.Id,
                Children = string.Equals(currentConfiguration.Id, configurationGroup.Id, StringComparison.Ordinal)
                ? ImmutableArray<BuildedNestedComponent>.Empty
                : ImmutableArray.Create<BuildedNestedComponent>(To(device, configurationGroup.Id, currentConfiguration, allConfigurationGroupParameters))
            };
            return buildedGroup;
        }

        /// <summary>
        /// Builds the node of one configuration from the group's parameters narrowed to this
        /// configuration's Id.
        /// </summary>
        private static NamedBuildedNestedComponent To(
          Device device,
          string configurationGroupId,
          Configuration configuration,
          FList<Parameter> parameters)
        {
            var allConfigurationParameters = FListExtensions.Where(
                parameters,
                (Parameter parameter) => string.Equals(parameter.Location.ConfigurationId, configuration.Id, StringComparison.Ordinal)
            );

            // Its properties are the configuration-level parameters with no ModeId. Its children
            // are the modes that GetCurrentModesBy returns for this group and configuration, and
            // each mode node receives the same configuration-scoped list.
            var buildedConfiguration = new NamedBuildedNestedComponent
            {
                TargetComponentId = configuration.Id,
                Properties = FListExtensions.ToImmutableArray(
                    FListExtensions.Aggregate<Parameter, FList<EditorModule.Messages.Parameter>>(
                        allConfigurationParameters,
                        FList<EditorModule.Messages.Parameter>.Empty,
                        (FList<EditorModule.Messages.Parameter> list, Parameter p) => p.Location.ModeId is null ? list.AddFirst(To(p)) : list
                    )
                ),
                Children = device
                    .GetCurrentModesBy(configurationGroupId, configuration.Id)
                    .Select((mode) => To(mode, allConfigurationParameters))
                    .ToList().ToImmutableArray<BuildedNestedComponent>(),
                Name = configuration.Name
            };

            return buildedConfiguration;
        }

        /// <summary>
        /// Builds a leaf node for one mode. A parameter is taken only when both its ModeId and its
        /// catalog display name match the mode, so modes sharing an Id under different catalogs
        /// keep separate properties.
        /// </summary>
        private static NamedBuildedNestedComponent To(InputOutputMode mode, FList<Parameter> parameters)
        {
            var modeProperties = FListExtensions.ToImmutableArray(
                FListExtensions.Aggregate<Parameter, FList<EditorModule.Messages.Parameter>>(parameters,
                    FList<EditorModule.Messages.Parameter>.Empty,
                    (FList<EditorModule.Messages.Parameter> list, Parameter p) =>
                        string.Equals(p.Location.ModeId, mode.Id, StringComparison.Ordinal)
                        && string.Equals(p.Location.CatalogDisplayName, mode.Location.CatalogDisplayName)
                        ? list.AddFirst(To(p)) : list
                )
            );

            var buildedMode = new NamedBuildedNestedComponent
            {
                TargetComponentId = mode.Id,
                Properties = modeProperties,
                Children = ImmutableArray<BuildedNestedComponent>.Empty,
                Name = mode.Name
            };

            return buildedMode;
        }

        /// <summary>
        /// Maps a domain parameter to the editor message. The optional value is unwrapped to null
        /// when empty, the channel id becomes the message Id, and name, mode and data type are not
        /// carried over.
        /// </summary>
        private static EditorModule.Messages.Parameter To(Parameter parameter)
        {
            var snapshot = parameter.CreateSnapshot();
            return new EditorModule.Messages.Parameter
            {
                Value = OptionExtensions.GetOrElse(snapshot.Value, () => null),
                DefaultValue = snapshot.DefaultValue,
                Children = Array.Empty<EditorModule.Messages.Parameter>(),
                IsSwitchableAsInput = null,
                IsBitMask = false,
                Id = snapshot.ChannelId
            };
        }

        /// <summary>
        /// Builds all group-level parameters. For each catalog display name of the group, the
        /// catalog is looked up in the component keyed by the group Id, and its channels are turned
        /// into parameters at the group location of that catalog.
        /// </summary>
        internal static FList<Parameter> From(
            ConfigurationGroup configurationGroup,
            FrozenDictionary<string, Component> components,
            FList<DeserializedParameterData> deserialized,
            Guid deviceUId
        )
        {

            return FListExtensions.Aggregate<string, FList<Parameter>>(configurationGroup.CatalogDisplayNames, FList<Parameter>.Empty,
                (FList<Parameter> list, string catalogDisplayName) => list.AddRangeFirst(
                    From(
                        FindCatalogByDisplayName(
                            catalogDisplayName,
                            configurationGroup.Id,
                            components
                        ),
                        ParameterLocation.AsConfigurationGroup(deviceUId, configurationGroup.Id, catalogDisplayName), deserialized
                    )
                )
            );
        }

        /// <summary>
        /// Same as the group overload, but the catalogs are looked up in the component keyed by the
        /// configuration Id. Each parameter's location also records the owning group.
        /// </summary>
        internal static FList<Parameter> From(
            Configuration configuration,
            FrozenDictionary<string, Component> components,
            string configurationGroupId,
            FList<DeserializedParameterData> deserialized,
            Guid deviceUId
        )
        {

            return FListExtensions.Aggregate<string, FList<Parameter>>(configuration.CatalogDisplayNames, FList<Parameter>.Empty,
                (FList<Parameter> subResult, string catalogDisplayName) => subResult.AddRangeFirst(
                    From(
                        FindCatalogByDisplayName(
                            catalogDisplayName,
                            configuration.Id,
                            components
                        ),
                        ParameterLocation.AsConfiguration(deviceUId, configurationGroupId, configuration.Id, catalogDisplayName), deserialized
                    )
                )
            );
        }

        /// <summary>
        /// The component is looked up by the mode's Id, and all of its catalogs are used with no
        /// filtering by name. Every resulting parameter gets the same mode location, which reuses
        /// the catalog display name already stored in the mode's location.
        /// </summary>
        internal static FList<Parameter> From(
            InputOutputMode currentMode,
            FrozenDictionary<string, Component> components,
            FList<DeserializedParameterData> deserializedParameters,
            Guid deviceUId
        )
        {
            return FindComponentById(currentMode.Id, components).InputOutputConfigs.Aggregate(
                FList<Parameter>.Empty,
                (FList<Parameter> subResult, InputOutputConfiguration catalog) => subResult.AddRangeFirst(
                    From(
                        catalog,
                        ParameterLocation.AsMode(
                            deviceUId,
                            currentMode.Location.ConfigurationGroupId,
                            currentMode.Location.ConfigurationId,
                            currentMode.Location.CatalogDisplayName,
                            currentMode.Id
                        ),
                        deserializedParameters
                    )
                )
            );
        }

        /// <summary>
        /// Turns each channel of a catalog into one parameter. Saved data applies only when both
        /// the parsed channel id and the whole location match, compared with ==. For example,
        /// channel "7" saved under another configuration stays at its catalog defaults here.
        /// </summary>
        internal static FList<Parameter> From(InputOutputConfiguration catalog, ParameterLocation location, FList<DeserializedParameterData> deserialized) =>
           catalog.Channels.Aggregate(
                FList<Parameter>.Empty,
                (FList<Parameter> result, Channel channel) =>
                {
                    // The channel id is parsed again for each saved entry compared, and a
                    // non-numeric id throws before any match is found.
                    var channelData = deserialized.SingleOrDefault((DeserializedParameterData parameter) => parameter.ChannelId == GetChannelId(channel) && parameter.Location == location);
                    return result.AddFirst(channelData is null ? From(channel, location, catalog) : From(channel, catalog, channelData));
                }
            );

        /// <summary>
        /// Whitespace counts as missing. ("  ", "Out") gives "Out", ("In", "Out") gives "In", and
        /// two empty or whitespace values give null.
        /// </summary>
        private static string? FindNonNullValue(string? first, string? second)
        {
            if (!string.IsNullOrWhiteSpace(first)) return first;
            if (!string.IsNullOrWhiteSpace(second)) return second;
            return null;
        }

        /// <summary>
        /// Collects the display names of all catalogs of a component in catalog order. A catalog
        /// with neither a display name nor a name throws instead of being skipped.
        /// </summary>
        private static FList<string> ToCatalogNames(Component component) =>
            component.InputOutputConfigs
            .Select((InputOutputConfiguration catalog) => ToDisplayName(catalog) ?? throw new InvalidOperationException())
            .ToFList();

        /// <summary>
        /// Lightweight projection used for the configuration list inside ConfigurationGroupData.
        /// </summary>
        private static ConfigurationData From(Configuration configuration) =>
            new(configuration.DisplayName,
                configuration.Id,
                configuration.Name);

        private static ModeData From(InputOutputMode currentMode) => new(currentMode.DisplayName,
                                                                         currentMode.Id,
                                                                         currentMode.Name);

        /// <summary>
        /// Matches case-insensitively, so "i" and "I" both mean Reading and "q" and "Q" mean
        /// Writing. Any other text, including longer words, throws NotSupportedException.
        /// </summary>
        private static ModeType ToModeType(string mode) =>
            mode.ToUpperInvariant() switch
            {
                "I" => ModeType.Reading,
                "Q" => ModeType.Writing,
                _ => throw new NotSupportedException()
            };

        /// <summary>
        /// Central dictionary lookup. An unknown id throws InvalidOperationException instead of
        /// returning null, so callers can dereference the result directly.
        /// </summary>
        private static Component FindComponentById(string componentId,
                                                   FrozenDictionary<string, Component> components)
        {
            if (!components.TryGetValue(componentId, out var component))
                throw new InvalidOperationException();
            return component;
        }

        /// <summary>
        /// Finds the catalog whose resolved display name, with the same DisplayName-then-Name
        /// fallback used when the names were collected, equals the requested one ordinally. Finding
        /// none throws InvalidOperationException.
        /// </summary>
        private static InputOutputConfiguration FindCatalogByDisplayName(
            string catalogDisplayName,
            string componentId,
            FrozenDictionary<string, Component> components)
        {
            return FindComponentById(componentId, components)
                .InputOutputConfigs
                .SingleOrDefault((catalog) => string.Equals(ToDisplayName(catalog), catalogDisplayName, StringComparison.Ordinal)) ?? throw new InvalidOperationException();
        }

        /// <summary>
        /// Channel ids are stored as text and parsed to int, so "12" gives 12. Text that does not
        /// parse as an integer throws InvalidOperationException.
        /// </summary>
        private static int GetChannelId(Channel channel)
        {
            if (!int.TryParse(channel.Id, out var channelId)) throw new InvalidOperationException();
            return channelId;
        }

        private static string? ToDisplayName(InputOutputConfiguration catalog) => FindNonNullValue(catalog.DisplayName, catalog.Name);

        /// <summary>
        /// Variant for a channel with saved data. Location, description and value come from the
        /// saved entry, while name, mode, type, default and limits still come from the catalog
        /// channel, so catalog changes to those fields take effect.
        /// </summary>
        private static Parameter From(Channel channel, InputOutputConfiguration catalog, DeserializedParameterData parameterData)
        {
            return new Parameter(Guid.NewGuid(),
                                 parameterData.Location,
                                 FindNonNullValue(channel.DisplayName, channel.Name) ?? throw new InvalidOperationException(),
                                 ToModeType(FindNonNullValue(channel.Mode, catalog.Mode) ?? throw new InvalidOperationException()),
                                 FindNonNullValue(channel.Type, catalog.Type) ?? throw new InvalidOperationException(),
                                 channel.DefaultValue,
                                 channel.MinValue,
                                 channel.MaxValue,
                                 GetChannelId(channel),
                                 parameterData.Description,
                                 parameterData.Value);
        }
    }
}
