/*
 * Value object for one device configuration: identifier, name, display label and catalog display
 * names. The constructor throws ArgumentException when the id, name or display name is null, empty
 * or whitespace, while the catalog list is taken as given. Device finds a configuration by its Id
 * within its group, and ParameterLocationSpecification matches parameter locations against that
 * Id.
 */
using AgentModel;

using FunctionalProgramming;

namespace DeviceSettings.Application.Domain.Device;

/// <summary>
/// Конфигурация устройства
/// </summary>
/// <remarks>
/// <param name="id">Идентификатор конфигурации.</param>
/// <param name="name">Название конфигурации.</param>
/// <param name="displayName">Отображаемое имя конфигурации (метка)</param>
/// <param name="catalogDisplayNames">Список отображаемых имен в каталоге</param>
/// </remarks>
internal sealed class Configuration(string id, string name, string displayName, FList<string> catalogDisplayNames) : ValueObject<Configuration>
{
    /// <summary>Идентификатор конфигурации.</summary>
    internal string Id { get; } = string.IsNullOrWhiteSpace(id) ? throw new ArgumentException(null, nameof(id)) : id;

    /// <summary>Название конфигурации.</summary>
    internal string Name { get; } = string.IsNullOrWhiteSpace(name) ? throw new ArgumentException(null, nameof(name)) : name;

    /// <summary>Отображаемое имя конфигурации (метка)</summary>
    internal string DisplayName { get; } = string.IsNullOrWhiteSpace(displayName) ? throw new ArgumentException(null, nameof(displayName)) : displayName;

    /// <summary>
    /// Список отображаемых имен в каталоге.
    /// </summary>
    internal FList<string> CatalogDisplayNames { get; } = catalogDisplayNames;

    protected override IEnumerable<object?> GetEqualityAttributes()
    {
        yield return Id;
        yield return Name;
        yield return DisplayName;

        // Catalog names are yielded after the three strings in list order, so equality depends on
        // their count and order; an empty list adds no attributes.
        foreach (var displayName in CatalogDisplayNames)
        {
            yield return displayName;
        }
    }
}
