using System;

namespace PellaRa.BridaRa.Services
{
    public enum ScanDirection
    {
        ByRow,
        ByColumn
    }

    /// <summary>How the optical head passes over the plate: row after row or column after column, each pass in one direction or back and forth.</summary>
    public class ScanMethod
    {
        public ScanDirection Direction { get; set; }

        public bool Serpentine { get; set; }
    }

    /// <summary>The scan method as kept in the user settings ("scan_method"), for example "ByColumn,Serpentine".</summary>
    public static class ScanMethodHelper
    {
        private const string SerpentineText = "Serpentine";
        private const string OneWayText = "OneWay";

        /// <summary>Empty or unknown text gives the default: by row, one way.</summary>
        public static ScanMethod Parse(string text)
        {
            var method = new ScanMethod();
            string[] parts = (text ?? "").Split(',');
            ScanDirection direction;
            if (Enum.TryParse(parts[0].Trim(), true, out direction) && Enum.IsDefined(typeof(ScanDirection), direction))
            {
                method.Direction = direction;
            }
            method.Serpentine = parts.Length > 1 && string.Equals(parts[1].Trim(), SerpentineText, StringComparison.OrdinalIgnoreCase);
            return method;
        }

        public static string AsString(ScanMethod method)
        {
            return method.Direction + "," + (method.Serpentine ? SerpentineText : OneWayText);
        }
    }
}
