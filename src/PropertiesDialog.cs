/*
 * Builds a fixed tool window holding a two-column table with one labelled row per DrawingObject
 * property. The SelectedObject setter copies the object's values into the controls with _updating
 * set, so filling them raises none of the seven events. Handlers read new values through the Image
 * properties and the two flags, which turn the decimals back into floats and build the colour.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Rendering;

namespace PluginDrawing
{
    /// <summary>
    /// Shows and edits the properties of the selected drawing object. A change by the user raises
    /// the matching event; the plugin then reads the value back and applies it.
    /// </summary>
    public class PropertiesDialog : Form
    {
        /// <summary>
        /// Setting Value outside Minimum to Maximum throws ArgumentOutOfRangeException, so the
        /// shown object's location and size must lie within these ranges; they show one decimal
        /// place.
        /// </summary>
        private readonly NumericUpDown _numX = CreateNumber(-100000, 100000, 1);
        private readonly NumericUpDown _numY = CreateNumber(-100000, 100000, 1);
        private readonly NumericUpDown _numWidth = CreateNumber(0, 100000, 1);
        private readonly NumericUpDown _numHeight = CreateNumber(0, 100000, 1);
        /// <summary>
        /// Colour rows hold whole numbers from 0 to 255, the range of a Color channel.
        /// </summary>
        private readonly NumericUpDown _numRed = CreateNumber(0, 255, 0);
        private readonly NumericUpDown _numGreen = CreateNumber(0, 255, 0);
        private readonly NumericUpDown _numBlue = CreateNumber(0, 255, 0);
        /// <summary>
        /// Alpha runs from 0 to 1 with two decimals, stepped by 0.05 as set in the constructor.
        /// </summary>
        private readonly NumericUpDown _numAlpha = CreateNumber(0, 1, 2);
        private readonly ComboBox _cboFilter = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly CheckBox _chkLockPosition = new CheckBox { Text = "Lock position", AutoSize = true };
        private readonly CheckBox _chkAutoReload = new CheckBox { Text = "Auto reload", AutoSize = true };
        private DrawingObject _selectedObject;
        /// <summary>
        /// Set while the controls are filled from the selected object, so that raises no event.
        /// </summary>
        private bool _updating;

        public PropertiesDialog()
        {
            Text = "Properties";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            _numAlpha.Increment = 0.05m;
            _cboFilter.Items.AddRange(new object[] { FilterMode.Nearest, FilterMode.Linear });

            var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            // Each lambda passes the dialog, not the control, as sender; X and Y both raise
            // PositionChanged, so a handler reads both through ImageLocation.
            AddRow(table, "X", _numX, (s, e) => PositionChanged?.Invoke(this, e));
            AddRow(table, "Y", _numY, (s, e) => PositionChanged?.Invoke(this, e));
            AddRow(table, "Width", _numWidth, (s, e) => ScalingChanged?.Invoke(this, e));
            AddRow(table, "Height", _numHeight, (s, e) => ScalingChanged?.Invoke(this, e));
            AddRow(table, "Red", _numRed, (s, e) => ColorChanged?.Invoke(this, e));
            AddRow(table, "Green", _numGreen, (s, e) => ColorChanged?.Invoke(this, e));
            AddRow(table, "Blue", _numBlue, (s, e) => ColorChanged?.Invoke(this, e));
            AddRow(table, "Alpha", _numAlpha, (s, e) => AlphaChanged?.Invoke(this, e));
            AddRow(table, "Filter", _cboFilter, (s, e) => FilterChanged?.Invoke(this, e));
            AddRow(table, string.Empty, _chkLockPosition, (s, e) => LockPositionChanged?.Invoke(this, e));
            AddRow(table, string.Empty, _chkAutoReload, (s, e) => AutoReloadChanged?.Invoke(this, e));
            // The table must stay the first control added, since the SelectedObject setter reaches
            // the rows through Controls[0].
            Controls.Add(table);

            // Going through the setter with null disables every row, labels included, until an
            // object is shown.
            SelectedObject = null;
        }

        public event EventHandler PositionChanged;
        public event EventHandler ScalingChanged;
        public event EventHandler ColorChanged;
        public event EventHandler AlphaChanged;
        public event EventHandler FilterChanged;
        public event EventHandler LockPositionChanged;
        public event EventHandler AutoReloadChanged;

        /// <summary>
        /// The object shown; setting it fills the controls without raising events, and null
        /// disables them.
        /// </summary>
        public DrawingObject SelectedObject
        {
            get { return _selectedObject; }
            set
            {
                _selectedObject = value;
                // The flag is raised before any value is written, because each assignment below
                // fires the control's change event, which the AddRow wrapper then ignores.
                _updating = true;
                foreach (Control control in Controls[0].Controls)
                {
                    control.Enabled = value != null;
                }
                if (value != null)
                {
                    _numX.Value = (decimal)value.Location.X;
                    _numY.Value = (decimal)value.Location.Y;
                    _numWidth.Value = (decimal)value.Size.Width;
                    _numHeight.Value = (decimal)value.Size.Height;
                    _numRed.Value = value.Color.R;
                    _numGreen.Value = value.Color.G;
                    _numBlue.Value = value.Color.B;
                    _numAlpha.Value = (decimal)value.Alpha;
                    _cboFilter.SelectedItem = value.Filter;
                    _chkLockPosition.Checked = value.LockLocation;
                    _chkAutoReload.Checked = value.AutoReload;
                }
                _updating = false;
            }
        }

        public PointF ImageLocation => new PointF((float)_numX.Value, (float)_numY.Value);
        public SizeF ImageScaling => new SizeF((float)_numWidth.Value, (float)_numHeight.Value);
        /// <summary>
        /// The three-argument FromArgb gives an opaque colour; transparency travels separately in
        /// ImageAlpha.
        /// </summary>
        public Color ImageColor => Color.FromArgb((int)_numRed.Value, (int)_numGreen.Value, (int)_numBlue.Value);
        public float ImageAlpha => (float)_numAlpha.Value;
        /// <summary>
        /// Unboxing throws NullReferenceException when no filter is selected, so read this only
        /// after an item is chosen.
        /// </summary>
        public FilterMode ImageFilter => (FilterMode)_cboFilter.SelectedItem;
        public bool LockPosition => _chkLockPosition.Checked;
        public bool AutoReload => _chkAutoReload.Checked;

        private static NumericUpDown CreateNumber(int minimum, int maximum, int decimals)
        {
            return new NumericUpDown { Minimum = minimum, Maximum = maximum, DecimalPlaces = decimals, Width = 120 };
        }

        /// <summary>
        /// Adds a labelled control whose user changes raise changed.
        /// </summary>
        private void AddRow(TableLayoutPanel table, string label, Control control, EventHandler changed)
        {
            // With two columns the table fills row by row, so each label lands in the first column
            // and its control beside it.
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(control);
            EventHandler raise = (s, e) =>
            {
                // The flag is checked when the event fires, so the same wrapper passes user edits
                // and swallows the setter's writes.
                if (!_updating) changed(s, e);
            };
            // Any control that is neither a number box nor a list must be a CheckBox, or the cast
            // throws InvalidCastException.
            if (control is NumericUpDown number) number.ValueChanged += raise;
            else if (control is ComboBox combo) combo.SelectedIndexChanged += raise;
            else ((CheckBox)control).CheckedChanged += raise;
        }
    }
}
