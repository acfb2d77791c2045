/*
 * Command carrying a list of invalid-value errors for the bit parameter identified by
 * BitParameterUId.
 */
using AgentModel;

using FunctionalProgramming;

namespace DeviceSettings.Application.Domain.Parameter.Commands;

internal sealed class UpdateInvalidValueBitErrors(Guid bitParameterUId, FList<ParameterError>
    errors) : AggregateCommand
{
    public Guid BitParameterUId { get; } = bitParameterUId;

    public FList<ParameterError> Errors { get; } = errors;
}
