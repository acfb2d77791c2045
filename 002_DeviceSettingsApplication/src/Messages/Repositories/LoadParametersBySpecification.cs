/*
 * Repository command selecting parameters by a ParameterLocation specification; the matches reach
 * the success callback as an FList, and no failure callback is passed to the base.
 */
using AgentModel;
using DeviceSettings.Application.Domain.Parameter;
using FunctionalProgramming;
using System;
using System.Threading.Tasks;

namespace DeviceSettings.Application.Messages.Repositories;

internal sealed class LoadParametersBySpecification(
    ISpecification<ParameterLocation> specification,
    Func<FList<BaseParameter>, Task> onSuccess) :
    Command<FList<BaseParameter>>(onSuccess)
{
    internal ISpecification<ParameterLocation> Specification { get; } = specification;
}
