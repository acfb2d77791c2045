/*
 * Command asking a device to select the mode NewModeId at Location; a blank mode id throws.
 */
using System;
using AgentModel;

namespace DeviceSettings.Application.Domain.Device.Commands;

internal sealed class ChangeMode : AggregateCommand
{
    internal ModeLocation Location { get; }
    internal string NewModeId { get; }

    internal ChangeMode(ModeLocation location, string newModeId)
    {
        if (String.IsNullOrWhiteSpace(newModeId))
            throw new ArgumentException(null, nameof(newModeId));

        Location = location;
        NewModeId = newModeId;
    }
}
