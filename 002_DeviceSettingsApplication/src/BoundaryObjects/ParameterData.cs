/*
 * Base display record for a parameter; Value is an Option, so a parameter can have no value
 * alongside its default.
 */
using FunctionalProgramming;

namespace DeviceSettings.Application.BoundaryObjects;

public class ParameterData
{
    public required Guid ParameterUId { get; init; }
    public required string Name { get; init; }
    public required Option<string> Value { get; init; }
    public required string Description { get; init; }
    public required string DefaultValue { get; init; }
    public required ChannelData Channel { get; init; }
}
