/*
 * Defines how an orchestrator for rolling back device changes is created from its context.
 */
using AgentModel.Implementations.Saga;

namespace DeviceSettings.Application.ApplicationLayer.RollbackDeviceChangesSaga
{
    public interface IRollbackDeviceChangesOrchestratorFactory
    {
        IOrchestrator Create(RollbackDeviceChangesContext context);
    }
}
