/*
 * Lists the injectable agent kinds; PresenterManager is the only value defined.
 */
namespace DeviceSettings.Application;

public enum InjectingAgentType
{
    PresenterManager
}
