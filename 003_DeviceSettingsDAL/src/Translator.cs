/*
 * Maps between domain parameter snapshots and JSON store models in both directions. On save, each
 * snapshot and its location become a store model, and missing values are written as null. On load,
 * the parameter data and its location kind are rebuilt for a given device UId, because the store
 * models carry no device identity of their own.
 */
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Domain.Parameter;
using DeviceSettings.DAL.StoreModels;
using FunctionalProgramming;
using static FunctionalProgramming.Prelude;

namespace DeviceSettings.DAL;

class Translator
{
  /// <summary>
  /// The bit-mask arm must stay first because a BitMaskParameterStoreModel also matches the base
  /// record pattern. The discard arm is reached only when the model is null.
  /// </summary>
  internal static DeserializedParameterData From(ParameterStoreModel storeModel, Guid deviceUId) => storeModel switch
  {
    BitMaskParameterStoreModel bitMask => new DeserializedBitMaskParameterData(
      From(bitMask.Location, deviceUId),
      bitMask.Value,
      bitMask.Description,
      bitMask.ChannelId,
      bitMask.BitParameters.Select(bit => new DeserializedBitParameterData(
        bit.Value,
        bit.Description,
        bit.BitNumber))),
    ParameterStoreModel p =>
      new DeserializedParameterData(From(p.Location, deviceUId), p.Value, p.Description, p.ChannelId),
    _ => throw new NotSupportedException()
  };

  internal static ParameterStoreModel From(BaseParameterSnapshot snapshot) => snapshot switch
  {
    ParameterSnapshot parameterSnapshot => new ParameterStoreModel(
      ParameterLocationStoreModel.From(parameterSnapshot.Location),
      parameterSnapshot.ChannelInformation.Id,
      parameterSnapshot.Description,
      parameterSnapshot.Value.Value.GetOrElse(() => null)),
    BitMaskParameterSnapshot bitMaskParameterSnapshot => new BitMaskParameterStoreModel(
      ParameterLocationStoreModel.From(bitMaskParameterSnapshot.Location),
      bitMaskParameterSnapshot.ChannelInformation.Id,
      bitMaskParameterSnapshot.Description,
      bitMaskParameterSnapshot.Value.Value.GetOrElse(() => null),
      bitMaskParameterSnapshot.BitParameters.Select(bit => new BitParameterStoreModel(
        bit.BitNumber,
        bit.Description,
        bit.Value.Value.GetOrElse(() => null))
      )),
    _ => throw new NotSupportedException()
  };

  private static ParameterLocation From(ParameterLocationStoreModel locationStoreModel, Guid deviceUId)
  {
    // The location kind depends on which ids are present. A ConfigurationId with a null ModeId
    // gives a configuration location. Setting both gives a mode location, and setting
    // neither gives a group location. A mode without a configuration throws.
    return (locationStoreModel.ConfigurationId, locationStoreModel.ModeId) switch
    {
      (null, null) => ParameterLocation.AsConfigurationGroup(deviceUId, locationStoreModel.ConfigurationGroupId,
        locationStoreModel.CatalogDisplayName),
      (not null, null) => ParameterLocation.AsConfiguration(deviceUId, locationStoreModel.ConfigurationGroupId,
        locationStoreModel.ConfigurationId,
        locationStoreModel.CatalogDisplayName),
      (not null, not null) => ParameterLocation.AsMode(deviceUId, locationStoreModel.ConfigurationGroupId,
        locationStoreModel.ConfigurationId, locationStoreModel.CatalogDisplayName,
        locationStoreModel.ModeId),
      _ => throw new InvalidOperationException()
    };
  }
}
