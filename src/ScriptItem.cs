/*
 * Script entry whose FileName and Enabled are XML-serialized, while Source and Error stay in
 * memory only; its text form is the file name.
 */
using System.Xml.Serialization;

namespace PluginDrawing;

public class ScriptItem
{
    public string FileName { get; set; }
    [XmlIgnore]
    public string Source { get; set; }
    public bool Enabled { get; set; }
    [XmlIgnore]
    public string Error { get; set; }

    public override string ToString()
    {
        return FileName;
    }
}
