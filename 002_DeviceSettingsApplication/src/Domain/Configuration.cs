/*
 * Holds one selectable configuration of a device as an immutable value made of an id, a name, a
 * display name and a list of catalog display names. The constructor rejects a null, empty or
 * whitespace id, name or display name with ArgumentException. Equality comes from the attribute
 * sequence yielded below.
 */
using AgentModel;
using FunctionalProgramming;

namespace DeviceSettings.Application.Domain;

internal sealed class Configuration : ValueObject<Configuration>
{
    internal string Id { get; }
    internal string Name { get; }
    internal string DisplayName { get; }
    internal FList<string> CatalogDisplayNames { get; }

    internal Configuration(
        string id,
        string name,
        string displayName,
        FList<string> catalogDisplayNames)
    {
        if (string.IsNullOrWhiteSpace(displayName))
            throw new ArgumentException(null, nameof(displayName));
        if (string.IsNullOrWhiteSpace(id))
            throw new ArgumentException(null, nameof(id));
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException(null, nameof(name));

        DisplayName = displayName;
        Id = id;
        Name = name;
        // The catalog list is stored without checks and may be empty.
        CatalogDisplayNames = catalogDisplayNames;
    }

    protected override IEnumerable<object> GetEqualityAttributes()
    {
        yield return Id;
        yield return Name;
        yield return DisplayName;
        foreach (var catalogDisplayName in CatalogDisplayNames)
            yield return catalogDisplayName;
    }
}
