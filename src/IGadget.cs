/*
 * Wraps a Windows Forms control behind common members, so callers can place, size, enable, show,
 * read and free it without knowing its concrete type.
 */
namespace PluginDrawing
{
    using System.Drawing;
    using System.Windows.Forms;

    //A common interface for all winforms control
    internal interface IGadget
    {
        Control Ctrl { get; }
        void Free();
        void Focus();

        Point Location { get; set; }
        Size Size { get; set; }

        bool Enabled { get; set; }
        bool Visible { get; set; }

        int Value { get; set; }
        string Text { get; set; }
    }
}
