/*
 * Drives the host through TestHost with small Lua scripts and checks rendered pixels and overlay
 * text. Each test starts a host on a freshly emptied script folder, ticks scripts in the ribbon,
 * and polls frames until the expected picture appears. Every test closes the host in a finally
 * block, so a failed assertion does not leave windows open for the next test.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace PluginDrawing.Tests
{
    public class ScriptTests
    {
        /// <summary>
        /// The rectangle covers 10 to 60 on both axes, so the probe at (30,30) lands inside it;
        /// GreenBox covers 100 to 150, probed at (120,120).
        /// </summary>
        const string RedBox = "function OnRender() SetColor(255, 0, 0, 255) FillRectangle(10, 10, 50, 50) end";
        /// <summary>
        /// The colour 0,255,0 matches Color.Lime, not Color.Green, which is why the assertions
        /// compare against Lime.
        /// </summary>
        const string GreenBox = "function OnRender() SetColor(0, 255, 0, 255) FillRectangle(100, 100, 50, 50) end";

        [Fact]
        public void TickedScriptDrawsOnTheFrameAndStopsWhenUnticked()
        {
            var window = TestHost.Start(("box.lua", RedBox));
            try
            {
                // One frame is rendered before ticking to show that a present but unticked script
                // draws nothing.
                window.RenderFrame();
                Assert.False(TestHost.IsColor(window.Frame, 30, 30, Color.Red));
                TestHost.Tick(window, "box.lua");
                Assert.True(TestHost.RenderUntil(window, f => TestHost.IsColor(f, 30, 30, Color.Red)));
                // Clicking the same entry again unticks it, so Tick toggles rather than sets the
                // state.
                TestHost.Tick(window, "box.lua");
                Assert.True(TestHost.RenderUntil(window, f => !TestHost.IsColor(f, 30, 30, Color.Red)));
            }
            finally
            {
                TestHost.Close(window);
            }
        }

        [Fact]
        public void ScriptListAndTicksSurviveARestart()
        {
            var window = TestHost.Start(("a.lua", RedBox), ("b.lua", GreenBox));
            TestHost.Tick(window, "b.lua");
            TestHost.Close(window);
            // The folder is changed while no host runs, so the next Open must read both the saved
            // ticks and the new file list.
            File.Delete(Path.Combine(TestHost.ScriptPath, "a.lua"));
            File.WriteAllText(Path.Combine(TestHost.ScriptPath, "c.lua"), RedBox);

            window = TestHost.Open();
            try
            {
                // The deleted a.lua is gone, b.lua keeps its tick, and the new c.lua starts
                // unticked.
                Assert.Equal(new[] { "b.lua:True", "c.lua:False" }, LuaScriptManager.Items.Select(i => i.FileName + ":" + i.Enabled));
                Assert.True(TestHost.RenderUntil(window, f => TestHost.IsColor(f, 120, 120, Color.Lime)));
            }
            finally
            {
                TestHost.Close(window);
            }
        }

        [Fact]
        public void RuntimeErrorShowsOverTheViewWhileOtherScriptsDraw()
        {
            var window = TestHost.Start(("a.lua", GreenBox), ("b.lua", "function OnRender() missing() end"), ("c.lua", "function CopyImageData() error('no copy') end"));
            try
            {
                TestHost.Tick(window, "a.lua");
                TestHost.Tick(window, "b.lua");
                // Both checks must hold on one frame, so b's error must not stop a.lua from
                // drawing.
                Assert.True(TestHost.RenderUntil(window, f => TestHost.IsColor(f, 120, 120, Color.Lime) && TestHost.OverlayText().Contains("attempt to call a nil value")));
                // Unticking b.lua first means a "no copy" message can only come from c.lua.
                TestHost.Tick(window, "b.lua");
                TestHost.Tick(window, "c.lua");
                Assert.True(TestHost.RenderUntil(window, f => TestHost.IsColor(f, 120, 120, Color.Lime) && TestHost.OverlayText().Contains("no copy")));
            }
            finally
            {
                TestHost.Close(window);
            }
        }

        [Fact]
        public void DrawingInOnLoadShowsWhereDrawingIsAllowed()
        {
            var window = TestHost.Start(("a.lua", "function OnLoad() DrawLine(0, 0, 10, 10) end"));
            try
            {
                TestHost.Tick(window, "a.lua");
                // Equality works because Start resets the overlay, so no earlier text remains.
                Assert.True(TestHost.RenderUntil(window, f => TestHost.OverlayText() == "Drawing is only available in 'OnRender'."));
            }
            finally
            {
                TestHost.Close(window);
            }
        }

        [Fact]
        public void ChangedScriptFileRestartsTheScript()
        {
            var window = TestHost.Start(("a.lua", RedBox));
            try
            {
                TestHost.Tick(window, "a.lua");
                Assert.True(TestHost.RenderUntil(window, f => TestHost.IsColor(f, 30, 30, Color.Red)));
                // Swapping the red channel turns the box blue, and no tick follows, so the host
                // must pick up the edit itself.
                File.WriteAllText(Path.Combine(TestHost.ScriptPath, "a.lua"), RedBox.Replace("255, 0, 0", "0, 0, 255"));
                Assert.True(TestHost.RenderUntil(window, f => TestHost.IsColor(f, 30, 30, Color.Blue)));
            }
            finally
            {
                TestHost.Close(window);
            }
        }
    }
}
