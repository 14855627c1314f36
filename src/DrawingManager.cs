/*
 * Keeps a shared, lock-guarded list of overlay objects in draw order, draws them each frame, and
 * supports hit-testing and deletion. Objects made by CreateImageDrawingObj are appended to the
 * list. Pick moves a hit object to the end, so it draws last and lies on top. Render draws the
 * objects in list order, and for non-GDI renderers it first builds any resource an object still
 * needs. OnStoreRelativePositions turns the overlay off and saves positions as fractions of the
 * current video format, and OnRestoreFromRelativeLocation maps them back to pixels and turns it on
 * again.
 */
using Rendering;
using PluginInterface;
using System.Drawing;
using System.Collections.Generic;

namespace PluginDrawing
{
    public static class DrawingManager
    {

        /// <summary>
        /// Guards both _objects and _selectedObj; every read or write of either takes this lock.
        /// </summary>
        private static object lockObj = new object();
        /// <summary>
        /// List order is draw order: later entries are drawn over earlier ones, and Pick scans from
        /// the end so the topmost entry wins.
        /// </summary>
        private static List<DrawingObject> _objects = new List<DrawingObject>();
        /// <summary>
        /// Volatile because Render reads it without the lock; while it is false, Render returns
        /// before touching the list.
        /// </summary>
        private static volatile bool _overlayEnabled = true;

        public static ImageDrawingObject CreateImageDrawingObj(string filename)
        {
            var res = new ImageDrawingObject(filename);
            lock (lockObj)
            {
                _objects.Add(res);
            }
            return res;
        }

        private static DrawingObject _selectedObj = null;

        public static DrawingObject SelectedObject
        {
            get { lock (lockObj){ return _selectedObj; } }
            set { lock (lockObj){ _selectedObj = value; } }
        }

        public static void Render(IRenderer r)
        {
            if (!_overlayEnabled)
            {
                return;
            }
            // The GDI branch only draws; the other branch calls UpdateResource first for any
            // object flagged NeedUpdate, e.g. to build a texture on this renderer.
            if (r is GDIRenderer)
            {
                r.Filter = FilterMode.Nearest;
                r.Blending = BlendMode.SrcAlpha;
                lock (lockObj)
                {
                    foreach (var obj in _objects)
                    {
                        // SelectedObject takes lockObj again, which works because a Monitor lock
                        // can be re-entered by the thread that holds it.
                        obj.Draw(r, obj == SelectedObject);
                    }
                }
            }
            else
            {
                lock (lockObj)
                {
                    r.Filter = FilterMode.Nearest;
                    r.Blending = BlendMode.SrcAlpha;
                    foreach (var obj in _objects)
                    {
                        if (obj.NeedUpdate)
                        {
                            obj.UpdateResource(r);
                        }
                        obj.Draw(r, obj == SelectedObject);
                    }
                }
            }
        }

        /// <summary>
        /// The other half of OnStoreRelativePositions. It turns stored fractions back into
        /// positions, e.g. 0.25 of width 1920 gives 480, and then turns drawing back on.
        /// </summary>
        public static void OnRestoreFromRelativeLocation()
        {
            var f = UnsafeContext.Device.VideoFormatCurrrent;
            lock (lockObj)
            {
                foreach (DrawingObject p in _objects)
                {
                    p.Location = new PointF(p.RelativeLocation.X * f.Width, p.RelativeLocation.Y * f.Height);
                }
            }
            _overlayEnabled = true;
        }

        public static void OnStoreRelativePositions()
        {
            // The overlay is cleared before positions are converted, so no frame draws while
            // locations and relative locations disagree.
            _overlayEnabled = false;
            var s = UnsafeContext.Device.VideoFormatCurrrent;
            lock (lockObj)
            {
                foreach (DrawingObject p in _objects)
                {
                    // Location Y 270 at height 1080 is stored as 0.25; the division is in float,
                    // so a zero width or height yields Infinity or NaN rather than an exception.
                    p.RelativeLocation = new PointF(p.Location.X / s.Width, p.Location.Y / s.Height);
                }
            }
        }

        /// <summary>
        /// Null, and any object no longer in the list, are ignored, so deleting the same object
        /// twice disposes it only once.
        /// </summary>
        public static void DeleteObject(DrawingObject obj)
        {
            lock (lockObj)
            {
                if (obj != null)
                {
                    if (_objects.Contains(obj))
                    {
                        _objects.Remove(obj);
                        obj.Dispose();
                    }
                }
            }
        }

        public static DrawingObject Pick(Point p)
        {
            lock (lockObj)
            {
                // Converts the window point into data coordinates, the space that obj.Location
                // uses.
                var hitPoint = UnsafeContext.DataPointFromWindowPoint(p);

                RectangleF rec = new RectangleF(hitPoint.X, hitPoint.Y, 1, 1);

                var selIndex = -1;
                // Walks from the last-drawn object back, so the one visually on top under the
                // point is chosen.
                for (var i = _objects.Count - 1; i >= 0; i--)
                {
                    DrawingObject obj = _objects[i];

                    var objRec = new RectangleF(obj.Location, obj.Size);

                    if (objRec.IntersectsWith(rec))
                    {
                        selIndex = i;
                        break;
                    }
                }

                if (selIndex >= 0)
                {
                    var res = _objects[selIndex];
                    // Moves the hit object to the end: with [A, B, C], hitting A gives [B, C, A].
                    // It then draws on top and is found first next time; if nothing is hit, null
                    // is returned.
                    _objects.RemoveAt(selIndex);
                    _objects.Add(res);
                    return res;
                }
                return null;
            }
        }
    }
}
