/*
 * Drives the Lua scripting API through the running host: each test starts a window with a named
 * script, enables it with TestHost.Tick, and then renders frames with RenderUntil until the
 * printed overlay text or a window meets the test's condition. What a script prints is read back
 * with TestHost.OverlayText, so every check goes through a rendered frame rather than through the
 * plugin's internals. Each test closes its window in a finally block.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PluginDrawing.Tests
{
    public class ScriptApiTests
    {
        /// <summary>
        /// Closed script windows may still be listed while being disposed, so disposed forms are
        /// skipped; gives null when none matches.
        /// </summary>
        static Form ScriptWindow(string text) => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == text && !f.IsDisposed);

        [Fact]
        public void ScriptWindowAndRibbonButtonCallTheScriptAndCloseWithIt()
        {
            var window = TestHost.Start(("tools.lua", @"
                function OnLoad()
                    local win = OpenWindow('Tools', 10, 10, 260, 160, WINDOW_DEFAULT)
                    local box = StringGadget(win, 'typed', 10, 10, 200, 24)
                    local label = TextGadget(win, 'label', 10, 40, 200, 24)
                    local spin = SpinGadget(win, 100, 70, 60, 24)
                    local bar = TrackBarGadget(win, 10, 100, 200, 30)
                    ButtonGadget(win, 'Copy', 10, 70, 80, 28, function() SetGadgetText(label, GetGadgetText(box) .. GetGadgetState(spin) .. GetGadgetState(bar)) end)
                    MenuButton('Scripts', 'Tools', 'Say hello', function() print('hello') end)
                end"));
            try
            {
                // The first Tick enables the script; OnLoad then builds the window, which appears
                // on a later frame, hence RenderUntil.
                TestHost.Tick(window, "tools.lua");
                Assert.True(TestHost.RenderUntil(window, f => ScriptWindow("Tools") != null));
                var tools = ScriptWindow("Tools");
                // The Copy button's callback joins the box text with the spin and track bar
                // states: "abc" .. 8 .. 4 gives "abc84".
                tools.Controls.OfType<TextBox>().Single().Text = "abc";
                // Set on the controls themselves, as a user's change would be.
                tools.Controls.OfType<NumericUpDown>().Single().Value = 8;
                tools.Controls.OfType<TrackBar>().Single().Value = 4;
                tools.Controls.OfType<Button>().Single().PerformClick();
                Assert.Equal("abc84", tools.Controls.OfType<Label>().Single().Text);

                // MenuButton added this ribbon item; its callback's print shows up in the overlay
                // text.
                window.ToolStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Say hello").PerformClick();
                Assert.Contains("hello", TestHost.OverlayText());

                // A second Tick disables the script, which must close its window and take its
                // ribbon item away with it.
                TestHost.Tick(window, "tools.lua");
                Assert.True(TestHost.RenderUntil(window, f => ScriptWindow("Tools") == null));
                Assert.DoesNotContain(window.ToolStrip.Items.Cast<ToolStripItem>(), i => i.Text == "Say hello");
            }
            finally
            {
                TestHost.Close(window);
            }
        }

        [Fact]
        public void ScriptsReadTheMouseAndKeysOverTheView()
        {
            var window = TestHost.Start(("input.lua", "function OnRender() print(MouseX() .. ',' .. MouseY() .. ',' .. MouseButtons() .. ',' .. tostring(KeyDown(65))) end"));
            try
            {
                TestHost.Tick(window, "input.lua");
                var plugin = window.Plugins.Single();
                plugin.RaiseLiveViewMouseMove(new MouseEventArgs(MouseButtons.None, 0, 120, 80, 0));
                // Right and middle are held together here, and the expected string checks the
                // combined value that MouseButtons() returns for them; once both are released it
                // drops to 0.
                plugin.RaiseLiveViewMouseDown(new MouseEventArgs(MouseButtons.Right, 1, 120, 80, 0));
                plugin.RaiseLiveViewMouseDown(new MouseEventArgs(MouseButtons.Middle, 1, 120, 80, 0));
                // 65 is the value of Keys.A, the key the script asks KeyDown about.
                TestHost.Key(window, "OnKeyDown", Keys.A);
                Assert.True(TestHost.RenderUntil(window, f => TestHost.OverlayText().Trim() == "120,80,6,true"));
                plugin.RaiseLiveViewMouseUp(new MouseEventArgs(MouseButtons.Right, 1, 120, 80, 0));
                plugin.RaiseLiveViewMouseUp(new MouseEventArgs(MouseButtons.Middle, 1, 120, 80, 0));
                // Released while Shift is held.
                TestHost.Key(window, "OnKeyUp", Keys.A | Keys.Shift);
                Assert.True(TestHost.RenderUntil(window, f => TestHost.OverlayText().Trim() == "120,80,0,false"));
            }
            finally
            {
                TestHost.Close(window);
            }
        }

        [Fact]
        public void ScriptReadsThePixelsAndFormatOfTheFrame()
        {
            // CopyImageData returning 1 asks for frame data; GetPixel(100,100) must then print the
            // red channel of the rendered frame's pixel there, and the device reports 640x480.
            var window = TestHost.Start(("pixel.lua", "function CopyImageData() return 1 end function OnRender() print(GetPixel(100, 100) .. ' ' .. DeviceWidth() .. 'x' .. DeviceHeight()) end"));
            try
            {
                TestHost.Tick(window, "pixel.lua");
                Assert.True(TestHost.RenderUntil(window, f => TestHost.OverlayText().Trim() == f.GetPixel(100, 100).R + " 640x480"));
            }
            finally
            {
                TestHost.Close(window);
            }
        }

        [Fact]
        public void NoFrameReachesAScriptWhoseCopyImageDataIsNotPositive()
        {
            // With CopyImageData returning 0 no frame is copied, so GetPixel keeps printing 0, and
            // RenderUntil is expected to give up and return false.
            var window = TestHost.Start(("pixel.lua", "function CopyImageData() return 0 end function OnRender() print(GetPixel(100, 100)) end"));
            try
            {
                TestHost.Tick(window, "pixel.lua");
                Assert.False(TestHost.RenderUntil(window, f => TestHost.OverlayText().Trim() != "0"));
            }
            finally
            {
                TestHost.Close(window);
            }
        }

        [Fact]
        public void GadgetsAreNumberedFromOneAndUnknownNumbersAreIgnored()
        {
            // The window takes number 1 and its text gadget number 2; number 99 was never handed
            // out, so freeing it and setting its text do nothing and raise no error, and reading
            // it gives an empty text and a state of 0.
            var window = TestHost.Start(("ids.lua", @"
                local w, t
                function OnLoad()
                    w = OpenWindow('Ids', 10, 10, 100, 100, WINDOW_TOOL)
                    t = TextGadget(w, 'x', 0, 0, 50, 20)
                    FreeGadget(99)
                    SetGadgetText(99, 'y')
                end
                function OnRender()
                    print(w .. ',' .. t .. ',' .. GetGadgetText(99) .. ',' .. GetGadgetState(99) .. ',' .. WINDOW_RESIZABLE .. ',' .. WINDOW_TOOL .. ',' .. WINDOW_DEFAULT)
                end"));
            try
            {
                TestHost.Tick(window, "ids.lua");
                // The string also pins the values of the three WINDOW_ constants, so scripts that
                // use those numbers directly break if they change.
                Assert.True(TestHost.RenderUntil(window, f => TestHost.OverlayText().Trim() == "1,2,,0,2,4,26"));
            }
            finally
            {
                TestHost.Close(window);
            }
        }
    }
}
