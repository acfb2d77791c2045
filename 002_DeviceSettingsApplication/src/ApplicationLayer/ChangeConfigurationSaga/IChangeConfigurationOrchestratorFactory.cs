/*
 * Defines how an orchestrator for a configuration-change saga is created from its context.
 */
using AgentModel.Implementations.Saga;

namespace DeviceSettings.Application.ApplicationLayer.ChangeConfigurationSaga
{

    public interface IChangeConfigurationOrchestratorFactory
    {
        IOrchestrator Create(ChangeConfigurationContext context);
    }
}
