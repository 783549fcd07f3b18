using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// A colour picker shown under the element it was opened for: ColorSource in rows of the given
    /// number of columns. A click writes the colour into the element's Background, where the caller
    /// reads it, and closes the window; Escape closes it unchanged.
    /// </summary>
    public partial class ColorSelect_W : Window
    {
        public static readonly DependencyProperty ColorSourceProperty =
            DependencyProperty.Register("ColorSource", typeof(List<Color>), typeof(ColorSelect_W));

        private readonly FrameworkElement target;

        public ColorSelect_W(FrameworkElement target, int columns, int width)
        {
            this.target = target;
            ColumnCount = columns;
            InitializeComponent();
            Width = width;
            var source = target != null ? PresentationSource.FromVisual(target) : null;
            if (source != null)
            {
                var corner = source.CompositionTarget.TransformFromDevice.Transform(target.PointToScreen(new Point(0, target.ActualHeight)));
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = corner.X;
                Top = corner.Y;
            }
        }

        public int ColumnCount { get; private set; }

        public List<Color> ColorSource
        {
            get { return (List<Color>)GetValue(ColorSourceProperty); }
            set { SetValue(ColorSourceProperty, value); }
        }

        private void Color_Click(object sender, RoutedEventArgs e)
        {
            var color = (Color)((Button)sender).DataContext;
            target?.GetType().GetProperty("Background")?.SetValue(target, new SolidColorBrush(color), null);
            DialogResult = true;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }
    }
}
