/*
 * Tests the script editor opened from the ribbon: checking a script in its list enables it,
 * selecting one loads its source, and Ctrl+S writes the file and reloads it, so a later frame
 * draws the change. LuaScriptManager.Items is the list the editor shows, and its order is the
 * drawing order, later scripts drawing on top. Tests look controls up by type and text through
 * TestHost.All, so renaming a button or adding a second control of the same type breaks them.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Host;
using Xunit;
using static PluginDrawing.Tests.TestHost;

namespace PluginDrawing.Tests
{
    public class ScriptEditorTests
    {
        const string RedBox = "function OnRender() SetColor(255, 0, 0, 255) FillRectangle(10, 10, 50, 50) end";
        const string GreenBox = "function OnRender() SetColor(0, 255, 0, 255) FillRectangle(10, 10, 50, 50) end";

        /// <summary>
        /// Opens the editor through the ribbon's "Edit Scripts..." button.
        /// </summary>
        static ScriptEditor OpenEditor(MainWindow window)
        {
            window.ToolStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Edit Scripts...").PerformClick();
            return Application.OpenForms.OfType<ScriptEditor>().Single();
        }

        static CheckedListBox List(ScriptEditor editor) => All(editor).OfType<CheckedListBox>().Single();

        static void Press(ScriptEditor editor, string button) => All(editor).OfType<Button>().Single(b => b.Text == button).PerformClick();

        /// <summary>
        /// Selection is set through the list's item objects taken from LuaScriptManager.Items, so
        /// the file must already be among them.
        /// </summary>
        static void Select(ScriptEditor editor, string fileName) => List(editor).SelectedItem = LuaScriptManager.Items.Single(i => i.FileName == fileName);

        /// <summary>
        /// Types the source into the editor and presses Ctrl+S there.
        /// </summary>
        static void Save(ScriptEditor editor, string source)
        {
            var text = All(editor).OfType<MyScintilla>().Single();
            text.Text = source;
            var msg = new Message();
            // ProcessCmdKey is protected, so Ctrl+S is sent by reflection with an empty Message,
            // just as a key press would reach the control.
            typeof(MyScintilla).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(text, new object[] { msg, Keys.Control | Keys.S });
        }

        static string ScriptFile(string name) => Path.Combine(TestHost.ScriptPath, name);

        [Fact]
        public void EditorTicksAndSavesAScriptThatThenDrawsTheChange()
        {
            var window = TestHost.Start(("a.lua", RedBox));
            try
            {
                var editor = OpenEditor(window);
                // Checking the first item enables a.lua; (30,30) lies inside its box at 10..60.
                List(editor).SetItemChecked(0, true);
                Assert.True(TestHost.RenderUntil(window, f => TestHost.IsColor(f, 30, 30, Color.Red)));

                Select(editor, "a.lua");
                Assert.Equal(RedBox, All(editor).OfType<MyScintilla>().Single().Text);
                Save(editor, GreenBox);
                Assert.Equal(GreenBox, File.ReadAllText(ScriptFile("a.lua")));
                // GreenBox sets (0,255,0), which is Color.Lime, not Color.Green.
                Assert.True(TestHost.RenderUntil(window, f => TestHost.IsColor(f, 30, 30, Color.Lime)));
            }
            finally
            {
                TestHost.Close(window);
            }
        }

        [Fact]
        public void SavingAScriptThatFailsKeepsAndShowsTheMessage()
        {
            var window = TestHost.Start(("a.lua", RedBox));
            try
            {
                var editor = OpenEditor(window);
                Select(editor, "a.lua");
                // The extra end is a syntax error; its message is kept on the item and shown on a
                // label in the editor.
                Save(editor, "function OnRender() end end");
                var item = LuaScriptManager.Items.Single();
                Assert.Contains("expected", item.Error);
                Assert.Contains(All(editor).OfType<Label>(), l => l.Text == item.Error);

                // Top-level code may call the host's functions.
                Save(editor, "local x = MouseX() " + RedBox);
                // A successful save clears the kept error.
                Assert.Null(item.Error);
            }
            finally
            {
                TestHost.Close(window);
            }
        }

        [Fact]
        public void NewNeedsANameAndDeleteRemovesTheScriptEverywhere()
        {
            var window = TestHost.Start(("a.lua", RedBox));
            try
            {
                var editor = OpenEditor(window);
                // With the name box still empty, New creates no file.
                Press(editor, "New");
                Assert.Equal(new[] { "a.lua" }, Directory.GetFiles(TestHost.ScriptPath, "*.lua").Select(Path.GetFileName));

                // The name box is the one text box that is not the editor itself; .lua is added to
                // the name.
                All(editor).OfType<TextBox>().Single(t => !(t is MyScintilla)).Text = "grid";
                Press(editor, "New");
                Assert.True(File.Exists(ScriptFile("grid.lua")));
                Assert.Equal(new[] { "a.lua", "grid.lua" }, List(editor).Items.Cast<object>().Select(i => i.ToString()));

                Select(editor, "a.lua");
                Press(editor, "Delete");
                Assert.False(File.Exists(ScriptFile("a.lua")));
                Assert.Equal(new[] { "grid.lua" }, List(editor).Items.Cast<object>().Select(i => i.ToString()));
                // The ribbon's drop-down lists the scripts too, so the deleted script must go from
                // it as well.
                var ribbon = window.ToolStrip.Items.OfType<ToolStripDropDownButton>().Single();
                ribbon.ShowDropDown();
                Assert.Equal(new[] { "grid.lua" }, ribbon.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
                // Closed again so that no drop-down stays open when the window is closed.
                ribbon.HideDropDown();
            }
            finally
            {
                TestHost.Close(window);
            }
        }

        [Fact]
        public void UpAndDownSetTheDrawingOrderWhichSurvivesARestart()
        {
            var window = TestHost.Start(("a.lua", RedBox), ("b.lua", GreenBox));
            var editor = OpenEditor(window);
            List(editor).SetItemChecked(0, true);
            List(editor).SetItemChecked(1, true);
            // b.lua comes later in the list, so its green box is drawn over the red one.
            Assert.True(TestHost.RenderUntil(window, f => TestHost.IsColor(f, 30, 30, Color.Lime)));

            Select(editor, "b.lua");
            Press(editor, "Up");
            // After the first Up, b.lua is already first, so the second Up leaves the order b, a
            // and red is drawn on top.
            Press(editor, "Up");
            Assert.True(TestHost.RenderUntil(window, f => TestHost.IsColor(f, 30, 30, Color.Red)));
            Select(editor, "a.lua");
            Press(editor, "Down");
            // a.lua is last, so Down leaves it there and Up moves it back to first: the order is
            // a, b again.
            Press(editor, "Up");
            TestHost.Close(window);

            // Open is given no scripts; the order and the enabled marks must come back from what
            // the first window left behind.
            window = TestHost.Open();
            try
            {
                Assert.Equal(new[] { "a.lua", "b.lua" }, LuaScriptManager.Items.Select(i => i.FileName));
                Assert.True(TestHost.RenderUntil(window, f => TestHost.IsColor(f, 30, 30, Color.Lime)));
            }
            finally
            {
                TestHost.Close(window);
            }
        }
    }
}
