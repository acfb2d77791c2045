/*
 * Defines the abstract parameter aggregate, keyed by a Guid, and its snapshot class, which holds
 * the same fields as read-only data. A parameter is built either from raw constructor values or
 * from a snapshot. Subclasses must produce snapshots through CreateSnapshot and answer HasErrors
 * for a given error type, so a parameter's state can leave through a snapshot and be rebuilt from
 * one.
 */
using AgentModel;
using FunctionalProgramming;
using System;

namespace DeviceSettings.Application.Domain.Parameter;

internal abstract class BaseParameter : AggregateRoot<Guid>
{
    #region Properties

    public string DisplayName { get; }
    public ChannelInfo ChannelInformation { get; }
    internal ParameterLocation Location { get; }
    internal ParameterValue Value { get; private protected set; }
    internal string Description { get; private protected set; }

    public override Guid UniqueId { get; }
    /// <summary>
    /// Starts as the empty FList; only the snapshot constructor or a subclass replaces it.
    /// </summary>
    internal FList<ParameterError> Errors { get; private protected set; } = FList<ParameterError>.Empty;


    #endregion Properties

    #region Constructor

    internal BaseParameter(Guid uniqueId, ParameterLocation location, string? displayName,ModeType mode, string dataType, string defaultValue, string minValue, string maxValue, int channelId , string? value = null, string? description = null)
    {
        // Guid.Empty is rejected here, but the snapshot constructor performs no such check.
        if(uniqueId == Guid.Empty)
        {
            throw new ArgumentException(null, nameof(uniqueId));
        }

        UniqueId = uniqueId;
        Location = location;
        DisplayName = displayName;
        ChannelInformation = new ChannelInfo(channelId, mode, dataType, minValue, maxValue);
        // Both the given value, possibly null, and the default are kept in the ParameterValue.
        Value = new ParameterValue(value, defaultValue);
        // A null description becomes an empty string, so Description is never null after this
        // constructor.
        Description = description ?? string.Empty;
    }

    internal BaseParameter(BaseParameterSnapshot snapshot)
    {
        DisplayName = snapshot.DisplayName;
        ChannelInformation = snapshot.ChannelInformation;
        Value = snapshot.Value;
        Description = snapshot.Description;

        UniqueId = snapshot.UniqueId;
        Location = snapshot.Location;
        // Errors are copied from the snapshot, whereas the other constructor starts with none.
        Errors = snapshot.Errors;
    }

    #endregion Constructor

    #region Interface

    internal abstract BaseParameterSnapshot CreateSnapshot();

    internal abstract bool HasErrors<TError>();

    #endregion Interface
}

internal class BaseParameterSnapshot
{
    #region Properties

    internal Guid UniqueId { get; }
    internal ParameterLocation Location { get; }
    internal ParameterValue Value { get; }
    internal string? Description { get; }
    internal FList<ParameterError> Errors { get; }
    public string DisplayName { get; }
    public ChannelInfo ChannelInformation { get; }

    #endregion Properties

    internal BaseParameterSnapshot(
        Guid uniqueId,
        ParameterLocation location,
        ParameterValue value,
        string? description,
        FList<ParameterError> errors,
        string? displayName,
        ChannelInfo channelInformation
        )
    {
        UniqueId = uniqueId;
        Location = location;
        Value = value;
        Description = description;
        Errors = errors;
        DisplayName = displayName;
        ChannelInformation = channelInformation;
    }
}
