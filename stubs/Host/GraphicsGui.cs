// Stand-in of the host's overlay GUI library (GraphicsGui): plain panels and labels; the host's
// live view draws the visible labels of every panel over each frame.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GraphicsGui
{
    public class MyPanel
    {
        /// <summary>
        /// Every panel made, for the live view to draw.
        /// </summary>
        public static readonly List<MyPanel> Panels = new List<MyPanel>();

        public MyPanel()
        {
            lock (Panels) Panels.Add(this);
        }

        public Point Location { get; set; }
        public Size Size { get; set; }
        public string Name { get; set; }
        public int Layer { get; set; }
        public List<MyLabel> Labels { get; } = new List<MyLabel>();
    }

    public class MyLabel
    {
        private MyPanel _parent;

        public MyLabel(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
        public string Name { get; set; }
        public Point Location { get; set; }
        public bool Visible { get; set; }
        public Color BackColor { get; set; }
        public Padding Padding { get; set; }
        public Color Color { get; set; }
        public bool BorderEnabled { get; set; }
        public Color BorderColor { get; set; }
        public int BorderWidth { get; set; }
        public bool AutoSize { get; set; }
        public Font Font { get; set; }
        public ContentAlignment TextAlign { get; set; }
        public Size Size { get; set; }
        public float Alpha { get; set; }
        public bool MouseEventsEnabled { get; set; }

        public MyPanel Parent
        {
            get { return _parent; }
            set
            {
                _parent?.Labels.Remove(this);
                _parent = value;
                _parent?.Labels.Add(this);
            }
        }

        /// <summary>
        /// Draws the label at its place in its panel: background, border and text; AutoSize fits
        /// the box to the text.
        /// </summary>
        public void Draw(Graphics g)
        {
            string text = Text ?? string.Empty;
            var font = Font ?? SystemFonts.DefaultFont;
            var origin = Parent == null ? Point.Empty : Parent.Location;
            var size = AutoSize ? Size.Ceiling(g.MeasureString(text, font)) + Padding.Size : Size;
            var box = new Rectangle(origin.X + Location.X, origin.Y + Location.Y, size.Width, size.Height);
            using (var back = new SolidBrush(BackColor)) g.FillRectangle(back, box);
            if (BorderEnabled)
            {
                using (var pen = new Pen(BorderColor, BorderWidth)) g.DrawRectangle(pen, box);
            }
            using (var fore = new SolidBrush(Color)) g.DrawString(text, font, fore, box.X + Padding.Left, box.Y + Padding.Top);
        }
    }
}
