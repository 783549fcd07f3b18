using System;
using System.IO;

namespace PellaRa.BridaRa.Services
{
    /// <summary>The program's own data folder in the user's AppData (user list, operator log).</summary>
    internal static class AppDataPaths
    {
        public static string Get(string fileName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PellaRa.BridaRa", fileName);
        }
    }
}
