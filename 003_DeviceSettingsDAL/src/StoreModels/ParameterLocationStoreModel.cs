/*
 * Flat JSON form of where a parameter sits in the configuration hierarchy; whether ConfigurationId
 * and ModeId are null decides which location kind Translator rebuilds.
 */
using DeviceSettings.Application.Domain.Parameter;

namespace DeviceSettings.DAL.StoreModels;

internal record ParameterLocationStoreModel
{
  public string? ModeId { get; init; }

  public string? ConfigurationId { get; init; }

  public string ConfigurationGroupId { get; init; }

  public string CatalogDisplayName { get; init; }

  public static ParameterLocationStoreModel From(ParameterLocation location)
  {
    return new ParameterLocationStoreModel
    {
      ModeId = location.ModeId,
      ConfigurationId = location.ConfigurationId,
      ConfigurationGroupId = location.ConfigurationGroupId,
      CatalogDisplayName = location.CatalogDisplayName
    };
  }
}
