/*
 * Models a parameter whose value is a bit mask holding a list of per-bit parameters. Commands go
 * either to the mask or to a single bit, through handlers registered in both constructors. Value
 * and description changes record ParameterChanged only when the text really differs, and value
 * changes rerun Verify. In writing mode, Verify keeps a conflict error on the mask and on each bit
 * that holds a value whenever the mask and at least one bit both hold non-blank values. State
 * round-trips through BitMaskParameterSnapshot, which carries the bit snapshots and the expanded
 * flag.
 */
using DeviceSettings.Application.Domain.Parameter.Commands;
using DeviceSettings.Application.Domain.Parameter.Events;
using DeviceSettings.Application.Properties;
using FunctionalProgramming;
using Option = FunctionalProgramming.Option;

namespace DeviceSettings.Application.Domain.Parameter;

internal sealed class BitMaskParameter : BaseParameter
{
    /// <summary>
    /// Set once at construction; commands and lookups address bits by UniqueId.
    /// </summary>
    private readonly FList<BitParameter> _bitParameters;
    /// <summary>
    /// Changed only by UpdateExpanding or restored from a snapshot; Verify never reads it.
    /// </summary>
    public bool IsExpanded { get; private set; }

    internal BitMaskParameter(
        Guid uniqueId,
        ParameterLocation location,
        string displayName,
        ModeType mode,
        string dataType,
        string defaultValue,
        string minValue,
        string maxValue,
        int channelId,
        FList<BitParameter> bitParameters,
        string? description = null,
        string? value = null)
        : base(uniqueId, location, displayName, mode, dataType, defaultValue, minValue, maxValue, channelId, value,
            description)
    {
        if (string.IsNullOrWhiteSpace(displayName))
            throw new ArgumentException(null, nameof(displayName));

        if (string.IsNullOrWhiteSpace(dataType))
            throw new ArgumentException(null, nameof(dataType));

        if (int.IsNegative(channelId))
            throw new ArgumentException(null, nameof(channelId));

        // A mask with no bits is rejected here; the snapshot constructor does not repeat this
        // check.
        if (bitParameters.IsEmpty)
            throw new ArgumentException(null, nameof(bitParameters));

        _bitParameters = bitParameters;
        // Registering here and in the snapshot constructor lets both creation paths accept the
        // same commands.
        RegisterHandlers();
    }

    internal BitMaskParameter(BitMaskParameterSnapshot snapshot) : base(snapshot)
    {
        // Bits are rebuilt from their snapshots, and the base constructor restores Value and
        // Errors, so saved errors, including conflict errors, come back as they were without
        // Verify being rerun.
        _bitParameters = snapshot.BitParameters.Select(bit => new BitParameter(bit));
        IsExpanded = snapshot.IsExpanded;

        RegisterHandlers();
    }

    internal override BitMaskParameterSnapshot CreateSnapshot()
        => new(UniqueId, Location, DisplayName, ChannelInformation, Description, Value, _bitParameters.Select(bit
            => bit.CreateSnapshot()), Errors, IsExpanded);

    /// <summary>
    /// True when the mask itself or any one of its bits holds an error of type TError, so a
    /// conflict on a single bit still counts.
    /// </summary>
    internal override bool HasErrors<TError>()
    {
        if (!Errors.OfType<TError>().IsEmpty) return true;

        return _bitParameters.Any(bit => bit.HasErrors<TError>());
    }

    private void RegisterHandlers()
    {
        RegisterHandler<ChangeParameterValue>(Handle);
        RegisterHandler<ChangeParameterDescription>(Handle);
        RegisterHandler<UpdateInvalidValueParameterErrors>(Handle);
        RegisterHandler<UpdateInvalidValueBitErrors>(Handle);
        RegisterHandler<ChangeBitParameterValue>(Handle);
        RegisterHandler<ChangeBitDescription>(Handle);
        // The command's content is ignored; it only reruns Verify.
        RegisterHandler<ValidateBitMask>(_ => Verify());
        RegisterHandler<UpdateExpanding>(Handle);
    }

    public FList<Guid> GetBitUIds() => _bitParameters.Select(bit => bit.UniqueId);

    /// <summary>
    /// Each bit lookup throws InvalidOperationException for an unknown id instead of returning a
    /// default.
    /// </summary>
    public FList<ParameterError> GetBitErrorsBy(Guid bitUId)
        => (_bitParameters.SingleOrDefault(bit => bit.UniqueId == bitUId)
            ?? throw new InvalidOperationException()).Errors;

    public ParameterValue GetBitValueBy(Guid bitUId)
        => (_bitParameters.SingleOrDefault(bit => bit.UniqueId == bitUId)
            ?? throw new InvalidOperationException()).Value;

    public ChannelInfo GetBitChannelInfoBy(Guid bitUId)
        => (_bitParameters.SingleOrDefault(bit => bit.UniqueId == bitUId)
            ?? throw new InvalidOperationException()).ChannelInformation;

    /// <summary>
    /// Where stops the chain when the new value matches the current one ordinally, so repeating the
    /// same value records no event and skips Verify.
    /// </summary>
    private void Handle(ChangeParameterValue command)
    {
        Some()
            .Where(_ => !Value.Value.Equals(command.Value, StringComparer.Ordinal))
            .Tap(_ => Value = Value.WithNewValue(command.Value))
            .Tap(_ => RecordEvent(new ParameterChanged()))
            .Tap(_ => Verify());
    }

