/*
 * Reads keys from an INI-style text file into a case-insensitive in-memory map. The map is loaded
 * on first read and dropped after each write, so the next read reloads it. A lookup that misses
 * falls back to a parent file named under NestedIniFile/ParentFilename, resolved relative to this
 * file's folder, and that parent can chain further. Writes go through the Windows
 * WritePrivateProfileString call and touch only this file.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Globalization;

namespace ScienceKit
{
    public class IniFile
    {
        string filename;
        Dictionary<string, string> ini;
        IniFile parentFile;

        [DllImport("kernel32")]
        private static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);

        public IniFile(string Filename)
        {
            filename = Filename;
        }

        public string Filename
        {
            get { return filename; }
        }

        /// <summary>
        /// Keys are stored as "[section]key" in lower case. Text after ';' is cut off, lines
        /// without '=' are skipped, and lines before any section get the "[]" prefix. A repeated
        /// key keeps its first value, and a missing file yields an empty map.
        /// </summary>
        private void LoadFile()
        {
            string line;
            int commentindex;
            ini = new Dictionary<string, string>();
            if (!File.Exists(filename)) return;
            string[] lines = File.ReadAllLines(filename);
            string section = "[]";
            foreach (string l in lines)
            {
                line = l;
                commentindex = line.IndexOf(';');
                if (commentindex >= 0) line = line.Substring(0, commentindex);
                line = line.Trim();
                if (line == "") continue;
                if ((line[0] == '[') && (line[line.Length - 1] == ']'))
                {
                    section = line.ToLower();
                    continue;
                }
                commentindex = line.IndexOf('=');
                if (commentindex < 0) continue;
                // For example, "Speed = 5" under "[Motor]" is stored as "[motor]speed" with the
                // value "5".
                string key = section + line.Substring(0, commentindex).TrimEnd().ToLower();
                if (!ini.ContainsKey(key))
                    ini.Add(key, line.Substring(commentindex + 1).Trim());
            }

            string ParentFilename = ReadString("NestedIniFile", "ParentFilename", "");
            if (ParentFilename != "")
            {
                // The parent is only constructed here; its own file is read on its first lookup.
                parentFile = new IniFile(Path.Combine(Path.GetDirectoryName(filename), ParentFilename));
            }
            else
            {
                parentFile = null;
            }
        }

        public string ReadString(string Section, string Key, string Default)
        {
            if (ini == null) LoadFile();
            string s;
            string section = ("[" + Section + "]" + Key).ToLower();
            if (ini.TryGetValue(section, out s)) return s;
            if (parentFile != null) return parentFile.ReadString(Section, Key, Default);
            return Default;
        }
        /// <summary>
        /// The default is turned into text and parsed back, so a missing key returns the default
        /// and a present key must hold an integer string.
        /// </summary>
        public int ReadInt(string Section, string Key, int Default)
        {
            return int.Parse(ReadString(Section, Key, Default.ToString(NumberFormatInfo.InvariantInfo)));
        }

        /// <summary>
        /// The stored text is parsed with the invariant culture, so it must use '.' as its decimal
        /// point, as WriteFloat produces.
        /// </summary>
        public float ReadFloat(string Section, string Key, float Default)
        {
            return float.Parse(ReadString(Section, Key, Default.ToString(NumberFormatInfo.InvariantInfo)), NumberFormatInfo.InvariantInfo);
        }


        public void WriteString(string Section, string Key, string Value)
        {
            if (!WritePrivateProfileString(Section, Key, Value, filename))
                throw new Exception("Cannot write ini file.");
            // Clearing the map forces the next read to reparse the file, which picks up the
            // written value and any change of parent.
            ini = null; // re-load ini file at next access
        }

        public void WriteInt(string Section, string Key, int Value)
        {
            WriteString(Section, Key, Value.ToString(NumberFormatInfo.InvariantInfo));

        }

        public void WriteFloat(string Section, string Key, float Value)
        {
            WriteString(Section, Key, Value.ToString(NumberFormatInfo.InvariantInfo));
        }

        /// <summary>
        /// Returns the lower-cased key names that follow the section prefix in this file only; keys
        /// reachable through a parent are not included.
        /// </summary>
        public string[] GetKeysInSection(string Section)
        {
            if (ini == null) LoadFile();
            List<string> keys = new List<string>();
            string SectionText = ('[' + Section + ']').ToLower();

            foreach (string s in ini.Keys)
            {
                if (s.StartsWith(SectionText))
                    keys.Add(s.Substring(SectionText.Length));
            }

            return keys.ToArray();
        }
    }
}
