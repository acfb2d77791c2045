/*
 * Repository command pairing the concrete ParameterLocationSpecification type, not ISpecification,
 * with an asynchronous update delegate over an FList of parameters; success reports Unit, and the
 * failure callback is optional.
 */
using AgentModel;
using DeviceSettings.Application.Domain.Parameter;
using FunctionalProgramming;
using System;
using System.Threading.Tasks;

namespace DeviceSettings.Application.Messages.Repositories
{
    internal sealed class UpdateParametersBySpecification(
        ParameterLocationSpecification specification, 
        Func<FList<BaseParameter>, Task> update, 
        Func<Unit, Task> onSuccess, 
        Func<Task>? onFailure = null) :
        Command<Unit>(onSuccess, onFailure)
    {
        internal ParameterLocationSpecification Specification { get; } = specification;
        internal Func<FList<BaseParameter>, Task> Update { get; } = update;
    }
}
