// Part of the stand-in for the maker's functional library (FunctionalProgramming).
namespace FunctionalProgramming;

/// <summary>
/// The outcome of a computation: a value, or the exception that stopped it. Exceptions thrown by
/// the callbacks of Map, Tap and Bind become failures instead of escaping.
/// </summary>
public sealed class Result<T>
{
    private readonly T _value;
    private readonly Exception? _error;

    private Result(T value, Exception? error)
    {
        _value = value;
        _error = error;
    }

    internal static Result<T> Success(T value) => new(value, null);

    internal static Result<T> Failure(Exception error) => new(default!, error ?? throw new ArgumentNullException(nameof(error)));

    public R Match<R>(Func<T, R> success, Func<Exception, R> failure)
        => _error is null ? success(_value) : failure(_error);

    internal Result<R> Map<R>(Func<T, R> f)
    {
        if (_error is not null) return Result<R>.Failure(_error);
        try { return Result<R>.Success(f(_value)); }
        catch (Exception ex) { return Result<R>.Failure(ex); }
    }

    /// <summary>Combines two successes with <paramref name="combine"/>; the first failure wins.</summary>
    public Result<R> Map<U, R>(Result<U> other, Func<T, U, R> combine)
    {
        if (_error is not null) return Result<R>.Failure(_error);
        return other.Map(otherValue => combine(_value, otherValue));
    }

    public Result<T> Tap(Action<T> action)
    {
        if (_error is not null) return this;
        try
        {
            action(_value);
            return this;
        }
        catch (Exception ex) { return Failure(ex); }
    }

    public async Task<Result<T>> Tap(Func<T, Task> action)
    {
        if (_error is not null) return this;
        try
        {
            await action(_value);
            return this;
        }
        catch (Exception ex) { return Failure(ex); }
    }

    /// <summary>Runs <paramref name="handler"/> only on failure; the result is passed on unchanged.</summary>
    public async Task<Result<T>> OnFailure(Func<Exception, Task> handler)
    {
        if (_error is not null) await handler(_error);
        return this;
    }
}
