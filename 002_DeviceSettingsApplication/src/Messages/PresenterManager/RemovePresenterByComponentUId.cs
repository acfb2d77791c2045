/*
 * Presenter-manager request naming, by component id, the presenter to remove; Guid.Empty is not
 * rejected.
 */
using FunctionalProgramming;
using System;

namespace DeviceSettings.Application.Messages.PresenterManager;
public sealed class RemovePresenterByComponentUId
{
    public Guid ComponentUId { get; }

    public RemovePresenterByComponentUId(Guid componentUId)
    {
        ComponentUId = componentUId;
    }
}
