// Part of the stand-in for the Unity engine: PlayerPrefs, kept in a text file (one escaped
// key=value per line) so values last across runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        /// <summary>
        /// Every read and write takes this lock, so calls from any thread are accepted and run one
        /// at a time, whereas Unity accepts PlayerPrefs calls only from the main thread.
        /// </summary>
        private static readonly object gate = new object();
        private static Dictionary<string, string> values;
        private static bool dirty;

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (gate)
            {
                string value;
                return Values().TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static void SetString(string key, string value)
        {
            lock (gate)
            {
                Values()[key] = value ?? "";
                dirty = true;
            }
        }

        public static void Save()
        {
            lock (gate)
            {
                string path = EngineHost.PlayerPrefsPath;
                string folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                StringBuilder text = new StringBuilder();
                foreach (KeyValuePair<string, string> pair in Values())
                {
                    text.Append(Escape(pair.Key)).Append('=').Append(Escape(pair.Value)).Append('\n');
                }
                File.WriteAllText(path, text.ToString());
                dirty = false;
            }
        }

        // Loads the file on first use; unsaved values are written when the process exits, as
        // the editor does when play mode ends.
        private static Dictionary<string, string> Values()
        {
            if (values != null)
            {
                return values;
            }
            values = new Dictionary<string, string>();
            string path = EngineHost.PlayerPrefsPath;
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    int separator = FindSeparator(line);
                    if (separator > 0)
                    {
                        values[Unescape(line.Substring(0, separator))] = Unescape(line.Substring(separator + 1));
                    }
                }
            }
            AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
            {
                if (dirty)
                {
                    Save();
                }
            };
            return values;
        }

        private static int FindSeparator(string line)
        {
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '\\')
                {
                    i++;
                }
                else if (line[i] == '=')
                {
                    return i;
                }
            }
            return -1;
        }

        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("=", "\\=").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string text)
        {
            StringBuilder result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    i++;
                    char next = text[i];
                    result.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : next);
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
    }
}
