// Part of the stand-in for the maker's functional library (FunctionalProgramming).
namespace FunctionalProgramming;

/// <summary>
/// An optional value. A struct whose default is None; null never counts as a value, so
/// converting or mapping to null gives None.
/// </summary>
public readonly struct Option<T> : IEquatable<Option<T>>
{
    private readonly T _value;
    private readonly bool _isSome;

    internal Option(T value)
    {
        _value = value;
        _isSome = value is not null;
    }

    public static implicit operator Option<T>(T? value) => new(value!);

    public static implicit operator Option<T>(OptionNone none) => default;

    public R Match<R>(Func<T, R> some, Func<R> none) => _isSome ? some(_value) : none();

    public void Match(Action<T> some, Action none)
    {
        if (_isSome) some(_value);
        else none();
    }

    /// <summary>Runs the action whether the option is Some or None.</summary>
    public void MatchAll(Action action) => action();

    /// <summary>Runs the action whether the option is Some or None.</summary>
    public Task MatchAll(Func<Task> action) => action();

    public T Unwrap() => _isSome ? _value : throw new InvalidOperationException("The option is None.");

    public T GetOrElse(Func<T> fallback) => _isSome ? _value : fallback();

    public Option<T> ThrowIfNone<TException>() where TException : Exception, new()
        => _isSome ? this : throw new TException();

    public Option<T> IfNone(Action action)
    {
        if (!_isSome) action();
        return this;
    }

    public void Ignore() { }

    /// <summary>Some becomes Success; None becomes Failure with the exception made (or thrown) by <paramref name="error"/>.</summary>
    public Result<T> ToResult(Func<Exception> error)
    {
        if (_isSome) return Result<T>.Success(_value);
        try { return Result<T>.Failure(error()); }
        catch (Exception ex) { return Result<T>.Failure(ex); }
    }

    public Option<R> Map<R>(Func<T, R> f) => _isSome ? new Option<R>(f(_value)) : default;

    public async Task<Option<R>> Map<R>(Func<T, Task<R>> f) => _isSome ? new Option<R>(await f(_value)) : default;

    public Option<R> Bind<R>(Func<T, Option<R>> f) => _isSome ? f(_value) : default;

    /// <summary>Same as Map; lets a lambda whose result type is fixed by a cast be bound without type arguments.</summary>
    public Option<R> Bind<R>(Func<T, R> f) => Map(f);

    public Option<T> Where(Func<T, bool> predicate) => _isSome && predicate(_value) ? this : default;

    public Option<T> Tap(Action<T> action)
    {
        if (_isSome) action(_value);
        return this;
    }

    public async Task<Option<T>> Tap(Func<T, Task> action)
    {
        if (_isSome) await action(_value);
        return this;
    }

    /// <summary>None does nothing; Some runs <paramref name="then"/> or <paramref name="otherwise"/> by the predicate.</summary>
    public void IfElse(Func<T, bool> predicate, Action<T> then, Action<T> otherwise)
    {
        if (!_isSome) return;
        if (predicate(_value)) then(_value);
        else otherwise(_value);
    }

    /// <summary>As the <see cref="Action{T}"/> form, awaiting the chosen branch.</summary>
    public Task IfElse(Func<T, bool> predicate, Func<T, Task> then, Func<T, Task> otherwise)
        => !_isSome ? Task.CompletedTask : predicate(_value) ? then(_value) : otherwise(_value);

    public bool Equals(Option<T> other, IEqualityComparer<T> comparer)
        => _isSome == other._isSome && (!_isSome || comparer.Equals(_value, other._value));

    public bool Equals(Option<T> other) => Equals(other, EqualityComparer<T>.Default);

    /// <summary>
    /// Whether the option stands for <paramref name="value"/>: its content equals it, or it is empty
    /// (nothing set, so the value stands).
    /// </summary>
    public bool Equals(T value, IEqualityComparer<T> comparer) => !_isSome || comparer.Equals(_value, value);

    public override bool Equals(object? obj) => obj is Option<T> other && Equals(other);

    public override int GetHashCode() => _isSome ? EqualityComparer<T>.Default.GetHashCode(_value!) : 0;
}

/// <summary>The type of <see cref="Prelude.None"/>; converts to None of any <see cref="Option{T}"/>.</summary>
public readonly struct OptionNone;

/// <summary>Non-generic companion of <see cref="Option{T}"/> (the project aliases it as <c>Option</c>).</summary>
public static class Option;
