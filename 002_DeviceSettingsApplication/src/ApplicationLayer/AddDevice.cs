/*
 * Request to add a new device, carrying a builder, a non-empty component catalog and a channel for
 * the CreateComponentResult reply.
 */
using System.Collections.Frozen;
using EditorModule.Messages.CommandResults;
using EditorModule.MessageSystem;
using TargetParser;

namespace DeviceSettings.Application.ApplicationLayer;

public sealed class AddDevice
{
    public IDeviceBuilder Builder { get; }
    public FrozenDictionary<string, Component> Components { get; }
    public IMessageChannel<CreateComponentResult> ReturnChannel { get; }

    public AddDevice(IDeviceBuilder builder, FrozenDictionary<string, Component> components, IMessageChannel<CreateComponentResult> returnChannel)
    {
        // Only the catalog is checked; an empty one throws ArgumentException.
        if (components.Count < 1)
            throw new ArgumentException(null, nameof(components));

        Builder = builder;
        Components = components;
        ReturnChannel = returnChannel;
    }
}
