/*
 * Holds one stored setting as an immutable record whose four init-only properties are all set by
 * the constructor.
 */
using System.Text.Json.Serialization;

namespace DeviceSettings.DAL.StoreModels;

/// <summary>
/// Listing the base type too makes plain settings carry their own discriminator in the JSON.
/// </summary>
[JsonDerivedType(typeof(ParameterStoreModel), "parameter")]
[JsonDerivedType(typeof(BitMaskParameterStoreModel), "bitMaskParameter")]
[JsonPolymorphic(UnknownDerivedTypeHandling = JsonUnknownDerivedTypeHandling.FallBackToBaseType)]
internal record ParameterStoreModel
{
    /// <summary>
    /// System.Text.Json deserializes through this only public constructor, binding its parameters
    /// to the properties by name.
    /// </summary>
    public ParameterStoreModel(
        ParameterLocationStoreModel location,
        int channelId,
        string? description, 
        string? value)
    {
        Location = location;
        Value = value;
        ChannelId = channelId;
        Description = description;
    }

    public ParameterLocationStoreModel Location { get; init; }

    public string? Value { get; init; }

    public string? Description { get; init; }

    public int ChannelId { get; init; }
}
