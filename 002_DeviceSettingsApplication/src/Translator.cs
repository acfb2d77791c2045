/*
 * Turns catalog components, their channels and their input/output configurations into parameter
 * models, and turns those models into display data or into nested build messages. Creation goes
 * from a configuration group, configuration or mode through its catalogs to one parameter per
 * channel; a saved entry with the same channel id and location takes the place of the catalog
 * defaults. Each parameter's ParameterLocation (group, configuration, catalog display name, mode)
 * is later used to filter parameters back to the level of the tree they belong to. Build messages
 * carry only values that differ from their defaults, as group, then current configuration, then
 * current modes.
 */
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using DeviceSettings.Application.Properties;
using FunctionalProgramming;
using LanguageServerGateway.Contract;
using System.Collections.Frozen;
using System.Collections.Immutable;
using System.Numerics;
using TargetParser;
using Channel = TargetParser.Channel;
using EditorMessages = EditorModule.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using static FunctionalProgramming.Prelude;


namespace DeviceSettings.Application;

internal static class Translator
{
    /// <summary>
    /// Adds a fixed "Device_" prefix, so a component named "Pump" gets the instance name
    /// "Device_Pump"; configuration groups use this as their Name.
    /// </summary>
    internal static string ToInstanceName(string name) => $"Device_{name}";

    /// <summary>
    /// Uses the display name if it is not blank, else the plain name; null only when both are null,
    /// empty or whitespace.
    /// </summary>
    internal static string? ToDisplayName(TargetParser.Component component) => FindNonNullValue(component.DisplayName, component.Name);

    /// <summary>
    /// Builds a fresh parameter from catalog defaults. Name, mode and data type each fall back from
    /// the channel to the catalog, and a missing value throws InvalidOperationException before any
    /// model is made. Mode text must map through ToModeType and the channel id must parse as an
    /// int, or creation stops with an exception.
    /// </summary>
    internal static BaseParameter From(Channel channel, ParameterLocation location, InputOutputConfiguration catalog) =>
        (Uid: Guid.NewGuid(), name: FindNonNullValue(channel.DisplayName, channel.Name) ?? throw new InvalidOperationException(), mode: ToModeType(FindNonNullValue(channel.Mode, catalog.Mode) ?? throw new InvalidOperationException()), dataType: FindNonNullValue(channel.Type, catalog.Type) ?? throw new InvalidOperationException(), channelId: GetChannelId(channel))
            .AsOption()
            .Bind<BaseParameter>(
                tuple =>
                {
                    // A channel with a BitMask becomes a BitMaskParameter with one BitParameter
                    // per mask entry. Each entry key is parsed with int.Parse as its bit number,
                    // so a non-numeric key throws. The default of each bit comes from the bits of
                    // the channel's default value, so a default of "5" marks bits 0 and 2 as
                    // "TRUE".
                    if (channel.BitMask is not null)
                        return (BaseParameter)
                                Some(GetBitDefaultValuesFrom(channel.DefaultValue))
                                    .Map(
                                        defaultBitValues => new BitMaskParameter(
                                                tuple.Uid,
                                                location,
                                                tuple.name,
                                                tuple.mode,
                                                tuple.dataType,
                                                channel.DefaultValue,
                                                channel.MinValue,
                                                channel.MaxValue,
                                                tuple.channelId,
                                                (from bit in channel.BitMask
                                                select new BitParameter(
                                                    Guid.NewGuid(),
                                                    int.Parse(bit.Key),
                                                    bit.Value,
                                                    GetBitDefaultValue(defaultBitValues, int.Parse(bit.Key)),
                                                    tuple.channelId,
                                                    tuple.mode)).ToFList(),
                                                channel.Description)).Unwrap();

                    // Channels without a BitMask become a plain Parameter that keeps the catalog's
                    // default, limits and description.
                    return (BaseParameter)new Parameter(
                        tuple.Uid,
                        location,
                        tuple.name,
                        tuple.mode,
                        tuple.dataType,
                        channel.DefaultValue,
                        channel.MinValue,
                        channel.MaxValue,
                        tuple.channelId,
                        channel.Description);
                })
            .Unwrap();

