/*
 * Wraps WinForms controls as IGadget objects. Gadget<T> keeps volatile copies of location, size,
 * visibility, enabled state, value and text. Getters read only these copies, and setters write
 * both the copy and the control. The constructor that takes a group does its setup through Invoke
 * on the main form's thread and parents the control to the group's control. The other constructor
 * sets properties on the calling thread; MyForm uses it and shows the form later through
 * BeginInvoke. Free and Focus are queued to the control's thread. MyMenuButton implements IGadget
 * over a menu button instead of a control.
 */
using PluginInterface;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PluginDrawing
{
    internal class Gadget<T> : IGadget where T : Control
    {
        public Gadget(T ctrl, string text, int x, int y, int width, int height, IGadget group)
        {
            // Invoke blocks until the delegate has run on the UI thread, so the gadget is fully
            // set up when the constructor returns.
            UnsafeContext.MainForm.Invoke((MethodInvoker)delegate
            {
                Ctrl = ctrl;
                // Keeps the text copy in step with user edits; only this constructor hooks
                // TextChanged.
                Ctrl.TextChanged += (s, e) => buffered_text = Ctrl.Text;
                // A null group leaves the control without a parent.
                Ctrl.Parent = group?.Ctrl;
                Text = text;
                Location = new Point(x, y);
                Size = new Size(width, height);
                Enabled = true;
                Visible = true;
            });
        }

        /// <summary>
        /// Runs on the caller's thread, hooks no TextChanged handler and leaves Visible and its
        /// copy unset.
        /// </summary>
        public Gadget(T ctrl, string text, int x, int y, int width, int height)
        {
            Ctrl = ctrl;
            Text = text;
            Location = new Point(x, y);
            Size = new Size(width, height);
            Enabled = true;
        }

        public Control Ctrl { get; private set; }

        /// <summary>
        /// Queues the action on the control's thread with the control cast to T; it is skipped when
        /// the control is null or not yet created.
        /// </summary>
        private void GadgetAction(Action<T> method)
        {
            if (Ctrl != null && Ctrl.Created)
                Ctrl.BeginInvoke((MethodInvoker)delegate { method(Ctrl as T); });
        }

        /// <summary>
        /// Disposal is queued, not immediate; a control that was never created is not disposed
        /// here.
        /// </summary>
        public void Free()
        {
            if (Ctrl != null && Ctrl.Created)
                Ctrl.BeginInvoke((MethodInvoker)delegate { Ctrl.Dispose(); });
        }
        public void Focus()
        {
            if (Ctrl != null && Ctrl.Created)
                Ctrl.BeginInvoke((MethodInvoker)delegate { Ctrl.Focus(); });
        }

        /// <summary>
        /// Volatile so a getter on one thread sees the latest value written on another; the getters
        /// never read the control itself.
        /// </summary>
        protected volatile int buffered_x;
        protected volatile int buffered_y;
        protected volatile int buffered_w;
        protected volatile int buffered_h;
        protected volatile bool buffered_visible;
        protected volatile bool buffered_enabled;
        protected volatile int buffered_value;
        protected volatile string buffered_text;

        public Point Location
        {
            get
            {
                return new Point(buffered_x, buffered_y);
            }
            set
            {
                buffered_x = value.X;
                buffered_y = value.Y;
                Ctrl.Location = value;
            }
        }

        public Size Size
        {
            get
            {
                return new Size(buffered_w, buffered_h);
            }
            set
            {
                buffered_w = value.Width;
                buffered_h = value.Height;
                Ctrl.Size = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return buffered_enabled;
            }
            set
            {
                buffered_enabled = value;
                Ctrl.Enabled = value;
            }
        }

        public bool Visible
        {
            get
            {
                return buffered_visible;
            }
            set
            {
                buffered_visible = value;
                Ctrl.Visible = value;
            }
        }

        /// <summary>
        /// The base gadget has no value: it reads 0 and ignores writes, and only MyNumericUpDown
        /// and MySlider override it.
        /// </summary>
        public virtual int Value
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }
        public string Text
        {
            get
            {
                return buffered_text;
            }
            set
            {
                buffered_text = value;
                Ctrl.Text = value;
            }
        }
    }
    /// <summary>
    /// ShowWithoutActivation returning true means that showing this form does not take focus from
    /// the active window.
    /// </summary>
    internal class ScriptForm : Form
    {
        public ScriptForm() : base()
        {
        }
        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }
    }
    internal class MyForm : Gadget<ScriptForm>
    {
        // Utility constants
        protected const int WINDOW_RESIZABLE = 0x2;
        /// <summary>
        /// Bit flags for the style argument; WINDOW_DEFAULT combines resizable, maximize and
        /// minimize to 0x1A.
        /// </summary>
        protected const int WINDOW_TOOL = 0x4;
        protected const int WINDOW_MAXIMIZE = 0x8;
        protected const int WINDOW_MINIMIZE = 0x10;
        protected const int WINDOW_DEFAULT = WINDOW_RESIZABLE | WINDOW_MAXIMIZE | WINDOW_MINIMIZE;

        /// <summary>
        /// Style bits pick the border: WINDOW_TOOL with WINDOW_RESIZABLE (0x6) gives
        /// SizableToolWindow, 0x4 gives FixedToolWindow, 0x2 gives Sizable and 0 gives FixedDialog.
        /// The minimize and maximize boxes appear only when their bits are set.
        /// </summary>
        public MyForm(string text, int x, int y, int width, int height, IGadget group, int style)
            : base(new ScriptForm(), text, x, y, width, height)
        {
            // A window in a group is a child window there; only a top-level form may have no parent.
            ((Form)Ctrl).TopLevel = group == null;
            Ctrl.Parent = group == null ? null : group.Ctrl;
            ((Form)Ctrl).StartPosition = FormStartPosition.Manual;
            ((Form)Ctrl).MinimizeBox = (style & WINDOW_MINIMIZE) != 0;
            ((Form)Ctrl).MaximizeBox = (style & WINDOW_MAXIMIZE) != 0;
            ((Form)Ctrl).FormBorderStyle = ((style & WINDOW_TOOL) != 0) ?
                ((style & WINDOW_RESIZABLE) != 0) ? FormBorderStyle.SizableToolWindow : FormBorderStyle.FixedToolWindow :
                ((style & WINDOW_RESIZABLE) != 0) ? FormBorderStyle.Sizable : FormBorderStyle.FixedDialog;
            // Shown asynchronously on the UI thread with the main form as owner, or in its group.
            // AutoScaleMode None keeps the pixel sizes a script gives from being rescaled.
            UnsafeContext.MainForm.BeginInvoke((MethodInvoker)delegate
            {
                ((Form)Ctrl).AutoScaleMode = AutoScaleMode.None;
                if (group == null) ((Form)Ctrl).Show(UnsafeContext.MainForm);
                else Ctrl.Show();
            });
        }
    }
    /// <summary>
    /// Location, Size, Enabled, Visible and Value are plain stored values with no effect on the
    /// menu button, and Ctrl is null.
    /// </summary>
    internal class MyMenuButton : IGadget
    {
        public Point Location { get; set; } = new Point(0, 0);
        public Size Size { get; set; } = new Size(0, 0);
        public bool Enabled { get; set;} = true;
        public bool Visible { get; set;} = true;

        public IMenuButton _button;

        public MyMenuButton(string tab, string group, string name)
        {
            Text = name;
            _button = UnsafeContext.AddMenuButton(tab, group, name);
            // Bitmap(Type, string) loads an embedded resource whose name is scoped by this type's
            // namespace.
            _button.Image = new System.Drawing.Bitmap(GetType(), "images.enabled_scripts.png");
        }
        /// <summary>
        /// Removes the menu item by the current Text, so changing Text after construction changes
        /// which item is removed.
        /// </summary>
        public void Free()
        {
            UnsafeContext.RemoveMenuItem(Text);
        }
        public void Focus()
        {
        }
        public Control Ctrl => null;
        public int Value { get; set; }
        public string Text { get; set; }
    }
    internal class MyButton : Gadget<Button>
    {
        public MyButton(string text, int x, int y, int width, int height, IGadget group, int style)
            : base(new Button(), text, x, y, width, height, group)
        {
        }
    }
    internal class MyLabel : Gadget<Label>
    {
        public MyLabel(string text, int x, int y, int width, int height, IGadget group)
            : base(new Label(), text, x, y, width, height, group)
        {
        }
    }
    internal class MyTextBox : Gadget<TextBox>
    {
        public MyTextBox(string text, int x, int y, int width, int height, IGadget group)
            : base(new TextBox(), text, x, y, width, height, group)
        {
        }
    }
    internal class MyNumericUpDown : Gadget<NumericUpDown>
    {
        public MyNumericUpDown(int x, int y, int width, int height, IGadget group)
            : base(new NumericUpDown(), string.Empty, x, y, width, height, group)
        {
            // On the main form's thread, which owns the control once it has a parent.
            UnsafeContext.MainForm.Invoke((MethodInvoker)delegate
            {
                // The handler is attached before the two writes; since a new NumericUpDown starts
                // at 0, setting 1 then 0 raises ValueChanged each time and leaves the copy at 0.
                Ctrl.Font = new Font("arial", 10);
                ((NumericUpDown)Ctrl).ValueChanged += (s, e) => buffered_value = (int)((NumericUpDown)Ctrl).Value;
                ((NumericUpDown)Ctrl).Value = 1;
                ((NumericUpDown)Ctrl).Value = 0;
            });
        }
        /// <summary>
        /// NumericUpDown.Value is a decimal that must lie within Minimum..Maximum (0..100 by
        /// default), or an ArgumentOutOfRangeException is thrown.
        /// </summary>
        public override int Value
        {
            get
            {
                return buffered_value;
            }
            set
            {
                ((NumericUpDown)Ctrl).Value = value;
                // The copy is written after the control, so a rejected value leaves it unchanged.
                buffered_value = value;
            }
        }
    }
    internal class MySlider : Gadget<TrackBar>
    {
        public MySlider(int x, int y, int width, int height, IGadget group)
            : base(new TrackBar(), string.Empty, x, y, width, height, group)
        {
            ((TrackBar)Ctrl).ValueChanged += (s, e) => buffered_value = ((TrackBar)Ctrl).Value;
        }
        /// <summary>
        /// TrackBar.Value throws ArgumentOutOfRangeException outside Minimum..Maximum (0..10 by
        /// default).
        /// </summary>
        public override int Value
        {
            get
            {
                return buffered_value;
            }
            set
            {
                ((TrackBar)Ctrl).Value = value;
                // Written after the control, so an out-of-range value that throws leaves the copy
                // as it was.
                buffered_value = value;
            }
        }
    }



}
