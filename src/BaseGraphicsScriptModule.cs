/*
 * Provides the script drawing functions as virtual no-ops marked ScriptApiFunction, so
 * GraphicsScriptModule can override all six with renderer calls while the lifecycle hooks here
 * stay empty.
 */
namespace PluginDrawing
{
    /// <summary>
    /// The drawing functions for test runs: each does nothing.
    /// </summary>
    internal class BaseGraphicsScriptModule : BaseScriptModule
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

        /// <summary>
        /// Channels run from 0 to 255; the override turns alpha a into a / 255.
        /// </summary>
        [ScriptApiFunction]
        virtual public void SetColor(int r, int g, int b, int a) { }

        [ScriptApiFunction]
        virtual public void DrawLine(float x1, float y1, float x2, float y2) { }

        [ScriptApiFunction]
        virtual public void DrawRectangle(float x, float y, float width, float height) { }

        [ScriptApiFunction]
        virtual public void FillRectangle(float x, float y, float width, float height) { }

        [ScriptApiFunction]
        virtual public void DrawEllipse(float x, float y, float width, float height) { }

        [ScriptApiFunction]
        virtual public void DrawText(string text, float x, float y) { }
    }
}
