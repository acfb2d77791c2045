/*
 * Defines how a build-device saga orchestrator is created from a BuildDeviceContext.
 */
using AgentModel.Implementations.Saga;

namespace DeviceSettings.Application.ApplicationLayer.BuildDeviceSaga
{
    public interface IBuildDeviceOrchestratorFactory
    {
        IOrchestrator Create(BuildDeviceContext context);
    }
}
