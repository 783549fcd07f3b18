namespace PellaRa.BridaRa.View.Commons.Util
{
    public static class ColorHelper
    {
        /// <summary>The model's colour as a WPF colour.</summary>
        public static System.Windows.Media.Color DrawingColor2MediaColor(this System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
