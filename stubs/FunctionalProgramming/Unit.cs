// Part of the stand-in for the maker's functional library (FunctionalProgramming).
namespace FunctionalProgramming;

/// <summary>The type with a single value, used where a result carries no information.</summary>
public readonly record struct Unit
{
    public static readonly Unit Default = default;
}
