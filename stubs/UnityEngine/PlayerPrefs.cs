// Stand-in for the Unity engine (UnityEngine): PlayerPrefs kept in <Folder>/PlayerPrefs.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// File format, one entry a line: type letter (i int, s string), a tab, the key, a tab, the value
    /// ("\\", "\t", "\n", "\r" escaped with a backslash in keys and values).
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        /// <summary>Host-facing: folder of the prefs file (created when saving); null keeps the prefs in memory only.</summary>
        public static string Folder;

        private static string FilePath { get { return Folder == null ? null : Path.Combine(Folder, "PlayerPrefs.txt"); } }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; }

        public static void Save()
        {
            if (FilePath == null) return;
            Directory.CreateDirectory(Folder);
            var text = new StringBuilder();
            var keys = new List<string>(Values.Keys);
            keys.Sort(StringComparer.Ordinal);
            foreach (string key in keys)
            {
                object v = Values[key];
                string type = v is int ? "i" : "s";
                string value = Convert.ToString(v, CultureInfo.InvariantCulture);
                text.Append(type).Append('\t').Append(Escape(key)).Append('\t').Append(Escape(value)).Append('\n');
            }
            File.WriteAllText(FilePath, text.ToString());
        }

        /// <summary>Reloads from the file (Loop.Reset); empty when there is none.</summary>
        internal static void Load()
        {
            Values.Clear();
            if (FilePath == null || !File.Exists(FilePath)) return;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Unescape(parts[1]), value = Unescape(parts[2]);
                if (parts[0] == "i") Values[key] = int.Parse(value, CultureInfo.InvariantCulture);
                else Values[key] = value;
            }
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string s)
        {
            var result = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    c = n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n;
                }
                result.Append(c);
            }
            return result.ToString();
        }
    }
}
