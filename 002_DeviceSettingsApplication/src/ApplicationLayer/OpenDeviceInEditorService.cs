/*
 * Shows a stored device in the editor in two steps. ShowBy loads the device by component id along
 * with the parameters matching its active configurations and modes. It then asks the presenter
 * manager to add a presenter with the component name, the groups' current configurations and the
 * settings data, passing this agent as Self. When a DevicePresenterCreated message arrives, the
 * handler reloads the device and its active parameters and asks the serializer whether their
 * snapshots equal the saved state. If they do, it tells the new presenter to mark itself as saved.
 */
using AgentModel;
using AgentModel.Contract;
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using DeviceSettings.Application.Messages.DevicePresenter;
using DeviceSettings.Application.Messages.PresenterManager;
using DeviceSettings.Application.Messages.Repositories;
using DeviceSettings.Application.Messages.Serializer;
using FunctionalProgramming;

namespace DeviceSettings.Application.ApplicationLayer;

/// <summary>
/// Runs as an agent. The base class receives the error handler and log agent, and the constructor
/// registers the DevicePresenterCreated handler so creation notifications reach Handle.
/// </summary>
internal sealed class OpenDeviceInEditorService : BaseAgent, IOpenDeviceInEditorService
{
    private readonly IRepositoryAgent<Domain.Device.Device>  _deviceRepository;
    private readonly IRepositoryAgent<Domain.Parameter.BaseParameter>     _parameterRepository;
    /// <summary>
    /// Untyped agent selected by the PresenterManager injection attribute; it receives
    /// AddNewDevicePresenter.
    /// </summary>
    private readonly IAgent                                  _presenterManager;
    /// <summary>
    /// Used only in Handle, to compare parameter snapshots with the saved file.
    /// </summary>
    private readonly IReplyAgent<ISerializerMessage>         _serializer;

    public OpenDeviceInEditorService(IAgent<Exception> errorHandler, 
                                     IAgent<LogMessage> logAgent, 
                                     IRepositoryAgent<Domain.Device.Device> deviceRepository, 
                                     IRepositoryAgent<Domain.Parameter.BaseParameter> parameterRepository,
                                     [InjectAgent(InjectingAgentType.PresenterManager)]IAgent presenterManager, 
                                     IReplyAgent<ISerializerMessage> serializer)
     : base(errorHandler, logAgent)
    {
        _deviceRepository    = deviceRepository;
        _parameterRepository = parameterRepository;
        _presenterManager   = presenterManager;
        _serializer         = serializer;
        
        RegisterHandler<DevicePresenterCreated>(Handle);
    }

    /// <summary>
    /// Throws InvalidOperationException when no device is stored for the component id. The
    /// parameter request is an Ask whose callback does nothing, and the parameters used come from
    /// its reply. Every group is passed to the presenter, because the Choose selector always
    /// returns Some.
    /// </summary>
    public Task ShowBy(Guid componentUId)
    {
        return _deviceRepository.Ask<Domain.Device.Device>(new LoadDeviceByComponentUId(componentUId)).AsOption()
                                  .Match(device => _parameterRepository.Ask<FList<Domain.Parameter.BaseParameter>>(new LoadParametersBySpecification(new ParameterLocationSpecification(device.ConfigurationGroups, 
                                                                                                                                                                              device.GetCurrentConfigurations(), 
                                                                                                                                                                              device.GetCurrentModes(), 
                                                                                                                                                                              device.UniqueId), 
                                                                                                                                                     _ => Task.CompletedTask)).AsOption()
                                                                          .Tap(parameters => _presenterManager.Send(new AddNewDevicePresenter(device.ProjectComponentUId, 
                                                                                                                                              device.ComponentName, 
                                                                                                                                              device.ConfigurationGroups.Choose(group => Prelude.Some(Translator.From(group, device.GetCurrentConfigurationBy(group.Id)))),
                                                                                                                                              CreateSettingsData(device, parameters).ToFList(), 
                                                                                                                                              Self))),
                                  () => throw new InvalidOperationException());
    }

    /// <summary>
    /// Device and parameters are loaded again rather than carried over from ShowBy, so the check
    /// uses current repository state, and a missing device throws InvalidOperationException. Here
    /// the parameters arrive through the LoadParametersBySpecification callback. MarkAsSaved is
    /// sent only when the serializer replies true, and a false reply leaves the presenter unmarked.
    /// </summary>
    private Task Handle(DevicePresenterCreated e)
    {
        return _deviceRepository.Ask<Domain.Device.Device>(new LoadDeviceByComponentUId(e.ComponentUId)).AsOption()
                                  .Match(device => _parameterRepository.Send(new LoadParametersBySpecification(new ParameterLocationSpecification(device.ConfigurationGroups, 
                                                                                                                                                  device.GetCurrentConfigurations(), 
                                                                                                                                                  device.GetCurrentModes(), 
                                                                                                                                                  device.UniqueId),
                                                                                                               parameters => _serializer.Ask<bool>(new HasBeenSaved(device.UniqueId, parameters.Select(p => p.CreateSnapshot())))
                                                                                                                                        .AsOption()
                                                                                                                                        .Where(hasBeenSaved => hasBeenSaved)
                                                                                                                                        .Tap(_ => e.DevicePresenter.Send(new MarkAsSaved()))
                                                                                                                                        .Ignore())),
                                           () => throw new InvalidOperationException());
    }

    /// <summary>
    /// Yields lazily, in this order: for each group, its group-level data and then the data of its
    /// current configuration only, followed by one item per current mode, looked up among all
    /// device modes. ShowBy materialises the sequence with ToFList; enumerating it twice would
    /// translate everything twice.
    /// </summary>
    private static IEnumerable<SettingsData> CreateSettingsData(Domain.Device.Device device, FList<Domain.Parameter.BaseParameter> allParameters)
    {
        foreach (var group in device.ConfigurationGroups)
        {
            foreach (var data in Translator.From(group, allParameters))
                yield return data;

            var configuration = device.GetCurrentConfigurationBy(group.Id);

            foreach (var data in Translator.From(configuration,
                                                 group.Id,
                                                 allParameters))
                yield return data;
        }

        foreach (var mode in device.GetCurrentModes())
            yield return Translator.From(mode, allParameters, device.Modes);
    }
}
