namespace PluginDrawing
{
    /// <summary>
    /// Gives scripts the video format and the pixels of the last frame copied, which arrive only
    /// while the script's CopyImageData returns a number above 0.
    /// </summary>
    internal class DeviceScriptModule : BaseDeviceScriptModule
    {
        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the width of the video format.")]
        public override int DeviceWidth() => UnsafeContext.Device.VideoFormatCurrrent.Width;

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the height of the video format.")]
        public override int DeviceHeight() => UnsafeContext.Device.VideoFormatCurrrent.Height;

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the brightness (0-255) of pixel x, y in the last frame copied; 0 outside it or before the first frame.")]
        public override int GetPixel(int x, int y)
        {
            var desc = _desc;
            if (desc == null || desc.Data == null || x < 0 || y < 0 || x >= desc.Width || y >= desc.Height)
            {
                return 0;
            }
            // UYVY holds U, Y, V, Y for each pair of pixels, so a pixel's Y is its second byte.
            return desc.Data[y * desc.Stride + x * 2 + 1];
        }
    }
}
