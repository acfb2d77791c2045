/*
 * Store model for a bit-mask parameter, which adds per-bit entries to the common parameter fields;
 * Translator chooses it for bit-mask snapshots.
 */
using FunctionalProgramming;

namespace DeviceSettings.DAL.StoreModels;

internal record BitMaskParameterStoreModel : ParameterStoreModel
{
  public FList<BitParameterStoreModel> BitParameters { get; init; }

  public BitMaskParameterStoreModel(
    ParameterLocationStoreModel location,
    int channelId,
    string description,
    string value,
    FList<BitParameterStoreModel> bitParameters)
    : base(location, channelId, description, value)
  {
    BitParameters = bitParameters;
  }
}
