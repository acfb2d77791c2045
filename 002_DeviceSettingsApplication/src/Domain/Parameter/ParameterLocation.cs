/*
 * Identifies where a parameter sits on a device. Every location has a configuration group and a
 * catalog name, optionally narrowed by a configuration id and then by a mode id. The private
 * constructor is reached only through the three factories, so a mode id never appears without a
 * configuration id. A null optional id marks an unused level, while an empty or whitespace id is
 * rejected.
 */
using AgentModel;

namespace DeviceSettings.Application.Domain.Parameter;

public sealed class ParameterLocation : ValueObject<ParameterLocation>
{
    public string ModeId { get; }
    public string ConfigurationId { get; }
    public string ConfigurationGroupId { get; }
    public string CatalogDisplayName { get; }
    public Guid DeviceUId { get; }

    private ParameterLocation(
        Guid deviceUId,
        string configurationGroupId,
        string catalogDisplayName,
        string? configurationId,
        string? modeId)
    {
        if (string.IsNullOrWhiteSpace(configurationGroupId))
            throw new ArgumentException(null, nameof(configurationGroupId));

        if (string.IsNullOrWhiteSpace(catalogDisplayName))
            throw new ArgumentException(null, nameof(catalogDisplayName));

        // Null is allowed here, but a supplied id must contain non-whitespace text: " " throws,
        // null does not.
        if (configurationId is not null && string.IsNullOrWhiteSpace(configurationId))
            throw new ArgumentException(null, nameof(configurationId));

        if (modeId is not null && string.IsNullOrWhiteSpace(modeId))
            throw new ArgumentException(null, nameof(modeId));

        ModeId = modeId;
        DeviceUId = deviceUId;
        ConfigurationId = configurationId;
        ConfigurationGroupId = configurationGroupId;
        CatalogDisplayName = catalogDisplayName;
    }

    /// <summary>
    /// A group-level location leaves both the configuration id and the mode id null.
    /// </summary>
    internal static ParameterLocation AsConfigurationGroup(
        Guid deviceUId,
        string configurationGroupId,
        string catalogDisplayName) => new(deviceUId, configurationGroupId, catalogDisplayName, null, null);

    internal static ParameterLocation AsConfiguration(
        Guid deviceUId,
        string configurationGroupId,
        string configurationId,
        string catalogDisplayName) =>
        new(deviceUId, configurationGroupId, catalogDisplayName, configurationId, null);

    internal static ParameterLocation AsMode(
        Guid deviceUId,
        string configurationGroupId,
        string configurationId,
        string catalogDisplayName,
        string modeId) => new(deviceUId, configurationGroupId, catalogDisplayName, configurationId, modeId);

    protected override IEnumerable<object> GetEqualityAttributes()
    {
        yield return ConfigurationGroupId;
        yield return ConfigurationId;
        yield return CatalogDisplayName;
        yield return ModeId;
    }
}
