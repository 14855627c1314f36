/*
 * Supplies every window, gadget and input function as a virtual method marked ScriptApiFunction
 * that returns 0, false or an empty string, or does nothing, with empty lifecycle hooks.
 * GuiScriptModule overrides these and falls back on GetGadgetText and GetGadgetState here when a
 * gadget number is unknown.
 */
namespace PluginDrawing
{
    /// <summary>
    /// The gadget and input functions for test runs: no gadget is made, and every query gives a
    /// fixed value.
    /// </summary>
    internal class BaseGuiScriptModule : BaseScriptModule
    {
        /// <summary>
        /// GuiScriptModule overrides UpdateScript and OnClose but not OnLoad, so OnLoad stays empty
        /// there too.
        /// </summary>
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
        /// Each creating function returns 0, the number GuiScriptModule treats as no gadget.
        /// </summary>
        [ScriptApiFunction]
        virtual public int OpenWindow(string text, int x, int y, int width, int height, int style) => 0;

        [ScriptApiFunction]
        virtual public int ButtonGadget(int window, string text, int x, int y, int width, int height, object onClick) => 0;

        [ScriptApiFunction]
        virtual public int TextGadget(int window, string text, int x, int y, int width, int height) => 0;

        [ScriptApiFunction]
        virtual public int StringGadget(int window, string text, int x, int y, int width, int height) => 0;

        [ScriptApiFunction]
        virtual public int SpinGadget(int window, int x, int y, int width, int height) => 0;

        [ScriptApiFunction]
        virtual public int TrackBarGadget(int window, int x, int y, int width, int height) => 0;

        [ScriptApiFunction]
        virtual public int MenuButton(string tab, string group, string name, object onClick) => 0;

        [ScriptApiFunction]
        virtual public void FreeGadget(int id) { }

        [ScriptApiFunction]
        virtual public void SetActiveGadget(int id) { }

        [ScriptApiFunction]
        virtual public void SetGadgetText(int id, string text) { }

        /// <summary>
        /// This empty string, and the 0 of GetGadgetState below, are the results GuiScriptModule
        /// gives for an unknown number.
        /// </summary>
        [ScriptApiFunction]
        virtual public string GetGadgetText(int id) => string.Empty;

        [ScriptApiFunction]
        virtual public void SetGadgetState(int id, int value) { }

        [ScriptApiFunction]
        virtual public int GetGadgetState(int id) => 0;

        [ScriptApiFunction]
        virtual public void ResizeGadget(int id, int x, int y, int width, int height) { }

        [ScriptApiFunction]
        virtual public void DisableGadget(int id, bool disabled) { }

        [ScriptApiFunction]
        virtual public void HideGadget(int id, bool hidden) { }

        /// <summary>
        /// With the mouse at 0, 0 and no button or key held, every input check a script makes comes
        /// out zero or false.
        /// </summary>
        [ScriptApiFunction]
        virtual public float MouseX() => 0f;

        [ScriptApiFunction]
        virtual public float MouseY() => 0f;

        [ScriptApiFunction]
        virtual public int MouseButtons() => 0;

        [ScriptApiFunction]
        virtual public bool KeyDown(int keyCode) => false;
    }
}
