// Part of the stand-in for the maker's functional library (FunctionalProgramming).
namespace FunctionalProgramming;

/// <summary>Basic constructors and helpers, meant for <c>using static FunctionalProgramming.Prelude</c>.</summary>
public static class Prelude
{
    /// <summary>Some(value); a null value gives None.</summary>
    public static Option<T> Some<T>(T value) => value;

    public static Option<Unit> Some() => Unit.Default;

    public static OptionNone None => default;

    /// <summary>Runs <paramref name="action"/>; a synchronous throw or a faulted task becomes a failure.</summary>
    public static async Task<Result<Unit>> TryCatch(Func<Task> action)
    {
        try
        {
            await action();
            return Result<Unit>.Success(Unit.Default);
        }
        catch (Exception ex) { return Result<Unit>.Failure(ex); }
    }

    /// <summary>Runs <paramref name="action"/>; a synchronous throw or a faulted task becomes a failure.</summary>
    public static async Task<Result<T>> TryCatch<T>(Func<Task<T>> action)
    {
        try { return Result<T>.Success(await action()); }
        catch (Exception ex) { return Result<T>.Failure(ex); }
    }

    /// <summary>Returns <paramref name="f"/> unchanged; gives a lambda its delegate type.</summary>
    public static Func<T, R> Fun<T, R>(Func<T, R> f) => f;

    /// <summary>Returns <paramref name="f"/> unchanged; gives a lambda its delegate type.</summary>
    public static Func<T1, T2, R> Fun<T1, T2, R>(Func<T1, T2, R> f) => f;
}
