// Part of the stand-in for the maker's functional library (FunctionalProgramming).
namespace FunctionalProgramming;

/// <summary>
/// Lifts of <see cref="Result{T}"/> operations onto <c>Task&lt;Result&lt;T&gt;&gt;</c>. A faulted
/// source task, or a callback that throws, yields a failure.
/// </summary>
public static class ResultExtensions
{
    public static async Task<Result<T>> Tap<T>(this Task<Result<T>> task, Action<T> action)
        => (await Await(task)).Tap(action);

    public static async Task<Result<T>> Tap<T>(this Task<Result<T>> task, Func<T, Task> action)
        => await (await Await(task)).Tap(action);

    public static async Task<Result<R>> Map<T, R>(this Task<Result<T>> task, Func<T, R> f)
        => (await Await(task)).Map(f);

    public static async Task<Result<R>> Bind<T, R>(this Task<Result<T>> task, Func<T, Task<Result<R>>> f)
    {
        var result = await Await(task);
        try
        {
            return await result.Match(f, error => Task.FromResult(Result<R>.Failure(error)));
        }
        catch (Exception ex) { return Result<R>.Failure(ex); }
    }

    public static async Task Match<T>(this Task<Result<T>> task, Func<T, Task> success, Func<Exception, Task> failure)
        => await (await Await(task)).Match(success, failure);

    /// <summary>Runs <paramref name="handler"/> only on failure.</summary>
    public static async Task MatchError<T>(this Task<Result<T>> task, Func<Exception, Task> handler)
        => await (await Await(task)).Match(_ => Task.CompletedTask, handler);

    /// <summary>Runs <paramref name="handler"/> only on failure; the result is passed on unchanged.</summary>
    public static async Task<Result<T>> OnFailure<T>(this Task<Result<T>> task, Func<Exception, Task> handler)
        => await (await Await(task)).OnFailure(handler);

    private static async Task<Result<T>> Await<T>(Task<Result<T>> task)
    {
        try { return await task; }
        catch (Exception ex) { return Result<T>.Failure(ex); }
    }
}
