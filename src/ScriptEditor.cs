using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PluginInterface;

namespace PluginDrawing
{
    public class ScriptItemEventArgs : EventArgs
    {
        public ScriptItem Item { get; set; }
        public string Filename { get; set; }
    }

    /// <summary>
    /// The editor of the user's scripts: the list with their ticks, the selected script's source,
    /// and New, Delete, Up and Down. The plugin does the work that each event asks for.
    /// </summary>
    public class ScriptEditor : Form
    {
        private readonly CheckedListBox _lstScripts = new CheckedListBox { Dock = DockStyle.Fill, IntegralHeight = false, CheckOnClick = true };
        private readonly MyScintilla _txtSource = new MyScintilla { Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 10f) };
        private readonly Label _lblError = new Label { Dock = DockStyle.Bottom, Height = 60, ForeColor = Color.DarkRed };
        private readonly TextBox _txtName = new TextBox { Width = 210 };
        private List<ScriptItem> _items;
        /// <summary>
        /// Set while the list is filled, so the ticks set there raise no event.
        /// </summary>
        private bool _updating;

        public ScriptEditor(IPluginContext context, List<ScriptItem> items)
        {
            Text = "Script Editor";
            Size = new Size(820, 520);

            var commands = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 100 };
            commands.Controls.Add(_txtName);
            commands.Controls.Add(CreateButton("New", NewClicked));
            commands.Controls.Add(CreateButton("Delete", () => Raise(ScriptItemDelete)));
            commands.Controls.Add(CreateButton("Up", () => Raise(ScriptItemUp)));
            commands.Controls.Add(CreateButton("Down", () => Raise(ScriptItemDown)));

            var left = new Panel { Dock = DockStyle.Left, Width = 230 };
            left.Controls.Add(_lstScripts);
            left.Controls.Add(commands);

            Controls.Add(_txtSource);
            Controls.Add(_lblError);
            Controls.Add(new Splitter { Dock = DockStyle.Left });
            Controls.Add(left);

            _lstScripts.SelectedIndexChanged += (s, e) => ShowSelected();
            _lstScripts.ItemCheck += _lstScripts_ItemCheck;
            _txtSource.Save += (s, e) => SaveSelected();

            Items = items;
        }

        /// <summary>
        /// The scripts listed; setting it refreshes the list.
        /// </summary>
        public List<ScriptItem> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                UpdateScriptList();
            }
        }

        public event EventHandler<ScriptItemEventArgs> ScriptFilesChanged;
        public event EventHandler<ScriptItemEventArgs> ScriptFileSaved;
        public event EventHandler<ScriptItemEventArgs> ScriptItemDelete;
        public event EventHandler<ScriptItemEventArgs> ScriptItemUp;
        public event EventHandler<ScriptItemEventArgs> ScriptItemDown;
        public event EventHandler<ScriptItemEventArgs> NewScriptItem;

        private ScriptItem SelectedItem => _lstScripts.SelectedItem as ScriptItem;

        /// <summary>
        /// Fills the list again from Items with their ticks, keeping the selected script selected.
        /// </summary>
        public void UpdateScriptList()
        {
            var selected = SelectedItem;
            _updating = true;
            _lstScripts.Items.Clear();
            foreach (var item in _items)
            {
                _lstScripts.Items.Add(item, item.Enabled);
            }
            _lstScripts.SelectedItem = selected != null && _items.Contains(selected) ? selected : null;
            _updating = false;
            ShowSelected();
        }

        private static Button CreateButton(string text, Action click)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) => click();
            return button;
        }

        /// <summary>
        /// Asks for a script named after the name box; an empty name does nothing.
        /// </summary>
        private void NewClicked()
        {
            if (_txtName.Text.Trim().Length > 0)
            {
                NewScriptItem?.Invoke(this, new ScriptItemEventArgs { Filename = _txtName.Text.Trim() });
            }
        }

        /// <summary>
        /// Raises the event for the selected script, if one is selected.
        /// </summary>
        private void Raise(EventHandler<ScriptItemEventArgs> handler)
        {
            var item = SelectedItem;
            if (item != null)
            {
                handler?.Invoke(this, new ScriptItemEventArgs { Item = item, Filename = item.FileName });
            }
        }

        private void ShowSelected()
        {
            _txtSource.Text = SelectedItem?.Source ?? string.Empty;
            _lblError.Text = SelectedItem?.Error ?? string.Empty;
        }

        private void _lstScripts_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (_updating) return;
            var item = (ScriptItem)_lstScripts.Items[e.Index];
            item.Enabled = e.NewValue == CheckState.Checked;
            ScriptFilesChanged?.Invoke(this, new ScriptItemEventArgs { Item = item, Filename = item.FileName });
        }

        /// <summary>
        /// Ctrl+S: takes the text as the script's source, test-runs it, keeps and shows its error,
        /// and asks for the file to be written.
        /// </summary>
        private void SaveSelected()
        {
            var item = SelectedItem;
            if (item == null) return;
            item.Source = _txtSource.Text;
            try
            {
                using (var program = LuaFactory.CreateProgram(item.FileName, item.Source, true))
                {
                    program.Test(item.Source, item.FileName);
                }
                item.Error = null;
            }
            catch (Exception ex)
            {
                item.Error = ex.Message;
            }
            _lblError.Text = item.Error ?? string.Empty;
            ScriptFileSaved?.Invoke(this, new ScriptItemEventArgs { Item = item, Filename = item.FileName });
        }
    }
}
