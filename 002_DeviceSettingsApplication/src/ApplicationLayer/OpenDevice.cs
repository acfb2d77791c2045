/*
 * Request to open an existing device. It bundles the builder and catalog with the device and
 * component ids, the file name and a channel that receives a SuccessfulResult.
 */
using System.Collections.Frozen;
using EditorModule.MessageSystem;
using TargetParser;

namespace DeviceSettings.Application.ApplicationLayer;

public sealed class OpenDevice
{
    public IDeviceBuilder Builder { get; }
    public FrozenDictionary<string, Component> Components { get; }
    public Guid ComponentUId { get; }
    public Guid DeviceUId { get; }
    public string FileName { get; }
    public IMessageChannel<SuccessfulResult> ReturnChannel { get; }

    public OpenDevice(IDeviceBuilder builder, FrozenDictionary<string, Component> components, Guid deviceUId, Guid componentUId, string fileName, IMessageChannel<SuccessfulResult> returnChannel)
    {
        // An empty catalog, an empty Guid or a blank file name throws ArgumentException naming
        // that argument; builder and channel are stored as given.
        if (components.Count < 1)
            throw new ArgumentException(null, nameof(components));
        if (deviceUId == Guid.Empty)
            throw new ArgumentException(null, nameof(deviceUId));
        if (componentUId == Guid.Empty)
            throw new ArgumentException(null, nameof(componentUId));
        if (string.IsNullOrWhiteSpace(fileName))
            throw new ArgumentException(null, nameof(fileName));

        Builder = builder;
        Components = components;
        ComponentUId = componentUId;
        FileName = fileName;
        ReturnChannel = returnChannel;
        DeviceUId = deviceUId;
    }
}
