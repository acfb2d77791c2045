/*
 * Defines how an editor-initialization saga orchestrator is created from its context.
 */
using AgentModel.Implementations.Saga;

namespace DeviceSettings.Application.ApplicationLayer.InitializeEditorSaga
{
    public interface IInitializeEditorOrchestratorFactory
    {
        IOrchestrator Create(InitializeEditorContext context);
    }
}
