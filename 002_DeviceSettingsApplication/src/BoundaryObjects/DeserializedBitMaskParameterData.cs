/*
 * Values read back from saved settings for a bit-mask parameter, with one entry per bit. The
 * mask-level location, value, description and channel are held by the base class.
 */
using DeviceSettings.Application.Domain.Parameter;
using FunctionalProgramming;

namespace DeviceSettings.Application.BoundaryObjects
{
    internal sealed class DeserializedBitMaskParameterData : DeserializedParameterData
    {
        public FList<DeserializedBitParameterData> BitParameters { get; }

        /// <summary>
        /// The mask-level values go to the base constructor, and only the bit list is stored here.
        /// </summary>
        public DeserializedBitMaskParameterData(ParameterLocation location, string value, string description, int channelId, FList<DeserializedBitParameterData> bitParameters) : base(location, value, description, channelId)
        {
            BitParameters = bitParameters;
        }
    }

    internal sealed class DeserializedBitParameterData
    {
        public string Value { get; }
        public string Description { get; }
        /// <summary>
        /// BitNumber is the only link from a saved bit value back to its position in the mask.
        /// </summary>
        public int BitNumber { get; }

        public DeserializedBitParameterData(string value,
            string description,
            int bitNumber) => (Value, Description, BitNumber) =
            (value, description, bitNumber);
    }
}
