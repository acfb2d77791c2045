/*
 * Commands sent to aggregates, each checking its arguments in its constructor and throwing
 * ArgumentException that names the bad argument. AddConfigurationGroup and AddInputOutputModeGroup
 * also require the current id to be one of the supplied items. ChangeConfiguration and ChangeMode
 * only require non-blank ids. The two parameter commands accept any value.
 */
using AgentModel;
using FunctionalProgramming;

namespace DeviceSettings.Application.Domain.Commands;

internal sealed class AddConfigurationGroup : AggregateCommand
{
	internal AddConfigurationGroup(ConfigurationGroup group, string currentConfigurationId) : base()
	{
		if (string.IsNullOrWhiteSpace(currentConfigurationId))
		{
			throw new ArgumentException(null, nameof(currentConfigurationId));
		}

		// The comparison is ordinal, so a current id of "cfg1" fails against a configuration whose
		// Id is "CFG1".
		if (!group.Configurations.Any(configuration => string.Equals(configuration.Id, currentConfigurationId, StringComparison.Ordinal)))
		{
			throw new ArgumentException(null, nameof(currentConfigurationId));
		}

		NewGroup = group;
		CurrentConfigurationId = currentConfigurationId;
	}

	internal ConfigurationGroup NewGroup { get; }

	internal string CurrentConfigurationId { get; }
}

internal sealed class AddInputOutputModeGroup : AggregateCommand
{
	internal AddInputOutputModeGroup(FList<InputOutputMode> modes, string? currentModeId, ModeLocation currentModeLocation) : base()
	{
		// An empty list is rejected first, since no current mode could match it.
		if(modes.IsEmpty)
		{
			throw new ArgumentException(null, nameof(modes));
		}

		if (string.IsNullOrWhiteSpace(currentModeId) || !modes.Any(mode => string.Equals(mode.Id, currentModeId, StringComparison.Ordinal)))
		{
			throw new ArgumentException(null, nameof(currentModeId));
		}

		Modes = modes;
		CurrentModeId = currentModeId;
		CurrentModeLocation = currentModeLocation;
	}

	internal FList<InputOutputMode> Modes { get; }

	internal string CurrentModeId { get; }

	internal ModeLocation CurrentModeLocation { get; }
}

internal sealed class ChangeConfiguration : AggregateCommand
{
	internal ChangeConfiguration(string newConfigurationId, string configurationGroupId) : base()
	{
		if (string.IsNullOrWhiteSpace(newConfigurationId))
		{
			throw new ArgumentException(null, nameof(newConfigurationId));
		}

		if(string.IsNullOrWhiteSpace(configurationGroupId))
		{
			throw new ArgumentException(null, nameof(configurationGroupId));
		}

		NewConfigurationId = newConfigurationId;
		ConfigurationGroupId = configurationGroupId;
	}

	internal string NewConfigurationId { get; }

	internal string ConfigurationGroupId { get; }
}

internal sealed class ChangeMode : AggregateCommand
{
	internal ChangeMode(ModeLocation location, string newModeId) : base()
	{
		if (string.IsNullOrWhiteSpace(newModeId))
		{
			throw new ArgumentException(null, nameof(newModeId));
		}
		
		// The location is stored unchecked; only the mode id is validated.
		Location = location;
		NewModeId = newModeId;
	}

	internal ModeLocation Location { get; }

	internal string NewModeId { get; }
}

internal sealed class ChangeParameterValue : AggregateCommand
{
	/// <summary>
	/// There is no validation here: the value may be None, which Parameter treats like an empty
	/// string when comparing.
	/// </summary>
	internal ChangeParameterValue(Option<string> value) : base() => Value = value;

	internal Option<string> Value { get; }
}

internal sealed class ChangeParameterDescription(string description) : AggregateCommand
{
	internal string Description { get; } = description;
}
