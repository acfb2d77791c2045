/*
 * Shows a stored device in the editor. ShowBy loads the device and the parameters of its current
 * configurations and modes, and turns them into group and settings data. It then asks the
 * presenter manager to add a presenter, passing this agent as Self. When a DevicePresenterCreated
 * message arrives, the registered handler reloads the same device and parameters. It asks the
 * serializer whether their snapshots match the saved state and marks the presenter as saved only
 * on a true answer. Both paths throw InvalidOperationException when the device or its parameters
 * cannot be loaded.
 */
using AgentModel;
using AgentModel.Contract;
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Domain;
using DeviceSettings.Application.Domain.DeviceEditors;
using DeviceSettings.Application.Messages.DevicePresenter;
using DeviceSettings.Application.Messages.PresenterManager;
using DeviceSettings.Application.Messages.Repositories;
using DeviceSettings.Application.Messages.Serializer;
using FunctionalProgramming;

namespace DeviceSettings.Application.ApplicationLayer;

internal sealed class OpenDeviceInEditorService : BaseAgent, IOpenDeviceInEditorService
{
    public OpenDeviceInEditorService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Device> deviceRepository,
        IRepositoryAgent<Parameter> parameterRepository,
        [InjectAgent(InjectingAgentType.PresenterManager)] IAgent presenterManager,
        IReplyAgent<ISerializerMessage> serializer) : base(errorHandler, logAgent)
    {
        _deviceRepository = deviceRepository;
        _parameterRepository = parameterRepository;
        _presenterManager = presenterManager;
        _serializer = serializer;

        // Routes DevicePresenterCreated messages to the private Handle method below.
        RegisterHandler<DevicePresenterCreated>(Handle);
    }

    private readonly IRepositoryAgent<Device> _deviceRepository;
    private readonly IRepositoryAgent<Parameter> _parameterRepository;
    private readonly IAgent _presenterManager;
    private readonly IReplyAgent<ISerializerMessage> _serializer;

    public Task ShowBy(Guid componentUId)
    {
        Option<Device> deviceOption = _deviceRepository.Ask<Device>(new LoadDeviceByComponentUId(componentUId)).AsOption();

        return deviceOption.Match(
            async device =>
            {
                // The specification limits loading to parameters of the device's current
                // configurations and modes, identified by the device's UniqueId.
                var locationSpecification = new ParameterLocationSpecification(
                    device.ConfigurationGroups,
                    device.GetCurrentConfigurations(),
                    device.GetCurrentModes(),
                    device.UniqueId);

                await _parameterRepository.Ask<FList<Parameter>>(new LoadParametersBySpecification(locationSpecification))
                    .AsOption()
                    .Match(
                        parameters =>
                        {
                            // Choose with a selector that always returns Some keeps every group,
                            // pairing each group with its current configuration.
                            FList<ConfigurationGroupData> groupsData =
                                device.ConfigurationGroups.Choose(
                                    (ConfigurationGroup @group) => Prelude.Some(Translator.From(@group, device.GetCurrentConfigurationBy(@group.Id))));
                            IEnumerable<SettingsData> settingsData = CreateSettingsData(device, parameters);

                            // settingsData is a lazy sequence. ToFList runs CreateSettingsData
                            // here, exactly once.
                            _presenterManager.Send(
                                new AddNewDevicePresenter(
                                    device.ProjectComponentUId,
                                    device.ComponentName,
                                    groupsData,
                                    settingsData.ToFList(),
                                    Self));
                        },
                        () => throw new InvalidOperationException());
            },
            () => throw new InvalidOperationException());
    }

    private Task Handle(DevicePresenterCreated e)
    {
        return _deviceRepository.Ask<Device>(new LoadDeviceByComponentUId(e.ComponentUId)).AsOption().Match(
            device =>
            {
                return _parameterRepository.Ask<FList<Parameter>>(new LoadParametersBySpecification(
                    new ParameterLocationSpecification(
                        device.ConfigurationGroups,
                        device.GetCurrentConfigurations(),
                        device.GetCurrentModes(),
                        device.UniqueId))).AsOption().Match(
                    parameters =>
                    {
                        // A false or missing answer leaves the presenter unmarked. Ignore discards
                        // the option's value.
                        return _serializer.Ask<bool>(
                                new HasBeenSaved(device.UniqueId,
                                    parameters.Select(p => p.CreateSnapshot())))
                            .AsOption().Where(hasBeenSaved => hasBeenSaved)
                            .Tap(_ => e.DevicePresenter.Send(new MarkAsSaved()))
                            .Ignore();
                    },
                    () => throw new InvalidOperationException());
            },
            () => throw new InvalidOperationException());
    }

    /// <summary>
    /// Output order: for each group, its own settings come first, then those of its current
    /// configuration. After all groups, one entry follows per current mode, each resolved against
    /// the device's full mode list.
    /// </summary>
    private static IEnumerable<SettingsData> CreateSettingsData(
        Device device,
        FList<Parameter> allParameters)
    {
        foreach(ConfigurationGroup group in device.ConfigurationGroups)
        {
            foreach(SettingsData data in Translator.From(group, allParameters))
            {
                yield return data;
            }

            Configuration configuration = device.GetCurrentConfigurationBy(group.Id);

            foreach(SettingsData data in Translator.From(configuration, group.Id, allParameters))
            {
                yield return data;
            }
        }

        foreach(InputOutputMode mode in device.GetCurrentModes())
        {
            yield return Translator.From(mode, allParameters, device.Modes);
        }
    }
}
