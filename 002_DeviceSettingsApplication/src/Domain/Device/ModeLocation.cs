/*
 * Value object that addresses where modes live: a configuration group id, a configuration id and a
 * catalog display name, each of which must be non-blank or ArgumentException is thrown. Device
 * uses it as the key of its current-mode map with equality over all three strings, so locations
 * differing only in catalog name are distinct keys.
 */
using AgentModel;

namespace DeviceSettings.Application.Domain.Device;

internal sealed class ModeLocation(string configurationGroupId, string configurationId, string catalogDisplayName) : ValueObject<ModeLocation>
{
    internal string ConfigurationGroupId { get; } = string.IsNullOrWhiteSpace(configurationGroupId)
        ? throw new ArgumentException(null, nameof(configurationGroupId)) : configurationGroupId;

    internal string ConfigurationId { get; } = string.IsNullOrWhiteSpace(configurationId)
        ? throw new ArgumentException(null, nameof(configurationId)) : configurationId;

    internal string CatalogDisplayName { get; } = string.IsNullOrWhiteSpace(catalogDisplayName)
        ? throw new ArgumentException(null, nameof(catalogDisplayName)) : catalogDisplayName;

    protected override IEnumerable<object?> GetEqualityAttributes()
    {
        yield return ConfigurationGroupId;
        yield return ConfigurationId;
        yield return CatalogDisplayName;
    }
}
