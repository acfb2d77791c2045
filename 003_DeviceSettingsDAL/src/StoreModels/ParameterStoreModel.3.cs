/*
 * Turns a ParameterSnapshot into a storage record, building the nested location through
 * ParameterLocationStoreModel.From and storing the optional Value as a nullable string.
 */
using DeviceSettings.Application.Domain;
using FunctionalProgramming;

namespace DeviceSettings.DAL.StoreModels;

internal record ParameterStoreModel
{
    /// <summary>
    /// The null! initializer only silences the nullable warning; From always sets Location.
    /// </summary>
    public ParameterLocationStoreModel Location { get; init; } = null!;

    public string? Value { get; init; }

    public string? Description { get; init; }

    public int ChannelId { get; init; }

    public static ParameterStoreModel From(ParameterSnapshot parameter)
    {
        // The GetOrElse fallback returns null when the snapshot's Value is empty, so the cast to
        // string? lets an absent value be stored as null.
        return
            new ParameterStoreModel
            {
                Location = ParameterLocationStoreModel.From(parameter.Location),
                Value = parameter.Value.GetOrElse(() => (string?)null),
                Description = parameter.Description,
                ChannelId = parameter.ChannelId
            };
    }
}
