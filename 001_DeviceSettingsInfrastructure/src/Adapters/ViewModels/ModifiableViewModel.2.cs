/*
 * Base for view models that hash by content: starting from 17, each equality attribute's hash is
 * added after multiplying by 31, null counting as 0.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DeviceSettings.Infrastructure.Adapters.ViewModels;

public abstract class ModifiableViewModel : ObservableObject, IModifiableObject
{
    public abstract IEnumerable<object?> GetEqualityAttributes();

    public override int GetHashCode()
    {
        var hash = 17;
        foreach (var member in GetEqualityAttributes())
        {
            hash = hash * 31 + (member?.GetHashCode() ?? 0);
        }

        return hash;
    }
}
