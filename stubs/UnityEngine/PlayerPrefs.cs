// Stand-in for the Unity engine (UnityEngine): PlayerPrefs kept in a text file, named by the
// environment variable PLAYERPREFS or PlayerPrefs.txt in the working directory. The file is read on
// first use and written by Save. One entry a line: kind (i or s), key and value, separated by tabs,
// with backslash, tab, newline and carriage return escaped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, KeyValuePair<char, string>> entries;
        static string path;

        static Dictionary<string, KeyValuePair<char, string>> Entries
        {
            get
            {
                if (entries == null) Load();
                return entries;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Entries.TryGetValue(key, out var e) && e.Key == 'i' ? int.Parse(e.Value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Entries[key] = new KeyValuePair<char, string>('i', value.ToString(CultureInfo.InvariantCulture));
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Entries.TryGetValue(key, out var e) && e.Key == 's' ? e.Value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Entries[key] = new KeyValuePair<char, string>('s', value ?? "");
        }

        // Removes every key; the file changes at the next Save.
        public static void DeleteAll()
        {
            Entries.Clear();
        }

        public static void Save()
        {
            var text = new StringBuilder();
            foreach (var entry in Entries)
                text.Append(entry.Value.Key).Append('\t').Append(Escape(entry.Key)).Append('\t').Append(Escape(entry.Value.Value)).Append('\n');
            string temporary = path + ".tmp";
            File.WriteAllText(temporary, text.ToString());
            File.Move(temporary, path, true);
        }

        static void Load()
        {
            string configured = Environment.GetEnvironmentVariable("PLAYERPREFS");
            path = Path.GetFullPath(string.IsNullOrEmpty(configured) ? "PlayerPrefs.txt" : configured);
            entries = new Dictionary<string, KeyValuePair<char, string>>();
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3 || (parts[0] != "i" && parts[0] != "s")) continue;
                entries[Unescape(parts[1])] = new KeyValuePair<char, string>(parts[0][0], Unescape(parts[2]));
            }
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string s)
        {
            var text = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char next = s[++i];
                    text.Append(next == 't' ? '\t' : next == 'n' ? '\n' : next == 'r' ? '\r' : next);
                }
                else
                {
                    text.Append(c);
                }
            }
            return text.ToString();
        }
    }
}
