namespace PluginDrawing
{
    using FilterLibNet;
    using PluginInterface;
    using Rendering;
    using System;

    public interface ILuaProgram : IDisposable
    {
        string Name { get; set; }
        string Script { get; set; }
        void OnLoad();
        void OnClose();
        /// <summary>
        /// Gets the renderer and context for this frame only, so neither should be kept after the
        /// call returns.
        /// </summary>
        void OnRender(IRenderer r, IPluginContext ctx);
        bool CopyImageData();
        void OnImageReady(FilterLibNet.Buffer buffer);
        void Test(string script, string filename);
        void AddValue(string key, int value);
    }
}
