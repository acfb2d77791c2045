// Stand-in for the host editor's uniform resource name type (RFC 8141 style "urn:<nid>:<nss>").
namespace UniformResourceName;

/// <summary>Immutable URN compared by value; every URN made here uses the same namespace id.</summary>
public sealed class Urn : IEquatable<Urn>
{
    private const string NamespaceId = "editor";
    private readonly string _nss;

    private Urn(string nss) => _nss = nss;

    /// <summary>Builds a URN from its namespace-specific string, e.g. "device_settings_editor.plugin".</summary>
    public static Urn FromNss(string nss)
    {
        if (string.IsNullOrWhiteSpace(nss))
            throw new ArgumentException("The namespace-specific string must not be empty.", nameof(nss));
        if (nss.Any(c => char.IsWhiteSpace(c) || char.IsControl(c) || c is '#' or '?'))
            throw new ArgumentException($"'{nss}' is not a valid namespace-specific string.", nameof(nss));
        return new Urn(nss);
    }

    public bool Equals(Urn? other) => other is not null && string.Equals(_nss, other._nss, StringComparison.Ordinal);
    public override bool Equals(object? obj) => Equals(obj as Urn);
    public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(_nss);
    public override string ToString() => $"urn:{NamespaceId}:{_nss}";

    public static bool operator ==(Urn? left, Urn? right) => left?.Equals(right) ?? right is null;
    public static bool operator !=(Urn? left, Urn? right) => !(left == right);
}