    /// <summary>
    /// The configuration takes its catalog names from the component's input/output configurations,
    /// in their order, and throws when the component has no usable display name.
    /// </summary>
    internal static Domain.Device.Configuration From(TargetParser.Component component, string instanceName) => new (component.Id, instanceName, ToDisplayName(component) ?? throw new InvalidOperationException(), ToCatalogNames(component));

    /// <summary>
    /// The group's Name is the prefixed instance name, not the raw component name; each of its
    /// catalogs must have a display name, or ToCatalogNames throws.
    /// </summary>
    internal static ConfigurationGroup From(TargetParser.Component component, FList<Domain.Device.Configuration> configurations) => new (component.Id, ToInstanceName(component.Name), configurations, ToCatalogNames(component), ToDisplayName(component) ?? throw new InvalidOperationException());

    /// <summary>
    /// Pairs the group's configurations, in their order, with the ids and display name of the
    /// currently chosen configuration, for the configuration selector.
    /// </summary>
    internal static ConfigurationGroupData From(ConfigurationGroup group, Domain.Device.Configuration current) =>
        new (group.DisplayName, group.Configurations.Select(Translator.From).ToImmutableArray(), current.Id, group.Id, group.Name, current.DisplayName);

    /// <summary>
    /// Only Parameter and BitMaskParameter are supported; any other subtype throws
    /// NotSupportedException. For a bit mask the bits are read from a snapshot and carry the
    /// expanded state, so the editor can show or hide them.
    /// </summary>
    internal static ParameterData From(BaseParameter baseParameter) =>
        baseParameter switch
        {
            Parameter parameter => new ParameterData
                                   {
                                       ParameterUId = parameter.UniqueId,
                                       Name = parameter.DisplayName,
                                       Channel = From(parameter.ChannelInformation),
                                       Value = parameter.Value.Value,
                                       Description = parameter.Description,
                                       DefaultValue = parameter.Value.DefaultValue,
                                   },
            BitMaskParameter bitMaskParameter => new BitMaskParameterData
                                                   {
                                                       ParameterUId = bitMaskParameter.UniqueId,
                                                       Name = bitMaskParameter.DisplayName,
                                                       Channel = From(bitMaskParameter.ChannelInformation),
                                                       Value = bitMaskParameter.Value.Value,
                                                       Description = bitMaskParameter.Description,
                                                       DefaultValue = bitMaskParameter.Value.DefaultValue,
                                                       BitParameters = bitMaskParameter.CreateSnapshot().BitParameters.Select(From),
                                                       IsExpanded = bitMaskParameter.IsExpanded,
                                                   },
            _ => throw new NotSupportedException()
        };

    /// <summary>
    /// Maps one bit from a bit mask snapshot to display data, including its own channel information
    /// and its current and default values.
    /// </summary>
    internal static BitParameterData From(BitParameterSnapshot bit) =>
        new()
        {
            ParameterUId = bit.UniqueId,
            Name = bit.DisplayName,
            Channel = From(bit.ChannelInformation),
            Value = bit.Value.Value,
            Description = bit.Description,
            DefaultValue = bit.Value.DefaultValue 
        };

