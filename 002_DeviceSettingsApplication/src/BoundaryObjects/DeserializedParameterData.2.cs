/*
 * Holds what was read back for one parameter: its location, stored value, description and channel
 * id, set without checks.
 */
using DeviceSettings.Application.Domain;

namespace DeviceSettings.Application.BoundaryObjects;

internal sealed class DeserializedParameterData(ParameterLocation location, string value, string description, int channelId)
{
    public ParameterLocation Location { get; } = location;

    public string Value { get; } = value;

    public string Description { get; } = description;
	
	public int ChannelId { get; } = channelId;
}
