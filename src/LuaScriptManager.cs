using System.Collections.Generic;
using PluginInterface;
using Rendering;

namespace PluginDrawing
{
    /// <summary>
    /// Holds the script list and the running program of each enabled item.
    /// </summary>
    public static class LuaScriptManager
    {
        public static List<ScriptItem> Items { get; } = new List<ScriptItem>();

        public static void LoadScripts(string path) { }
        public static void SaveScripts(string path) { }
        public static void Update(ScriptItem item) { }
        public static void Render(IRenderer r, IPluginContext ctx) { }
        public static void ImageReady(FilterLibNet.Buffer buffer) { }
        public static void CreateScript(string fileName) { }
        public static void Remove(ScriptItem item) { }
        public static void MoveUp(ScriptItem item) { }
        public static void MoveDown(ScriptItem item) { }
        public static void AddFileToFileSystemWatcher(string folder) { }
        public static void OnClose() { }
    }
}
