// Part of the stand-in for the maker's functional library (FunctionalProgramming).
using System.Collections;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;

namespace FunctionalProgramming;

/// <summary>
/// An immutable list (reference type). Every change returns a new list and leaves this one as it
/// was. Supports collection expressions through <see cref="FList.CreateRange{T}"/>.
/// </summary>
[CollectionBuilder(typeof(FList), nameof(FList.CreateRange))]
public sealed class FList<T> : IEnumerable<T>
{
    private readonly ImmutableList<T> _items;

    internal FList(ImmutableList<T> items) => _items = items;

    public static FList<T> Empty { get; } = new(ImmutableList<T>.Empty);

    public bool IsEmpty => _items.IsEmpty;

    /// <summary>The first element; throws on an empty list.</summary>
    public T Head => _items.IsEmpty ? throw new InvalidOperationException("The list is empty.") : _items[0];

    public FList<T> AddFirst(T item) => new(_items.Insert(0, item));

    public FList<T> AddLast(T item) => new(_items.Add(item));

    /// <summary>Puts <paramref name="items"/>, in their own order, in front of this list.</summary>
    public FList<T> AddRangeFirst(IEnumerable<T> items) => new(_items.InsertRange(0, items));

    public FList<T> AddRangeLast(IEnumerable<T> items) => new(_items.AddRange(items));

    public FList<T> RemoveAll(Func<T, bool> predicate) => new(_items.RemoveAll(item => predicate(item)));

    public FList<T> Concat(IEnumerable<T> other) => AddRangeLast(other);

    public FList<TResult> OfType<TResult>() => new(ImmutableList.CreateRange(Enumerable.OfType<TResult>(_items)));

    public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>Factory for <see cref="FList{T}"/>; also the builder for collection expressions.</summary>
public static class FList
{
    public static FList<T> CreateRange<T>(params ReadOnlySpan<T> items)
        => items.IsEmpty ? FList<T>.Empty : new(ImmutableList.Create(items));
}

/// <summary>List operations on <see cref="FList{T}"/> that return an FList rather than a lazy sequence.</summary>
public static class FListExtensions
{
    public static FList<T> Where<T>(this FList<T> list, Func<T, bool> predicate)
        => new(ImmutableList.CreateRange(Enumerable.Where(list, predicate)));

    public static FList<R> Select<T, R>(this FList<T> list, Func<T, R> selector)
        => new(ImmutableList.CreateRange(Enumerable.Select(list, selector)));

    /// <summary>Keeps the values of the Somes, in order, and drops the Nones.</summary>
    public static FList<R> Choose<T, R>(this FList<T> list, Func<T, Option<R>> chooser)
    {
        var builder = ImmutableList.CreateBuilder<R>();
        foreach (var item in list)
            chooser(item).Tap(builder.Add);
        return new(builder.ToImmutable());
    }
}

/// <summary>Helpers on any sequence.</summary>
public static class EnumerableExtensions
{
    public static FList<T> ToFList<T>(this IEnumerable<T> source)
        => source as FList<T> ?? new(ImmutableList.CreateRange(source));

    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source)
            action(item);
    }

    /// <summary>Runs <paramref name="action"/> for each item in order, awaiting each before the next.</summary>
    public static async Task ForEach<T>(this IEnumerable<T> source, Func<T, Task> action)
    {
        foreach (var item in source)
            await action(item);
    }
}