    /// <summary>
    /// Builds the settings view for one selected mode: the mode choices that share its location,
    /// plus the parameters that sit exactly at that mode.
    /// </summary>
    internal static SettingsData From(InputOutputMode currentMode, FList<BaseParameter> allParameters, FList<InputOutputMode> configurationModes)
    {
        // Keeps only modes whose Location equals (==) the current mode's location; AddLast keeps
        // them in input order.
        var modes = configurationModes.Aggregate(FList<ModeData>.Empty, (list, mode) => mode.Location == currentMode.Location ? list.AddLast(From(mode)) : list);
        // A parameter is shown only when group id, configuration id, catalog display name and mode
        // id all match by ordinal comparison. Parameters of the same configuration but another
        // mode or catalog are left out.
        var parameters = allParameters.Aggregate(
                                          FList<ParameterData>.Empty, 
                                          (list, p) =>
                                              string.Equals(p.Location.ConfigurationGroupId, currentMode.Location.ConfigurationGroupId, StringComparison.Ordinal)
                                              && string.Equals(p.Location.ConfigurationId, currentMode.Location.ConfigurationId, StringComparison.Ordinal)
                                              && string.Equals(p.Location.CatalogDisplayName, currentMode.Location.CatalogDisplayName, StringComparison.Ordinal)
                                              && string.Equals(p.Location.ModeId, currentMode.Id, StringComparison.Ordinal)
                                               ? list.AddLast(From(p)) : list);

        // The group, configuration and catalog come from the mode's location, and the current mode
        // is passed again as the selected ModeData.
        return new SettingsData(modes, parameters, currentMode.Location.ConfigurationGroupId, currentMode.Location.ConfigurationId, currentMode.Location.CatalogDisplayName, From(currentMode));
    }

    /// <summary>
    /// Gives one SettingsData per catalog of the configuration, holding the parameters with no mode
    /// at that group, configuration and catalog. AddFirst puts them in reverse order of
    /// allParameters, and the mode list and selected mode are null because this level has no mode.
    /// </summary>
    internal static FList<SettingsData> From(Domain.Device.Configuration configuration, string configurationGroupId, FList<BaseParameter> allParameters) =>
        configuration.CatalogDisplayNames
                     .Select(
                          catalogDisplayName => new {
                                                    catalogDisplayName,
                                                    parameters = allParameters
                                                        .Aggregate(
                                                             FList<ParameterData>.Empty,
                                                             (list, p) =>
                                                                 p.Location.ModeId is null
                                                                 && string.Equals(p.Location.ConfigurationGroupId, configurationGroupId, StringComparison.Ordinal)
                                                                 && string.Equals(p.Location.ConfigurationId, configuration.Id, StringComparison.Ordinal)
                                                                 && string.Equals(p.Location.CatalogDisplayName, catalogDisplayName, StringComparison.Ordinal)
                                                                  ? list.AddFirst(From(p)) : list)})
                     .Select(c => new SettingsData(null, c.parameters, configurationGroupId, configuration.Id, c.catalogDisplayName, null));

    /// <summary>
    /// The group-level counterpart: per catalog, only parameters whose ConfigurationId and ModeId
    /// are both null and whose group matches. The configuration id, mode list and selected mode of
    /// each SettingsData are null.
    /// </summary>
    internal static IEnumerable<SettingsData> From(ConfigurationGroup group, FList<BaseParameter> allParameters) =>
        group.CatalogDisplayNames
                     .Select(
                          catalogDisplayName => new {
                                                    catalogDisplayName,
                                                    parameters = allParameters
                                                        .Aggregate(
                                                             FList<ParameterData>.Empty,
                                                             (list, p) =>
                                                                 p.Location.ConfigurationId is null
                                                                 && p.Location.ModeId is null
                                                                 && string.Equals(p.Location.ConfigurationGroupId, group.Id, StringComparison.Ordinal)
                                                                 && string.Equals(p.Location.CatalogDisplayName, catalogDisplayName, StringComparison.Ordinal)
                                                                  ? list.AddFirst(From(p)) : list)})
                     .Select(c => new SettingsData(null, c.parameters, group.Id, null, c.catalogDisplayName, null));

    /// <summary>
    /// Root build message for the device: it carries no parameters of its own, and each
    /// configuration group becomes one child.
    /// </summary>
    internal static EditorMessages.BuildedStandardComponent To(Domain.Device.Device device, FList<BaseParameter> parameters) =>
        new () { UniqueId = device.ProjectComponentUId, Name = device.Name, Parameters = [], Children = [..device.ConfigurationGroups.Select(configurationGroup => To(device, configurationGroup, parameters))] };

