/*
 * Gives Lua scripts the real live-view state by overriding each neutral getter of
 * BaseLiveViewScriptModule with a read of the static PluginDrawing.UnsafeContext. Values are read
 * at call time, so a script sees the context last stored by the plugin constructor or by
 * UpdateContext. Before any context is stored, these reads fail on a null context.
 */
using Rendering;
using PluginInterface;

namespace PluginDrawing
{
    class LiveViewScriptModule : BaseLiveViewScriptModule
    {
        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the rotation of the live view.")]
        public override float LiveViewAngle() => PluginDrawing.UnsafeContext.LiveViewAngle;

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the zoom factor of the live view.")]
        public override float LiveViewZoomFactor() => PluginDrawing.UnsafeContext.LiveViewZoomfactor;

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the vertical drawing origin of the live view.")]
        public override float LiveViewOriginX() => PluginDrawing.UnsafeContext.LiveViewOrigin.X;

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the horitontal drawing origin of the live view.")]
        public override float LiveViewOriginY() => PluginDrawing.UnsafeContext.LiveViewOrigin.Y;

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the horitontal flip of the live view.")]
        public override bool LiveViewHFlip() => PluginDrawing.UnsafeContext.LiveViewHFlip;

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the vertical flip of the live view.")]
        public override bool LiveViewVFlip() => PluginDrawing.UnsafeContext.LiveViewVFlip;

        /// <summary>
        /// Width and height come from the live view's own size, not from the device video format
        /// that PluginDrawing uses to clamp dragged objects.
        /// </summary>
        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the width of the live view.")]
        public override int LiveViewWidth() => PluginDrawing.UnsafeContext.LiveViewSize.Width;

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the height of the live view.")]
        public override int LiveViewHeight() => PluginDrawing.UnsafeContext.LiveViewSize.Height;
    }
}
