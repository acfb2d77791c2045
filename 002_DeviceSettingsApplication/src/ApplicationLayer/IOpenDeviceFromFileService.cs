/*
 * Handles an OpenDevice command asynchronously, and callers await the returned Task.
 */
using DeviceSettings.Application.ApplicationLayer;
using System.Threading.Tasks;

namespace DeviceSettings.Application.ApplicationLayer
{
    public interface IOpenDeviceFromFileService
    {
        Task Handle(OpenDevice command);
    }

}