    /// <summary>
    /// Builds a group node from parameters of that group only, so later steps never see another
    /// group's values.
    /// </summary>
    private static EditorMessages.NamedBuildedNestedComponent To(Domain.Device.Device device, ConfigurationGroup configurationGroup, FList<BaseParameter> parameters)
    {
        // Lazily filtered sequence of this group's parameters; it is passed on to the
        // configuration step, which filters it again.
        var parametersByConfigurationGroup = parameters.Where(parameter => string.Equals(parameter.Location.ConfigurationGroupId, configurationGroup.Id, StringComparison.Ordinal));
        // Group-level parameters have no ConfigurationId; To(p) yields only entries that differ
        // from defaults, so a group with all defaults gets an empty parameter list.
        var configurationGroupChildrenParameters = parametersByConfigurationGroup.Aggregate(FList<EditorMessages.Parameters.BaseParameter>.Empty, (list, p) => p.Location.ConfigurationId is null ? list.AddRangeFirst(To(p).ToFList()) : list).ToImmutableArray();
        // Asks the device for the currently chosen configuration of this group; only that
        // configuration, not every configuration, goes into the build.
        var currentCatalogConfiguration = device.GetCurrentConfigurationBy(configurationGroup.Id);
        // When the current configuration's id equals the group id, the node gets no child;
        // otherwise the chosen configuration becomes its single child.
        ImmutableArray<EditorMessages.BuildedNestedComponent> childrenComponents = string.Equals(currentCatalogConfiguration.Id, configurationGroup.Id, StringComparison.Ordinal)
                                    ? []
                                    : [To(device, configurationGroup.Id, currentCatalogConfiguration, parametersByConfigurationGroup)];

        return new EditorMessages.NamedBuildedNestedComponent
               {
                   Children = childrenComponents,
                   Name = configurationGroup.Name,
                   Parameters = configurationGroupChildrenParameters,
                   TargetComponentId = configurationGroup.Id
               };
    }

    /// <summary>
    /// Builds a configuration node; its child nodes are the device's current modes for this group
    /// and configuration.
    /// </summary>
    private static EditorMessages.NamedBuildedNestedComponent To(Domain.Device.Device device, string configurationGroupId, Domain.Device.Configuration configuration, FList<BaseParameter> parameters)
    {
        // Filters only on ConfigurationId; the group filter was already applied by the caller.
        var allConfigurationParameters = parameters.Where(parameter => string.Equals(parameter.Location.ConfigurationId, configuration.Id, StringComparison.Ordinal));
        // Parameters without a ModeId belong to the configuration node itself; values equal to
        // their defaults are dropped.
        var configurationChildrenParameters = allConfigurationParameters.Aggregate(
                                                                            FList<EditorMessages.Parameters.BaseParameter>.Empty,
                                                                            (list, p) => p.Location.ModeId is null ? list.AddRangeFirst(To(p).ToFList()) : list)
                                                                        .ToImmutableArray();
        // Each current mode gets its own node, built from the configuration's full parameter set
        // so the mode step can pick its own entries.
        ImmutableArray<EditorMessages.BuildedNestedComponent> childrenComponents = [..device.GetCurrentModesBy(configurationGroupId, configuration.Id).Select(mode => To(mode, allConfigurationParameters))];

        return new EditorMessages.NamedBuildedNestedComponent
               {
                   TargetComponentId = configuration.Id,
                   Parameters = configurationChildrenParameters,
                   Children = childrenComponents,
                   Name = configuration.Name
               };
    }

