// Stand-in of the host's utility library (Util): logging, localisation of plugin fields and
// file-name helpers.
using System;
using System.IO;
using System.Reflection;
using System.Resources;

namespace Util
{
    public static class Log
    {
        public static void WriteException(Exception ex)
        {
            Console.Error.WriteLine(ex.ToString());
        }
    }

    public static class LocalizationManager
    {
        public static ResourceManager Resource { get; set; }

        /// <summary>
        /// Sets the Text of each field of target whose resource prefix + "_" + field name exists.
        /// </summary>
        public static void UpdateFields(string prefix, object target)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var field in target.GetType().GetFields(flags))
            {
                string text = Resource?.GetString(prefix + "_" + field.Name);
                object value = field.GetValue(target);
                var textProperty = value?.GetType().GetProperty("Text");
                if (text != null && textProperty != null && textProperty.CanWrite)
                {
                    textProperty.SetValue(value, text);
                }
            }
        }
    }

    public static class Serialization
    {
        /// <summary>
        /// Returns path, or path with " (1)", " (2)"... before the extension: the first that does
        /// not exist.
        /// </summary>
        public static string UpdateFilename(string path)
        {
            string result = path;
            for (int i = 1; File.Exists(result); i++)
            {
                result = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + " (" + i + ")" + Path.GetExtension(path));
            }
            return result;
        }
    }
}
