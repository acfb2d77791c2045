/*
 * Channel details shown for a parameter; the limits are kept as strings exactly as supplied.
 */
using System.ComponentModel;

namespace DeviceSettings.Application.BoundaryObjects;

public sealed class ChannelData
{
    public required string Mode { get; init; }
    public required string DataType { get; init; }
    public required string MinValue { get; init; }
    public required string MaxValue { get; init; }

    /// <summary>
    /// Hidden from property grids while still being available to code.
    /// </summary>
    [Browsable(false)]
    public required int ChannelId { get; init; }
}
