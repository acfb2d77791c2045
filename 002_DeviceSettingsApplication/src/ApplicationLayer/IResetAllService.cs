/*
 * Resets everything asynchronously and takes a caller-supplied channel typed for SuccessfulResult
 * messages.
 */
using EditorModule.MessageSystem;
using System.Threading.Tasks;

namespace DeviceSettings.Application.ApplicationLayer
{
    public partial interface IResetAllService
    {
        Task ResetAll(IMessageChannel<SuccessfulResult> returnChannel);
    }
}