    /// <summary>
    /// Builds a leaf mode node with the changed parameters stored at this mode and at the mode's
    /// catalog display name.
    /// </summary>
    private static EditorMessages.NamedBuildedNestedComponent To(InputOutputMode mode, FList<BaseParameter> parameters)
    {
        // Both mode id and catalog display name must match, so two modes with the same id under
        // different catalogs keep their values apart.
        var modeParameters = parameters
                                        .Aggregate(
                                            FList<EditorMessages.Parameters.BaseParameter>.Empty,
                                            (list, p) => string.Equals(p.Location.ModeId, mode.Id, StringComparison.Ordinal)
                                                         && string.Equals(p.Location.CatalogDisplayName, mode.Location.CatalogDisplayName)
                                                             ? list.AddRangeFirst(To(p).ToFList()) : list);

        // Mode nodes never have children.
        var modeChildrenComponents = ImmutableArray<EditorMessages.BuildedNestedComponent>.Empty;

        return new EditorMessages.NamedBuildedNestedComponent
               {
                   TargetComponentId = mode.Id,
                   Parameters = modeParameters.ToImmutableArray(),
                   Children = modeChildrenComponents,
                   Name = mode.Name
               };
    }

    /// <summary>
    /// Creates all group-level parameters: for each catalog display name of the group, the catalog
    /// is found in the component whose id is the group id, and every channel gets a group location.
    /// A missing component or catalog throws InvalidOperationException, and so does a display name
    /// shared by two catalogs of the component.
    /// </summary>
    internal static FList<BaseParameter> From(ConfigurationGroup configurationGroup, FrozenDictionary<string, TargetParser.Component> components, FList<DeserializedParameterData> deserialized, Guid deviceUId) =>
        configurationGroup.CatalogDisplayNames
                          .Aggregate(
                               FList<BaseParameter>.Empty,
                               (FList<BaseParameter> list, string catalogDisplayName) => list.AddRangeFirst(From(FindCatalogByDisplayName(catalogDisplayName, configurationGroup.Id, components), ParameterLocation.AsConfigurationGroup(deviceUId, configurationGroup.Id, catalogDisplayName), deserialized)));

    /// <summary>
    /// Same as the group level, but the catalogs are looked up in the component with the
    /// configuration's id and the parameters get a configuration location inside the given group.
    /// </summary>
    internal static FList<BaseParameter> From(Domain.Device.Configuration configuration, FrozenDictionary<string, TargetParser.Component> components, string configurationGroupId, FList<DeserializedParameterData> deserialized, Guid deviceUId) =>
        configuration.CatalogDisplayNames
                     .Aggregate(
                          FList<BaseParameter>.Empty,
                          (subResult, catalogDisplayName) => subResult.AddRangeFirst(From(
                                                                                             FindCatalogByDisplayName(catalogDisplayName, configuration.Id, components),
                                                                                             ParameterLocation.AsConfiguration(deviceUId, configurationGroupId, configuration.Id, catalogDisplayName),
                                                                                             deserialized)));

    /// <summary>
    /// For a mode, the component is found by the mode id and all of its input/output configurations
    /// are used. Every resulting parameter gets the same mode location, whose catalog display name
    /// comes from the mode rather than from each catalog.
    /// </summary>
    internal static FList<BaseParameter> From(InputOutputMode currentMode, FrozenDictionary<string, TargetParser.Component> components, FList<DeserializedParameterData> deserializedParameters, Guid deviceUId) =>
        FindComponentById(currentMode.Id, components).InputOutputConfigs.Aggregate(
            FList<BaseParameter>.Empty,
            (FList<BaseParameter> subResult, InputOutputConfiguration catalog) => subResult.AddRangeFirst(From(
                                                                                                                      catalog,
                                                                                                                      ParameterLocation.AsMode(deviceUId, currentMode.Location.ConfigurationGroupId, currentMode.Location.ConfigurationId, currentMode.Location.CatalogDisplayName, currentMode.Id),
                                                                                                                      deserializedParameters)));

    /// <summary>
    /// Makes one parameter per channel of a catalog. Saved data for that channel and location is
    /// used when present, else catalog defaults; AddFirst stores the channels in reverse order.
    /// </summary>
    internal static FList<BaseParameter> From(InputOutputConfiguration catalog, ParameterLocation location, FList<DeserializedParameterData> deserialized) =>
        catalog
           .Channels
           .Aggregate(
                FList<BaseParameter>.Empty,
                (FList<BaseParameter> result, Channel channel) =>
                {
                    // A saved entry must match both the parsed channel id and the whole location;
                    // SingleOrDefault throws if two saved entries match the same channel.
                    var foundDeserializedData = deserialized.SingleOrDefault(parameter => parameter.ChannelId == GetChannelId(channel) && parameter.Location == location);

                    // Without saved data the catalog-default path runs; with it, the path that
                    // restores saved values and descriptions runs.
                    return result.AddFirst(foundDeserializedData is null ? From(channel, location, catalog) : From(channel, catalog, foundDeserializedData));
                });

