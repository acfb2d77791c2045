/*
 * Parameterless repository query; its type alone identifies the request.
 */
namespace DeviceSettings.Application.Messages.Repositories;

internal sealed class LoadDeviceComponentUIds
{
    public LoadDeviceComponentUIds() { }
}
