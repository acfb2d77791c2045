/*
 * Contract for a service that handles the AddDevice command asynchronously.
 */
using System.Threading.Tasks;

namespace DeviceSettings.Application.ApplicationLayer;

public interface IAddNewDeviceService
{
    Task Handle(AddDevice command);
}
