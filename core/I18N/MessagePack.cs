using System.Collections.Generic;
using PellaRa.BridaRa.Commons.Utility;

namespace PellaRa.BridaRa.I18N
{
    /// <summary>
    /// One language's messages, read from a pack file (key=value; "\n" in a value is a line break).
    /// The pack names its language under the key "Language" (en, zh).
    /// </summary>
    public class MessagePack
    {
        private readonly Dictionary<string, string> messages;

        public MessagePack(string path)
        {
            messages = KeyValueFile.Read(path);
        }

        public string Language
        {
            get { return Get("Language"); }
        }

        /// <summary>The message of the key, or null when the pack lacks it.</summary>
        public string Get(string key)
        {
            string text;
            return key != null && messages.TryGetValue(key, out text) ? text.Replace("\\n", "\n") : null;
        }
    }
}
