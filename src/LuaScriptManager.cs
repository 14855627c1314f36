using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using PluginInterface;
using Rendering;
using Util;

namespace PluginDrawing
{
    /// <summary>
    /// Holds the script list and the running program of each enabled item. Every member locks one
    /// object, since the render, device and file-watcher threads all reach it.
    /// </summary>
    public static class LuaScriptManager
    {
        private const string ListFile = "scripts.xml";
        private static readonly object _lock = new object();
        private static readonly Dictionary<ScriptItem, ILuaProgram> _programs = new Dictionary<ScriptItem, ILuaProgram>();
        private static readonly List<FileSystemWatcher> _watchers = new List<FileSystemWatcher>();
        private static string _path = string.Empty;

        /// <summary>
        /// The scripts in render order: a later script draws on top.
        /// </summary>
        public static List<ScriptItem> Items { get; } = new List<ScriptItem>();

        /// <summary>
        /// Reads the list from scripts.xml in path, drops entries whose file is gone, adds the
        /// folder's other *.lua files disabled, reads each source and starts the enabled ones.
        /// </summary>
        public static void LoadScripts(string path)
        {
            lock (_lock)
            {
                StopAll();
                Items.Clear();
                _path = path;
                var listFile = Path.Combine(path, ListFile);
                if (File.Exists(listFile))
                {
                    using (var stream = File.OpenRead(listFile))
                    {
                        var saved = (List<ScriptItem>)new XmlSerializer(typeof(List<ScriptItem>)).Deserialize(stream);
                        Items.AddRange(saved.Where(i => File.Exists(Path.Combine(path, i.FileName))));
                    }
                }
                foreach (var file in Directory.GetFiles(path, "*.lua").Select(Path.GetFileName).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    if (!Items.Any(i => i.FileName == file))
                    {
                        Items.Add(new ScriptItem { FileName = file, Enabled = false });
                    }
                }
                foreach (var item in Items)
                {
                    item.Source = File.ReadAllText(Path.Combine(path, item.FileName));
                    Update(item);
                }
            }
        }

        /// <summary>
        /// Writes the list, with each item's file name and tick, to scripts.xml in path.
        /// </summary>
        public static void SaveScripts(string path)
        {
            lock (_lock)
            {
                using (var stream = File.Create(Path.Combine(path, ListFile)))
                {
                    new XmlSerializer(typeof(List<ScriptItem>)).Serialize(stream, Items);
                }
            }
        }

        /// <summary>
        /// Stops the item's program, if one runs, and starts a new one from its source when the
        /// item is enabled.
        /// </summary>
        public static void Update(ScriptItem item)
        {
            lock (_lock)
            {
                Stop(item);
                if (item.Enabled)
                {
                    _programs[item] = LuaFactory.CreateProgram(item.FileName, item.Source, false);
                }
            }
        }

        public static void Render(IRenderer r, IPluginContext ctx)
        {
            lock (_lock)
            {
                foreach (var item in Items)
                {
                    if (_programs.TryGetValue(item, out var program))
                    {
                        program.OnRender(r, ctx);
                    }
                }
            }
        }

        /// <summary>
        /// Hands the frame to each program that asks for frames.
        /// </summary>
        public static void ImageReady(FilterLibNet.Buffer buffer)
        {
            lock (_lock)
            {
                foreach (var program in _programs.Values)
                {
                    if (program.CopyImageData())
                    {
                        program.OnImageReady(buffer);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a disabled item with an empty source.
        /// </summary>
        public static void CreateScript(string fileName)
        {
            lock (_lock)
            {
                Items.Add(new ScriptItem { FileName = fileName, Source = string.Empty, Enabled = false });
            }
        }

        /// <summary>
        /// Stops the item, takes it off the list and deletes its file.
        /// </summary>
        public static void Remove(ScriptItem item)
        {
            lock (_lock)
            {
                Stop(item);
                Items.Remove(item);
                File.Delete(Path.Combine(_path, item.FileName));
            }
        }

        public static void MoveUp(ScriptItem item)
        {
            lock (_lock)
            {
                int index = Items.IndexOf(item);
                if (index > 0)
                {
                    Items[index] = Items[index - 1];
                    Items[index - 1] = item;
                }
            }
        }

        public static void MoveDown(ScriptItem item)
        {
            lock (_lock)
            {
                int index = Items.IndexOf(item);
                if (index >= 0 && index < Items.Count - 1)
                {
                    Items[index] = Items[index + 1];
                    Items[index + 1] = item;
                }
            }
        }

        /// <summary>
        /// Watches the *.lua files of folder, if it exists: a changed file of an item is read into
        /// its Source and the item restarted.
        /// </summary>
        public static void AddFileToFileSystemWatcher(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }
            var watcher = new FileSystemWatcher(folder, "*.lua")
            {
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size
            };
            watcher.Changed += OnScriptFileChanged;
            watcher.Created += OnScriptFileChanged;
            watcher.Renamed += (s, e) => OnScriptFileChanged(s, e);
            watcher.EnableRaisingEvents = true;
            lock (_lock)
            {
                _watchers.Add(watcher);
            }
        }

        private static void OnScriptFileChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                string source = ReadWhenFree(e.FullPath);
                lock (_lock)
                {
                    var item = Items.FirstOrDefault(i => i.FileName == e.Name);
                    if (item != null)
                    {
                        item.Source = source;
                        Update(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteException(ex);
            }
        }

        /// <summary>
        /// Reads the file, waiting a little while the writer still holds it.
        /// </summary>
        private static string ReadWhenFree(string file)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return File.ReadAllText(file);
                }
                catch (IOException) when (attempt < 10)
                {
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Closes every program and stops the watchers.
        /// </summary>
        public static void OnClose()
        {
            lock (_lock)
            {
                StopAll();
                foreach (var watcher in _watchers)
                {
                    watcher.Dispose();
                }
                _watchers.Clear();
            }
        }

        private static void StopAll()
        {
            foreach (var item in _programs.Keys.ToList())
            {
                Stop(item);
            }
        }

        private static void Stop(ScriptItem item)
        {
            if (_programs.TryGetValue(item, out var program))
            {
                _programs.Remove(item);
                try
                {
                    program.OnClose();
                }
                catch (Exception ex)
                {
                    Log.WriteException(ex);
                }
                program.Dispose();
            }
        }
    }
}
