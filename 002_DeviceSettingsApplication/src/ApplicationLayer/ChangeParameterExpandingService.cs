/*
 * Expands or collapses the display of a parameter by its unique id. The parameter repository looks
 * up the parameter and applies the given update, and the parameter changes its own expanded state
 * when it runs an UpdateExpanding command.
 */
using DeviceSettings.Application.Messages.Repositories;
using DeviceSettings.Application.Domain.Parameter;
using static DeviceSettings.Application.Domain.Parameter.Commands.UpdateExpanding;

using AgentModel;
using AgentModel.Contract;

namespace DeviceSettings.Application.ApplicationLayer;

internal sealed class ChangeParameterExpandingService : IChangeParameterExpandingService
{
    private readonly IRepositoryAgent<BaseParameter> _parameterRepository;

    public ChangeParameterExpandingService(IRepositoryAgent<BaseParameter> parameterRepository)
    {
        _parameterRepository = parameterRepository;
    }

    /// <summary>
    /// The repository passes in the parameter option found for the uid, and Tap runs the expand
    /// command on the parameter it holds.
    /// </summary>
    public Task Expand(Guid parameterUId)
    {
        return _parameterRepository.Send(
            new UpdateParameterByUId(parameterUId,
                parameterOption => parameterOption
                    .Tap(parameter => parameter.Execute(AsExpanded()))
            )
        );
    }

    /// <summary>
    /// Mirrors Expand, but runs the collapse command on the parameter.
    /// </summary>
    public Task Collapse(Guid parameterUId)
    {
        return _parameterRepository.Send(
            new UpdateParameterByUId(parameterUId,
                parameterOption => parameterOption
                    .Tap(parameter => parameter.Execute(AsCollapsed()))
            )
        );
    }
}
