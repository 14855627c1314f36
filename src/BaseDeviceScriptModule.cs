namespace PluginDrawing
{
    /// <summary>
    /// The device functions for test runs: fixed sizes and a black frame.
    /// </summary>
    internal class BaseDeviceScriptModule : BaseScriptModule
    {
        public override void UpdateScript(ILuaProgram script)
        {
        }

        public override void OnLoad()
        {
        }

        public override void OnClose()
        {
        }

        [ScriptApiFunction]
        virtual public int DeviceWidth() => 1024;

        [ScriptApiFunction]
        virtual public int DeviceHeight() => 1024;

        [ScriptApiFunction]
        virtual public int GetPixel(int x, int y) => 0;
    }
}
