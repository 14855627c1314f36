namespace PluginDrawing
{
    internal class GraphicsScriptModule : BaseGraphicsScriptModule
    {
    }
}
