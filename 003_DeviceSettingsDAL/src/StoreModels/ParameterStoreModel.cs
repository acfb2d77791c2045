/*
 * Base JSON record for one parameter and its channel.
 */
using DeviceSettings.Application.BoundaryObjects;

namespace DeviceSettings.DAL.StoreModels;

internal record ParameterStoreModel(
  ParameterLocationStoreModel Location,
  int ChannelId,
  string Description,
  string Value);
