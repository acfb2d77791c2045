/*
 * Carries what is needed to open an existing device: a builder, a non-empty component catalog, the
 * device and component Guids, the file name, and the channel that receives a SuccessfulResult.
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
        // An empty catalog, Guid.Empty for either id and a blank file name are all rejected. The
        // builder and channel are stored as passed in.
        if (components.Count < 1)
            throw new ArgumentException(null, nameof(components));

        if (deviceUId == Guid.Empty)
            throw new ArgumentException(null, nameof(deviceUId));

        if (componentUId == Guid.Empty)
            throw new ArgumentException(null, nameof(componentUId));

        if (string.IsNullOrWhiteSpace(fileName))
            throw new ArgumentException(null, nameof(fileName));

        // The order of these assignments has no effect, because every property is get-only and
        // fixed once construction finishes.
        Builder = builder;
        Components = components;
        ComponentUId = componentUId;
        FileName = fileName;
        ReturnChannel = returnChannel;
        DeviceUId = deviceUId;
    }
}
