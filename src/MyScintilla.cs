/*
 * Editor control that raises Save on exactly Ctrl+S and returns true so the key goes no further;
 * other combinations, such as Ctrl+Shift+S, take the normal path.
 */
using ScintillaNET;
using System;
using System.Windows.Forms;

namespace PluginDrawing;

public class MyScintilla : Scintilla
{

    public event EventHandler Save;
    protected void OnSave()
    {
        if (Save != null)
        {
            Save(this, EventArgs.Empty);
        }
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        if (keyData == (Keys.S | Keys.Control))
        {
            OnSave();
            return true;
        }

        return base.ProcessCmdKey(ref msg, keyData);
    }
}
