/*
 * Presenter-manager query keyed by a component id, which is stored without validation.
 */
using System;

namespace DeviceSettings.Application.Messages.PresenterManager;
public sealed class GetPresenterByComponentUId
{
    public Guid ComponentUId { get; }

    public GetPresenterByComponentUId(Guid componentUId)
    {
        ComponentUId = componentUId;
    }
}
