// Part of the stand-in for the maker's agent (actor) library. The project imports the namespace
// AgentModel.Implementations.ExecutionChains but uses nothing from it; this empty type only makes
// the namespace exist.
namespace AgentModel.Implementations.ExecutionChains;

internal static class NamespaceAnchor
{
}
