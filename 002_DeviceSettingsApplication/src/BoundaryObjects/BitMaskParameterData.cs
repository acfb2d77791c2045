/*
 * Boundary objects for a bit-mask parameter, which carries per-bit parameter entries and a flag
 * telling whether those bits are shown expanded.
 */
using FunctionalProgramming;

namespace DeviceSettings.Application.BoundaryObjects
{
    public sealed class BitMaskParameterData : ParameterData
    {
        /// <summary>
        /// Each bit has its own ParameterUId, so bits can be addressed separately from the mask.
        /// </summary>
        public required FList<BitParameterData> BitParameters { get; init; }
        public bool IsExpanded { get; init; }
    }

    public sealed class BitParameterData
    {
        public required Guid ParameterUId { get; init; }
        public required string Name { get; init; }
        public required Option<string> Value { get; init; }
        public required string Description { get; init; }
        public required string DefaultValue { get; init; }
        public required ChannelData Channel { get; init; }
    }
}
