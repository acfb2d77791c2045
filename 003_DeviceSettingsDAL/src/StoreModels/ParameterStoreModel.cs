/*
 * Base JSON record for one parameter and its channel.
 */
using DeviceSettings.Application.BoundaryObjects;

namespace DeviceSettings.DAL.StoreModels;

internal partial record ParameterStoreModel(
  ParameterLocationStoreModel Location,
  int ChannelId,
  string Description,
  string Value);
