/*
 * Shows error text on one label that sits on a large, high-layer panel, both built once in the
 * static constructor. Update appends text and sets the label's visibility from the newest text
 * only. Reset clears the text and hides the label.
 */
using GraphicsGui;
using PluginInterface;
using Rendering;
using System.Drawing;
using System.Windows.Forms;

namespace PluginDrawing
{
    internal static class ErrorOverlay
    {
        static GraphicsGui.MyLabel _errorLabel;
        static MyPanel _outputPanel;

        static ErrorOverlay()
        {
            _outputPanel = new MyPanel
            {
                Location = new Point(0, 0),
                Size = new Size(2555, 2555),
                Name = "_outputPanel",
                Layer = 10000
            };

            // AutoSize lets the label grow with the accumulated text; with mouse events off, it
            // does not catch clicks.
            _errorLabel = new GraphicsGui.MyLabel(string.Empty)
            {
                Name = "ErrorLabel",
                Location = new Point(10,10),
                Visible = true,
                BackColor = Color.FromArgb(255, 0, 0, 0),
                Padding = new Padding(5),
                Color = Color.FromArgb(255, 255, 255, 255),
                BorderEnabled = true,
                BorderColor = Color.FromArgb(255, 255, 0, 0),
                BorderWidth = 4,
                AutoSize = true,
                Font = new Font("Arial", 14f,FontStyle.Regular),
                TextAlign = ContentAlignment.TopLeft,
                Size = new Size(640,256),
                Alpha = 1,
                MouseEventsEnabled = false,
                Parent = _outputPanel
            }
           ;
        }
        public static void Update(string errorText)
        {
            // Visibility follows only the latest argument, so Update with empty text hides the
            // label even though earlier text stays in it.
            _errorLabel.Visible = !string.IsNullOrEmpty(errorText);
            // Text accumulates until Reset: Update("a") then Update("b") shows "ab".
            _errorLabel.Text += errorText;
        }
        public static void Reset()
        {
            _errorLabel.Text = string.Empty;
            _errorLabel.Visible = false;            
        }
    }
}
