/*
 * Value object for a configuration group: identifier, name, display name, its configurations and
 * catalog display names. The constructor throws ArgumentException for a blank id, name or display
 * name and for an empty configuration list, so every group offers at least one configuration to
 * select; the catalog list is not checked. Device keeps one current configuration per group, keyed
 * by the group Id.
 */
using AgentModel;

using FunctionalProgramming;

namespace DeviceSettings.Application.Domain.Device;

/// <summary>
/// Группа конфигураций устройства
/// </summary>
/// <remarks>
/// <param name="id">Идентификатор группы конфигураций.</param>
/// <param name="name">Название группы конфигураций.</param>
/// <param name="configurations">Конфигурации устройства.</param>
/// <param name="catalogDisplayNames">Отображемые имена в каталоге</param>
/// </remarks>
internal sealed class ConfigurationGroup(string id, string name, FList<Configuration> configurations, FList<string> catalogDisplayNames, string displayName) : ValueObject<ConfigurationGroup>
{
    /// <summary>Идентификатор группы конфигураций.</summary>
    internal string Id { get; } = string.IsNullOrWhiteSpace(id) ? throw new ArgumentException(null, nameof(id)) : id;

    /// <summary>Название группы конфигураций.</summary>
    internal string Name { get; } = string.IsNullOrWhiteSpace(name) ? throw new ArgumentException(null, nameof(name)) : name;

    /// <summary>Отображаемое имя группы конфигураций.</summary>
    internal string DisplayName { get; } = string.IsNullOrWhiteSpace(displayName) ? throw new ArgumentException(null, nameof(displayName)) : displayName;

    /// <summary>Конфигурации устройства.</summary>
    internal FList<Configuration> Configurations { get; } = configurations.IsEmpty ? throw new ArgumentException(null, nameof(configurations)) : configurations;

    /// <summary>
    /// Список отображаемых имен в каталоге.
    /// </summary>
    internal FList<string> CatalogDisplayNames { get; } = catalogDisplayNames;

    /// <summary>
    /// DisplayName is not yielded, so two groups differing only in display name compare equal;
    /// configurations are compared one by one in list order, each by its own equality.
    /// </summary>
    protected override IEnumerable<object?> GetEqualityAttributes()
    {
        yield return Id;
        yield return Name;

        foreach (var configuration in Configurations)
        {
            yield return configuration;
        }

        foreach (var catalogDisplayName in CatalogDisplayNames)
        {
            yield return catalogDisplayName;
        }
    }
}
