/*
 * Command carrying a list of invalid-value errors for the parameter it targets.
 */
using AgentModel;

using FunctionalProgramming;

namespace DeviceSettings.Application.Domain.Parameter.Commands;

internal sealed class UpdateInvalidValueParameterErrors(FList<ParameterError> errors) : AggregateCommand
{
    public FList<ParameterError> Errors { get; } = errors;
}
