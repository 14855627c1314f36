/*
 * Supplies neutral live-view values to Lua scripts: no rotation, zoom 1, origin at 0,0, no flips
 * and a 1024 by 1024 view. Each getter is a virtual script API function, so LiveViewScriptModule
 * can replace it with a value read from the plugin context.
 */
namespace PluginDrawing
{
    internal class BaseLiveViewScriptModule : BaseScriptModule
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

        [ScriptApiFunction]
        virtual public float LiveViewAngle() => 0f;

        [ScriptApiFunction]
        virtual public float LiveViewZoomFactor() => 1f;

        [ScriptApiFunction]
        virtual public float LiveViewOriginX() => 0f;

        [ScriptApiFunction]
        virtual public float LiveViewOriginY() => 0f;

        [ScriptApiFunction]
        virtual public bool LiveViewHFlip() => false;

        [ScriptApiFunction]
        virtual public bool LiveViewVFlip() => false;

        [ScriptApiFunction]
        virtual public int LiveViewWidth() => 1024;

        [ScriptApiFunction]
        virtual public int LiveViewHeight() => 1024;
    }
}
