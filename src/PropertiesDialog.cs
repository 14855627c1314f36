using System;
using System.Drawing;
using System.Windows.Forms;
using Rendering;

namespace PluginDrawing
{
    /// <summary>
    /// Shows and edits the properties of the selected drawing object.
    /// </summary>
    public class PropertiesDialog : Form
    {
        public DrawingObject SelectedObject { get; set; }

        public event EventHandler PositionChanged;
        public event EventHandler ScalingChanged;
        public event EventHandler ColorChanged;
        public event EventHandler AlphaChnaged;
        public event EventHandler FilterChanged;
        public event EventHandler LockPositionChanged;
        public event EventHandler AutoReloadChanged;

        public PointF ImageLocation { get; }
        public SizeF ImageScaling { get; }
        public Color ImageColor { get; }
        public float ImageAlpha { get; }
        public FilterMode ImageFilter { get; }
        public bool LockPosition { get; }
        public bool AutoReload { get; }
    }
}
