/*
 * Sends a device and its parameters to the serializer agent and reports back on a channel the
 * caller supplies. The device is loaded by component UId, and its parameters are loaded for its
 * configuration groups and its current configurations and modes. Snapshots of both, plus the
 * device's file name, go to the serializer in a Serialize message. The serializer is then asked
 * whether the device has been saved, and only a true answer sends MarkAsSaved to the component's
 * editor presenter, when one exists.
 */
using AgentModel;
using AgentModel.Contract;
using DeviceSettings.Application.Domain;
using DeviceSettings.Application.Messages.DevicePresenter;
using DeviceSettings.Application.Messages.PresenterManager;
using DeviceSettings.Application.Messages.Repositories;
using DeviceSettings.Application.Messages.Serializer;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using System.Diagnostics.CodeAnalysis;

namespace DeviceSettings.Application.ApplicationLayer;

internal sealed class SaveDeviceService : ISaveDeviceService
{
    private readonly IRepositoryAgent<Device> _deviceRepository;
    private readonly IRepositoryAgent<Parameter> _parameterRepository;
    /// <summary>
    /// Chosen by the PresenterManager tag on its constructor parameter; used only to find the
    /// component's presenter after a confirmed save.
    /// </summary>
    private readonly IReplyAgent _presenterManager;
    private readonly IReplyAgent<ISerializerMessage> _serializer;

    public SaveDeviceService(IRepositoryAgent<Device> deviceRepository,
                             IRepositoryAgent<Parameter> parameterRepository,
                             [InjectAgent(InjectingAgentType.PresenterManager)] IReplyAgent presenterManager,
                             IReplyAgent<ISerializerMessage> serializer)
    {
        _deviceRepository = deviceRepository;
        _parameterRepository = parameterRepository;
        _presenterManager = presenterManager;
        _serializer = serializer;
    }

    /// <summary>
    /// A missing device or parameter list throws InvalidOperationException inside Match, and
    /// nothing is sent on returnChannel. Otherwise SuccessfulResult is sent whether or not
    /// HasBeenSaved answered true.
    /// </summary>
    [SuppressMessage("Style", "VSTHRD200:Используйте суффикс \"Async\" для имен асинхронных методов", Justification = "Данный метод непосредственно реализует интерфейсный контракт")]
    public Task SaveDeviceBy(Guid componentUId, IMessageChannel<SuccessfulResult> returnChannel) =>
        _deviceRepository.Ask<Device>(new LoadDeviceByComponentUId(componentUId))
                         .AsOption()
                         .Match
                          (
                             async device =>
                             {
                                 // Builds the parameter query from the device's configuration
                                 // groups, its current configurations and modes, and its UniqueId.
                                 var parameterLocationSpecification = new ParameterLocationSpecification
                                 (device.ConfigurationGroups,
                                  device.GetCurrentConfigurations(),
                                  device.GetCurrentModes(),
                                  device.UniqueId);

                                 await _parameterRepository.Ask<FList<Parameter>>(new LoadParametersBySpecification(parameterLocationSpecification))
                                                           .AsOption()
                                                           .Match
                                                            (
                                                               async parameters =>
                                                               {
                                                                   // The Serialize snapshots are folded from an empty
                                                                   // FList with AddFirst, while HasBeenSaved gets a
                                                                   // separate Select in the loaded order, so
                                                                   // CreateSnapshot runs twice for each parameter. This
                                                                   // send is awaited before the check is asked.
                                                                   await _serializer.Send
                                                                     (
                                                                        new Serialize
                                                                        (
                                                                           parameters.Aggregate(FList<ParameterSnapshot>.Empty,
                                                                                                (list, parameter) => list.AddFirst(parameter.CreateSnapshot())),
                                                                            device.FileName,
                                                                            device.CreateSnapshot()
                                                                        )
                                                                     );

                                                                   // Only a true answer updates the presenter; false
                                                                   // goes straight to the reply.
                                                                   if(await _serializer.Ask<bool>(new HasBeenSaved(device.UniqueId, parameters.Select(p => p.CreateSnapshot()))))
                                                                       await UpdateDevicePresenterBy(componentUId);

                                                                   await returnChannel.Send(SuccessfulResult.Instance);
                                                               },
                                                               () => throw new InvalidOperationException()
                                                            );
                             },
                             () => throw new InvalidOperationException()
                          );

    /// <summary>
    /// Asks the presenter manager for this component's presenter. When none is returned, the task
    /// completes without sending anything, so a component without a presenter still finishes the
    /// save normally.
    /// </summary>
    private Task UpdateDevicePresenterBy(Guid componentUId) =>
        _presenterManager.Ask<IAgent<IDeviceEditorPresenterMessage>>(new GetPresenterByComponentUId(componentUId))
                         .AsOption()
                         .Match(presenter => presenter.Send(new MarkAsSaved()),
                                () => Task.CompletedTask);
}
