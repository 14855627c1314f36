/*
 * Adds a live-view overlay that draws movable imported images and runs enabled Lua scripts. Mouse
 * and key handlers record input in volatile fields and in BaseScriptModule's static state, which
 * the scripts read. Each overlay render turns that input into picking or dragging the selected
 * object, then draws DrawingManager objects and LuaScriptManager output under _overlayRenderLock.
 * Device swaps and resolution changes bracket their work with _disableScripts or _isReady, storing
 * object positions relative to the old frame and restoring them for the new one. Ribbon buttons
 * open the script editor and the properties dialog, and import images.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PluginInterface;
using System.IO;
using ImageSource;
using System.Drawing.Drawing2D;
using Util;

namespace PluginDrawing
{
    public class PluginDrawing : Plugin
    {
        /// <summary>
        /// Written by the mouse handlers and read by the overlay render handler; volatile makes
        /// each read fetch the current value.
        /// </summary>
        volatile int mouseX;
        volatile int mouseY;
        volatile bool mouseDown;
        volatile int mouseLastX;
        volatile int mouseLastY;
        /// <summary>
        /// Stays empty until PluginPath first runs; after that it caches the folder path.
        /// </summary>
        static string CONFIG_PATH = string.Empty;
        /// <summary>
        /// Built lazily as the Drawing folder under UnsafeContext.ProgramPath, so the context must
        /// be set first; the folder is created only on the first access and is not checked again
        /// afterwards.
        /// </summary>
        public static string PluginPath
        {
            get
            {
                if (CONFIG_PATH == string.Empty)
                {
                    CONFIG_PATH = Path.Combine(UnsafeContext.ProgramPath, "Drawing");
                    if (!Directory.Exists(CONFIG_PATH))
                    {
                        Directory.CreateDirectory(CONFIG_PATH);
                    }
                }
                return CONFIG_PATH;
            }
        }

        /// <summary>
        /// Tab is overwritten with the localized tab name in InitializeComponent before any button
        /// is added.
        /// </summary>
        static class MENU
        {
            public static string Tab = "Drawing";
            public static string GroupConfig = "Configuration";
            public static string GroupTools = "Tools";
            public static string GroupView = "View";
            public static string GroupEdit = "Edit";
        }

        /// <summary>
        /// Built on demand by the ScriptEditor property, and rebuilt once the old form is no longer
        /// created.
        /// </summary>
        private ScriptEditor _editor = null;

        /// <summary>
        /// Starts true so that a button already held at the first render counts as a drag, not a
        /// new press, and no pick happens.
        /// </summary>
        volatile bool mouseWasDown = true;
        /// <summary>
        /// Device frame size in image coordinates, used to clamp dragged objects; refreshed when
        /// the device or its resolution changes.
        /// </summary>
        private volatile int _deviceWidth;
        private volatile int _deviceHeight;
        /// <summary>
        /// True from DeviceChange until DeviceChanged; while it is set, image buffers are not
        /// passed to scripts and the live overlay is skipped.
        /// </summary>
        private volatile bool _disableScripts;
        /// <summary>
        /// False between the before and after events of a resolution change, so the live overlay is
        /// skipped while positions are held relative to the old frame.
        /// </summary>
        private volatile bool _isReady = true;

        /// <summary>
        /// Held while either overlay is rendered and while devices are swapped, so a device change
        /// waits for a render in progress, and a render waits for a device change.
        /// </summary>
        object _overlayRenderLock = new object();

        /// <summary>
        /// Static, so LiveViewScriptModule and PluginPath can read it without an instance; the
        /// plugin constructed or updated last sets its value.
        /// </summary>
        public static IPluginContext UnsafeContext { get; private set; }

        public PluginDrawing(IPluginContext ctx) : base(ctx)
        {
            UnsafeContext = ctx;
            InitializeComponent();
        }

        public override void UpdateContext(IPluginContext context)
        {
            base.UpdateContext(context);
            // Keeps the static copy in step with the base class context.
            PluginDrawing.UnsafeContext = context;
        }   

        private void UpdateRibbonScriptItemsList()
        {
            // Cleared first so a rebuild never duplicates entries; AddRange keeps the manager's
            // order, so index i below names the same script in both lists.
            _cboScripts.Items.Clear();
            _cboScripts.Items.AddRange(LuaScriptManager.Items.Select(i => i.ToString()).ToArray());

            for (int i = 0; i < LuaScriptManager.Items.Count; i++)
            {
                // The check mark shows whether the script is enabled.
                _cboScripts.SetItemChecked(i, LuaScriptManager.Items[i].Enabled);
            }

        }

        public override void OnLoad()
        {
            // The event hooks sit outside the try, so they stay attached even if loading scripts
            // fails.
            Context.LiveViewRenderOverlay += Context_LiveViewRenderOverlay;
            Context.DeviceChanged += Context_DeviceChanged;
            Context.DeviceChange += Context_DeviceChange;
            LiveViewMouseDown += Context_LiveViewMouseDown;
            LiveViewMouseUp += Context_LiveViewMouseUp;
            LiveViewMouseMove += Context_LiveViewMouseMove;
            Context.LiveViewKeyDown += Context_LiveViewKeyDown;
            Context.LiveViewKeyUp += Context_LiveViewKeyUp;
            try
            {

                // Three folders are watched: the plugin folder, Plugins\Scripts under the startup
                // path, and a scripts folder three levels above the startup path; only the plugin
                // folder is loaded here.
                LuaScriptManager.AddFileToFileSystemWatcher(PluginPath);
                LuaScriptManager.AddFileToFileSystemWatcher(Path.Combine(Application.StartupPath,"Plugins\\Scripts"));
                LuaScriptManager.AddFileToFileSystemWatcher(Path.Combine(Application.StartupPath, "..\\..\\..\\scripts"));

                LuaScriptManager.LoadScripts(PluginPath);

                UpdateRibbonScriptItemsList();
            }
            catch(Exception ex)
            {
                // A failure here skips the ribbon list rebuild and is only logged.
                Log.WriteException(ex);
            }

        }

        /// <summary>
        /// There is no bounds check here, so a key code past the table's end throws, the empty
        /// catch swallows it, and the table stays unchanged.
        /// </summary>
        private void Context_LiveViewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Key states are indexed by the key code without modifier bits, as on key down.
                BaseScriptModule._KeyStates[(int)e.KeyCode] = false;
            }
            catch { }
        }

        private void Context_LiveViewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                int idx = (int)e.KeyCode;
                // The key code leaves out the modifier bits; the bounds check keeps it inside the
                // 256-entry table.
                if(idx < BaseScriptModule._KeyStates.Length)
                    BaseScriptModule._KeyStates[idx] = true;
            }
            catch { }
            // Delete and Backspace remove the selected drawing object whether or not the key-state
            // update above succeeded.
            if(e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
            {
                if (DrawingManager.SelectedObject != null)
                {
                    DrawingManager.DeleteObject(DrawingManager.SelectedObject);
                }
            }
            
        }


        /// <summary>
        /// Second half of a resolution change: positions saved by Device_PropertyChange are
        /// restored for the new frame, the new size is taken for clamping, and the overlay is drawn
        /// again.
        /// </summary>
        private void Device_PropertyChanged(object sender, ImageSource.PropertyUpdateEventArgs e)
        {
            switch (e.PropertyID)
            {
                case PropertyID.VideoResolution:
                    {
                        DrawingManager.OnRestoreFromRelativeLocation();
                        _deviceWidth = Context.Device.VideoFormatCurrrent.Width;
                        _deviceHeight = Context.Device.VideoFormatCurrrent.Height;
                        _isReady = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// First half of a resolution change: object positions are stored relative to the current
        /// frame, and the overlay pauses until Device_PropertyChanged runs.
        /// </summary>
        private void Device_PropertyChange(object sender, ImageSource.PropertyUpdateEventArgs e)
        {
            switch (e.PropertyID)
            {
                case PropertyID.VideoResolution:
                    {
                        DrawingManager.OnStoreRelativePositions();
                        _isReady = false;
                        break;
                    }
            }
        }

        private void _cboScripts_ItemClick(object sender, EventArgs e)
        {
                // Every key state is cleared whenever a script is checked or unchecked.
                BaseScriptModule._KeyStates = new bool[256];
                var item = (IMenuListItem)sender;
                // The ribbon item is matched to a script by comparing its text with FileName; with
                // no match, only the key reset above takes effect.
                var script = LuaScriptManager.Items.FirstOrDefault(i => i.FileName == item.ToString());
                if (script != null)
                {
                    script.Enabled = item.Checked;
                    LuaScriptManager.Update(script);
                    // The editor's list is refreshed only while an editor form exists.
                    if (_editor != null && _editor.Created)
                    {
                        _editor.UpdateScriptList();
                    }
                }
        }

        public override void OnClose()
        {
            try
            {
                // Scripts are saved to the plugin folder before the manager closes; a failure in
                // either step is logged, not rethrown.
                LuaScriptManager.SaveScripts(PluginPath);
                LuaScriptManager.OnClose();
            }
            catch(Exception ex)
            {
                Log.WriteException(ex);
            }

        }
        public override void SetLanguage(string lang)
        {

            LocalizationManager.Resource = Localization.ResourceManager;
            // Fields are looked up under this type's name in the localization resources.
            LocalizationManager.UpdateFields(this.GetType().Name, this);
        }

        public override bool HasOverlay => true;

        public override void RenderOverlay(Bitmap image)
        {
            // Uses the same lock and draw order as the live overlay, drawing objects first and
            // script output after them; unlike the live handler, it does not check _isReady or
            // _disableScripts.
            lock (_overlayRenderLock)
            {
                // The renderer wraps the given bitmap and is disposed when drawing ends.
                using (GDIRenderer r = GDIRenderer.FromImage(image))
                {
                    DrawingManager.Render(r);
                    LuaScriptManager.Render(r, Context);
                }
            }

        }

        private ScriptEditor ScriptEditor
        {
            get
            {
                // Handlers are attached once for each new form; they read the _editor field, so
                // they act on the form currently held there.
                if(_editor == null || !_editor.Created)
                {
                    _editor = new ScriptEditor(Context, LuaScriptManager.Items);
                    _editor.Visible = false;
                    _editor.ScriptFilesChanged += (s, e) =>
                    {
                        // The list is rebuilt even if Update throws, and the exception then still
                        // reaches the editor.
                        try {
                            LuaScriptManager.Update(e.Item);
                            UpdateRibbonScriptItemsList();
                        }
                        finally
                        {
                            UpdateRibbonScriptItemsList();
                        }
                    };
                    _editor.ScriptFileSaved += (s, e) =>
                    {
                        try
                        {
                            // Writes the source into the plugin folder under its file name; an
                            // error is shown in a message box and not rethrown.
                            File.WriteAllText(Path.Combine(PluginPath, e.Item.FileName), e.Item.Source);
                        }
                        catch (Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show(ex.ToString());
                        }
                    };
                    _editor.ScriptItemDelete += (s, e) =>
                    {
                        try
                        {
                            // Reassigning Items after the manager changes lets the editor show the
                            // new list; the ribbon is rebuilt in every case.
                            LuaScriptManager.Remove(e.Item);
                            _editor.Items = LuaScriptManager.Items;
                        }
                        finally
                        {
                            UpdateRibbonScriptItemsList();
                        }

                    };

                    _editor.ScriptItemUp += (s, e) =>
                    {
                        try
                        {
                            // Moving a script changes the manager's order, and the rebuilt ribbon
                            // list follows that order index by index.
                            LuaScriptManager.MoveUp(e.Item);
                            _editor.Items = LuaScriptManager.Items;
                        }
                        finally
                        {
                            UpdateRibbonScriptItemsList();
                        }

                    };

                    _editor.ScriptItemDown += (s, e) =>
                    {
                        try
                        {
                            LuaScriptManager.MoveDown(e.Item);
                            _editor.Items = LuaScriptManager.Items;
                        }
                        finally
                        {
                            UpdateRibbonScriptItemsList();
                        }

                    };

                    _editor.NewScriptItem += (s, e) =>
                    {
                        try
                        {
                            string fn = e.Filename;
                            // A name without an extension gets .lua, so notes becomes notes.lua in
                            // the plugin folder; a name such as notes.txt is kept as it is.
                            if (!Path.HasExtension(fn)) fn += ".lua";
                            var f = Path.Combine(PluginPath, fn);
                            f = Serialization.UpdateFilename(f);
                            // The script is registered under the file-name part of the path that
                            // Serialization.UpdateFilename returns, and that same path is created
                            // as an empty file.
                            LuaScriptManager.CreateScript(Path.GetFileName(f));
                            // Close releases the handle that CreateText opens, leaving an empty
                            // file.
                            File.CreateText(f).Close();
                            _editor.Items = LuaScriptManager.Items;
                        }
                        catch (System.IO.IOException ex)
                        {
                            System.Windows.Forms.MessageBox.Show(ex.ToString());
                        }
                        catch (Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show(ex.ToString());
                        }
                        finally
                        {
                            UpdateRibbonScriptItemsList();
                        }

                    };
                }
                return _editor;
            }
        }

        private void Context_DeviceChange(object sender, EventArgs e)
        {
            // Scripts are disabled inside the lock, so this waits until a render that holds the
            // lock has finished.
            lock (_overlayRenderLock)
            {
                _disableScripts = true;
                // The old device's handlers go, so a device that comes back gets them only once.
                if (Context.Device != null)
                {
                    Context.Device.ImageReady -= Device_ImageReady;
                    Context.Device.PropertyBeforeChange -= Device_PropertyChange;
                    Context.Device.PropertyChanged -= Device_PropertyChanged;
                }
                // Positions are stored relative to the old frame only when that device is valid;
                // DeviceChanged restores them.
                if (Context.Device != null && Context.Device.DeviceValid)
                {
                    DrawingManager.OnStoreRelativePositions();

                }

            }

        }

        private void Context_DeviceChanged(object sender, EventArgs e)
        {
            lock (_overlayRenderLock)
            {
                // Handlers, frame size and the script refresh happen only for a valid new device;
                // scripts are enabled again in either case.
                if (Context.Device != null && Context.Device.DeviceValid)
                {
                    Context.Device.ImageReady += Device_ImageReady;
                    Context.Device.PropertyBeforeChange += Device_PropertyChange;
                    Context.Device.PropertyChanged += Device_PropertyChanged;
                    _deviceWidth = Context.Device.VideoFormatCurrrent.Width;
                    _deviceHeight = Context.Device.VideoFormatCurrrent.Height;
                    foreach (var item in LuaScriptManager.Items)
                    {
                        // Every script is passed to Update again once the new device is in place.
                        LuaScriptManager.Update(item);
                    }
                    DrawingManager.OnRestoreFromRelativeLocation();
                }
                _disableScripts = false;
            }
        }
        /// <summary>
        /// Runs without the lock; only the _disableScripts flag keeps buffers from reaching scripts
        /// during a device swap.
        /// </summary>
        private void Device_ImageReady(object sender, ImageReadyEventArgs e)
        {
            if (_disableScripts) return;
            LuaScriptManager.ImageReady(e.Buffer);
        }

        private void Context_LiveViewMouseMove(object sender, MouseEventArgs e)
        {
            mouseX = e.X;
            mouseY = e.Y;
            // Copied into the static script input so that Lua modules see the latest window
            // position.
            BaseScriptModule._MouseX = mouseX;
            BaseScriptModule._MouseY = mouseY;
        }

        private void Context_LiveViewMouseUp(object sender, MouseEventArgs e)
        {
            // Capture is released only if this plugin holds it.
            if (Context.CapturedPlugin == this)
            {
                Context.SetCapture(null);
            }
            // mouseDown is cleared on any button release, although only a left press sets it.
            mouseDown = false;
            // Each button owns one bit: left 1, right 2, middle 4. With left and right held the
            // mask is 3; releasing left leaves 2.
            if (e.Button == MouseButtons.Left) BaseScriptModule._MouseDown &= ~0x01;
            if (e.Button == MouseButtons.Right) BaseScriptModule._MouseDown &= ~0x02;
            if (e.Button == MouseButtons.Middle) BaseScriptModule._MouseDown &= ~0x04;

        }

        private void Context_LiveViewMouseDown(object sender, MouseEventArgs e)
        {
            if (MouseButtons.Left == e.Button)
            {
                // A left press takes capture only when it lands on an object; the selection itself
                // changes in the next overlay render.
                DrawingObject hit = DrawingManager.Pick(new Point(e.X, e.Y));
                if (hit != null)
                {
                    Context.SetCapture(this);
                }
                mouseDown = true;
            }
            // Sets the pressed button's bit and keeps the bits of buttons still held.
            if (e.Button == MouseButtons.Left) BaseScriptModule._MouseDown |= 0x01;
            if (e.Button == MouseButtons.Right) BaseScriptModule._MouseDown |= 0x02;
            if (e.Button == MouseButtons.Middle) BaseScriptModule._MouseDown |= 0x04;
        }
       
        private void Context_LiveViewRenderOverlay(object sender, RenderOverlayEventArgs e)
        {

            // Skipped while a resolution change or device swap is in progress; the mouse
            // bookkeeping below is not updated in that case either.
            if (!_isReady) return;
            if (_disableScripts) return;
            // Moved compares against the position seen at the previous render, so each drag step
            // is the motion between two renders.
            bool moved = mouseLastX != mouseX || mouseLastY != mouseY;
            if (this.mouseDown)
            {
                
                // A press is a render in which mouseDown is set but was clear before; it picks the
                // object under the mouse, and a miss leaves nothing selected.
                if (!mouseWasDown)
                {
                    DrawingManager.SelectedObject = DrawingManager.Pick(new Point(mouseX, mouseY));
                    if (_propertiesDialog != null && _propertiesDialog.Created)
                    {
                        _propertiesDialog.SelectedObject = DrawingManager.SelectedObject;
                    }
                }
                else if (moved && DrawingManager.SelectedObject != null && !DrawingManager.SelectedObject.LockLocation)
                {
                    // Dragging needs the button held across renders, a change in position and a
                    // selected object that is not locked.
                    var so = DrawingManager.SelectedObject;
                    // Both points go through the same window-to-image mapping, so the delta is in
                    // image coordinates.
                    var newloc = Context.DataPointFromWindowPoint(new PointF(mouseX, mouseY));
                    var lastloc = Context.DataPointFromWindowPoint(new PointF(mouseLastX, mouseLastY));

                    // The move is the mouse delta in image coordinates, clamped so the drawn
                    // object (Size, which already holds the scaling) stays inside the device
                    // frame. Example: an image drawn 200 wide on a 640 frame has a largest X of 440.
                    var locX = Math.Max(0, Math.Min(so.Location.X + (newloc.X - lastloc.X), _deviceWidth - so.Size.Width));
                    var locY = Math.Max(0, Math.Min(so.Location.Y + (newloc.Y - lastloc.Y), _deviceHeight - so.Size.Height));
                    DrawingManager.SelectedObject.Location = new PointF(locX, locY);

                    if (_propertiesDialog != null && _propertiesDialog.Created)
                    {
                        _propertiesDialog.SelectedObject = DrawingManager.SelectedObject;
                    }
                }
            }
            // Stored on every render, pressed or not, so the next delta starts from here.
            mouseLastX = mouseX;
            mouseLastY = mouseY;
            mouseWasDown = mouseDown;

            object x = Context.GetExternalValue("PluginMeasurement.CurrentDPI");
            if (x != null)
            {
                float dpi = (float)x;
            }

            // Drawing objects go first and script output after them, under the same lock as device
            // swaps.
            lock (_overlayRenderLock)
            {
                DrawingManager.Render(e.Renderer);
                LuaScriptManager.Render(e.Renderer, Context);
            }
        }



        /// <summary>
        /// Kept while its form exists; the render handler passes each new or moved selection into
        /// it.
        /// </summary>
        PropertiesDialog _propertiesDialog = null;

        void _cmdShowEditor_Click(object sender, EventArgs e)
        {
            // The getter may build a new hidden form; the form is shown modeless, owned by the
            // main form, and focused on every click.
            if (!ScriptEditor.Visible)
            {
                ScriptEditor.StartPosition = FormStartPosition.CenterParent;
                _editor.Show(Context.MainForm);
            }
            ScriptEditor.Focus();
        }

        void _cmdProperties_Click(object sender, EventArgs e)
        {
            // A new dialog is built only when none is open; each of its change events writes one
            // value straight into the current selection, so an object must be selected when the
            // event fires.
            if (_propertiesDialog == null || !_propertiesDialog.Created)
            {
                _propertiesDialog = new PropertiesDialog();
                _propertiesDialog.PositionChanged += (s,args) =>
                {
                    DrawingManager.SelectedObject.Location = _propertiesDialog.ImageLocation;
                };
                _propertiesDialog.ScalingChanged += (s, args) =>
                {
                    DrawingManager.SelectedObject.Size = _propertiesDialog.ImageScaling;
                };
                _propertiesDialog.ColorChanged += (s, args) =>
                {
                    DrawingManager.SelectedObject.Color = _propertiesDialog.ImageColor;
                };
                _propertiesDialog.AlphaChanged += (s, args) =>
                {
                    DrawingManager.SelectedObject.Alpha = _propertiesDialog.ImageAlpha;
                };
                _propertiesDialog.FilterChanged += (s, args) =>
                {
                    DrawingManager.SelectedObject.Filter = _propertiesDialog.ImageFilter;
                };
                _propertiesDialog.LockPositionChanged += (s, args) =>
                {
                    DrawingManager.SelectedObject.LockLocation = _propertiesDialog.LockPosition;
                };
                _propertiesDialog.AutoReloadChanged += (s, args) =>
                {
                    DrawingManager.SelectedObject.AutoReload = _propertiesDialog.AutoReload;
                };
                _propertiesDialog.Show(Context.MainForm);
                // The selection is passed in after Show, so the dialog starts with the current
                // object.
                _propertiesDialog.SelectedObject = DrawingManager.SelectedObject;
            }
            _propertiesDialog.Focus();
        }

        void _cmdPaste_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                // Several files may be chosen; each one that exists becomes an image drawing
                // object, and paths that do not exist are skipped.
                dlg.Multiselect = true;
                dlg.DefaultExt = "jpg";
                dlg.Filter = ImageFormatsFilter;
                dlg.FilterIndex = 0;
                dlg.AddExtension = true;
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dlg.RestoreDirectory = true;
                dlg.Title = "Import Image";

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    foreach (var fileName in dlg.FileNames)
                    {
                        if (File.Exists(fileName))
                        {
                            DrawingManager.CreateImageDrawingObj(fileName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the dialog filter from the installed GDI+ encoders: one entry per encoder, plus a
        /// final All Documents entry that joins every mask with semicolons.
        /// </summary>
        string ImageFormatsFilter
        {
            get
            {
                string filter = String.Empty;
                System.Drawing.Imaging.ImageCodecInfo[] encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                string delimiter = String.Empty;
                string allFilter = "";
                foreach (System.Drawing.Imaging.ImageCodecInfo ici in encoders)
                {
                    // Strip the first eight chars of the CodecName, turn the “Codec” postfix into “Files” and append the file masks:
                    string shortName = ici.CodecName.Substring(8).Replace("Codec", "Files").Trim();
                    // For the built-in PNG encoder, the CodecName Built-in PNG Codec becomes PNG
                    // Files, which gives the entry PNG Files (*.PNG)|*.PNG.
                    filter = String.Format("{0}{1}{2} ({3})|{3}", filter, delimiter, shortName, ici.FilenameExtension);
                    // Each mask list ends with a semicolon, so the combined list ends with one
                    // too.
                    allFilter += ici.FilenameExtension + ";";
                    delimiter = "|";
                }
                filter = String.Format("{0}{1}{2} ({3})|{3}", filter, delimiter, "All Documents", allFilter);
                return filter;
            }
        }


        IMenuButton _cmdEditScrits;
        IMenuListButton _cboScripts;
        IMenuButton _cmdPaste;
        IMenuButton _cmdProperties;

        /// <summary>
        /// Called from the constructor. The tab name is localized before any control is added, so
        /// all four controls land on that tab in their groups. The script list allows several
        /// checked scripts and toggles a check on click, and button images load from resources
        /// embedded beside this type.
        /// </summary>
        public void InitializeComponent()
        {
            MENU.Tab = Localization.PluginDrawing__tab;

            _cmdEditScrits = Context.AddMenuButton(MENU.Tab, MENU.GroupEdit, "Edit Scripts");
            _cmdEditScrits.ButtonImagePosition = ImagePosition.TopImageBottomText;
            _cmdEditScrits.Image = new Bitmap(this.GetType(), "images.lua.png");
            _cmdEditScrits.Click += _cmdShowEditor_Click;

            _cboScripts = Context.AddMenuButtonList(MENU.Tab, MENU.GroupEdit, "Scripts");
            _cboScripts.Image = new Bitmap(this.GetType(), "images.enabled_scripts.png");
            _cboScripts.ItemClick += _cboScripts_ItemClick;
            _cboScripts.AutoCheckOnClick = true;
            _cboScripts.MultiSelectEnabled = true;

            _cmdPaste = Context.AddMenuButton(MENU.Tab, MENU.GroupTools, "Import Image");
            _cmdPaste.Click += _cmdPaste_Click;

            _cmdProperties = Context.AddMenuButton(MENU.Tab, MENU.GroupView, "Properties");
            _cmdProperties.Click += _cmdProperties_Click;
        }
    }
}
