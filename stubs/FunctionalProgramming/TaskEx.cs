// Part of the stand-in for the maker's functional library (FunctionalProgramming).
namespace FunctionalProgramming;

/// <summary>
/// Task helpers. <see cref="AsTask{T}(T)"/> is an ordinary static method, meant to be called
/// unqualified through <c>using static FunctionalProgramming.TaskEx</c>; the postfix
/// <c>x.AsTask()</c> is <see cref="ValueExtensions.AsTask{T}(T)"/>.
/// </summary>
public static class TaskEx
{
    public static Task<T> AsTask<T>(T value) => Task.FromResult(value);

    public static async Task Then(this Task task, Func<Task> next)
    {
        await task;
        await next();
    }

    public static async Task<R> Then<R>(this Task task, Func<Task<R>> next)
    {
        await task;
        return await next();
    }

    public static async Task<R> Then<R>(this Task task, Func<R> next)
    {
        await task;
        return next();
    }

    public static async Task Then<T>(this Task<T> task, Func<T, Task> next) => await next(await task);

    public static async Task<R> Then<T, R>(this Task<T> task, Func<T, R> next) => next(await task);

    public static async Task<R> Then<T, R>(this Task<T> task, Func<T, Task<R>> next) => await next(await task);

    /// <summary>Completes when <paramref name="task"/> does, dropping any value.</summary>
    public static async Task Ignore(this Task task) => await task;

    /// <summary>Runs <paramref name="body"/> and disposes <paramref name="resource"/> once it has completed.</summary>
    public static async Task UsingAsync<TDisposable>(this TDisposable resource, Func<TDisposable, Task> body)
        where TDisposable : IAsyncDisposable
    {
        await using (resource)
            await body(resource);
    }
}
