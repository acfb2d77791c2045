// Part of the stand-in for the maker's functional library (FunctionalProgramming).
namespace FunctionalProgramming;

/// <summary>
/// Conversions into <see cref="Option{T}"/> and the lifts of Option operations onto
/// <c>Task&lt;Option&lt;T&gt;&gt;</c>, so an asynchronous chain can go on after an awaited step.
/// </summary>
public static class OptionExtensions
{
    /// <summary>null gives None, anything else Some (works for interfaces too, unlike the implicit conversion).</summary>
    public static Option<T> AsOption<T>(this T? value) => value!;

    public static async Task<Option<T>> AsOption<T>(this Task<T?> task) => await task;

    /// <summary>Awaits the task; Some(Unit) once it has completed.</summary>
    public static async Task<Option<Unit>> AsOption(this Task task)
    {
        await task;
        return Unit.Default;
    }

    /// <summary>Postfix form of <see cref="Prelude.Some{T}(T)"/>.</summary>
    public static Option<T> Some<T>(this T value) => value;

    public static async Task<Option<T>> Tap<T>(this Task<Option<T>> task, Action<T> action)
        => (await task).Tap(action);

    public static async Task<Option<T>> Tap<T>(this Task<Option<T>> task, Func<T, Task> action)
        => await (await task).Tap(action);

    public static async Task<Option<R>> Map<T, R>(this Task<Option<T>> task, Func<T, R> f)
        => (await task).Map(f);

    public static async Task<Option<T>> Where<T>(this Task<Option<T>> task, Func<T, bool> predicate)
        => (await task).Where(predicate);

    public static async Task<Option<T>> IfNone<T>(this Task<Option<T>> task, Func<Task> action)
    {
        var option = await task;
        await option.Match(_ => Task.CompletedTask, action);
        return option;
    }

    /// <summary>Runs the action once the option is known, whether Some or None.</summary>
    public static async Task MatchAll<T>(this Task<Option<T>> task, Action action)
    {
        await task;
        action();
    }

    /// <summary>Runs the action once the option is known, whether Some or None.</summary>
    public static async Task MatchAll<T>(this Task<Option<T>> task, Func<Task> action)
    {
        await task;
        await action();
    }

    public static async Task Match<T>(this Task<Option<T>> task, Func<T, Task> some, Func<Task> none)
        => await (await task).Match(some, none);


    public static async Task<Result<T>> ToResult<T>(this Task<Option<T>> task, Func<Exception> error)
    {
        try { return (await task).ToResult(error); }
        catch (Exception ex) { return Result<T>.Failure(ex); }
    }
}
