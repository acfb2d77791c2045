/*
 * Defines how an orchestrator that enables online mode is created from an EnableOnlineModeContext.
 */
using AgentModel.Implementations.Saga;

namespace DeviceSettings.Application.ApplicationLayer.EnableOnlineModeOrchestrator
{
    public interface IEnableOnlineModeOrchestratorFactory
    {
        IOrchestrator Create(EnableOnlineModeContext context);
    }
}
