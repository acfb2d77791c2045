/*
 * Models a plain parameter without bits. It applies value, description and error-update commands
 * through handlers registered in both constructors. Value and description changes record
 * ParameterChanged only when the new text differs ordinally from the current text. Error updates
 * replace the whole list, because a plain parameter has no conflict errors to keep. Snapshots
 * carry identity, location, channel, description, value and errors.
 */
using DeviceSettings.Application.Domain.Parameter.Commands;
using DeviceSettings.Application.Domain.Parameter.Events;
using FunctionalProgramming;
using AgentModel;

namespace DeviceSettings.Application.Domain.Parameter;

internal sealed class Parameter : BaseParameter
{
    internal Parameter(
        Guid uniqueId,
        ParameterLocation location,
        string displayName,
        ModeType mode,
        string dataType,
        string defaultValue,
        string minValue,
        string maxValue,
        int channelId,
        string? description = null,
        string? value = null)
        : base(uniqueId, location, displayName, mode, dataType, defaultValue, minValue, maxValue, channelId,
            value, description)
    {
        if (string.IsNullOrWhiteSpace(displayName))
            throw new ArgumentException(null, nameof(displayName));

        if (string.IsNullOrWhiteSpace(dataType))
            throw new ArgumentException(null, nameof(dataType));

        if (int.IsNegative(channelId))
            throw new ArgumentException(null, nameof(channelId));

        RegisterHandlers();
    }

    /// <summary>
    /// The base constructor takes Value and Errors straight from the snapshot, so errors are
    /// restored as saved rather than recomputed.
    /// </summary>
    internal Parameter(ParameterSnapshot snapshot) : base(snapshot)
    {
        RegisterHandlers();
    }

    internal override ParameterSnapshot CreateSnapshot()
        => new(UniqueId, Location, DisplayName, ChannelInformation, Description, Value, Errors);

    internal override bool HasErrors<TError>() => !Errors.OfType<TError>().IsEmpty;

    private void RegisterHandlers()
    {
        RegisterHandler<ChangeParameterValue>(Handle);
        RegisterHandler<ChangeParameterDescription>(Handle);
        RegisterHandler<UpdateInvalidValueParameterErrors>(Handle);
    }

    /// <summary>
    /// The same value produces no event; unlike the mask, there is no conflict check to rerun
    /// afterwards.
    /// </summary>
    private void Handle(ChangeParameterValue command)
    {
        Some()
            .Where(_ => !Value.Value.Equals(command.Value, StringComparer.Ordinal))
            .Tap(_ => Value = Value.WithNewValue((command.Value)))
            .Tap(_ => RecordEvent(new ParameterChanged()));
    }

    private void Handle(ChangeParameterDescription command)
    {
        Some()
            .Where(_ => !string.Equals(command.Description, Description, StringComparison.Ordinal))
            .Tap(_ => Description = command.Description)
            .Tap(_ => RecordEvent(new ParameterChanged()));
    }

    /// <summary>
    /// The incoming list replaces every earlier error, with nothing kept back.
    /// </summary>
    private void Handle(UpdateInvalidValueParameterErrors command)
    {
        Errors = command.Errors;
    }
}
