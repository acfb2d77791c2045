// Stand-in for the host editor's message system: command base types and their return-address headers.
using EditorModule.MessageSystem.CommandHeaders;

namespace EditorModule.MessageSystem
{
    /// <summary>Base of every command the host sends to a plug-in.</summary>
    public abstract class Command;

    /// <summary>A command whose sender waits for exactly one result on the header's return channel.</summary>
    public abstract class ReturnAddressCommand : Command
    {
        public abstract ReturnAddressHeader Header { get; }
    }

    /// <summary>A return-address command whose success result has type <typeparamref name="TResult"/>.</summary>
    public abstract class ReturnAddressCommand<TResult>(IMessageChannel<TResult> returnChannel) : ReturnAddressCommand
        where TResult : SuccessfulResult
    {
        public override ReturnAddressHeader<TResult> Header { get; } = new(returnChannel);
    }
}

namespace EditorModule.MessageSystem.CommandHeaders
{
    /// <summary>Reply-to address of a command; the channel accepts any error result.</summary>
    public abstract class ReturnAddressHeader
    {
        public abstract IMessageChannel ReturnChannel { get; }
    }

    /// <summary>Reply-to address that also accepts the command's success result.</summary>
    public sealed class ReturnAddressHeader<TResult>(IMessageChannel<TResult> returnChannel) : ReturnAddressHeader
        where TResult : SuccessfulResult
    {
        public override IMessageChannel<TResult> ReturnChannel { get; } =
            returnChannel ?? throw new ArgumentNullException(nameof(returnChannel));
    }
}
