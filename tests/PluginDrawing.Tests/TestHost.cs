using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GraphicsGui;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PluginDrawing.Tests
{
    /// <summary>
    /// Starts the stand-in host with the plugin, as Program.Main does. The plugin keeps its data
    /// folder for the whole process, so every test shares one, emptied before each start.
    /// </summary>
    internal static class TestHost
    {
        public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "PluginDrawing.Tests." + System.Diagnostics.Process.GetCurrentProcess().Id);

        public static string ScriptPath => Path.Combine(DataPath, "Drawing");

        /// <summary>
        /// Empties the data folder and the overlay label, writes the given scripts into it, and starts a host.
        /// </summary>
        public static MainWindow Start(params (string name, string source)[] scripts)
        {
            if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
            // The overlay label is static and keeps an earlier test's output until a script clears it.
            ErrorOverlay.Reset();
            Directory.CreateDirectory(ScriptPath);
            foreach (var (name, source) in scripts)
            {
                File.WriteAllText(Path.Combine(ScriptPath, name), source);
            }
            return Open();
        }

        /// <summary>
        /// Starts a host on the data folder as it is.
        /// </summary>
        public static MainWindow Open()
        {
            var window = new MainWindow(DataPath);
            window.Show();
            // The real pointer stays off the live view, so only the tests' own mouse events reach it.
            Cursor.Position = Point.Empty;
            Application.DoEvents();
            window.AddPlugin(new PluginDrawingFactory().Create(window));
            window.StartDevice();
            return window;
        }

        /// <summary>
        /// Clicks the script's entry in the ribbon's "Enabled Scripts" list.
        /// </summary>
        public static void Tick(MainWindow window, string fileName)
        {
            var list = window.ToolStrip.Items.OfType<ToolStripDropDownButton>().Single(i => i.Text == "Enabled Scripts");
            list.ShowDropDown();
            list.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == fileName).PerformClick();
            list.HideDropDown();
        }

        /// <summary>
        /// Renders frames until the condition holds on the last one, for at most five seconds.
        /// </summary>
        public static bool RenderUntil(MainWindow window, Func<Bitmap, bool> condition)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                window.RenderFrame();
                if (condition(window.Frame)) return true;
                System.Threading.Thread.Sleep(50);
            }
            while (watch.ElapsedMilliseconds < 5000);
            return false;
        }

        /// <summary>
        /// The text of the overlay labels that the live view draws.
        /// </summary>
        public static string OverlayText() => string.Concat(MyPanel.Panels.SelectMany(p => p.Labels).Where(l => l.Visible).Select(l => l.Text));

        public static IEnumerable<Control> All(Control root) => root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        public static bool IsColor(Bitmap frame, int x, int y, Color color) => frame.GetPixel(x, y).ToArgb() == color.ToArgb();

        /// <summary>
        /// Presses or releases a key in the host's main window.
        /// </summary>
        public static void Key(MainWindow window, string handler, Keys key)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { new KeyEventArgs(key) });
        }

        public static void Close(MainWindow window)
        {
            window.Close();
            window.Dispose();
            // The program ends here in real use; the tests close the windows it leaves.
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                form.Dispose();
            }
        }
    }
}
