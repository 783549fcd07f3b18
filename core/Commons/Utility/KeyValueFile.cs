/*
 * Parses and writes UTF-8 files of trimmed key=value lines. The result of Read is a dictionary
 * that Write can save back. Comments and malformed lines are dropped on reading, so a round trip
 * keeps only the pairs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PellaRa.BridaRa.Commons.Utility
{
    /// <summary>
    /// Reads and writes the plain settings form: UTF-8 "key=value" lines, '#' starts a comment.
    /// </summary>
    public static class KeyValueFile
    {
        public static Dictionary<string, string> Read(string path)
        {
            var map = new Dictionary<string, string>();
            // A missing file reads as an empty map rather than an error.
            if (!File.Exists(path))
            {
                return map;
            }
            foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
            {
                var text = line.Trim();
                int eq = text.IndexOf('=');
                // Skips comment lines, lines with no '=', and lines starting with '=' (which would
                // have an empty key).
                if (text.StartsWith("#") || eq <= 0)
                {
                    continue;
                }
                // Splits at the first '=': for example, "a = b=c" gives the key "a" and the value
                // "b=c". A repeated key keeps its last value.
                map[text.Substring(0, eq).Trim()] = text.Substring(eq + 1).Trim();
            }
            return map;
        }

        public static void Write(string path, IDictionary<string, string> map)
        {
            // The full path is used so that a bare file name still yields a directory, the current
            // one, to create.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, map.Select(p => p.Key + "=" + p.Value), Encoding.UTF8);
        }
    }
}
