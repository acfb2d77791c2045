/*
 * Repository query carrying only a ParameterLocation specification that selects which parameters
 * to check; no reply callback is attached.
 */
using AgentModel;
using DeviceSettings.Application.Domain.Parameter;

namespace DeviceSettings.Application.Messages.Repositories
{
    internal sealed class HasParametersErrorsBySpecification(ISpecification<ParameterLocation> specification)
    {
        internal ISpecification<ParameterLocation> Specification { get; } = specification;
    }
}
