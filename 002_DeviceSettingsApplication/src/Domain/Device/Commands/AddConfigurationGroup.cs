/*
 * Command that adds a configuration group to a device aggregate and names which of that group's
 * configurations is current.
 */
using AgentModel;
using FunctionalProgramming;

namespace DeviceSettings.Application.Domain.Device.Commands;

internal sealed class AddConfigurationGroup : AggregateCommand
{
    internal ConfigurationGroup NewGroup { get; }
    internal string CurrentConfigurationId { get; }

    internal AddConfigurationGroup(ConfigurationGroup group, string currentConfigurationId)
    {
        if (String.IsNullOrWhiteSpace(currentConfigurationId))
            throw new ArgumentException(null, nameof(currentConfigurationId));

        // The current id must equal one of the group's configuration ids by exact ordinal
        // comparison, so differences in case are rejected.
        if (!group.Configurations.Any(configuration => String.Equals(configuration.Id, currentConfigurationId, StringComparison.Ordinal)))
            throw new ArgumentException(null, nameof(currentConfigurationId));

        NewGroup = group;
        CurrentConfigurationId = currentConfigurationId;
    }
}
