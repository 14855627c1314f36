// Stand-in of the host's image library (TIS.Image): wraps frame memory and copies it into a
// descriptor that the plugin keeps.
using System;
using System.Runtime.InteropServices;

namespace TIS.Image
{
    public enum ImageType
    {
        UYVY
    }

    /// <summary>
    /// Points at pixel memory that it does not own.
    /// </summary>
    public class ImageData
    {
        public IntPtr Ptr { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Stride { get; private set; }
        public ImageType Type { get; private set; }

        public static ImageData FromPtr(IntPtr ptr, int width, int height, int stride, ImageType type, object owner)
        {
            return new ImageData { Ptr = ptr, Width = width, Height = height, Stride = stride, Type = type };
        }
    }

    /// <summary>
    /// Owns a copy of an image's pixels.
    /// </summary>
    public class ImageDescriptor : IDisposable
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Stride { get; private set; }
        public ImageType Type { get; private set; }
        public byte[] Data { get; private set; }

        /// <summary>
        /// Returns desc when its size fits, else a new descriptor of that size.
        /// </summary>
        public static ImageDescriptor Create(int width, int height, ImageType type, ref ImageDescriptor desc, bool allocate)
        {
            if (desc != null && desc.Width == width && desc.Height == height && desc.Type == type)
            {
                return desc;
            }
            return new ImageDescriptor { Width = width, Height = height, Type = type, Stride = width * 2, Data = new byte[width * 2 * height] };
        }

        /// <summary>
        /// Copies the pixels of data, row by row, as far as both images reach.
        /// </summary>
        public void _Fill(ImageData data, ImageType type)
        {
            int rows = Math.Min(Height, data.Height);
            int bytes = Math.Min(Stride, data.Stride);
            for (int y = 0; y < rows; y++)
            {
                Marshal.Copy(data.Ptr + y * data.Stride, Data, y * Stride, bytes);
            }
        }

        public void Dispose()
        {
            Data = null;
        }
    }
}
