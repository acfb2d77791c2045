/*
 * Creates a new device and its parameters in one pass, awaiting each step before the next. The
 * command's builder produces the device, which goes to the device repository, and the parameters
 * derived from it go to the parameter repository. The parameters for the current configurations
 * and modes are then serialized with the device snapshot. Last, the caller gets the component id
 * and file name on the command's return channel.
 */
using AgentModel;
using DeviceSettings.Application.Domain;
using FunctionalProgramming;
using TargetParser;
using DeviceSettings.Application.Messages.Repositories;
using AgentModel.Contract;
using DeviceSettings.Application.Messages.Serializer;
using System.Collections.Frozen;
using System.Collections.Immutable;
using EditorModule.Messages;
using EditorModule.Messages.CommandResults;
using System.IO;

namespace DeviceSettings.Application.ApplicationLayer;

internal sealed class AddNewDeviceService(
	IRepositoryAgent<Device> deviceRepository,
	IRepositoryAgent<Parameter> parameterRepository,
	IAgent<ISerializerMessage> serializer) : IAddNewDeviceService
{
	private readonly IRepositoryAgent<Device> _deviceRepository = deviceRepository;
	private readonly IRepositoryAgent<Parameter> _parameterRepository = parameterRepository;
	private readonly IAgent<ISerializerMessage> _serializer = serializer;

	public async Task Handle(AddDevice command)
	{
		Device device = command.Builder
			.AddConfigurations()
			.AddModes()
			.GetResult();
		await _deviceRepository.Send(new CreateDevice(device));

		FList<Parameter> parameters = CreateParametersBy(device, command.Components);
		await _parameterRepository.Send(new Initialize(parameters));

		// The specification is built from the device's current configurations and modes.
		// Parameters of non-current configurations or modes fail it and are left out of the
		// serialized output, although every parameter was sent to the repository above.
		var currentParameterSpecification = new ParameterLocationSpecification(
			device.ConfigurationGroups,
			device.GetCurrentConfigurations(),
			device.GetCurrentModes(),
			device.UniqueId);
		await _serializer.Send(new Serialize(
			parameters
				.Where(parameter => currentParameterSpecification.IsSatisfied(parameter.Location))
				.Select(parameter => parameter.CreateSnapshot()),
			device.FileName,
			device.CreateSnapshot()));
		// The reported file name is the device file name with its extension replaced by
		// Constants.DeviceFileExtension, so folder/dev.tmp becomes folder/dev with that extension.
		await command.ReturnChannel
			.Send(new CreateComponentResult
			{
				Component = new ProjectComponent{UniqueId = device.ProjectComponentUId},
				FileNames = [Path.ChangeExtension(device.FileName, Constants.DeviceFileExtension)]
			});
	}

	/// <summary>
	/// Each Translator call gets an empty list of deserialized data, so no stored values are
	/// supplied. Per group, the group-level parameters and those of each of its configurations are
	/// added, and the mode parameters of the whole device are then added to the result.
	/// </summary>
	private static FList<Parameter> CreateParametersBy(Device device, FrozenDictionary<string, Component> components)
	{
		return device.ConfigurationGroups.Aggregate(FList<Parameter>.Empty, (subResult, configurationGroup) => {
			return subResult
				.AddRangeFirst(Translator.From(configurationGroup, components, FList.CreateRange<BoundaryObjects.DeserializedParameterData>(), device.UniqueId))
				.AddRangeFirst(configurationGroup.Configurations
					.Aggregate(FList<Parameter>.Empty, (list, configuration) => list
						.AddRangeFirst(Translator.From(configuration, components, configurationGroup.Id, FList.CreateRange<BoundaryObjects.DeserializedParameterData>(), device.UniqueId))));
		})
		.AddRangeFirst(device.Modes.Aggregate(FList<Parameter>.Empty, (list, mode) => list.AddRangeFirst(Translator.From(mode, components, FList.CreateRange<BoundaryObjects.DeserializedParameterData>(), device.UniqueId))));
	}
}