    /// <summary>
    /// Every ParameterError is reported with Error severity; no other severity is produced here.
    /// </summary>
    internal static DiagnosticData From(ParameterError error) => new(error.Message, DiagnosticType.Error);

    /// <summary>
    /// Only ModeType.Reading maps to ChannelMode.Reading; every other mode becomes Writing.
    /// </summary>
    internal static ChannelProperty ToChannelProperty(this ChannelInfo channelInfo) =>
        new ()
        {
            Min = channelInfo.MinValue,
            Max = channelInfo.MaxValue,
            Mode = channelInfo.Mode == ModeType.Reading ? ChannelMode.Reading : ChannelMode.Writing,
            TypeName = channelInfo.DataType
        };

    /// <summary>
    /// The mode label comes from localized resources: Writing maps to the Writing text and every
    /// other mode to the Reading text.
    /// </summary>
    internal static ChannelData From(ChannelInfo channel) =>
        new ()
        {
            ChannelId = channel.Id,
            DataType = channel.DataType,
            MaxValue = channel.MaxValue,
            MinValue = channel.MinValue,
            Mode = channel.Mode == ModeType.Writing ? Resources.Writing : Resources.Reading,
        };

    /// <summary>
    /// Turns one parameter into the build entries that differ from defaults. A plain parameter
    /// gives zero or one entry. A bit mask gives one BitParameter per changed bit, followed by one
    /// entry for the whole mask when the mask value itself differs. For example, a mask with
    /// default "5" whose bit 1 was switched on yields a bit entry for bit 1, plus a mask entry if
    /// the mask's own value no longer equals its default.
    /// </summary>
    private static FList<EditorMessages.Parameters.BaseParameter> To(BaseParameter baseParameter)
    {
        return baseParameter switch
        {
            Parameter parameter => parameter.Value.IsValueEqualDefault() == false && parameter.ChannelInformation.Id is var channelId
                                       ? [CreateBuildedParameter(channelId, parameter.Value.Value, parameter.Value.DefaultValue)]
                                       : [],
            BitMaskParameter bitMaskParameter => bitMaskParameter.CreateSnapshot().BitParameters.Aggregate(
                                                     FList<EditorMessages.Parameters.BaseParameter>.Empty,
                                                     (acc, current) => current.Value.IsValueEqualDefault() ? acc : acc.AddLast(CreateBuildedBitParameter(current.BitNumber, current.Value.Value, bitMaskParameter.ChannelInformation.Id)))
                                                .Concat(
                                                     bitMaskParameter.Value.IsValueEqualDefault() == false && bitMaskParameter.ChannelInformation.Id is var channelId
                                                         ? [CreateBuildedParameter(channelId, bitMaskParameter.Value.Value, bitMaskParameter.Value.DefaultValue)]
                                                         : []),
            _ => throw new NotSupportedException()
        };
    }

    /// <summary>
    /// Whitespace counts as missing: ("  ", "Speed") returns "Speed", and ("", null) returns null.
    /// </summary>
    private static string? FindNonNullValue(string? first, string? second) =>
        string.IsNullOrWhiteSpace(first) == false
            ? first
            : string.IsNullOrWhiteSpace(second) == false
                ? second
                : null;

    /// <summary>
    /// Keeps the catalogs in component order and throws if any of them has neither a display name
    /// nor a name.
    /// </summary>
    private static FList<string> ToCatalogNames(TargetParser.Component component) => component.InputOutputConfigs.Select(catalog => ToDisplayName(catalog) ?? throw new InvalidOperationException()).ToFList();

