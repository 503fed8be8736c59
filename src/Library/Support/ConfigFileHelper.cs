/*
 * Edits INI files by reading all lines on every call, locating a section header and then a key
 * line within it, and on writes rewriting the whole file. A section runs from its header to the
 * next line that starts with a bracket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zenleren.BraraRio.Installer.Library.Support
{
    /// <summary>
    /// Reads and writes INI files. Section and key names are matched without regard to case.
    /// </summary>
    public class ConfigFileHelper
    {
        private readonly string _path;

        public ConfigFileHelper(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Returns the value, or an empty string when the file, section or key is absent.
        /// </summary>
        public string GetValue(string section, string key)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, section, key);
            // The text after the first '=' is the value, trimmed: a line "Key = a=b " gives "a=b".
            return index < 0 ? string.Empty : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        public List<string> GetSectionKeys(string section)
        {
            List<string> lines = ReadLines();
            List<string> keys = new List<string>();
            // A missing section makes FindSection -1, so i starts at 0 and the i > 0 test ends the
            // loop at once; a line starting with '=' gives an empty key.
            for (int i = FindSection(lines, section) + 1; i > 0 && i < lines.Count && !IsSection(lines[i]); i++)
            {
                if (lines[i].Contains("="))
                {
                    keys.Add(lines[i].Substring(0, lines[i].IndexOf('=')).Trim());
                }
            }
            return keys;
        }

        /// <summary>
        /// Replaces the key's value, or adds the key (and its section) when absent.
        /// </summary>
        public void IniWriteValue(string section, string key, string value)
        {
            List<string> lines = ReadLines();
            string line = key + "=" + value;
            int index = FindKey(lines, section, key);
            if (index >= 0)
            {
                lines[index] = line;
            }
            else if (FindSection(lines, section) >= 0)
            {
                // A new key goes right after the header, ahead of the section's existing keys.
                lines.Insert(FindSection(lines, section) + 1, line);
            }
            else
            {
                lines.Add("[" + section + "]");
                lines.Add(line);
            }
            // Creates the file when absent.
            File.WriteAllLines(_path, lines);
        }

        private List<string> ReadLines()
        {
            return File.Exists(_path) ? File.ReadAllLines(_path).ToList() : new List<string>();
        }

        private static bool IsSection(string line)
        {
            return line.Trim().StartsWith("[");
        }

        private static int FindSection(List<string> lines, string section)
        {
            // The first matching header wins; later duplicates of the section are never read.
            return lines.FindIndex(l => l.Trim().Equals("[" + section + "]", StringComparison.OrdinalIgnoreCase));
        }

        private static int FindKey(List<string> lines, string section, string key)
        {
            for (int i = FindSection(lines, section) + 1; i > 0 && i < lines.Count && !IsSection(lines[i]); i++)
            {
                int separator = lines[i].IndexOf('=');
                // separator > 0 skips lines that start with '=', so such lines never match a key.
                if (separator > 0 && lines[i].Substring(0, separator).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
