using System;

namespace PluginDrawing
{
    /// <summary>
    /// Marks a module method that is handed to scripts as a global function of the same name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ScriptApiFunction : Attribute
    {
    }
}
