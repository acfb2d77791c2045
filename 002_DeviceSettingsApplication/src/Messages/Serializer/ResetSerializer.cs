/*
 * Empty marker message for the serializer; its type alone carries the request.
 */
namespace DeviceSettings.Application.Messages.Serializer;

internal sealed class ResetSerializer
    : ISerializerMessage
{
}
