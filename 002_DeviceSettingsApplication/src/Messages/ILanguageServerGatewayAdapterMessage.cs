/*
 * Marks the messages that the language-server gateway adapter handles.
 */
namespace DeviceSettings.Application.Messages;

public interface ILanguageServerGatewayAdapterMessage;
