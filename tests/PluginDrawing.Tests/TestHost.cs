using System;
using System.IO;
using System.Windows.Forms;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PluginDrawing.Tests
{
    /// <summary>
    /// Starts the stand-in host with the plugin, as Program.Main does. The plugin keeps its data
    /// folder for the whole process, so every test shares one, emptied before each start.
    /// </summary>
    internal static class TestHost
    {
        public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "PluginDrawing.Tests." + System.Diagnostics.Process.GetCurrentProcess().Id);

        public static string ScriptPath => Path.Combine(DataPath, "Drawing");

        /// <summary>
        /// Empties the data folder, writes the given scripts into it, and starts a host.
        /// </summary>
        public static MainWindow Start(params (string name, string source)[] scripts)
        {
            if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
            Directory.CreateDirectory(ScriptPath);
            foreach (var (name, source) in scripts)
            {
                File.WriteAllText(Path.Combine(ScriptPath, name), source);
            }
            return Open();
        }

        /// <summary>
        /// Starts a host on the data folder as it is.
        /// </summary>
        public static MainWindow Open()
        {
            var window = new MainWindow(DataPath);
            window.CreateControl();
            var handle = window.Handle;
            window.AddPlugin(new PluginDrawingFactory().Create(window));
            window.StartDevice();
            return window;
        }

        public static void Close(MainWindow window)
        {
            window.Close();
            window.Dispose();
        }
    }
}
