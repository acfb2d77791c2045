/*
 * Produces the editor tab for a device in two awaited steps. It first asks the open-device service
 * to show the component, then asks the presenter manager agent for that component's presenter and
 * returns it as the tab document.
 */
using System.Threading.Tasks;
using AgentModel.Contract;
using DeviceSettings.Application;
using DeviceSettings.Application.Messages.PresenterManager;
using DeviceSettings.Application.ApplicationLayer;
using DeviceSettings.Infrastructure.Adapters.Presenters;
using EditorModule.MessageSystem;
using UniformResourceName;

namespace DeviceSettings.Infrastructure.Adapters;

internal sealed partial class DeviceDocumentFactory(
    [InjectAgent(InjectingAgentType.PresenterManager)]
    IReplyAgent presenterManager,
    IOpenDeviceInEditorService openDeviceInEditorService) : IDocumentFactoryV2
{
    public Urn DocumentUrn { get; } = Urn.FromNss(Constants.PluginName);
    
    public async Task<TabDocument> CreateDocument(System.Guid componentUId)
    {
        await openDeviceInEditorService.ShowBy(componentUId);
        var presenter = await presenterManager.Ask<DeviceEditorPresenter>(
            new GetPresenterByComponentUId(componentUId));

        // A null reply means no presenter is stored for the id, so it becomes an
        // InvalidOperationException instead of a null tab.
        return presenter ?? throw new System.InvalidOperationException();
    }
}
