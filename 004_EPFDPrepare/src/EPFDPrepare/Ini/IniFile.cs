using System;
using System.Collections.Generic;
using System.IO;

namespace EPFDPrepare.Ini
{
    /// <summary>
    /// Reads and writes values of an INI file ("[section]" lines followed by "key=value" lines).
    /// Section and key names match without regard to case; lines starting with ';' are comments.
    /// </summary>
    public class IniFile
    {
        private readonly string path;

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// Sets the value of the key, adding the key, and the section if needed. The file is
        /// created if it does not exist.
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            var lines = new List<string>(File.Exists(path) ? File.ReadAllLines(path) : new string[0]);
            int sectionLine = FindSection(lines, Section);
            if (sectionLine < 0)
            {
                lines.Add("[" + Section + "]");
                lines.Add(Key + "=" + Value);
            }
            else
            {
                int end = SectionEnd(lines, sectionLine);
                int keyLine = FindKey(lines, sectionLine, end, Key);
                if (keyLine < 0)
                    lines.Insert(end, Key + "=" + Value);
                else
                    lines[keyLine] = Key + "=" + Value;
            }
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// The value of the key with surrounding blanks and quotes removed; an empty string when
        /// the file, section or key is missing.
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            if (!File.Exists(path))
                return "";
            var lines = new List<string>(File.ReadAllLines(path));
            int sectionLine = FindSection(lines, Section);
            if (sectionLine < 0)
                return "";
            int keyLine = FindKey(lines, sectionLine, SectionEnd(lines, sectionLine), Key);
            if (keyLine < 0)
                return "";
            string value = lines[keyLine].Substring(lines[keyLine].IndexOf('=') + 1).Trim();
            if (value.Length >= 2 && (value[0] == '"' && value[value.Length - 1] == '"' || value[0] == '\'' && value[value.Length - 1] == '\''))
                value = value.Substring(1, value.Length - 2);
            return value;
        }

        private static bool IsSection(string line)
        {
            string l = line.Trim();
            return l.StartsWith("[") && l.EndsWith("]");
        }

        private static int FindSection(List<string> lines, string section)
        {
            return lines.FindIndex(l => IsSection(l) && string.Equals(l.Trim().Trim('[', ']').Trim(), section, StringComparison.OrdinalIgnoreCase));
        }

        // The index of the next section line after sectionLine, or the line count.
        private static int SectionEnd(List<string> lines, int sectionLine)
        {
            int next = lines.FindIndex(sectionLine + 1, IsSection);
            return next < 0 ? lines.Count : next;
        }

        private static int FindKey(List<string> lines, int sectionLine, int end, string key)
        {
            for (int i = sectionLine + 1; i < end; i++)
            {
                string l = lines[i].Trim();
                int eq = l.IndexOf('=');
                if (eq > 0 && !l.StartsWith(";") && string.Equals(l.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
