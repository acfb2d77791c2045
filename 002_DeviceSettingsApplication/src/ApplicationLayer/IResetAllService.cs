/*
 * Resets everything asynchronously and takes a caller-supplied channel typed for SuccessfulResult
 * messages.
 */
using EditorModule.MessageSystem;
using System.Threading.Tasks;

namespace DeviceSettings.Application.ApplicationLayer
{
    public interface IResetAllService
    {
        Task ResetAll(IMessageChannel<SuccessfulResult> returnChannel);
    }
}
