// Part of the stand-in for the maker's functional library (FunctionalProgramming).
namespace FunctionalProgramming;

/// <summary>Postfix helpers on any value.</summary>
public static class ValueExtensions
{
    /// <summary>A completed task holding <paramref name="value"/>.</summary>
    public static Task<T> AsTask<T>(this T value) => Task.FromResult(value);

    public static R Apply<T1, T2, R>(this (T1, T2) tuple, Func<T1, T2, R> f) => f(tuple.Item1, tuple.Item2);

    /// <summary>Runs <paramref name="mutate"/> on <paramref name="value"/> and returns the same instance.</summary>
    public static T With<T>(this T value, Action<T> mutate)
    {
        mutate(value);
        return value;
    }
}
