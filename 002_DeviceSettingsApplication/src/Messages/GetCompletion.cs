/*
 * Asks the gateway adapter for completion items for one parameter at a position typed uint, so it
 * can never be negative; the items arrive as an immutable array through the success callback, and
 * the failure callback is optional.
 */
using AgentModel;
using DeviceSettings.Application.Domain.Parameter;
using FunctionalProgramming;
using LanguageServerGateway.Contract;
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace DeviceSettings.Application.Messages;

public sealed class GetCompletion(
    Guid parameterUId,
    uint position,
    Func<ImmutableArray<CompletionItem>, Task> onSuccess,
    Func<Task>? onFailure = null) : Command<ImmutableArray<CompletionItem>>(onSuccess, onFailure), ILanguageServerGatewayAdapterMessage
{
    public Guid ParameterUId { get; } = parameterUId;
    public uint Position { get; } = position;
}
