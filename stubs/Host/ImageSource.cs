// Stand-in of the host's camera library (ImageSource): a device that makes UYVY frames of a moving
// grey pattern instead of reading a camera.
using System;
using System.Drawing;

namespace ImageSource
{
    public enum PropertyID
    {
        VideoResolution
    }

    public class PropertyUpdateEventArgs : EventArgs
    {
        public PropertyUpdateEventArgs(PropertyID id)
        {
            PropertyID = id;
        }

        public PropertyID PropertyID { get; private set; }
    }

    public class ImageReadyEventArgs : EventArgs
    {
        public ImageReadyEventArgs(FilterLibNet.Buffer buffer)
        {
            Buffer = buffer;
        }

        public FilterLibNet.Buffer Buffer { get; private set; }
    }

    public class Device
    {
        private int _frameNumber;

        public bool DeviceValid { get; set; } = true;

        public Size VideoFormatCurrrent { get; private set; } = new Size(640, 480);

        public event EventHandler<ImageReadyEventArgs> ImageReady;
        public event EventHandler<PropertyUpdateEventArgs> PropertyBeforeChange;
        public event EventHandler<PropertyUpdateEventArgs> PropertyChanged;

        /// <summary>
        /// Raises PropertyBeforeChange, changes the format, then raises PropertyChanged.
        /// </summary>
        public void SetVideoFormat(Size size)
        {
            PropertyBeforeChange?.Invoke(this, new PropertyUpdateEventArgs(PropertyID.VideoResolution));
            VideoFormatCurrrent = size;
            PropertyChanged?.Invoke(this, new PropertyUpdateEventArgs(PropertyID.VideoResolution));
        }

        /// <summary>
        /// The grey value (Y) of pixel x, y in frame number frame: diagonal stripes that move two
        /// pixels a frame.
        /// </summary>
        public static byte Luminance(int x, int y, int frame)
        {
            return (byte)(((x + y + frame * 2) / 2) % 256);
        }

        /// <summary>
        /// Makes the next UYVY frame (U Y V Y per two pixels, chroma neutral) and raises ImageReady.
        /// </summary>
        public FilterLibNet.Buffer NextFrame()
        {
            var size = VideoFormatCurrrent;
            var buffer = new FilterLibNet.Buffer(size.Width, size.Height);
            int frame = _frameNumber++;
            for (int y = 0; y < size.Height; y++)
            {
                int row = y * buffer.Stride;
                for (int x = 0; x < size.Width; x++)
                {
                    buffer.Data[row + x * 2] = 128;
                    buffer.Data[row + x * 2 + 1] = Luminance(x, y, frame);
                }
            }
            ImageReady?.Invoke(this, new ImageReadyEventArgs(buffer));
            return buffer;
        }
    }
}
