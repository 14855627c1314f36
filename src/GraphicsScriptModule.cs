/*
 * Forwards each script drawing function to Renderer, calling DebugRender first in every one.
 * SetColor draws nothing; it only sets Renderer.Color and Renderer.Alpha, so the shape and text
 * calls pass just coordinates and text.
 */
using System.Drawing;

namespace PluginDrawing
{
    /// <summary>
    /// Draws on the renderer of the current frame; each function throws outside OnRender.
    /// </summary>
    internal class GraphicsScriptModule : BaseGraphicsScriptModule
    {
        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Sets the drawing colour: red, green, blue and alpha, each from 0 to 255.")]
        public override void SetColor(int r, int g, int b, int a)
        {
            DebugRender();
            // The three-argument Color.FromArgb gives an opaque colour and throws
            // ArgumentException for any channel outside 0 to 255; alpha is kept apart in
            // Renderer.Alpha.
            Renderer.Color = Color.FromArgb(r, g, b);
            // Dividing by 255f keeps the result fractional: a = 128 gives about 0.502, where
            // integer division would give 0 for every a below 255.
            Renderer.Alpha = a / 255f;
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Draws a line from x1, y1 to x2, y2.")]
        public override void DrawLine(float x1, float y1, float x2, float y2)
        {
            DebugRender();
            Renderer.DrawLine(x1, y1, x2, y2);
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Draws the outline of a rectangle.")]
        public override void DrawRectangle(float x, float y, float width, float height)
        {
            DebugRender();
            Renderer.DrawRectangle(x, y, width, height);
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Draws a filled rectangle.")]
        public override void FillRectangle(float x, float y, float width, float height)
        {
            DebugRender();
            Renderer.FillRectangle(x, y, width, height);
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Draws the outline of an ellipse within a rectangle.")]
        public override void DrawEllipse(float x, float y, float width, float height)
        {
            DebugRender();
            Renderer.DrawEllipse(x, y, width, height);
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Draws a text with its top left corner at x, y.")]
        public override void DrawText(string text, float x, float y)
        {
            DebugRender();
            Renderer.DrawText(text, x, y);
        }
    }
}
