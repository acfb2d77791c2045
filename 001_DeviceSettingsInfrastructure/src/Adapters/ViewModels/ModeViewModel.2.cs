/*
 * Immutable description of one selectable mode; the hash combines name, id and component name in
 * that order.
 */
namespace DeviceSettings.Infrastructure.Adapters.ViewModels;

internal sealed class ModeViewModel : ModifiableViewModel
{
    public string Name { get; }
    public string Id { get; }
    public string ComponentName { get; }

    public ModeViewModel(
        string name,
        string id,
        string componentName)
    {
        Name = name;
        Id = id;
        ComponentName = componentName;
    }

    public override IEnumerable<object?> GetEqualityAttributes()
    {
        yield return Name;
        yield return Id;
        yield return ComponentName;
    }}