    /// <summary>
    /// Reduces a configuration to the display name, id and name that the selector shows.
    /// </summary>
    private static ConfigurationData From(Domain.Device.Configuration configuration) => new (configuration.DisplayName, configuration.Id, configuration.Name);

    /// <summary>
    /// Reduces a mode to the display name, id and name that the mode list and selected mode show.
    /// </summary>
    private static ModeData From(InputOutputMode currentMode) => new (currentMode.DisplayName, currentMode.Id, currentMode.Name);

    /// <summary>
    /// The comparison ignores case, so "i" and "I" both mean Reading and "q" or "Q" mean Writing;
    /// any other text throws NotSupportedException.
    /// </summary>
    private static ModeType ToModeType(string mode) =>
        mode.ToUpperInvariant() switch
        {
            "I" => ModeType.Reading,
            "Q" => ModeType.Writing,
            _ => throw new NotSupportedException()
        };

    // Узнает информацию о компоненте
    private static TargetParser.Component FindComponentById(string componentId, FrozenDictionary<string, TargetParser.Component> components)
    {
        // An id not present in the components dictionary stops the translation with
        // InvalidOperationException instead of returning null.
        if (components.TryGetValue(componentId, out var component) == false)
            throw new InvalidOperationException();
        
        return component;
    }

    //узнает информацию о каталоге
    private static InputOutputConfiguration FindCatalogByDisplayName(string catalogDisplayName, string componentId, FrozenDictionary<string, TargetParser.Component> components) =>
        FindComponentById(componentId, components).InputOutputConfigs.SingleOrDefault(catalog => string.Equals(ToDisplayName(catalog), catalogDisplayName, StringComparison.Ordinal)) ?? throw new InvalidOperationException();

    /// <summary>
    /// Channel ids in the catalog are text and must parse as an int; the same number is stored on
    /// the parameter and used to match saved data.
    /// </summary>
    private static int GetChannelId(Channel channel) => int.TryParse(channel.Id, out var id) ? id : throw new InvalidOperationException();

    /// <summary>
    /// Catalog display name with the same blank-aware fallback to the catalog name that components
    /// use.
    /// </summary>
    private static string? ToDisplayName(InputOutputConfiguration catalog) => FindNonNullValue(catalog.DisplayName, catalog.Name);

    /// <summary>
    /// Restores a parameter from saved data. Name, mode, type, limits and default still come from
    /// the catalog, while location, channel id, value and description come from the saved entry.
    /// For a saved bit mask, the list of bits comes from the saved bits rather than the catalog
    /// mask; each bit takes its display name from the catalog BitMask and its default from the
    /// channel default. A null saved entry throws NotSupportedException.
    /// </summary>
    private static BaseParameter From(Channel channel, InputOutputConfiguration catalog, DeserializedParameterData parameterData) =>
        (Uid: Guid.NewGuid(), name: FindNonNullValue(channel.DisplayName, channel.Name) ?? throw new InvalidOperationException(), mode: ToModeType(FindNonNullValue(channel.Mode, catalog.Mode) ?? throw new InvalidOperationException()), dataType: FindNonNullValue(channel.Type, catalog.Type) ?? throw new InvalidOperationException(), channelId: GetChannelId(channel))
            .AsOption()
            .Bind<BaseParameter>(
                tuple => parameterData switch
                         {
                             DeserializedBitMaskParameterData bitMask => (BaseParameter)
                                                                             Some(GetBitDefaultValuesFrom(channel.DefaultValue))
                                                                                 .Map(
                                                                                      bitDefaultValues => new BitMaskParameter(
                                                                                                              tuple.Uid,
                                                                                                              bitMask.Location,
                                                                                                              tuple.name,
                                                                                                              tuple.mode,
                                                                                                              tuple.dataType,
                                                                                                              channel.DefaultValue,
                                                                                                              channel.MinValue,
                                                                                                              channel.MaxValue,
                                                                                                              bitMask.ChannelId,
                                                                                                              (from bit in bitMask.BitParameters
                                                                                                               select new BitParameter(
                                                                                                                   Guid.NewGuid(),
                                                                                                                   bit.BitNumber,
                                                                                                                   FindBitDisplayName(channel, bit.BitNumber),
                                                                                                                   GetBitDefaultValue(bitDefaultValues, bit.BitNumber),
                                                                                                                   bitMask.ChannelId,
                                                                                                                   tuple.mode,
                                                                                                                   bit.Value,
                                                                                                                   bit.Description)).ToFList(),
                                                                                                              channel.Description,
                                                                                                              bitMask.Value)).Unwrap(),
                             null => throw new NotSupportedException(),
                             _ => new Parameter(
                                      tuple.Uid,
                                      parameterData.Location,
                                      tuple.name,
                                      tuple.mode,
                                      tuple.dataType,
                                      channel.DefaultValue,
                                      channel.MinValue,
                                      channel.MaxValue,
                                      parameterData.ChannelId,
                                      parameterData.Description,
                                      parameterData.Value)
                         })
            .Unwrap();

