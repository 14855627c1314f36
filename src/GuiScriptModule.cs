namespace PluginDrawing
{
    internal class GuiScriptModule : BaseGuiScriptModule
    {
    }
}
