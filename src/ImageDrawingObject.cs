/*
 * An overlay object drawn from an image file. The constructor loads the bitmap and takes its pixel
 * size as the object's size. UpdateResource turns the bitmap into a texture on the renderer while
 * NeedUpdate is set. Draw maps the data-space location to window coordinates using the live view's
 * zoom and centering, draws the texture scaled by that zoom, and outlines a selected object in red
 * on non-GDI renderers. Dispose frees the texture and bitmap and turns later Draw calls into
 * no-ops.
 */
using System.Drawing;
using Rendering;
using PluginInterface;

namespace PluginDrawing
{
    public class ImageDrawingObject : DrawingObject
    {
        #region Properties
        public Bitmap Bitmap { get; set; }

        public ITexture Texture { get; set; }

        /// <summary>
        /// Read by Draw to skip all work once Dispose has begun.
        /// </summary>
        volatile bool _isDisposed = false;

        #endregion Properties

        #region Constructors

        public ImageDrawingObject(string filename)
        {
            // Bitmap(string) throws for a missing or unreadable file, so CreateImageDrawingObj
            // throws before the object reaches the list.
            Bitmap = new Bitmap(filename);
            Location = new PointF(0f, 0f);
            Size = Bitmap.Size;
            Color = Color.White;
            NeedUpdate = true;
            Alpha = 1.0f;
            Filter = FilterMode.Nearest;
        }
        #endregion Constructors

        #region Members

        protected override void Dispose(bool disposing)
        {
            // The flag is set first, so a Draw that checks it afterwards returns before using the
            // texture being freed.
            _isDisposed = true;
            if (Texture != null)
            {
                Texture.Free();
                Texture = null;
            }
            if (Bitmap != null)
            {
                Bitmap.Dispose();
                Bitmap = null;
            }
        }

        public override DrawingObject UpdateResource(IRenderer r)
        {
            if (NeedUpdate)
            {
                // Built only while NeedUpdate is set, and the flag is then cleared, so later
                // frames reuse this texture.
                Texture = r.CreateTexture(Bitmap, false);
                NeedUpdate = false;
            }
            return this;
        }

        /// <summary>
        /// The ratio of object size to texture size; it reads Texture, so it needs UpdateResource
        /// to have run first.
        /// </summary>
        public override SizeF Scaling => new SizeF(Size.Width / Texture.Size.Width, Size.Height / Texture.Size.Height);

        public override void Draw(IRenderer r, bool selected)
        {
            if (_isDisposed)
            {
                return;
            }
            var windowLocation = WindowPointFromDataPoint(Location);
            var f = Scaling;
            r.Color = Color;
            // This alpha from Color.A is replaced at the r.Alpha = Alpha line below, so the Alpha
            // property is what reaches DrawTexture.
            r.Alpha = Color.A / 255f;
            var zoomFactor = UnsafeContext.LiveViewZoomfactor;
            r.Scaling = new SizeF(zoomFactor * f.Width, zoomFactor * f.Height);
            r.Rotation = 0;
            r.Filter = Filter;
            r.Alpha = Alpha;
            r.DrawTexture(Texture, windowLocation.X, windowLocation.Y);
            // Set after the texture call, so it applies to the outline below and to later draws on
            // this renderer.
            r.Origin = UnsafeContext.LiveViewOrigin;

            if (!(r is GDIRenderer) && selected)
            {
                r.Rotation = 0;
                r.Scaling = new SizeF(1, 1);
                r.Color = Color.Red;
                r.Alpha = 1f;

                // The outline is in window pixels at scale 1: location (100, 50), size 64x32 and
                // zoom 2 give corners (100, 50) and (228, 114).
                var x1 = windowLocation.X;
                var x2 = windowLocation.X + Size.Width * zoomFactor;
                var y1 = windowLocation.Y;
                var y2 = windowLocation.Y + Size.Height * zoomFactor;
                r.DrawLine(x1, y1, x2, y1);
                r.DrawLine(x1, y2, x2, y2);
                r.DrawLine(x1, y1, x1, y2);
                r.DrawLine(x2, y1, x2, y2);
            }
        }



        #endregion Members

        /// <summary>
        /// Centers the data frame in the live view: zoom 1, view 800x600 and data 640x480 give
        /// offset (80, 60), so (10, 10) maps to (90, 70).
        /// </summary>
        private PointF WindowPointFromDataPoint(PointF p)
        {
            var zoom = UnsafeContext.LiveViewZoomfactor;
            Size s = DataSize;
            var w = s.Width;
            var h = s.Height;
            RectangleF clientRectangle = new RectangleF(0, 0, UnsafeContext.LiveViewSize.Width, UnsafeContext.LiveViewSize.Height);
            var x = p.X * zoom + clientRectangle.Width / 2 - w * zoom / 2;
            var y = p.Y * zoom + clientRectangle.Height / 2 - h * zoom / 2;
            return new PointF(x, y);
        }

        public Size DataSize
        {
            get
            {
                Size s;
                if (UnsafeContext.Device != null && UnsafeContext.Device.DeviceValid)
                {
                    s = UnsafeContext.Device.VideoFormatCurrrent;
                    // After truncation to int, any angle other than 0 or 180 swaps the sides:
                    // 1920x1080 at 90 becomes 1080x1920.
                    var ang = (int)UnsafeContext.LiveViewAngle;
                    if (ang == 0 || ang == 180)
                    {
                        return new Size(s.Width, s.Height);
                    }
                    else
                    {
                        return new Size(s.Height, s.Width);
                    }

                }
                else
                {
                    // With no valid device, a 256x256 frame is assumed for centering.
                    return new Size(256, 256);
                }
            }
        }

    }
}
