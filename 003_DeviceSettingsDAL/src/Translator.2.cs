/*
 * Converts stored parameter models into DeserializedParameterData, attaches the device id supplied
 * by the caller, and chooses the location kind from which of the optional ids are present.
 */
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Domain;
using DeviceSettings.DAL.StoreModels;

namespace DeviceSettings.DAL;

internal class Translator
{
    internal static DeserializedParameterData From(ParameterStoreModel storeModel, Guid deviceUId) =>
        new(From(storeModel.Location, deviceUId), storeModel.Value, storeModel.Description, storeModel.ChannelId);

    private static ParameterLocation From(ParameterLocationStoreModel locationStoreModel, Guid deviceUId) =>
        (locationStoreModel.ConfigurationId, locationStoreModel.ModeId) switch
        {
            (null, null) => ParameterLocation.AsConfigurationGroup(
                deviceUId,
                locationStoreModel.ConfigurationGroupId,
                locationStoreModel.CatalogDisplayName),

            (null, _) => throw new InvalidOperationException(),

            (_, null) => ParameterLocation.AsConfiguration(
                deviceUId,
                locationStoreModel.ConfigurationGroupId,
                locationStoreModel.ConfigurationId!,
                locationStoreModel.CatalogDisplayName),
            _ => ParameterLocation.AsMode(
                deviceUId,
                locationStoreModel.ConfigurationGroupId,
                locationStoreModel.ConfigurationId!,
                locationStoreModel.CatalogDisplayName,
                locationStoreModel.ModeId!)
        };
}
