// Stand-in for the host editor's message data: the commands the host sends to a component plug-in.
using EditorModule.Messages.CommandResults;
using EditorModule.Messages.CommandResults.OnlineMode;
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Commands
{
    /// <summary>The user added a component built from <see cref="TargetComponents"/> to the project folder <see cref="ComponentPath"/>.</summary>
    public sealed class CreateComponentCommand(IMessageChannel<CreateComponentResult> returnChannel)
        : ReturnAddressCommand<CreateComponentResult>(returnChannel)
    {
        public required Guid ComponentUId { get; init; }
        public required string ComponentName { get; init; }
        public required string ComponentPath { get; init; }
        public IReadOnlyList<TargetComponent> TargetComponents { get; init; } = [];
    }

    /// <summary>A project is loaded: restore the component from its files.</summary>
    public sealed class OpenComponentFromFileCommand(IMessageChannel<SuccessfulResult> returnChannel)
        : ReturnAddressCommand<SuccessfulResult>(returnChannel)
    {
        public required Guid ComponentUId { get; init; }
        public IReadOnlyList<string> FileNames { get; init; } = [];
        public IReadOnlyList<TargetComponent> TargetComponents { get; init; } = [];
    }

    public sealed class SaveComponentCommand(IMessageChannel<SuccessfulResult> returnChannel)
        : ReturnAddressCommand<SuccessfulResult>(returnChannel)
    {
        public required Guid ComponentUId { get; init; }
    }

    public sealed class BuildComponentCommand(IMessageChannel<BuildComponentResult> returnChannel)
        : ReturnAddressCommand<BuildComponentResult>(returnChannel)
    {
        public required Guid ComponentUId { get; init; }
    }

    public sealed class VerifyComponentCommand(IMessageChannel<SuccessfulResult> returnChannel)
        : ReturnAddressCommand<SuccessfulResult>(returnChannel)
    {
        public required Guid ComponentUId { get; init; }
    }

    /// <summary>Discard the component's unsaved changes.</summary>
    public sealed class RollbackComponentChangesCommand(IMessageChannel<RollbackComponentChangesResult> returnChannel)
        : ReturnAddressCommand<RollbackComponentChangesResult>(returnChannel)
    {
        public required Guid ComponentUId { get; init; }
    }

    /// <summary>The project is closed: forget every component.</summary>
    public sealed class ResetCommand(IMessageChannel<SuccessfulResult> returnChannel)
        : ReturnAddressCommand<SuccessfulResult>(returnChannel);
}

namespace EditorModule.Messages.Commands.OnlineMode
{
    public sealed class EnableOnlineModeCommand(IMessageChannel<EnableOnlineModeResult> returnChannel)
        : ReturnAddressCommand<EnableOnlineModeResult>(returnChannel);

    public sealed class DisableOnlineModeCommand(IMessageChannel<DisableOnlineModeResult> returnChannel)
        : ReturnAddressCommand<DisableOnlineModeResult>(returnChannel);
}
