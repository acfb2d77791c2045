/*
 * Groups alternative configurations under one id and name as an immutable value, together with the
 * group's catalog display names. Construction fails with ArgumentException on a blank id or name
 * or on an empty configuration list, so every group offers at least one configuration. Equality
 * draws on the id, the name, each configuration and each catalog name.
 */
using AgentModel;
using FunctionalProgramming;

namespace DeviceSettings.Application.Domain;

internal sealed class ConfigurationGroup : ValueObject<ConfigurationGroup>
{
    internal string Id { get; }
    internal string Name { get; }
    internal FList<Configuration> Configurations { get; }
    internal FList<string> CatalogDisplayNames { get; }

    internal ConfigurationGroup(
        string id,
        string name,
        FList<Configuration> configurations,
        FList<string> catalogDisplayNames)
    {
        if (string.IsNullOrWhiteSpace(id))
            throw new ArgumentException(null, nameof(id));
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException(null, nameof(name));
        if (configurations.IsEmpty)
            throw new ArgumentException(null, nameof(configurations));

        Id = id;
        Name = name;
        Configurations = configurations;
        CatalogDisplayNames = catalogDisplayNames;
    }

    protected override IEnumerable<object> GetEqualityAttributes()
    {
        yield return Id;
        yield return Name;
        foreach (var configuration in Configurations)
            yield return configuration;
        foreach (var catalogDisplayName in CatalogDisplayNames)
            yield return catalogDisplayName;
    }
}
