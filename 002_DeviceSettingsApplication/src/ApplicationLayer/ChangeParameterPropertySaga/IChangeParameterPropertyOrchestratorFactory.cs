/*
 * Defines how an orchestrator for a parameter-property change saga is created from its context.
 */
using AgentModel.Implementations.Saga;

namespace DeviceSettings.Application.ApplicationLayer.ChangeParameterPropertySaga
{
    public interface IChangeParameterPropertyOrchestratorFactory
    {
        IOrchestrator Create(ChangeParameterPropertyContext context);
    }
}
