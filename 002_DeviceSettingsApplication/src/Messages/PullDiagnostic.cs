/*
 * Requests diagnostics for one parameter id from the gateway adapter; the result arrives through
 * the success callback as an immutable array of DiagnosticData, and the failure callback is
 * optional.
 */
using AgentModel;
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Domain.Parameter;
using FunctionalProgramming;
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace DeviceSettings.Application.Messages;

public sealed class PullDiagnostic(
    Guid parameterUId,
    Func<ImmutableArray<DiagnosticData>, Task> onSuccess,
    Func<Task>? onFailure = null) :
    Command<ImmutableArray<DiagnosticData>>(onSuccess, onFailure), ILanguageServerGatewayAdapterMessage
{
    public Guid ParameterUId { get; } = parameterUId;
}