    /// <summary>
    /// An unknown bit throws. The bit yields ParameterChanged only when its value differs, but
    /// Verify runs on every call because it is chained to the found bit, not to the event.
    /// </summary>
    private void Handle(ChangeBitParameterValue command)
        => FindBitParameterBy(command.BitParameterUId)
            .ThrowIfNone<InvalidOperationException>()
            .Tap(bit => bit.ChangeValue(command.Value).Tap(RecordEvent))
            .Tap(_ => Verify());

    /// <summary>
    /// A description change cannot create or clear a conflict, so no Verify follows.
    /// </summary>
    private void Handle(ChangeParameterDescription command)
        => Some()
            .Where(_ => !string.Equals(command.Description, Description, StringComparison.Ordinal))
            .Tap(_ => Description = command.Description)
            .Tap(_ => RecordEvent(new ParameterChanged()));

    private void Handle(ChangeBitDescription command)
        => FindBitParameterBy(command.BitParameterUId)
            .ThrowIfNone<InvalidOperationException>()
            .Tap(bit => bit.ChangeDescription(command.Description).Tap(RecordEvent));

    /// <summary>
    /// Replaces the invalid-value errors while keeping any MultipleEntryBitMaskError, so outside
    /// validation cannot wipe the conflict that Verify maintains. Example: [conflict, invalidA]
    /// with command errors [invalidB] becomes [conflict, invalidB].
    /// </summary>
    private void Handle(UpdateInvalidValueParameterErrors command)
        => Errors = [.. Errors.Where(err => err is MultipleEntryBitMaskError), .. command.Errors];

    private void Handle(UpdateInvalidValueBitErrors command)
        => FindBitParameterBy(command.BitParameterUId)
            .ThrowIfNone<InvalidOperationException>()
            .Tap(bit => bit.UpdateInvalidValueErrors(command.Errors));

    private void Handle(UpdateExpanding c) => IsExpanded = c.IsExpanded;

    /// <summary>
    /// Outside writing mode nothing changes. In writing mode a conflict exists when the mask value
    /// and at least one bit value are non-blank. The mask then gets the error at the front unless
    /// an equal one (same message) is already there. Bits holding a value get their own error, and
    /// bits without one lose it. Example: mask "3", bit 0 "1", bit 1 empty puts errors on the mask
    /// and bit 0. With no conflict, every conflict error is removed from the mask and from all
    /// bits.
    /// </summary>
    private void Verify()
        => Some()
            .Where(_ => ChannelInformation.Mode == ModeType.Writing)
            .IfElse(_ => IsNotNoneOrEmpty(Value) && _bitParameters.Any(bit => IsNotNoneOrEmpty(bit.Value)),
                _ => Some(new MultipleEntryBitMaskError(
                        string.Format(Resources.MultipleEntryError, DisplayName)))
                    .Where(multiEntryError => !Errors.Contains(multiEntryError))
                    .Tap(error => Errors = Errors.AddFirst(error))
                    .MatchAll(
                        () => _bitParameters.ForEach(bit => Some(IsNotNoneOrEmpty(bit.Value))
                            .IfElse(hasValue => hasValue,
                                _ => bit.TryAddMultipleEntryError(),
                                _ => bit.RemoveMultipleEntryError()))),
                _ => Some()
                    .Tap(_ => Errors = Errors.RemoveAll(e => e is MultipleEntryBitMaskError))
                    .Tap(_ => _bitParameters.ForEach(bit => bit.RemoveMultipleEntryError())));

    /// <summary>
    /// None, empty and whitespace-only values all count as no value, so "  " never triggers a
    /// conflict.
    /// </summary>
    private static bool IsNotNoneOrEmpty(ParameterValue value) => value.Value
        .Map(v => !string.IsNullOrWhiteSpace(v))
        .GetOrElse(() => false);

    /// <summary>
    /// Returns None for an unknown id; the handlers turn that into InvalidOperationException.
    /// </summary>
    private Option<BitParameter> FindBitParameterBy(Guid bitParameterUId)
        => _bitParameters
            .SingleOrDefault(bit => bit.UniqueId == bitParameterUId)
            .AsOption();
}

/// <summary>
/// Carries everything the snapshot constructor needs to rebuild the mask, including the bit
/// snapshots and the expanded flag.
/// </summary>
internal sealed class BitMaskParameterSnapshot : BaseParameterSnapshot
{
    internal FList<BitParameterSnapshot> BitParameters { get; }
    internal bool IsExpanded { get; }

    internal BitMaskParameterSnapshot(
        Guid uniqueId,
        ParameterLocation location,
        string displayName,
        ChannelInfo channelInfo,
        string description,
        ParameterValue value,
        FList<BitParameterSnapshot> bitParameters,
        FList<ParameterError> errors,
        bool isExpanded
    ) : base(uniqueId, location, value, description, errors, displayName, channelInfo)
    {
        BitParameters = bitParameters;
        IsExpanded = isExpanded;
    }
}
