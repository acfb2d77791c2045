/*
 * The JSON polymorphism of the stored setting record; its properties are in ParameterStoreModel.cs.
 */
using System.Text.Json.Serialization;

namespace DeviceSettings.DAL.StoreModels;

/// <summary>
/// Listing the base type too makes plain settings carry their own discriminator in the JSON.
/// </summary>
[JsonDerivedType(typeof(ParameterStoreModel), "parameter")]
[JsonDerivedType(typeof(BitMaskParameterStoreModel), "bitMaskParameter")]
[JsonPolymorphic(UnknownDerivedTypeHandling = JsonUnknownDerivedTypeHandling.FallBackToBaseType)]
internal partial record ParameterStoreModel;
