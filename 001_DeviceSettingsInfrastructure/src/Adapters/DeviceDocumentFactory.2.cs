using System;
using System.Threading.Tasks;
using DeviceSettings.Application;
using DeviceSettings.Application.ApplicationLayer;
using DeviceSettings.Application.Messages.PresenterManager;
using DeviceSettings.Infrastructure.Adapters.Presenters;
using AgentModel.Contract;
using EditorModule.MessageSystem;
using UniformResourceName;

namespace DeviceSettings.Infrastructure.Adapters;

internal sealed class DeviceDocumentFactory : IDocumentFactoryV2
{
    private readonly IReplyAgent _presenterManager;
    private readonly IOpenDeviceInEditorService _openDeviceInEditorService;

    public DeviceDocumentFactory(
        [InjectAgent(InjectingAgentType.DeviceSettingsInfrastructurePresenters)]
        IReplyAgent presenterManager,
        IOpenDeviceInEditorService openDeviceInEditorService
    )
    {
        _presenterManager = presenterManager;
        _openDeviceInEditorService = openDeviceInEditorService;
    }

    public Urn DocumentUrn { get; } = Urn.FromNss(DeviceSettings.Application.Constants.PluginName);

    /// <summary>
    /// Opens the device in the editor before asking for its presenter, so that the presenter
    /// manager has registered it by the time the lookup runs.
    /// </summary>
    public async Task<TabDocument> CreateDocument(Guid componentUId)
    {
        await _openDeviceInEditorService.ShowBy(componentUId);
        // Throws when no presenter is registered for the component, instead of returning a null
        // document.
        return await _presenterManager.Ask<DeviceEditorPresenter>(new GetPresenterByComponentUId(componentUId))
               ?? throw new InvalidOperationException();
    }

    [Obsolete("см. DocumentUrn")]
    public Urn PluginUrn => DocumentUrn;

    /// <summary>
    /// The explicit interface member forwards to the public property so both paths return the same
    /// URN.
    /// </summary>
    Urn IDocumentFactoryV2.DocumentUrn => DocumentUrn;
}
