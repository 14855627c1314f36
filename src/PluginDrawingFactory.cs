/*
 * Exports PluginDrawing as a live-view plugin, built through the generic plugin factory under the
 * name Drawing.
 */
using System.Windows.Forms;
using PluginInterface;
using ImageSource;
using System.Drawing.Drawing2D;
using Util;

namespace PluginDrawing
{
    [PluginExportAttribute(PluginExportType.LIVEVIEW_PLUGIN)]
    public class PluginDrawingFactory : PluginFactory<PluginDrawing> 
    {
        public PluginDrawingFactory() : base("Drawing") { }
    }
}
