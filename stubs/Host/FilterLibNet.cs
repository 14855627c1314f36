// Stand-in of the host's frame buffer library (FilterLibNet): a UYVY buffer in managed memory,
// pinned while its BufferData is open.
using System;
using System.Runtime.InteropServices;

namespace FilterLibNet
{
    public enum AccesType
    {
        ReadWrite
    }

    public class Buffer
    {
        public Buffer(int width, int height)
        {
            Width = width;
            Height = height;
            Data = new byte[Stride * height];
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        /// <summary>
        /// Two bytes a pixel, as UYVY has.
        /// </summary>
        public int Stride => Width * 2;
        public byte[] Data { get; private set; }

        public BufferData GetBufferData(AccesType access)
        {
            return new BufferData(this);
        }
    }

    public class BufferData : IDisposable
    {
        private GCHandle _handle;

        internal BufferData(Buffer buffer)
        {
            _handle = GCHandle.Alloc(buffer.Data, GCHandleType.Pinned);
            Width = buffer.Width;
            Height = buffer.Height;
            Stride = buffer.Stride;
        }

        public IntPtr Ptr => _handle.AddrOfPinnedObject();
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Stride { get; private set; }

        public void Dispose()
        {
            if (_handle.IsAllocated) _handle.Free();
        }
    }
}
