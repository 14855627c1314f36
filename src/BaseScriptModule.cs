/*
 * Serves as the base for modules whose public methods are offered to Lua scripts. Methods marked
 * with ScriptApiFunction are found by reflection. Each camera buffer is copied into a UYVY image
 * descriptor. A render window opened by BeginRender and closed by EndRender lets DebugRender
 * reject drawing outside it. UpdateContext must supply the renderer before BeginRender. Mouse and
 * key state are static, so every module shares them.
 */
namespace PluginDrawing
{
    using Rendering;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using TIS.Image;

    internal abstract class BaseScriptModule : IScriptModule
    {
        /// <summary>
        /// Volatile, so a read on another thread sees the latest write from BeginRender or
        /// EndRender.
        /// </summary>
        volatile bool _renderIsValid;
        protected ImageDescriptor _desc;
        volatile bool _isGDI = false;

        public ImageData ImageData { get; private set; }
        public PluginInterface.IPluginContext Context { get; private set; }
        public IRenderer Renderer { get; private set; }

        /// <summary>
        /// Static mouse position and button state are shared by every module, not kept per
        /// instance.
        /// </summary>
        public static float _MouseX { get; set; }
        public static float _MouseY { get; set; }
        public static int _MouseDown { get; set; }

        public Dictionary<string, MethodInfo> Functions
        {
            get
            {
                Type type = this.GetType();

                // The dictionary is rebuilt on each get from public methods only, matching the
                // exact attribute type. ToDictionary throws if two marked methods share a name,
                // such as overloads.
                return type.GetMethods()
                    .Where(method => method.GetCustomAttributes(false)
                        .Any(attribute => attribute.GetType() == typeof(ScriptApiFunction)))
                    .ToDictionary(method => method.Name);
            }
        }

        public virtual void UpdateImageData(FilterLibNet.Buffer buffer)
        {
            // When the device's current size differs from the buffer, the old descriptor is
            // disposed and nulled so Create starts without it.
            if (UnsafeContext.Device.VideoFormatCurrrent.Width != buffer.Width || UnsafeContext.Device.VideoFormatCurrrent.Height != buffer.Height)
            {
                if (_desc != null)
                {
                    _desc.Dispose();
                    _desc = null;
                }
            }
            _desc = ImageDescriptor.Create(buffer.Width, buffer.Height, TIS.Image.ImageType.UYVY, ref _desc, true);
            using (FilterLibNet.BufferData bufferData = buffer.GetBufferData(FilterLibNet.AccesType.ReadWrite))
            {
                unsafe
                {
                    // The buffer's pointer, size and stride are read as UYVY data and filled into
                    // the descriptor while the using block still holds the buffer data.
                    ImageData imageData = ImageData.FromPtr((IntPtr)bufferData.Ptr, bufferData.Width, bufferData.Height, bufferData.Stride, TIS.Image.ImageType.UYVY, null);
                    _desc._Fill(imageData, imageData.Type);
                }
            }
        }

        public virtual void BeginRender()
        {
            // If UpdateContext has not set a renderer, null fails the type test and IsGDI becomes
            // false.
            if (this.Renderer is PluginInterface.GDIRenderer)
            {
                _isGDI = true;
            }
            else
            {
                _isGDI = false;
            }
            _renderIsValid = true;
        }

        public virtual void EndRender()
        {
            _renderIsValid = false;
        }

        public bool IsGDI
        {
            get
            {
                return _isGDI;
            }
        }

        /// <summary>
        /// Throws unless called between BeginRender and EndRender.
        /// </summary>
        public void DebugRender()
        {
            if (!_renderIsValid)
            {
                throw new Exception("Drawing is only available in 'OnRender'.");
            }
        }

        public abstract void UpdateScript(ILuaProgram script);
        public abstract void OnLoad();
        public abstract void OnClose();

        public void UpdateContext(PluginInterface.IPluginContext ctx, IRenderer r)
        {
            Context = ctx;
            Renderer = r;
        }

        /// <summary>
        /// Holds 256 flags indexed by key code, shared by all modules.
        /// </summary>
        public static bool[] _KeyStates = new bool[256];
    }
}