    /// <summary>
    /// Looks up a bit's name by its decimal bit number as the key, so bit 3 is read under "3"; a
    /// channel without a BitMask throws InvalidOperationException.
    /// </summary>
    private static string FindBitDisplayName(Channel channel, int bitNumber) => (channel.BitMask ?? throw new InvalidOperationException())[bitNumber.ToString()];

    /// <summary>
    /// Absent options become null in the message; build parameters never carry child parameters,
    /// and IsSwitchableAsInput is left unset.
    /// </summary>
    private static EditorMessages.Parameters.Parameter CreateBuildedParameter(int id, Option<string> value, Option<string> defaultValue) =>
        new ()
        {
            Value = value.GetOrElse(() => null),
            DefaultValue = defaultValue.GetOrElse(() => null),
            IsSwitchableAsInput = null,
            Id = id,
            ChildrenParameters = []
        };

    /// <summary>
    /// A bit entry points at its mask through the mask's channel id, so the receiver can tell which
    /// mask the bit number belongs to.
    /// </summary>
    private static EditorMessages.Parameters.BitParameter CreateBuildedBitParameter(int bitNumber, Option<string> value, int bitMaskId) =>
        new ()
        {
            Value = value.GetOrElse(() => null),
            BitNumber = bitNumber,
            BitmaskId = bitMaskId,
            IsSwitchableAsInput = null
        };

    /// <summary>
    /// Splits a numeric default into per-bit "TRUE"/"FALSE" strings, indexed from the least
    /// significant bit.
    /// </summary>
    private static string[] GetBitDefaultValuesFrom(string defaultBitMaskValue)
    {
        // Only non-negative integers in uint range are accepted; anything else, such as empty
        // text, "-1" or "0x5", reaches the throw at the end.
        if (uint.TryParse(defaultBitMaskValue, out var value))
        {
            // The length reaches up to the highest set bit: 5 (binary 101) has Log2 2 and gives 3
            // bits, while 0 is given 1 bit so the result is never empty.
            var bitLength = value == 0 ? 1 : BitOperations.Log2(value) + 1;

            // For 5 this yields ["TRUE", "FALSE", "TRUE"]; bool.ToString gives "True"/"False",
            // which are upper-cased to match the bit values.
            return
            [
                ..
                Enumerable.Range(0, bitLength).Select(bitIndex => ((value >> bitIndex) & 1) != 0).Select(isBitOn => isBitOn.ToString().ToUpperInvariant())
            ];
        }

        // Reached when the default value does not parse as a uint.
        throw new InvalidOperationException();
    }

    /// <summary>
    /// Bits above the highest set bit of the default are not in the array and count as "FALSE";
    /// with defaults from 5, bit 4 gets "FALSE".
    /// </summary>
    private static string GetBitDefaultValue(string[] defaultBitValues, int bitNumber) => bitNumber >= defaultBitValues.Length ? bool.FalseString.ToUpperInvariant() : defaultBitValues[bitNumber];
}
