using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PluginInterface;

namespace PluginDrawing
{
    public class ScriptItemEventArgs : EventArgs
    {
        public ScriptItem Item { get; set; }
        public string Filename { get; set; }
    }

    /// <summary>
    /// The editor of the user's scripts.
    /// </summary>
    public class ScriptEditor : Form
    {
        public ScriptEditor(IPluginContext context, List<ScriptItem> items)
        {
            Items = items;
        }

        public List<ScriptItem> Items { get; set; }

        public event EventHandler<ScriptItemEventArgs> ScriptFilesChanged;
        public event EventHandler<ScriptItemEventArgs> ScriptFileSaved;
        public event EventHandler<ScriptItemEventArgs> ScriptItemDelete;
        public event EventHandler<ScriptItemEventArgs> ScriptItemUp;
        public event EventHandler<ScriptItemEventArgs> ScriptItemDown;
        public event EventHandler<ScriptItemEventArgs> NewScriptItem;

        public void UpdateScriptList() { }
    }
}
