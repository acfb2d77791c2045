/*
 * Command holding a parameter's expanded state; its constructor is private, so instances come only
 * from AsExpanded or AsCollapsed.
 */
using AgentModel;

namespace DeviceSettings.Application.Domain.Parameter.Commands;

internal sealed class UpdateExpanding : AggregateCommand
{
    private UpdateExpanding(bool isExpanded) => IsExpanded = isExpanded;

    public bool IsExpanded { get; }

    public static UpdateExpanding AsExpanded() => new(isExpanded: true);

    public static UpdateExpanding AsCollapsed() => new(isExpanded: false);
}
