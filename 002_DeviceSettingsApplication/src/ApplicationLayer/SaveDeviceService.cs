/*
 * Saves a device by loading it by component id, loading the parameters for its current
 * configurations and modes, and sending snapshots of both to the serializer with the device file
 * name. After that send, it asks the serializer whether the device with those parameter snapshots
 * counts as saved. Only on a true answer does it look up the editor presenter for the component
 * and send it a mark-as-saved message. The caller's return channel gets a success result at the
 * end of the chain either way.
 */
using AgentModel;
using AgentModel.Contract;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using DeviceSettings.Application.Messages.DevicePresenter;
using DeviceSettings.Application.Messages.PresenterManager;
using DeviceSettings.Application.Messages.Repositories;
using DeviceSettings.Application.Messages.Serializer;
using EditorModule.MessageSystem;
using FunctionalProgramming;

namespace DeviceSettings.Application.ApplicationLayer;

internal sealed class SaveDeviceService : ISaveDeviceService
{
    private readonly IRepositoryAgent<Device> _deviceRepository;
    private readonly IRepositoryAgent<BaseParameter> _parameterRepository;
    /// <summary>
    /// Resolved through the presenter-manager injection attribute and queried for the editor
    /// presenter that belongs to a component id.
    /// </summary>
    private readonly IReplyAgent _presenterManager;
    private readonly IReplyAgent<ISerializerMessage> _serializer;

    public SaveDeviceService(
        IRepositoryAgent<Device> deviceRepository,
        IRepositoryAgent<BaseParameter> parameterRepository,
        [InjectAgent(InjectingAgentType.PresenterManager)] IReplyAgent presenterManager,
        IReplyAgent<ISerializerMessage> serializer)
    {
        _deviceRepository = deviceRepository;
        _parameterRepository = parameterRepository;
        _presenterManager = presenterManager;
        _serializer = serializer;
    }

    /// <summary>
    /// Throws InvalidOperationException when no device matches the component id. The serialize,
    /// saved-check, presenter and reply steps all run inside the callback given to the parameter
    /// repository, so they see exactly the parameter set that the load produced.
    /// </summary>
    public Task SaveDeviceBy(Guid componentUId, IMessageChannel<SuccessfulResult> returnChannel)
    {
        // Each parameter is snapshotted twice: once while folding into the FList passed to
        // Serialize, and again through Select for the HasBeenSaved query.
        return _deviceRepository.Ask<Device>(new LoadDeviceByComponentUId(componentUId))
            .AsOption()
            .Match(
                device =>
                    _parameterRepository.Send(
                        new LoadParametersBySpecification(
                            new ParameterLocationSpecification(
                                device.ConfigurationGroups,
                                device.GetCurrentConfigurations(),
                                device.GetCurrentModes(),
                                device.UniqueId),
                            parameters => _serializer.Send(
                                    new Serialize(
                                        parameters.Aggregate(
                                            FList<BaseParameterSnapshot>.Empty,
                                            (list, parameter) => list.AddFirst(parameter.CreateSnapshot())),
                                        device.FileName,
                                        device.CreateSnapshot()))
                                .Then(
                                    () => _serializer.Ask<bool>(
                                        new HasBeenSaved(
                                            device.UniqueId,
                                            parameters.Select(p => p.CreateSnapshot()))))
                                .Then(
                                    hasBeenSaved => hasBeenSaved
                                        ? UpdateDevicePresenterBy(componentUId)
                                        : Task.CompletedTask)
                                .Then(() => returnChannel.Send(SuccessfulResult.Instance)))),
                () => throw new InvalidOperationException());
    }

    /// <summary>
    /// When no presenter is open for the component, a completed task is returned, so a save without
    /// an open editor still reaches the success reply.
    /// </summary>
    private Task UpdateDevicePresenterBy(Guid componentUId)
    {
        return _presenterManager
            .Ask<IAgent<IDeviceEditorPresenterMessage>>(new GetPresenterByComponentUId(componentUId))
            .AsOption()
            .Match(
                presenter => presenter.Send(new MarkAsSaved()),
                () => Task.CompletedTask);
    }
}
