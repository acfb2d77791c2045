/*
 * Holds fixed strings for the device catalog, plugin identifier and device file extension.
 */
namespace DeviceSettings.Application;

public class Constants
{
    public const string DeviceCatalogName = "Device";

    public static string PluginName => "device_settings_editor.plugin";

    public static string DeviceFileExtension => ".json";
}
