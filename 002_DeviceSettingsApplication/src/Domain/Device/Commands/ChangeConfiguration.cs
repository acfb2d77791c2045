/*
 * Command asking a device to switch the configuration group identified by ConfigurationGroupId to
 * the configuration NewConfigurationId.
 */
using System;
using AgentModel;

namespace DeviceSettings.Application.Domain.Device.Commands;

internal sealed class ChangeConfiguration : AggregateCommand
{
    internal string NewConfigurationId { get; }
    internal string ConfigurationGroupId { get; }

    internal ChangeConfiguration(string newConfigurationId, string configurationGroupId)
    {
        // Both ids are checked separately so the exception names the argument that was null, empty
        // or whitespace.
        if (String.IsNullOrWhiteSpace(newConfigurationId))
            throw new ArgumentException(null, nameof(newConfigurationId));

        if (String.IsNullOrWhiteSpace(configurationGroupId))
            throw new ArgumentException(null, nameof(configurationGroupId));

        NewConfigurationId = newConfigurationId;
        ConfigurationGroupId = configurationGroupId;
    }
}
