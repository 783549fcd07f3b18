/*
 * Two fixed colour tables that the colour pickers read, one for detectors and one for samples,
 * each a static read-only array; nothing here picks, cycles or extends a colour.
 */
using System.Drawing;

namespace PellaRa.BridaRa.Services
{
    /// <summary>The colours the colour pickers offer.</summary>
    public static class ColorTables
    {
        /// <summary>
        /// Sixteen opaque colours, built from RGB so alpha is 255. Readonly fixes only the array
        /// reference, so writing an element changes that colour for every reader.
        /// </summary>
        public static readonly Color[] DetectorColors =
        {
            Color.FromArgb(0, 114, 189), Color.FromArgb(217, 83, 25), Color.FromArgb(237, 177, 32), Color.FromArgb(126, 47, 142),
            Color.FromArgb(119, 172, 48), Color.FromArgb(77, 190, 238), Color.FromArgb(162, 20, 47), Color.FromArgb(255, 0, 255),
            Color.FromArgb(0, 128, 128), Color.FromArgb(128, 128, 0), Color.FromArgb(0, 0, 255), Color.FromArgb(255, 0, 0),
            Color.FromArgb(0, 160, 0), Color.FromArgb(255, 128, 0), Color.FromArgb(128, 0, 255), Color.FromArgb(96, 96, 96)
        };

        /// <summary>
        /// Twenty-four opaque colours, eight more than the detector table; an index past 23 throws
        /// IndexOutOfRangeException and does not wrap around.
        /// </summary>
        public static readonly Color[] SampleColors =
        {
            Color.FromArgb(31, 119, 180), Color.FromArgb(255, 127, 14), Color.FromArgb(44, 160, 44), Color.FromArgb(214, 39, 40),
            Color.FromArgb(148, 103, 189), Color.FromArgb(140, 86, 75), Color.FromArgb(227, 119, 194), Color.FromArgb(127, 127, 127),
            Color.FromArgb(188, 189, 34), Color.FromArgb(23, 190, 207), Color.FromArgb(174, 199, 232), Color.FromArgb(255, 187, 120),
            Color.FromArgb(152, 223, 138), Color.FromArgb(255, 152, 150), Color.FromArgb(197, 176, 213), Color.FromArgb(196, 156, 148),
            Color.FromArgb(247, 182, 210), Color.FromArgb(199, 199, 199), Color.FromArgb(219, 219, 141), Color.FromArgb(158, 218, 229),
            Color.FromArgb(0, 0, 128), Color.FromArgb(128, 0, 0), Color.FromArgb(0, 100, 0), Color.FromArgb(75, 0, 130)
        };
    }
}
