/*
 * Root view model holding a device's configuration groups, empty by default; its hash combines
 * each group's hash in list order.
 */
using System.Collections.Immutable;

namespace DeviceSettings.Infrastructure.Adapters.ViewModels;

internal sealed class DeviceViewModel : ModifiableViewModel
{
    public IImmutableList<ConfigurationGroupViewModel> ConfigurationGroups { get; set; } =
        ImmutableList.Create<ConfigurationGroupViewModel>();

    public override IEnumerable<object?> GetEqualityAttributes()
    {
        return ConfigurationGroups;
    }
}
