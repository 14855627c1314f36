/*
 * Exercises the plugin's image overlays end to end: images are imported through DrawingManager or
 * the Import Image dialog, frames are rendered through MainWindow, and drags arrive as the
 * plugin's live-view mouse events. DrawingManager's list of objects and its SelectedObject are
 * static, so they outlive a window; each test therefore ends in Close, which empties both. Every
 * test starts its window with TestHost.Start and closes it in a finally block, so a failing
 * assertion cannot leave a window or images behind for the next test.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Host;
using Xunit;

namespace PluginDrawing.Tests
{
    public class ImageOverlayTests
    {
        /// <summary>
        /// Opaque, and unlike the red, blue and lime the tests also look for, so IsColor can tell
        /// the image from the selection mark and from other images.
        /// </summary>
        static readonly Color Orange = Color.FromArgb(255, 140, 0);

        /// <summary>
        /// Writes a plain image of the colour, 40x40, and returns its path.
        /// </summary>
        static string ImageFile(Color color)
        {
            // The name comes from the colour, so each colour gets its own file, and asking for the
            // same colour again overwrites it.
            string file = Path.Combine(TestHost.DataPath, color.ToArgb() + ".png");
            using (var bitmap = new Bitmap(40, 40))
            {
                // Clear paints all 40x40 pixels, and the Graphics is disposed before the bitmap is
                // saved.
                using (var g = Graphics.FromImage(bitmap)) g.Clear(color);
                bitmap.Save(file, ImageFormat.Png);
            }
            return file;
        }

        /// <summary>
        /// Imports a plain image of the colour, as the Import Image button does once its dialog
        /// returns the file.
        /// </summary>
        static DrawingObject Import(Color color) => DrawingManager.CreateImageDrawingObj(ImageFile(color));

        /// <summary>
        /// Presses Import Image, types the files into its dialog's file name box and presses Open.
        /// </summary>
        static void ImportThroughDialog(MainWindow window, params string[] files)
        {
            // The Import Image click below does not return while its dialog is open, so the dialog
            // is filled from this WinForms timer, whose ticks run on the UI thread while that
            // dialog is showing.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // Null until the dialog has opened; the tick then returns, and the timer tries
                // again 200 ms later.
                var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Text == "Import Image");
                if (dialog == null) return;
                // Stopped before the dialog is filled, so a later tick cannot type the names a
                // second time.
                timer.Stop();
                // The file name box is the combo box that is still empty; each name is quoted and
                // the names are joined by spaces, so several files are picked at once.
                TestHost.All(dialog).OfType<ComboBox>().First(c => c.Text == string.Empty).Text = string.Join(" ", files.Select(f => "\"" + f + "\""));
                TestHost.All(dialog).OfType<Button>().Single(b => b.Text == "Open").PerformClick();
            };
            timer.Start();
            window.ToolStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Import Image").PerformClick();
            timer.Dispose();
        }

        /// <summary>
        /// Presses the left button at from, moves to to and releases, a frame at each step.
        /// </summary>
        static void Drag(MainWindow window, Point from, Point to)
        {
            // Single: the window is expected to load exactly one plugin.
            var plugin = window.Plugins.Single();
            window.RenderFrame();
            // The move before the press puts the pointer on from, as a real pointer gets there
            // before pressing; the image then moves by to minus from, e.g. (120,70) − (20,20) =
            // (100,50).
            plugin.RaiseLiveViewMouseMove(new MouseEventArgs(MouseButtons.None, 0, from.X, from.Y, 0));
            plugin.RaiseLiveViewMouseDown(new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
            window.RenderFrame();
            plugin.RaiseLiveViewMouseMove(new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
            window.RenderFrame();
            plugin.RaiseLiveViewMouseUp(new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0));
            window.RenderFrame();
        }

        static void Close(MainWindow window)
        {
            TestHost.Close(window);
            // _objects is private, so it is read by reflection; the list is copied with ToList
            // before deleting, since deleting may change the list while it is being enumerated.
            var objects = (List<DrawingObject>)typeof(DrawingManager).GetField("_objects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            objects.ToList().ForEach(DrawingManager.DeleteObject);
            // Cleared as well, so the next test does not start with this test's selection.
            DrawingManager.SelectedObject = null;
        }

        [Fact]
        public void ImportedImageIsSelectedDraggedAndDeleted()
        {
            var window = TestHost.Start();
            try
            {
                // A fresh import sits at the origin, so (20,20) is the middle of the 40x40 image.
                var image = Import(Orange);
                window.RenderFrame();
                Assert.True(TestHost.IsColor(window.Frame, 20, 20, Orange));

                Drag(window, new Point(20, 20), new Point(120, 70));
                Assert.Same(image, DrawingManager.SelectedObject);
                Assert.Equal(new PointF(100, 50), image.Location);
                Assert.True(TestHost.IsColor(window.Frame, 120, 70, Orange));
                // After the drag the image covers x 100..140 and y 50..90, so (100,70) lies on its
                // left edge, where the selected image shows red.
                Assert.True(TestHost.IsColor(window.Frame, 100, 70, Color.Red));

                // Delete removes the image that the drag selected.
                TestHost.Key(window, "OnKeyDown", Keys.Delete);
                window.RenderFrame();
                Assert.False(TestHost.IsColor(window.Frame, 120, 70, Orange));

                // Every file picked in the dialog is imported, the last on top.
                ImportThroughDialog(window, ImageFile(Color.Lime), ImageFile(Color.Blue));
                window.RenderFrame();
                Assert.True(TestHost.IsColor(window.Frame, 20, 20, Color.Blue));
            }
            finally
            {
                Close(window);
            }
        }

        /// <summary>
        /// Changes the selected image through the Properties dialog, then checks the model, the
        /// blended drawing, and that a drag does not move it.
        /// </summary>
        [Fact]
        public void PropertiesDialogChangesTheSelectedImage()
        {
            var window = TestHost.Start();
            try
            {
                var image = Import(Orange);
                // A drag that ends where it starts is a plain click: it selects the image without
                // moving it.
                Drag(window, new Point(20, 20), new Point(20, 20));
                window.ToolStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Properties").PerformClick();
                var dialog = Application.OpenForms.OfType<PropertiesDialog>().Single();
                // The boxes are taken by their order in the dialog's first control, so the indexes
                // below break if the dialog's layout changes.
                var numbers = dialog.Controls[0].Controls.OfType<NumericUpDown>().ToList();
                Assert.Equal(0, numbers[0].Value);

                numbers[0].Value = 200;
                numbers[2].Value = 80;
                numbers[7].Value = 0.5m;
                dialog.Controls[0].Controls.OfType<CheckBox>().First().Checked = true;
                Assert.Equal(new PointF(200, 0), image.Location);
                Assert.Equal(new SizeF(80, 40), image.Size);
                Assert.Equal(0.5f, image.Alpha);
                window.RenderFrame();
                // (270,20) lies inside the image, which now spans x 200..280 and y 0..40; at half
                // alpha the frame shows through, so the pixel is no longer pure orange but stays
                // redder than blue.
                var blended = window.Frame.GetPixel(270, 20);
                Assert.True(blended.R > blended.B && blended.ToArgb() != Orange.ToArgb());

                // (210,10) lies on the image, so this drag does start on it, yet the location set
                // in the dialog holds.
                Drag(window, new Point(210, 10), new Point(300, 100));
                Assert.Equal(new PointF(200, 0), image.Location);
            }
            finally
            {
                Close(window);
            }
        }

        [Fact]
        public void SnapshotCarriesTheImagesAndTheScriptsDrawing()
        {
            // The script fills a blue 20x20 square at (100,100); (110,110) below is its middle.
            var window = TestHost.Start(("box.lua", "function OnRender() SetColor(0, 0, 255, 255) FillRectangle(100, 100, 20, 20) end"));
            try
            {
                TestHost.Tick(window, "box.lua");
                Import(Orange);
                window.RenderFrame();
                // The snapshot is copied into a Bitmap so that IsColor can read its pixels, and
                // the using disposes the copy.
                using (var snapshot = new Bitmap(window.Snapshot()))
                {
                    Assert.True(TestHost.IsColor(snapshot, 20, 20, Orange));
                    Assert.True(TestHost.IsColor(snapshot, 110, 110, Color.Blue));
                }
            }
            finally
            {
                Close(window);
            }
        }

        [Fact]
        public void TheTopmostImageIsPickedAndBroughtToTheTop()
        {
            var window = TestHost.Start();
            try
            {
                // Both images are imported at the origin, so the later import, upper, is drawn
                // above the earlier one.
                var lower = Import(Orange);
                var upper = Import(Color.Blue);
                upper.Location = new PointF(20, 20);
                // (30,30) lies in both images (upper now covers 20..60), and the upper one wins;
                // (5,5) lies only in lower.
                Assert.Same(upper, DrawingManager.Pick(new Point(30, 30)));
                Assert.Same(lower, DrawingManager.Pick(new Point(5, 5)));
                window.RenderFrame();
                // Orange at (30,30), though upper covers it: the last Pick brought lower to the
                // top.
                Assert.True(TestHost.IsColor(window.Frame, 30, 30, Orange));
                Assert.Null(DrawingManager.Pick(new Point(300, 300)));
            }
            finally
            {
                Close(window);
            }
        }

        [Fact]
        public void DraggingStopsAtTheFramesEdges()
        {
            var window = TestHost.Start();
            try
            {
                var image = Import(Orange);
                // In the 640x480 frame, a 40x40 image stops at 640 − 40 = 600 and 480 − 40 = 440,
                // however far the pointer goes.
                Drag(window, new Point(20, 20), new Point(900, 900));
                Assert.Equal(new PointF(600, 440), image.Location);
                // (620,460) lies inside the image at (600,440), so this drag moves it back and
                // stops it at 0,0.
                Drag(window, new Point(620, 460), new Point(-500, -500));
                Assert.Equal(new PointF(0, 0), image.Location);
                // Resized as Properties does: drawn 80 wide, so its right edge stops on the frame's.
                image.Size = new SizeF(80, 40);
                Drag(window, new Point(20, 20), new Point(900, 20));
                // Its drawn width is now 80, so it stops at 640 − 80 = 560.
                Assert.Equal(new PointF(560, 0), image.Location);
            }
            finally
            {
                Close(window);
            }
        }

        [Fact]
        public void ResolutionChangeKeepsTheImagesRelativePlace()
        {
            var window = TestHost.Start();
            try
            {
                var image = Import(Orange);
                // The middle of the 640x480 frame.
                image.Location = new PointF(320, 240);
                // The host announces the same device again, as after a device change.
                window.StartDevice();
                // Announcing the device a second time must leave a single handler on its private
                // ImageReady event, so each frame is not handled twice.
                Assert.Single(((System.Delegate)typeof(ImageSource.Device).GetField("ImageReady", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window.Device)).GetInvocationList());
                window.SetResolution(new Size(800, 600));
                // The place scales with the frame: 320 × 800 / 640 = 400 and 240 × 600 / 480 =
                // 300.
                Assert.Equal(new PointF(400, 300), image.Location);
            }
            finally
            {
                // Set back to 640x480 before closing, since the other tests work out their pixels
                // for that size.
                window.SetResolution(new Size(640, 480));
                Close(window);
            }
        }
    }
}
