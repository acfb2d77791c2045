/*
 * Represents one bit of a mask as an entity with its own value, description and error list, typed
 * BOOL on the channel it is given. The owning mask drives it. ChangeValue and ChangeDescription
 * return ParameterChanged only when the text actually changes and leave recording the event to the
 * caller. The mask calls TryAddMultipleEntryError or RemoveMultipleEntryError to keep conflict
 * errors in step. BitParameterSnapshot captures what the snapshot constructor needs to rebuild the
 * bit.
 */
using DeviceSettings.Application.Domain.Parameter.Events;
using DeviceSettings.Application.Properties;
using FunctionalProgramming;
using AgentModel;

namespace DeviceSettings.Application.Domain.Parameter;

internal sealed class BitParameter : Entity<Guid>
{
    public override Guid UniqueId { get; }
    public string DisplayName { get; }
    internal FList<ParameterError> Errors { get; private set; } = FList<ParameterError>.Empty;
    public ChannelInfo ChannelInformation { get; }
    public int BitNumber { get; }
    public string Description { get; private set; }
    internal ParameterValue Value { get; private set; }

    public BitParameter(Guid uniqueId, int bitNumber, string displayName, string defaultValue,
        int channelId, ModeType modeType, string? value = null, string? description = null)
    {
        UniqueId = uniqueId;
        Description = description ?? string.Empty;
        Value = new ParameterValue(value, defaultValue);
        DisplayName = displayName;
        BitNumber = bitNumber;
        // Every bit is typed BOOL with null min and max, whatever data type the mask has.
        ChannelInformation = new ChannelInfo(channelId, modeType, "BOOL", null, null);
    }

    public BitParameter(BitParameterSnapshot snapshot)
    {
        BitNumber = snapshot.BitNumber;
        UniqueId = snapshot.UniqueId;
        DisplayName = snapshot.DisplayName;
        Value = snapshot.Value;
        Description = snapshot.Description;
        Errors = snapshot.Errors;
        ChannelInformation = snapshot.ChannelInformation;
    }

    public BitParameterSnapshot CreateSnapshot() =>
        new(UniqueId, DisplayName, ChannelInformation, Description, Value, BitNumber, Errors);

    public bool HasErrors<TError>() => !Errors.OfType<TError>().IsEmpty;

    /// <summary>
    /// Swaps in the new invalid-value errors while any conflict error set by the mask survives.
    /// </summary>
    public void UpdateInvalidValueErrors(FList<ParameterError> invalidValueErrors)
        => Errors = [.. Errors.Where(e => e is MultipleEntryBitMaskError), .. invalidValueErrors];
    
    /// <summary>
    /// Returns None when the value is unchanged, so no event is produced; otherwise it stores the
    /// new value and yields ParameterChanged.
    /// </summary>
    public Option<DomainEvent> ChangeValue(Option<string> newValue)
        => Some()
            .Where(_ => !Value.Value.Equals(newValue, StringComparer.Ordinal))
            .Tap(_ => Value = Value.WithNewValue(newValue))
            .Bind(_ => (DomainEvent)new ParameterChanged());
    
    public Option<DomainEvent> ChangeDescription(string description)
        => Some()
            .Where(_ => !string.Equals(description, Description, StringComparison.Ordinal))
            .Tap(_ => Description = description)
            .Bind(_ => (DomainEvent)new ParameterChanged());

    /// <summary>
    /// Adds the conflict error only if this bit holds a non-blank value and has no such error yet,
    /// so repeated Verify runs never stack duplicates.
    /// </summary>
    public void TryAddMultipleEntryError()
        => Some()
            .Where(_ => Value.Value.Map(value => !string.IsNullOrWhiteSpace(value)).GetOrElse(() => false)
                        && Errors.All(error => error is not MultipleEntryBitMaskError))
            .Tap(_ => Errors = Errors.AddFirst(
                new MultipleEntryBitMaskError(string.Format(Resources.MultipleEntryError, DisplayName))));

    /// <summary>
    /// The Where check skips reassigning Errors when there is no conflict error to remove.
    /// </summary>
    public void RemoveMultipleEntryError()
        => Some()
            .Where(_ => Errors.Any(error => error is MultipleEntryBitMaskError))
            .Tap(_ => Errors = Errors.RemoveAll(e => e is MultipleEntryBitMaskError));
}

internal sealed class BitParameterSnapshot(
    Guid uniqueId,
    string displayName,
    ChannelInfo channelInfo,
    string description,
    ParameterValue value,
    int bitNumber,
    FList<ParameterError> errors)
{
    internal Guid UniqueId { get; } = uniqueId;
    internal string DisplayName { get; } = displayName;
    internal ChannelInfo ChannelInformation { get; } = channelInfo;
    internal ParameterValue Value { get; } = value;
    internal string Description { get; } = description;
    internal int BitNumber { get; } = bitNumber;
    internal FList<ParameterError> Errors { get; } = errors;
}
