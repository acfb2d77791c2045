/*
 * Marks the messages that the serializer handles.
 */
namespace DeviceSettings.Application.Messages.Serializer;

internal interface ISerializerMessage;
