/*
 * Defines how a change-mode saga orchestrator is created from a ChangeModeContext.
 */
using AgentModel.Implementations.Saga;

namespace DeviceSettings.Application.ApplicationLayer.ChangeModeSaga
{

    public interface IChangeModeOrchestratorFactory
    {
        IOrchestrator Create(ChangeModeContext context);
    }
}
