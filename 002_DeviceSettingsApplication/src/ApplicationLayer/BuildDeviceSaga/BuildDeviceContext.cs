/*
 * Carries the inputs of one device build: the UId of the component to build, and the channel on
 * which the build orchestrator sends its result or error.
 */
using System;
using EditorModule.Messages.CommandResults;
using EditorModule.MessageSystem;

namespace DeviceSettings.Application.ApplicationLayer.BuildDeviceSaga
{
    public readonly struct BuildDeviceContext
    {
        public Guid ComponentUId { get; }
        public IMessageChannel<BuildComponentResult> ReturnChannel { get; }
        
        public BuildDeviceContext(Guid componentUId, IMessageChannel<BuildComponentResult> returnChannel)
        {
            ComponentUId = componentUId;
            ReturnChannel = returnChannel;
        }
    }
}
