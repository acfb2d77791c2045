/*
 * Immutable value object for a channel: its id, mode, data type and value bounds. Two instances
 * count as equal when all five fields match.
 */
using AgentModel;

namespace DeviceSettings.Application.Domain.Parameter;

internal sealed class ChannelInfo : ValueObject<ChannelInfo>
{
    public int Id { get; }
    public ModeType Mode { get; }
    public string DataType { get; }
    public string MinValue { get; }
    public string MaxValue { get; }

    public ChannelInfo(int channelId, ModeType mode, string dataType, string minValue, string maxValue)
    {
        Id = channelId;
        Mode = mode;
        DataType = dataType;
        MinValue = minValue;
        MaxValue = maxValue;
    }

    protected override IEnumerable<object> GetEqualityAttributes()
    {
        yield return Id;
        yield return Mode;
        yield return DataType;
        yield return MinValue;
        yield return MaxValue;
    }
}
