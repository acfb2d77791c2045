/*
 * Aggregate for one device parameter, built either from checked arguments or from a
 * ParameterSnapshot, and turned back into a snapshot by CreateSnapshot. Both constructors register
 * the handlers for the value and description commands. Each handler records ParameterChanged only
 * when the stored field actually changes.
 */
using System.Collections.Frozen;
using AgentModel;
using AgentModel.Contract;
using DeviceSettings.Application.ApplicationLayer;
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Domain.Commands;
using DeviceSettings.Application.Domain.Events;
using DeviceSettings.Application.Messages.Serializer;
using FunctionalProgramming;

namespace DeviceSettings.Application.Domain;

internal sealed class Parameter : AggregateRoot<Guid>
{
	private readonly string _displayName;
	private readonly ModeType _mode;
	private readonly string _dataType;
	private readonly string _defaultValue;
	private readonly string _minValue;
	private readonly string _maxValue;
	private Option<string> _value;
	private string _description;
	private readonly int _channelId;

	internal ParameterLocation Location { get; }

	public override Guid UniqueId { get; }

	/// <summary>
	/// Only the id, display name, data type and channel id are checked. A missing value falls back
	/// to the default value, and a missing description to an empty string.
	/// </summary>
	internal Parameter(Guid uniqueId, ParameterLocation location, string displayName, ModeType mode, string dataType, string defaultValue, string minValue, string maxValue, int channelId, string? description = null, string? value = null)
	{
		if (uniqueId == Guid.Empty)
		{
			throw new ArgumentException(null, nameof(uniqueId));
		}

		if (string.IsNullOrWhiteSpace(displayName))
		{
			throw new ArgumentException(null, nameof(displayName));
		}

		if (string.IsNullOrWhiteSpace(dataType))
		{
			throw new ArgumentException(null, nameof(dataType));
		}

		if (channelId < 0)
		{
			throw new ArgumentException(null, nameof(channelId));
		}

		UniqueId = uniqueId;
		Location = location;
		_displayName = displayName;
		_mode = mode;
		_dataType = dataType;
		_defaultValue = defaultValue;
		_minValue = minValue;
		_maxValue = maxValue;
		_value = (Option<string>)(value ?? _defaultValue);
		_description = description ?? string.Empty;
		_channelId = channelId;
		RegisterHandlers();
	}

	/// <summary>
	/// Restores state without the checks of the other constructor, so values from a snapshot are
	/// not validated again.
	/// </summary>
	internal Parameter(ParameterSnapshot snapshot)
	{
		Location = snapshot.Location;
		UniqueId = snapshot.UniqueId;
		_mode = snapshot.Mode;
		_displayName = snapshot.DisplayName;
		_dataType = snapshot.DataType;
		_defaultValue = snapshot.DefaultValue;
		_minValue = snapshot.MinValue;
		_maxValue = snapshot.MaxValue;
		_value = snapshot.Value;
		_description = snapshot.Description;
		_channelId = snapshot.ChannelId;
		RegisterHandlers();
	}

	internal ParameterSnapshot CreateSnapshot() 
		=> new(UniqueId, Location, _displayName, _mode, _dataType, _description, _defaultValue, _minValue, _maxValue, _value, _channelId);

	private void RegisterHandlers()
	{
		RegisterHandler<ChangeParameterValue>(Handle);
		RegisterHandler<ChangeParameterDescription>(Handle);
	}

	private void Handle(ChangeParameterValue command)
	{
		// None counts as an empty string and case is ignored, so changing "On" to "ON", or None to
		// "", keeps the old value and records no event.
		if (string.Equals(command.Value.GetOrElse(() => string.Empty), _value.GetOrElse(() => string.Empty), StringComparison.OrdinalIgnoreCase))
		{
			return;
		}

		_value = command.Value;
		RecordEvent(new ParameterChanged());
	}

	private void Handle(ChangeParameterDescription command)
	{
		// Unlike the value, the description is compared ordinally and case-sensitively, so
		// changing "Note" to "note" is stored and raises ParameterChanged.
		if (string.Equals(command.Description, _description))
		{
			return;
		}

		_description = command.Description;
		RecordEvent(new ParameterChanged());
	}
}
