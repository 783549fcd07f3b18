using System.IO;
using System.Linq;

namespace PellaRa.BridaRa.Services
{
    public static class FileHelper
    {
        /// <summary>The text with every character that a file name may not hold replaced by '_'.</summary>
        public static string AsFileName(string text)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            return new string((text ?? "").Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}
