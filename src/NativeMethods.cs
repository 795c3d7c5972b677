namespace CompactHelper
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Reads and writes keys of INI settings files ("[section]" headers, "key=value" lines),
    /// converting values in the current culture.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// The text stored under key in [section] of fileName, converted to type, or defaultValue
        /// when the file, the section or the key is missing or the text does not convert.
        /// </summary>
        public static dynamic GetSetting(string section, string key, string fileName, Type type, dynamic defaultValue)
        {
            if (!File.Exists(fileName))
            {
                return defaultValue;
            }

            string[] lines = File.ReadAllLines(fileName);
            int index = FindKey(lines, section, key, out int _);
            if (index < 0)
            {
                return defaultValue;
            }

            try
            {
                return Convert.ChangeType(lines[index].Substring(lines[index].IndexOf('=') + 1).Trim(), type, CultureInfo.CurrentCulture);
            }
            catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Stores value as key=value in [section] of fileName: replaces the key's line, else adds
        /// the key after the section's last line, else adds the section at the end. The file is
        /// created when missing; every other line stays as it was.
        /// </summary>
        public static void SetSetting(string section, string key, object value, string fileName)
        {
            List<string> lines = File.Exists(fileName) ? File.ReadAllLines(fileName).ToList() : new List<string>();
            string line = $"{key}={Convert.ToString(value, CultureInfo.CurrentCulture)}";
            int index = FindKey(lines, section, key, out int sectionEnd);
            if (index >= 0)
            {
                lines[index] = line;
            }
            else if (sectionEnd >= 0)
            {
                lines.Insert(sectionEnd, line);
            }
            else
            {
                lines.Add($"[{section}]");
                lines.Add(line);
            }

            File.WriteAllLines(fileName, lines);
        }

        /// <summary>
        /// The index of key's line in [section], or -1. sectionEnd is the index after the
        /// section's last non-blank line, or -1 when there is no such section. Names are matched
        /// without regard to case, as in Windows' INI files.
        /// </summary>
        private static int FindKey(IList<string> lines, string section, string key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int index = 0; index < lines.Count; index++)
            {
                string line = lines[index].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                    {
                        sectionEnd = index + 1;
                    }
                }
                else if (inSection && line.Length > 0)
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return index;
                    }

                    sectionEnd = index + 1;
                }
            }

            return -1;
        }
    }
}
