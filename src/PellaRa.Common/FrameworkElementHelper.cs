/*
 * Renders an on-screen element into a bitmap and writes it to a file picked through the save
 * dialog helper.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PellaRa.BridaRa;
using PellaRa.BridaRa.View.Commons.Util;

namespace PellaRa.Common
{
    public static class FrameworkElementHelper
    {
        /// <summary>Asks for a PNG file name and saves the element as it is drawn now, on white.</summary>
        public static void SaveAsPng(FrameworkElement element)
        {
            string fileName = FileDlgHelper.Save(I18nHelper.GetMessage("PngFileFilter")).GetFilename();
            if (fileName == null)
            {
                return;
            }
            // The bitmap size is rounded up and kept at one pixel or more, since
            // RenderTargetBitmap needs positive sizes; e.g. 120.4 by 0 gives 121 by 1.
            int width = (int)Math.Ceiling(Math.Max(1, element.ActualWidth)), height = (int)Math.Ceiling(Math.Max(1, element.ActualHeight));
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                // The white rectangle goes down first, so transparent parts of the element come
                // out white in the PNG.
                dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
                dc.DrawRectangle(new VisualBrush(element), null, new Rect(0, 0, element.ActualWidth, element.ActualHeight));
            }
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            Helpers.SaveBitmapToFile(bitmap, fileName);
        }
    }
}
