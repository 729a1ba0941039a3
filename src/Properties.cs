using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace XSLTWordDocument
{
    /// <summary>
    /// Settings of one report, read from a file of key=value lines in UTF-8. A line starting with
    /// '#' is a comment. Save writes every setting, those set during the run included, back to the
    /// same file.
    /// </summary>
    class Properties
    {
        private String fileName;
        private Dictionary<String, String> values = new Dictionary<String, String>();

        public Properties(String fileName)
        {
            this.fileName = fileName;
            foreach (String line in File.ReadAllLines(fileName, Encoding.UTF8))
            {
                String setting = line.Trim();
                int separator = setting.IndexOf('=');
                if (setting.StartsWith("#") || separator < 0)
                {
                    continue;
                }
                values[setting.Substring(0, separator).Trim()] = setting.Substring(separator + 1).Trim();
            }
        }

        /// <summary>
        /// Returns null for an absent key.
        /// </summary>
        public String get(String key)
        {
            return get(key, null);
        }

        public String get(String key, String defaultValue)
        {
            String value;
            return values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public void set(String key, String value)
        {
            values[key] = value;
        }

        public void Save()
        {
            using (StreamWriter writer = new StreamWriter(fileName, false, new UTF8Encoding(false)))
            {
                foreach (KeyValuePair<String, String> setting in values)
                {
                    writer.WriteLine(setting.Key + "=" + setting.Value);
                }
            }
        }
    }
}
