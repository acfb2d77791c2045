/*
 * Turns a domain ParameterLocation into a storage record whose four string identifiers are all
 * nullable; ParameterStoreModel.From calls From to build its nested Location.
 */
using DeviceSettings.Application.Domain;

namespace DeviceSettings.DAL.StoreModels;

internal record ParameterLocationStoreModel
{
    public string? ModeId { get; init; }

    public string? ConfigurationId { get; init; }

    public string? ConfigurationGroupId { get; init; }

    public string? CatalogDisplayName { get; init; }

    /// <summary>
    /// From copies each property one to one, with no checks or defaults.
    /// </summary>
    public static ParameterLocationStoreModel From(ParameterLocation location)
    {
        return
            new ParameterLocationStoreModel
            {
                ModeId = location.ModeId,
                ConfigurationId = location.ConfigurationId,
                ConfigurationGroupId = location.ConfigurationGroupId,
                CatalogDisplayName = location.CatalogDisplayName
            };
    }
}
