using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PellaRa.BridaRa.View.Commons.Extension;

namespace PellaRa.BridaRa.View.Commons.Util
{
    public static class Helpers
    {
        /// <summary>The first element of type T below the parent in the visual tree, or null.</summary>
        public static T GetVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            foreach (var child in parent.GetDescendants())
            {
                if (child is T)
                {
                    return (T)child;
                }
            }
            return null;
        }

        /// <summary>The element of type T and the given name below the parent, or null.</summary>
        public static T FindVisualChildByName<T>(DependencyObject parent, string name) where T : FrameworkElement
        {
            foreach (var child in parent.GetDescendants())
            {
                var element = child as T;
                if (element != null && element.Name == name)
                {
                    return element;
                }
            }
            return null;
        }

        public static FrameworkElement FindVisualElement(DependencyObject parent, string name)
        {
            return FindVisualChildByName<FrameworkElement>(parent, name);
        }

        /// <summary>Renders an element, laid out at its Width and Height, to a 96 dpi bitmap.</summary>
        public static BitmapSource CreateElementScreenshot(FrameworkElement element)
        {
            var size = new Size(element.Width, element.Height);
            element.Measure(size);
            element.Arrange(new Rect(size));
            var bitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            return bitmap;
        }

        /// <summary>Saves a bitmap in the format its file extension names (PNG by default).</summary>
        public static void SaveBitmapToFile(BitmapSource bitmap, string fileName)
        {
            BitmapEncoder encoder;
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    encoder = new JpegBitmapEncoder();
                    break;
                case ".bmp":
                    encoder = new BmpBitmapEncoder();
                    break;
                case ".gif":
                    encoder = new GifBitmapEncoder();
                    break;
                default:
                    encoder = new PngBitmapEncoder();
                    break;
            }
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }
    }
}
