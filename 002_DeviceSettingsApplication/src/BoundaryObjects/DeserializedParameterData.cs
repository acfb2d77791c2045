/*
 * Values read back from saved settings for one parameter, stored without checks or changes, keyed
 * by its location and channel id.
 */
using DeviceSettings.Application.Domain.Parameter;

namespace DeviceSettings.Application.BoundaryObjects;

internal class DeserializedParameterData
{
    public ParameterLocation Location { get; }
    public string Value { get; }
    public string Description { get; }
    public int ChannelId { get; }

    public DeserializedParameterData(ParameterLocation location,
        string value,
        string description,
        int channelId) => (Location, Value, Description, ChannelId) =
        (location, value, description, channelId);
}
