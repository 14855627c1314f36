// Stand-in of the host's rendering library (Rendering): a renderer that draws with System.Drawing
// on a Graphics, with only the members that the plugin calls.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Rendering
{
    public enum FilterMode
    {
        Nearest,
        Linear
    }

    public enum BlendMode
    {
        SrcAlpha
    }

    public interface ITexture
    {
        Size Size { get; }
        void Free();
    }

    public interface IRenderer
    {
        Color Color { get; set; }
        float Alpha { get; set; }
        SizeF Scaling { get; set; }
        float Rotation { get; set; }
        PointF Origin { get; set; }
        FilterMode Filter { get; set; }
        BlendMode Blending { get; set; }
        void DrawLine(float x1, float y1, float x2, float y2);
        void DrawRectangle(float x, float y, float width, float height);
        void FillRectangle(float x, float y, float width, float height);
        void DrawEllipse(float x, float y, float width, float height);
        void DrawText(string text, float x, float y);
        void DrawTexture(ITexture texture, float x, float y);
        ITexture CreateTexture(Bitmap bitmap, bool mipmap);
    }

    /// <summary>
    /// Primitives are drawn in Color with its alpha times Alpha; textures are scaled by Scaling,
    /// drawn with Alpha, and interpolated after Filter.
    /// </summary>
    public class GraphicsRenderer : IRenderer
    {
        private class Texture : ITexture
        {
            public Bitmap Bitmap;
            public Size Size => Bitmap.Size;
            public void Free() => Bitmap.Dispose();
        }

        private static readonly Font TextFont = new Font(FontFamily.GenericSansSerif, 12f);

        public GraphicsRenderer(Graphics graphics)
        {
            Graphics = graphics;
        }

        protected Graphics Graphics { get; private set; }

        public Color Color { get; set; } = Color.White;
        public float Alpha { get; set; } = 1f;
        public SizeF Scaling { get; set; } = new SizeF(1, 1);
        public float Rotation { get; set; }
        public PointF Origin { get; set; }
        public FilterMode Filter { get; set; }
        public BlendMode Blending { get; set; }

        private Color DrawColor => Color.FromArgb((int)Math.Max(0, Math.Min(255, Color.A * Alpha)), Color);

        public void DrawLine(float x1, float y1, float x2, float y2)
        {
            using (var pen = new Pen(DrawColor)) Graphics.DrawLine(pen, x1, y1, x2, y2);
        }

        public void DrawRectangle(float x, float y, float width, float height)
        {
            using (var pen = new Pen(DrawColor)) Graphics.DrawRectangle(pen, x, y, width, height);
        }

        public void FillRectangle(float x, float y, float width, float height)
        {
            using (var brush = new SolidBrush(DrawColor)) Graphics.FillRectangle(brush, x, y, width, height);
        }

        public void DrawEllipse(float x, float y, float width, float height)
        {
            using (var pen = new Pen(DrawColor)) Graphics.DrawEllipse(pen, x, y, width, height);
        }

        public void DrawText(string text, float x, float y)
        {
            using (var brush = new SolidBrush(DrawColor))
                Graphics.DrawString(text, TextFont, brush, x, y);
        }

        /// <summary>
        /// Scales the texture into a bitmap of its own first, then draws that with Alpha: Mono's
        /// System.Drawing ignores the scale of a draw that carries image attributes.
        /// </summary>
        public void DrawTexture(ITexture texture, float x, float y)
        {
            var bitmap = ((Texture)texture).Bitmap;
            int width = (int)(bitmap.Width * Scaling.Width);
            int height = (int)(bitmap.Height * Scaling.Height);
            if (width <= 0 || height <= 0) return;
            using (var scaled = new Bitmap(width, height))
            using (var attributes = new ImageAttributes())
            {
                using (var g = Graphics.FromImage(scaled))
                {
                    g.InterpolationMode = Filter == FilterMode.Nearest ? InterpolationMode.NearestNeighbor : InterpolationMode.Bilinear;
                    g.PixelOffsetMode = PixelOffsetMode.Half;
                    g.DrawImage(bitmap, new Rectangle(0, 0, width, height));
                }
                attributes.SetColorMatrix(new ColorMatrix { Matrix33 = Alpha });
                Graphics.DrawImage(scaled, new Rectangle((int)x, (int)y, width, height), 0, 0, width, height, GraphicsUnit.Pixel, attributes);
            }
        }

        public ITexture CreateTexture(Bitmap bitmap, bool mipmap)
        {
            return new Texture { Bitmap = new Bitmap(bitmap) };
        }
    }
}
