// Stand-in for the outside library DynamicDataDisplay, written from the program's calls.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Filters;
using Microsoft.Research.DynamicDataDisplay.ViewportRestrictions;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class ExtendedPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        /// <summary>
        /// Only the property name is carried in this stub; the library's event arguments also carry
        /// the old and new values.
        /// </summary>
        public ExtendedPropertyChangedEventArgs(string propertyName) : base(propertyName)
        {
        }
    }

    /// <summary>
    /// The data area of a chart. Its Visible rectangle (data coordinates, Top being the smallest Y)
    /// maps onto its own surface, Y growing upwards. Graphs fill it; a ViewportUIContainer is
    /// centred on the screen point of its Position.
    /// </summary>
    public class Viewport2D : Panel
    {
        private static readonly Pen FramePen = CreateFramePen();
        private Rect visible = new Rect(0, 0, 1, 1);

        internal Viewport2D()
        {
            ClipToBounds = true;
            Transform = new CoordinateTransform(visible, new Size());
        }

        /// <summary>Raised with "Visible" when the visible rectangle changes, "Output" when the size does.</summary>
        public event EventHandler<ExtendedPropertyChangedEventArgs> PropertyChanged;

        public Rect Visible
        {
            get { return visible; }
            set
            {
                Rect restricted;
                if (DataRectRestriction.TryRestrict(value, out restricted) && restricted != visible)
                {
                    visible = restricted;
                    Update("Visible");
                }
            }
        }

        public CoordinateTransform Transform { get; private set; }

        protected override Size MeasureOverride(Size availableSize)
        {
            Size unbounded = new Size(double.PositiveInfinity, double.PositiveInfinity);
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(unbounded);
            }
            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Transform = new CoordinateTransform(visible, finalSize);
            foreach (UIElement child in InternalChildren)
            {
                var container = child as ViewportUIContainer;
                if (container == null)
                {
                    child.Arrange(new Rect(finalSize));
                    continue;
                }
                Size size = child.DesiredSize;
                Point anchor = Transform.DataToScreen(container.Position);
                if (!PointFilter.IsFinite(anchor))
                {
                    anchor = new Point(-size.Width - finalSize.Width, 0);
                }
                child.Arrange(new Rect(new Point(anchor.X - size.Width / 2, anchor.Y - size.Height / 2), size));
            }
            return finalSize;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            Update("Output");
        }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.White, FramePen, new Rect(RenderSize));
        }

        private void Update(string propertyName)
        {
            Transform = new CoordinateTransform(visible, RenderSize);
            foreach (UIElement child in InternalChildren)
            {
                child.InvalidateVisual();
            }
            InvalidateArrange();
            PropertyChanged?.Invoke(this, new ExtendedPropertyChangedEventArgs(propertyName));
        }

        private static Pen CreateFramePen()
        {
            var pen = new Pen(Brushes.Gray, 1);
            pen.Freeze();
            return pen;
        }
    }

    /// <summary>Maps data coordinates (the visible rectangle) to screen coordinates of the viewport and back.</summary>
    public sealed class CoordinateTransform
    {
        private readonly Rect data;
        private readonly double width;
        private readonly double height;

        internal CoordinateTransform(Rect data, Size screen)
        {
            this.data = data;
            // An unmeasured viewport counts as 1 x 1 so the mapping stays finite.
            width = Math.Max(screen.Width, 1);
            height = Math.Max(screen.Height, 1);
        }

        internal Point DataToScreen(Point p)
        {
            return new Point((p.X - data.X) / data.Width * width, height - (p.Y - data.Y) / data.Height * height);
        }

        internal Point ScreenToData(Point p)
        {
            return new Point(data.X + p.X / width * data.Width, data.Y + (height - p.Y) / height * data.Height);
        }
    }
}
