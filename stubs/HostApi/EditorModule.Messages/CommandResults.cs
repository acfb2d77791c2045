// Stand-in for the host editor's message data: the results a component plug-in answers commands with.
using System.Collections.Immutable;
using System.Threading.Channels;
using EditorModule.Messages.OnlineMode;
using EditorModule.MessageSystem;

namespace EditorModule.Messages.CommandResults
{
    public sealed class CreateComponentResult : SuccessfulResult
    {
        public required ProjectComponent Component { get; init; }
        /// <summary>Files the plug-in wrote for the component.</summary>
        public IReadOnlyList<string> FileNames { get; init; } = [];
    }

    public sealed class OpenComponentFromFileResult : SuccessfulResult
    {
        public required ProjectComponent Component { get; init; }
    }

    public sealed class BuildComponentResult : SuccessfulResult
    {
        public required BuildedProjectComponent BuildedComponent { get; init; }
    }

    public sealed class RollbackComponentChangesResult : SuccessfulResult
    {
        public required ProjectComponent Component { get; init; }
    }

    /// <summary>The command failed because of errors in the user's project.</summary>
    public sealed class UserProjectErrorResult(ImmutableArray<UserProjectError> errors, string pluginName, string componentName) : ErrorResult
    {
        public ImmutableArray<UserProjectError> Errors { get; } = errors;
        public string PluginName { get; } = pluginName;
        public string ComponentName { get; } = componentName;
    }
}

namespace EditorModule.Messages.CommandResults.OnlineMode
{
    /// <summary>Components taking part in online mode, their breakpoints and the channel for live values.</summary>
    public sealed class EnableOnlineModeResult : SuccessfulResult
    {
        public ImmutableArray<Guid> ComponentUIds { get; init; } = [];
        public ImmutableArray<Breakpoint> Breakpoints { get; init; } = [];
        public required Channel<OnlineVariable> VariableChannel { get; init; }
    }

    public sealed class DisableOnlineModeResult : SuccessfulResult;
}
