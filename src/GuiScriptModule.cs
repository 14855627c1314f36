/*
 * Keeps a dictionary from numbers to the IGadget wrappers a script creates, and hands those
 * numbers to the script as handles. Each creating function builds a wrapper, finds its parent
 * window through Get, registers it through Add and returns the new number. Every later function
 * resolves its number through Get and leaves unknown ones alone or falls back to the base result.
 * Button and ribbon clicks reach the script through ClickHandler, and OnClose frees whatever the
 * script left open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Drawing;
using MoonSharp.Interpreter;

namespace PluginDrawing
{
    /// <summary>
    /// Gives scripts windows, gadgets and ribbon buttons of their own, and the mouse and key state
    /// of the live view. Gadgets are numbered from 1 in each script; 0 means none, and an unknown
    /// number is ignored.
    /// </summary>
    internal class GuiScriptModule : BaseGuiScriptModule
    {
        /// <summary>
        /// Numbers are never reused: _nextId only grows, so after making 1, 2 and 3 and freeing 2,
        /// the next gadget gets 4.
        /// </summary>
        private readonly Dictionary<int, IGadget> _gadgets = new Dictionary<int, IGadget>();
        private int _nextId = 1;

        /// <summary>
        /// Publishes MyForm's WINDOW_ style constants to the script under their own names.
        /// </summary>
        public override void UpdateScript(ILuaProgram script)
        {
            // IsLiteral keeps only const fields, skipping static readonly ones, and
            // GetRawConstantValue reads each value from metadata.
            var constants = typeof(MyForm).GetFields(BindingFlags.NonPublic | BindingFlags.Static)
                .Where(f => f.IsLiteral && f.Name.StartsWith("WINDOW_"));
            foreach (var constant in constants)
            {
                // The unboxing cast requires every WINDOW_ constant to be an int; any other type
                // throws InvalidCastException here.
                script.AddValue(constant.Name, (int)constant.GetRawConstantValue());
            }
        }

        /// <summary>
        /// Frees every gadget that the script made, the last made first.
        /// </summary>
        public override void OnClose()
        {
            // ToList copies the keys first because FreeGadget removes entries, and changing a
            // dictionary while enumerating it throws. Highest first frees a gadget before its
            // window, since a window must already exist, and so hold a lower number, for Get to
            // find it as a parent.
            foreach (var id in _gadgets.Keys.OrderByDescending(k => k).ToList())
            {
                FreeGadget(id);
            }
        }

        private int Add(IGadget gadget)
        {
            // Post-increment hands out the current value: the first call returns 1 and leaves
            // _nextId at 2.
            int id = _nextId++;
            _gadgets[id] = gadget;
            return id;
        }

        private IGadget Get(int id)
        {
            // On a miss TryGetValue leaves gadget null, so 0 and every freed or unknown number
            // come back null for the callers' null checks.
            _gadgets.TryGetValue(id, out var gadget);
            return gadget;
        }

        /// <summary>
        /// Calls the script's function, if one is given, on each click; its error shows over the
        /// live view.
        /// </summary>
        private static EventHandler ClickHandler(object onClick)
        {
            // The closure is made once, when the handler is built, and reused on every click; a
            // nil onClick leaves it null, so clicks do nothing.
            var closure = onClick == null ? null : LuaFactory.CreateClosure(onClick);
            return (s, e) =>
            {
                try
                {
                    closure?.Call();
                }
                catch (InterpreterException ex)
                {
                    // Only interpreter errors are caught; any other exception from the call passes
                    // to whatever raised the click.
                    ErrorOverlay.Update(ex.DecoratedMessage);
                }
            };
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Opens a window; style combines the WINDOW_ constants. Returns its number.")]
        public override int OpenWindow(string text, int x, int y, int width, int height, int style)
        {
            return Add(new MyForm(text, x, y, width, height, null, style));
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Adds a button to a window; onClick is a function or nil. Returns its number.")]
        public override int ButtonGadget(int window, string text, int x, int y, int width, int height, object onClick)
        {
            var button = new MyButton(text, x, y, width, height, Get(window), 0);
            // Each button gets its own handler and closure, wired before its number is returned.
            button.Ctrl.Click += ClickHandler(onClick);
            return Add(button);
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Adds a label to a window. Returns its number.")]
        public override int TextGadget(int window, string text, int x, int y, int width, int height)
        {
            return Add(new MyLabel(text, x, y, width, height, Get(window)));
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Adds a text box to a window. Returns its number.")]
        public override int StringGadget(int window, string text, int x, int y, int width, int height)
        {
            return Add(new MyTextBox(text, x, y, width, height, Get(window)));
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Adds a number box to a window. Returns its number.")]
        public override int SpinGadget(int window, int x, int y, int width, int height)
        {
            return Add(new MyNumericUpDown(x, y, width, height, Get(window)));
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Adds a slider to a window. Returns its number.")]
        public override int TrackBarGadget(int window, int x, int y, int width, int height)
        {
            return Add(new MySlider(x, y, width, height, Get(window)));
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Adds a button to the ribbon; onClick is a function or nil. Returns its number.")]
        public override int MenuButton(string tab, string group, string name, object onClick)
        {
            var button = new MyMenuButton(tab, group, name);
            button._button.Click += ClickHandler(onClick);
            return Add(button);
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Removes a gadget or window.")]
        public override void FreeGadget(int id)
        {
            // Free runs before the entry goes, and an unknown number skips both, so freeing the
            // same number twice does nothing the second time.
            Get(id)?.Free();
            _gadgets.Remove(id);
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Gives a gadget the keyboard focus.")]
        public override void SetActiveGadget(int id)
        {
            Get(id)?.Focus();
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Sets the text of a gadget.")]
        public override void SetGadgetText(int id, string text)
        {
            var gadget = Get(id);
            if (gadget != null) gadget.Text = text;
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the text of a gadget.")]
        public override string GetGadgetText(int id)
        {
            // An unknown number or a null Text falls back to the base's empty string.
            return Get(id)?.Text ?? base.GetGadgetText(id);
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Sets the value of a number box or slider.")]
        public override void SetGadgetState(int id, int value)
        {
            var gadget = Get(id);
            if (gadget != null) gadget.Value = value;
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the value of a number box or slider.")]
        public override int GetGadgetState(int id)
        {
            // An unknown number yields null here and falls back to the base's 0.
            return Get(id)?.Value ?? base.GetGadgetState(id);
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Moves and resizes a gadget.")]
        public override void ResizeGadget(int id, int x, int y, int width, int height)
        {
            var gadget = Get(id);
            if (gadget != null)
            {
                gadget.Location = new Point(x, y);
                gadget.Size = new Size(width, height);
            }
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Disables a gadget when disabled is true, else enables it.")]
        public override void DisableGadget(int id, bool disabled)
        {
            var gadget = Get(id);
            // The flag is inverted because the script passes the disabled state and Enabled holds
            // the opposite; HideGadget below does the same with Visible.
            if (gadget != null) gadget.Enabled = !disabled;
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Hides a gadget when hidden is true, else shows it.")]
        public override void HideGadget(int id, bool hidden)
        {
            var gadget = Get(id);
            if (gadget != null) gadget.Visible = !hidden;
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the mouse's x position over the live view.")]
        public override float MouseX() => _MouseX;

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the mouse's y position over the live view.")]
        public override float MouseY() => _MouseY;

        /// <summary>
        /// Left and middle held together give 1 + 4 = 5.
        /// </summary>
        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the mouse buttons held: 1 left, 2 right, 4 middle, added together.")]
        public override int MouseButtons() => _MouseDown;

        /// <summary>
        /// The bounds checks make any code outside the array, such as -1, return false instead of
        /// throwing IndexOutOfRangeException.
        /// </summary>
        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns whether the key with this key code is held over the live view.")]
        public override bool KeyDown(int keyCode) => keyCode >= 0 && keyCode < _KeyStates.Length && _KeyStates[keyCode];
    }
}
