/*
 * Shared string constants: the device catalog name, the plugin file name and the ".json" extension
 * used for device files.
 */
namespace DeviceSettings.Application
{
    public class Constants
    {
        public const string DeviceCatalogName = "Device";
        public static string PluginName => "device_settings_editor.plugin";
        public static string DeviceFileExtension => $".json";
    }
}
