// Stand-in of the host program: a main window with a tool strip for the ribbon, a live view fed
// by the stand-in device, and a Device menu. It loads the plugins that lie beside it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GraphicsGui;
using PluginInterface;
using Rendering;

namespace Host
{
    public static class Program
    {
        /// <summary>
        /// args[0], if given, is the data folder (ProgramPath); else the exe's folder.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            string exeFolder = AppDomain.CurrentDomain.BaseDirectory;
            var window = new MainWindow(args.Length > 0 ? Path.GetFullPath(args[0]) : exeFolder);
            window.Load += (s, e) =>
            {
                window.LoadPlugins(exeFolder);
                window.StartDevice();
            };
            Application.Run(window);
        }
    }

    /// <summary>
    /// The host's main window; it is also the context that every plugin gets.
    /// </summary>
    public class MainWindow : Form, IPluginContext
    {
        private readonly List<Plugin> _plugins = new List<Plugin>();
        private readonly Timer _timer = new Timer { Interval = 100 };
        private readonly LiveView _view = new LiveView();
        private Bitmap _frame;
        private FilterLibNet.Buffer _lastBuffer;

        public MainWindow(string programPath)
        {
            ProgramPath = programPath;
            Text = "Host";
            KeyPreview = true;
            ClientSize = new Size(820, 680);

            _view.Size = Device.VideoFormatCurrrent;
            _view.MouseDown += (s, e) => _plugins.ForEach(p => p.RaiseLiveViewMouseDown(e));
            _view.MouseUp += (s, e) => _plugins.ForEach(p => p.RaiseLiveViewMouseUp(e));
            _view.MouseMove += (s, e) => _plugins.ForEach(p => p.RaiseLiveViewMouseMove(e));
            var viewPanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            viewPanel.Controls.Add(_view);

            var menu = new MenuStrip();
            var device = new ToolStripMenuItem("Device");
            device.DropDownItems.Add("Resolution 640x480", null, (s, e) => SetResolution(new Size(640, 480)));
            device.DropDownItems.Add("Resolution 800x600", null, (s, e) => SetResolution(new Size(800, 600)));
            device.DropDownItems.Add("Snapshot", null, (s, e) => Snapshot());
            menu.Items.Add(device);

            Controls.Add(viewPanel);
            Controls.Add(ToolStrip);
            Controls.Add(menu);
            MainMenuStrip = menu;

            KeyDown += (s, e) => LiveViewKeyDown?.Invoke(this, e);
            KeyUp += (s, e) => LiveViewKeyUp?.Invoke(this, e);
            _timer.Tick += (s, e) => RenderFrame();
        }

        /// <summary>
        /// Stands for the ribbon: each menu button of the plugins is an item here.
        /// </summary>
        public ToolStrip ToolStrip { get; } = new ToolStrip { ImageScalingSize = new Size(32, 32) };

        /// <summary>
        /// The last frame shown, with the overlays drawn on it.
        /// </summary>
        public Bitmap Frame => _frame;

        public IReadOnlyList<Plugin> Plugins => _plugins;

        /// <summary>
        /// Loads every dll in folder whose types carry PluginExportAttribute, and adds a plugin
        /// from each such factory.
        /// </summary>
        public void LoadPlugins(string folder)
        {
            foreach (var file in Directory.GetFiles(folder, "*.dll"))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetTypes();
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (var type in types.Where(t => t.GetCustomAttributes(typeof(PluginExportAttribute), false).Length > 0))
                {
                    object factory = Activator.CreateInstance(type);
                    var plugin = (Plugin)type.GetMethod("Create").Invoke(factory, new object[] { this });
                    AddPlugin(plugin);
                }
            }
        }

        /// <summary>
        /// Sets the plugin's language to English and loads it.
        /// </summary>
        public void AddPlugin(Plugin plugin)
        {
            plugin.SetLanguage("en");
            plugin.OnLoad();
            _plugins.Add(plugin);
        }

        /// <summary>
        /// Announces the device to the plugins and starts the live view.
        /// </summary>
        public void StartDevice()
        {
            DeviceChange?.Invoke(this, EventArgs.Empty);
            DeviceChanged?.Invoke(this, EventArgs.Empty);
            _timer.Start();
        }

        /// <summary>
        /// One live-view frame: the device raises ImageReady, the plugins draw their overlay, then
        /// the overlay labels are drawn.
        /// </summary>
        public void RenderFrame()
        {
            _lastBuffer = Device.NextFrame();
            var frame = ToBitmap(_lastBuffer);
            using (var g = Graphics.FromImage(frame))
            {
                LiveViewRenderOverlay?.Invoke(this, new RenderOverlayEventArgs(new GraphicsRenderer(g)));
                List<MyPanel> panels;
                lock (MyPanel.Panels) panels = MyPanel.Panels.OrderBy(p => p.Layer).ToList();
                foreach (var label in panels.SelectMany(p => p.Labels.ToList()).Where(l => l.Visible))
                {
                    label.Draw(g);
                }
            }
            var old = _frame;
            _frame = frame;
            _view.Frame = frame;
            old?.Dispose();
        }

        public void SetResolution(Size size)
        {
            Device.SetVideoFormat(size);
            _view.Size = size;
        }

        /// <summary>
        /// Copies the current frame, lets the plugins draw their overlay on it, and saves it as
        /// snapshot.png in ProgramPath.
        /// </summary>
        public string Snapshot()
        {
            if (_lastBuffer == null) RenderFrame();
            string path = Path.Combine(ProgramPath, "snapshot.png");
            using (var image = ToBitmap(_lastBuffer))
            {
                foreach (var plugin in _plugins.Where(p => p.HasOverlay))
                {
                    plugin.RenderOverlay(image);
                }
                image.Save(path, ImageFormat.Png);
            }
            return path;
        }

        /// <summary>
        /// A grey bitmap of the Y bytes of a UYVY buffer.
        /// </summary>
        private static Bitmap ToBitmap(FilterLibNet.Buffer buffer)
        {
            var bitmap = new Bitmap(buffer.Width, buffer.Height, PixelFormat.Format32bppArgb);
            var pixels = new int[buffer.Width * buffer.Height];
            for (int i = 0; i < pixels.Length; i++)
            {
                int y = buffer.Data[i * 2 + 1];
                pixels[i] = unchecked((int)0xFF000000) | (y << 16) | (y << 8) | y;
            }
            var data = bitmap.LockBits(new Rectangle(0, 0, buffer.Width, buffer.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int row = 0; row < buffer.Height; row++)
            {
                Marshal.Copy(pixels, row * buffer.Width, data.Scan0 + row * data.Stride, buffer.Width);
            }
            bitmap.UnlockBits(data);
            return bitmap;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            _timer.Stop();
            _plugins.ForEach(p => p.OnClose());
            base.OnFormClosing(e);
        }

        #region IPluginContext

        public event EventHandler<RenderOverlayEventArgs> LiveViewRenderOverlay;
        public event EventHandler DeviceChange;
        public event EventHandler DeviceChanged;
        public event KeyEventHandler LiveViewKeyDown;
        public event KeyEventHandler LiveViewKeyUp;

        public ImageSource.Device Device { get; } = new ImageSource.Device();
        public Form MainForm => this;
        public string ProgramPath { get; private set; }
        public float LiveViewAngle => 0f;
        public float LiveViewZoomfactor => 1f;
        public PointF LiveViewOrigin => PointF.Empty;
        public bool LiveViewHFlip => false;
        public bool LiveViewVFlip => false;
        public Size LiveViewSize => Device.VideoFormatCurrrent;
        public Plugin CapturedPlugin { get; private set; }

        public void SetCapture(Plugin plugin)
        {
            CapturedPlugin = plugin;
        }

        /// <summary>
        /// The view shows the frame at 1:1 from its top left corner.
        /// </summary>
        public PointF DataPointFromWindowPoint(PointF p)
        {
            return new PointF((p.X - LiveViewOrigin.X) / LiveViewZoomfactor, (p.Y - LiveViewOrigin.Y) / LiveViewZoomfactor);
        }

        public object GetExternalValue(string name) => null;

        public IMenuButton AddMenuButton(string tab, string group, string name)
        {
            var button = new MenuButton(name);
            ToolStrip.Items.Add(button);
            return button;
        }

        public IMenuListButton AddMenuButtonList(string tab, string group, string name)
        {
            var button = new MenuListButton(name);
            ToolStrip.Items.Add(button);
            return button;
        }

        public void RemoveMenuItem(string name)
        {
            if (ToolStrip.InvokeRequired)
            {
                ToolStrip.BeginInvoke((MethodInvoker)(() => RemoveMenuItem(name)));
                return;
            }
            foreach (var item in ToolStrip.Items.Cast<ToolStripItem>().Where(i => i.Name == name).ToList())
            {
                ToolStrip.Items.Remove(item);
            }
        }

        #endregion IPluginContext
    }

    /// <summary>
    /// The picture of the live view, drawn from the last frame.
    /// </summary>
    internal class LiveView : Control
    {
        private Bitmap _frame;

        public LiveView()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
        }

        public Bitmap Frame
        {
            get { return _frame; }
            set { _frame = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (_frame != null) e.Graphics.DrawImageUnscaled(_frame, 0, 0);
        }
    }

    internal class MenuButton : ToolStripButton, IMenuButton
    {
        public MenuButton(string name) : base(name)
        {
            Name = name;
        }

        public ImagePosition ButtonImagePosition
        {
            get { return ImagePosition.TopImageBottomText; }
            set { TextImageRelation = TextImageRelation.ImageAboveText; }
        }
    }

    /// <summary>
    /// A drop-down of checkable items, built from Items and the check states each time it opens.
    /// </summary>
    internal class MenuListButton : ToolStripDropDownButton, IMenuListButton
    {
        private readonly List<bool> _checked = new List<bool>();

        public MenuListButton(string name) : base(name)
        {
            Name = name;
            TextImageRelation = TextImageRelation.ImageAboveText;
            DropDownItems.Add(new ToolStripSeparator());
            DropDownOpening += (s, e) => BuildItems();
        }

        public List<string> Items { get; } = new List<string>();
        public bool AutoCheckOnClick { get; set; }
        public bool MultiSelectEnabled { get; set; }
        public event EventHandler ItemClick;

        public void SetItemChecked(int index, bool isChecked)
        {
            while (_checked.Count <= index) _checked.Add(false);
            _checked[index] = isChecked;
        }

        private bool IsChecked(int index) => index < _checked.Count && _checked[index];

        private void BuildItems()
        {
            DropDownItems.Clear();
            for (int i = 0; i < Items.Count; i++)
            {
                int index = i;
                var menuItem = new ToolStripMenuItem(Items[i]) { Checked = IsChecked(i) };
                menuItem.Click += (s, e) =>
                {
                    if (AutoCheckOnClick)
                    {
                        if (!MultiSelectEnabled) _checked.Clear();
                        SetItemChecked(index, !IsChecked(index));
                    }
                    menuItem.Checked = IsChecked(index);
                    ItemClick?.Invoke(new MenuListItem(Items[index], IsChecked(index)), EventArgs.Empty);
                };
                DropDownItems.Add(menuItem);
            }
        }
    }

    internal class MenuListItem : IMenuListItem
    {
        private readonly string _text;

        public MenuListItem(string text, bool isChecked)
        {
            _text = text;
            Checked = isChecked;
        }

        public bool Checked { get; private set; }

        public override string ToString() => _text;
    }
}
