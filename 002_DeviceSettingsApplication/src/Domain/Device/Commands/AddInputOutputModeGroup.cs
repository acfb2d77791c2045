/*
 * Command that adds a group of input/output modes to a device and marks one of them as current at
 * a given location.
 */
using System;
using AgentModel;
using FunctionalProgramming;

namespace DeviceSettings.Application.Domain.Device.Commands;

internal sealed class AddInputOutputModeGroup : AggregateCommand
{
    internal FList<InputOutputMode> Modes { get; }
    internal string CurrentModeId { get; }
    internal ModeLocation CurrentModeLocation { get; }

    internal AddInputOutputModeGroup(FList<InputOutputMode> modes,
            string currentModeId,
            ModeLocation currentModeLocation)
    {
        // An empty group can never contain the current mode, so it is rejected first.
        if (modes.IsEmpty)
            throw new ArgumentException(null, nameof(modes));

        // Whitespace-only ids are rejected, and the id must match one mode's Id exactly under
        // ordinal comparison.
        if (String.IsNullOrWhiteSpace(currentModeId) || !modes.Any(mode => String.Equals(mode.Id, currentModeId, StringComparison.Ordinal)))
            throw new ArgumentException(null, nameof(currentModeId));

        Modes = modes;
        CurrentModeId = currentModeId;
        CurrentModeLocation = currentModeLocation;
    }
}
