/*
 * Value object for one input/output mode, placed by a ModeLocation naming its configuration group,
 * configuration and catalog display name. The constructor throws ArgumentException for a null,
 * empty or whitespace id, name or display name; the location is not checked here. Equality covers
 * id, name, display name and location, while Device looks modes up by location plus id alone.
 */
using AgentModel;

namespace DeviceSettings.Application.Domain.Device;

/// <summary>
/// Режим устройства
/// </summary>
/// <remarks>
/// <param name="id">Идентификатор режима устройства.</param>
/// <param name="name">Название режима устройства.</param>
/// <param name="displayName">Отображаемое имя устройства (метка)</param>
/// <param name="location">Расположение режима устройства.</param>
/// </remarks>
internal sealed class InputOutputMode(string id, string name, string displayName, ModeLocation location) : ValueObject<InputOutputMode>
{
    /// <summary>Идентификатор режима устройства.</summary>
    internal string Id { get; } = string.IsNullOrWhiteSpace(id) ? throw new ArgumentException(null, nameof(id)) : id;

    /// <summary>Название режима устройства.</summary>
    internal string Name { get; } = string.IsNullOrWhiteSpace(name) ? throw new ArgumentException(null, nameof(name)) : name;

    /// <summary>Отображаемое имя устройства (метка)</summary>
    internal string DisplayName { get; } = string.IsNullOrWhiteSpace(displayName) ? throw new ArgumentException(null, nameof(displayName)) : displayName;

    internal ModeLocation Location { get; } = location;

    protected override IEnumerable<object?> GetEqualityAttributes()
    {
        yield return Id;
        yield return Name;
        yield return DisplayName;
        yield return Location;
    }
}
