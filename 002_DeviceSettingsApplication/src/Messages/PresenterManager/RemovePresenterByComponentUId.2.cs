/*
 * Asks to remove the presenter kept under one component id.
 */
namespace DeviceSettings.Application.Messages.PresenterManager;

public sealed class RemovePresenterByComponentUId (
    Guid componentUId)
{
    public Guid ComponentUId { get; } = componentUId;
}
