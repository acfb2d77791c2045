/*
 * Saves the device for a component Guid asynchronously, given a caller-supplied channel typed for
 * SuccessfulResult messages.
 */
using System;
using System.Threading.Tasks;
using EditorModule.MessageSystem;

namespace DeviceSettings.Application.ApplicationLayer
{
	public interface ISaveDeviceService
    {
        Task SaveDeviceBy(Guid componentUId, IMessageChannel<SuccessfulResult> returnChannel);
	}
}
