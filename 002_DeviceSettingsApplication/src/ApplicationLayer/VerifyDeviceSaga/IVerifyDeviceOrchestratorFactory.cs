/*
 * Defines how a verify-device saga orchestrator is created from a VerifyDeviceContext.
 */
using AgentModel.Implementations.Saga;

namespace DeviceSettings.Application.ApplicationLayer.VerifyDeviceSaga
{
    public interface IVerifyDeviceOrchestratorFactory
    {
        IOrchestrator Create(VerifyDeviceContext context);
    }
}
