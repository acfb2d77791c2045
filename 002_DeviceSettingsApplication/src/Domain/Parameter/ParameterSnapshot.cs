/*
 * Bundles a parameter's identifier, location, display name, channel info, description, value and
 * errors and passes them to BaseParameterSnapshot, adding nothing.
 */
using FunctionalProgramming;

namespace DeviceSettings.Application.Domain.Parameter;

internal sealed class ParameterSnapshot(
    Guid uniqueId, ParameterLocation location, string displayName,
    ChannelInfo channelInfo, string description, ParameterValue value,
    FList<ParameterError> errors)
    : BaseParameterSnapshot(uniqueId, location, value, description, errors, displayName, channelInfo)
{
}
