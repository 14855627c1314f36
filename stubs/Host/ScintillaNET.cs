// Stand-in of the ScintillaNET editor control, which is Windows-only and not served here: a plain
// multiline text box.
using System.Windows.Forms;

namespace ScintillaNET
{
    public class Scintilla : TextBox
    {
        public Scintilla()
        {
            Multiline = true;
            AcceptsTab = true;
            ScrollBars = ScrollBars.Both;
            WordWrap = false;
        }
    }
}
