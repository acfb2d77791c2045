/*
 * Asks for the presenter kept under one component id.
 */
namespace DeviceSettings.Application.Messages.PresenterManager;

public sealed class GetPresenterByComponentUId (Guid componentUId)
{
    public Guid ComponentUId { get; } = componentUId;
}
