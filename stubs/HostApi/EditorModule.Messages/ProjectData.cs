// Stand-in for the host editor's message data: project components, build trees and user errors.
using System.Collections.Immutable;
using EditorModule.Messages.Parameters;

namespace EditorModule.Messages
{
    /// <summary>A target (catalog) component: its description text and its nested components.</summary>
    public sealed class TargetComponent
    {
        public required string Content { get; init; }
        public IReadOnlyList<TargetComponent> Children { get; init; } = [];
    }

    /// <summary>A component of the user's project.</summary>
    public sealed class ProjectComponent
    {
        public required Guid UniqueId { get; init; }
    }

    /// <summary>Root of the tree a plug-in returns for a build.</summary>
    public abstract class BuildedProjectComponent;

    public sealed class BuildedStandardComponent : BuildedProjectComponent
    {
        public required Guid UniqueId { get; init; }
        public required string Name { get; init; }
        public ImmutableArray<BaseParameter> Parameters { get; init; } = [];
        public ImmutableArray<BuildedNestedComponent> Children { get; init; } = [];
    }

    /// <summary>Node below the root of a build tree.</summary>
    public abstract class BuildedNestedComponent;

    /// <summary>Build-tree node standing for a target component (by id) under an instance name.</summary>
    public sealed class NamedBuildedNestedComponent : BuildedNestedComponent
    {
        public required string Name { get; init; }
        public required string TargetComponentId { get; init; }
        public ImmutableArray<BaseParameter> Parameters { get; init; } = [];
        public ImmutableArray<BuildedNestedComponent> Children { get; init; } = [];
    }

    /// <summary>An error in the user's project that a plug-in reports, e.g. from a build.</summary>
    public sealed record UserProjectError(string Message, string Location, ErrorCode Code);

    public readonly record struct ErrorCode(ErrorCategory Category, int Code);

    public enum ErrorCategory
    {
        Project,
    }
}

// Kept apart from EditorModule.Messages: files that import it also use their own domain types
// named BaseParameter, Parameter and BitParameter.
namespace EditorModule.Messages.Parameters
{
    /// <summary>A built parameter value; null Value means "use the default".</summary>
    public abstract class BaseParameter
    {
        public string? Value { get; init; }
        public bool? IsSwitchableAsInput { get; init; }
    }

    /// <summary>Value of the channel with id <see cref="Id"/>.</summary>
    public sealed class Parameter : BaseParameter
    {
        public required int Id { get; init; }
        public string? DefaultValue { get; init; }
        public ImmutableArray<BaseParameter> ChildrenParameters { get; init; } = [];
    }

    /// <summary>Value of bit <see cref="BitNumber"/> of the bit-mask channel with id <see cref="BitmaskId"/>.</summary>
    public sealed class BitParameter : BaseParameter
    {
        public required int BitNumber { get; init; }
        public required int BitmaskId { get; init; }
    }
}
