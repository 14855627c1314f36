/*
 * Contract for a script module: it exposes its API methods by name, takes the script, context,
 * renderer and each image buffer, and brackets drawing with BeginRender and EndRender.
 */
namespace PluginDrawing
{
    using FilterLibNet;
    using PluginInterface;
    using Rendering;
    using System.Collections.Generic;
    using System.Reflection;

    public interface IScriptModule
    {
        Dictionary<string, MethodInfo> Functions { get; }
        void UpdateScript(ILuaProgram script);
        void OnLoad();
        void OnClose();
        void BeginRender();
        void EndRender();
        void DebugRender();
        void UpdateContext(IPluginContext ctx, IRenderer r);

        void UpdateImageData(Buffer data);
    }
}
