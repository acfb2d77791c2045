/*
 * Base for models that raise property change notifications and derive GetHashCode from the ordered
 * values a subclass yields.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DeviceSettings.Infrastructure.Adapters.ViewModels;

public abstract class ModifiableViewModel : ObservableObject, IModifiableObject
{
    public abstract IEnumerable<object> GetEqualityAttributes();

    public override int GetHashCode()
    {
        unchecked
        {
            var hash = 17;
            foreach (var obj in GetEqualityAttributes())
            {
                // Order matters: hashes 5 then 7 give (17*31+5)*31+7 = 16499. A null adds 0 but
                // still shifts the result, and overflow wraps.
                hash = (hash * 31) + (obj?.GetHashCode() ?? 0);
            }

            return hash;
        }
    }
}
