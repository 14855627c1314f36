/*
 * Checks that a started host shows the plugin's two ribbon buttons, with their localized English
 * texts, on the window's tool strip.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PluginDrawing.Tests
{
    public class PluginTests
    {
        [Fact]
        public void PluginAddsItsLocalizedButtonsToTheRibbon()
        {
            var window = TestHost.Start();
            try
            {
                // Texts are compared as shown, so a changed resource string fails here.
                var texts = window.ToolStrip.Items.Cast<ToolStripItem>().Select(i => i.Text).ToList();
                Assert.Contains("Edit Scripts...", texts);
                Assert.Contains("Enabled Scripts", texts);
            }
            finally
            {
                TestHost.Close(window);
            }
        }
    }
}
