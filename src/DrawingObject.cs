using System;
using System.Drawing;
using Rendering;

namespace PluginDrawing
{
    /// <summary>
    /// An object drawn over the live view. Location and Size are in data (frame) coordinates.
    /// </summary>
    public abstract class DrawingObject : IDisposable
    {
        public PointF Location { get; set; }
        public SizeF Size { get; set; }
        /// <summary>
        /// Location as a fraction of the frame size, kept while the resolution changes.
        /// </summary>
        public PointF RelativeLocation { get; set; }
        public Color Color { get; set; }
        public float Alpha { get; set; }
        public FilterMode Filter { get; set; }
        /// <summary>
        /// Set when the renderer's resource must be built again before the next draw.
        /// </summary>
        public bool NeedUpdate { get; set; }
        public bool LockLocation { get; set; }
        public bool AutoReload { get; set; }

        public abstract SizeF Scaling { get; }

        public abstract void Draw(IRenderer r, bool selected);

        public abstract DrawingObject UpdateResource(IRenderer r);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
