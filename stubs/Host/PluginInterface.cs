// Stand-in of the host program's plugin library (PluginInterface): only the members that the
// plugin calls. The real library belongs to the host program, which can't be had.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Rendering;

namespace PluginInterface
{
    public enum PluginExportType
    {
        LIVEVIEW_PLUGIN
    }

    /// <summary>
    /// Marks a plugin factory; the host creates every type of a plugin assembly that carries it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginExportAttribute : Attribute
    {
        public PluginExportAttribute(PluginExportType type)
        {
            Type = type;
        }

        public PluginExportType Type { get; private set; }
    }

    public abstract class PluginFactory<T> where T : Plugin
    {
        protected PluginFactory(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Constructs T with the context through its one-argument constructor.
        /// </summary>
        public Plugin Create(IPluginContext context)
        {
            return (Plugin)Activator.CreateInstance(typeof(T), context);
        }
    }

    public abstract class Plugin
    {
        protected Plugin(IPluginContext context)
        {
            Context = context;
        }

        public IPluginContext Context { get; private set; }

        public virtual void UpdateContext(IPluginContext context)
        {
            Context = context;
        }

        public virtual void OnLoad() { }
        public virtual void OnClose() { }
        public virtual void SetLanguage(string lang) { }
        public virtual bool HasOverlay => false;
        public virtual void RenderOverlay(Bitmap image) { }

        public event MouseEventHandler LiveViewMouseDown;
        public event MouseEventHandler LiveViewMouseUp;
        public event MouseEventHandler LiveViewMouseMove;

        public void RaiseLiveViewMouseDown(MouseEventArgs e) => LiveViewMouseDown?.Invoke(this, e);
        public void RaiseLiveViewMouseUp(MouseEventArgs e) => LiveViewMouseUp?.Invoke(this, e);
        public void RaiseLiveViewMouseMove(MouseEventArgs e) => LiveViewMouseMove?.Invoke(this, e);
    }

    public class RenderOverlayEventArgs : EventArgs
    {
        public RenderOverlayEventArgs(IRenderer renderer)
        {
            Renderer = renderer;
        }

        public IRenderer Renderer { get; private set; }
    }

    public interface IPluginContext
    {
        event EventHandler<RenderOverlayEventArgs> LiveViewRenderOverlay;
        event EventHandler DeviceChange;
        event EventHandler DeviceChanged;
        event KeyEventHandler LiveViewKeyDown;
        event KeyEventHandler LiveViewKeyUp;

        ImageSource.Device Device { get; }
        Form MainForm { get; }
        string ProgramPath { get; }
        float LiveViewAngle { get; }
        float LiveViewZoomfactor { get; }
        PointF LiveViewOrigin { get; }
        bool LiveViewHFlip { get; }
        bool LiveViewVFlip { get; }
        Size LiveViewSize { get; }
        Plugin CapturedPlugin { get; }

        void SetCapture(Plugin plugin);
        PointF DataPointFromWindowPoint(PointF p);
        /// <summary>
        /// A value published by another plugin, or null when no plugin publishes it.
        /// </summary>
        object GetExternalValue(string name);
        IMenuButton AddMenuButton(string tab, string group, string name);
        IMenuListButton AddMenuButtonList(string tab, string group, string name);
        void RemoveMenuItem(string name);
    }

    public enum ImagePosition
    {
        TopImageBottomText
    }

    public interface IMenuButton
    {
        string Text { get; set; }
        Image Image { get; set; }
        ImagePosition ButtonImagePosition { get; set; }
        event EventHandler Click;
    }

    public interface IMenuListItem
    {
        bool Checked { get; }
    }

    public interface IMenuListButton
    {
        string Text { get; set; }
        Image Image { get; set; }
        List<string> Items { get; }
        void SetItemChecked(int index, bool isChecked);
        bool AutoCheckOnClick { get; set; }
        bool MultiSelectEnabled { get; set; }
        /// <summary>
        /// Raised after an item is clicked; the sender is the IMenuListItem clicked.
        /// </summary>
        event EventHandler ItemClick;
    }

    /// <summary>
    /// The renderer of snapshots: draws on a bitmap of its own through System.Drawing.
    /// </summary>
    public class GDIRenderer : GraphicsRenderer, IDisposable
    {
        private GDIRenderer(Graphics g) : base(g) { }

        public static GDIRenderer FromImage(Bitmap image)
        {
            return new GDIRenderer(Graphics.FromImage(image));
        }

        public void Dispose()
        {
            Graphics.Dispose();
        }
    }
}
