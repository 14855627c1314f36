namespace PluginDrawing
{
    internal class DeviceScriptModule : BaseDeviceScriptModule
    {
    }
}
