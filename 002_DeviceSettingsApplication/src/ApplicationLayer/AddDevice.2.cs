/*
 * Bundles a device builder, the component catalog it reads and the channel that receives a
 * CreateComponentResult, and refuses an empty catalog when it is constructed.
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
        // Only emptiness is checked here, and the builder and channel are stored as passed in.
        if (components.Count < 1)
            throw new ArgumentException(null, nameof(components));

        Builder = builder;
        Components = components;
        ReturnChannel = returnChannel;
    }
}
