// Stand-in for the host editor's target parser: the component model a component description parses into.
using System.Text.Json.Serialization;

namespace TargetParser;

/// <summary>A target component: connectors to other components by id, and its I/O catalogs.</summary>
public sealed class Component
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public string? DisplayName { get; init; }
    /// <summary>Connection groups this component belongs to, i.e. the slots it fits into.</summary>
    public IReadOnlyList<string>? Groups { get; init; }
    public IReadOnlyList<Connector> Connectors { get; init; } = [];
    public IReadOnlyList<InputOutputConfiguration> InputOutputConfigs { get; init; } = [];
}

/// <summary>A socket: "fix" holds one default component, "slot" any component of a connection group.</summary>
public sealed class Connector
{
    public string? Type { get; init; }
    public string? DisplayName { get; init; }
    public string? ConnectedByDefaultComponentId { get; init; }
    public string? ConnectionsGroup { get; init; }
}

/// <summary>An I/O catalog; Mode ("I"/"Q") and Type are the defaults of its channels.</summary>
public sealed class InputOutputConfiguration
{
    public string? Name { get; init; }
    public string? DisplayName { get; init; }
    public string? Mode { get; init; }
    public string? Type { get; init; }
    public IReadOnlyList<Channel> Channels { get; init; } = [];
}

/// <summary>One channel; with a BitMask (bit number -> bit name) it is a bit mask.</summary>
public sealed class Channel
{
    [JsonConverter(typeof(NumberAsStringConverter))]
    public required string Id { get; init; }
    public string? Name { get; init; }
    public string? DisplayName { get; init; }
    public string? Mode { get; init; }
    public string? Type { get; init; }
    [JsonConverter(typeof(NumberAsStringConverter))]
    public required string DefaultValue { get; init; }
    [JsonConverter(typeof(NumberAsStringConverter))]
    public string? MinValue { get; init; }
    [JsonConverter(typeof(NumberAsStringConverter))]
    public string? MaxValue { get; init; }
    public string? Description { get; init; }
    public IReadOnlyDictionary<string, string>? BitMask { get; init; }
}
