/*
 * Shows the component identified by its Guid, asynchronously, through an awaitable Task.
 */
using System;
using System.Threading.Tasks;

namespace DeviceSettings.Application.ApplicationLayer
{
	public interface IOpenDeviceInEditorService
    {
        Task ShowBy(Guid componentUId);
	}
}
