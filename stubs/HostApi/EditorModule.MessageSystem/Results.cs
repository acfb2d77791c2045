// Stand-in for the host editor's message system: the results a plug-in sends back for a command.
namespace EditorModule.MessageSystem;

/// <summary>Anything that can answer a command.</summary>
public abstract class CommandResult;

/// <summary>The command succeeded; specific commands answer with a subclass carrying data.</summary>
public class SuccessfulResult : CommandResult
{
    public static SuccessfulResult Instance { get; } = new();

    protected SuccessfulResult() { }
}

/// <summary>The command failed.</summary>
public abstract class ErrorResult : CommandResult;

/// <summary>The command failed with an unexpected exception.</summary>
public sealed class SystemErrorResult(Exception exception) : ErrorResult
{
    public Exception Exception { get; } = exception ?? throw new ArgumentNullException(nameof(exception));
}
