// Part of the stand-in for the maker's agent (actor) library: the repository agent base.
using AgentModel.Contract;

namespace AgentModel.Implementations;

/// <summary>
/// A repository running as an agent: its state is touched only by its handlers, one message at a
/// time, so it needs no locks.
/// </summary>
public abstract class RepositoryAgent<TAggregate, TKey> : BaseReplyAgent, IRepositoryAgent<TAggregate>
    where TAggregate : AggregateRoot<TKey>
{
    protected RepositoryAgent(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent)
        : base(errorHandler, logAgent)
    {
    }
}
