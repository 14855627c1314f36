using System;

namespace PluginDrawing
{
    /// <summary>
    /// Describes a script function for the user.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ScriptApiDesc : Attribute
    {
        public string Text { get; set; }
    }
}
