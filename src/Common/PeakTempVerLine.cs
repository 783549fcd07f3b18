/*
 * Draws a draggable horizontal bar on a DynamicDataDisplay plotter at a melt result's peak
 * threshold, with a label showing the bar's Y value. The constructor builds the thumb container
 * first. It then builds a label container whose Position is bound to the thumb's, adds both to the
 * plotter and places the bar at PeakThreshold. Drags on the thumb are only passed on to
 * subscribers. The bar moves only when a caller invokes setPosition, which updates the position
 * and the label text together.
 */
using PellaRa.BridaRa.Models;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.UI.Common
{
    public class PeakTempVerLine
    {
        /// <summary>
        /// Kept so RemoveFromPlotter can detach both containers from the same plotter they were
        /// added to.
        /// </summary>
        private Plotter plotter;

        public MeltAssayResult OwnerMeltAssayResult { get; private set; }

        public event DragDeltaEventHandler DragDelta;

        public event DragCompletedEventHandler DragCompleted;

        private Style thumbStyle = null;

        private TextBlock tbToolTip;
        private Thumb thumb;
        private ViewportUIContainer toolViewportUIContainer;
        private ViewportUIContainer thumbViewportUIContainer;

        /// <summary>
        /// Order matters here. The label binds to the thumb container, and setPosition writes into
        /// the label's TextBlock, so both must exist before the final call.
        /// </summary>
        public PeakTempVerLine(Plotter p, MeltAssayResult res, Style thumbStyle, Color thumbColor)
        {
            OwnerMeltAssayResult = res;
            this.plotter = p;
            this.thumbStyle = thumbStyle;
            thumbViewportUIContainer = createThumb(thumbStyle, thumbColor);
            toolViewportUIContainer = createTooltipTextBlock(thumbViewportUIContainer);

            p.Children.Add(thumbViewportUIContainer);
            p.Children.Add(toolViewportUIContainer);

            setPosition(res.PeakThreshold);
        }

        /// <summary>
        /// Replaces the brush on the Thumb stored by createThumb. Local values set here override
        /// the Background that the thumb style supplies.
        /// </summary>
        public void ChangeThumbColor(Color c)
        {
            thumb.Background = new SolidColorBrush(c);
        }

        /// <summary>
        /// Stores the Thumb in a field for ChangeThumbColor and wires its drag events to the
        /// forwarding handlers below. The 8-by-3000 size is set as local values, so it overrides
        /// any Height or Width in the style.
        /// </summary>
        private ViewportUIContainer createThumb(Style style, Color thumbColor)
        {
            Thumb thumb = new Thumb();
            thumb.Style = style;
            thumb.Background = new SolidColorBrush(thumbColor);
            thumb.Height = 8;
            thumb.Width = 3000;

            this.thumb = thumb;
            this.thumb.DragDelta += new DragDeltaEventHandler(thumbHor_DragDelta);
            this.thumb.DragCompleted += new DragCompletedEventHandler(thumb_DragCompleted);

            return new ViewportUIContainer()
            {
                Content = thumb
            };
        }

        /// <summary>
        /// Re-raises the thumb's event with the Thumb as sender. Nothing happens when there are no
        /// subscribers.
        /// </summary>
        private void thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (DragCompleted != null)
                DragCompleted(sender, e);
        }

        private void thumbHor_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (DragDelta != null)
                DragDelta(sender, e);
        }

        private ViewportUIContainer createTooltipTextBlock(ViewportUIContainer thumbViewportUIContainer)
        {
            this.tbToolTip = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Center, MinWidth = 40, Background = Brushes.Transparent, Foreground = Brushes.Black };

            Grid grid = new Grid() { Margin = new Thickness(2) };
            Border shade = new Border() { Background = Brushes.Gray, Opacity = 0.3 };

            grid.Children.Add(shade);
            grid.Children.Add(this.tbToolTip);

            Border border = new Border() { BorderThickness = new Thickness(1), BorderBrush = Brushes.Gray, CornerRadius = new CornerRadius(3) };
            border.Child = grid;

            ViewportUIContainer label = new ViewportUIContainer()
            {
                Margin = new Thickness(60, 0, 0, 0),
                RenderTransform = new TranslateTransform(-25, -15)
            };
            // Binding the label's Position to the thumb container's Position makes the label
            // follow the bar whenever the bar moves. The margin and translate then shift it 35
            // units right and 15 up in total.
            Binding binding = new Binding();
            binding.Source = thumbViewportUIContainer;
            binding.Path = new PropertyPath("Position");
            label.SetBinding(ViewportUIContainer.PositionProperty, binding);
            label.Content = border;
            return label;
        }

        public Point CurrentPosition
        {
            get { return thumbViewportUIContainer.Position; }
        }

        /// <summary>
        /// Keeps the current X and moves only Y. The label shows Y with at most two decimals, so
        /// 3.14159 shows "3.14" and 5 shows "5".
        /// </summary>
        public void setPosition(double pos)
        {
            this.tbToolTip.Text = pos.ToString("0.##");
            this.thumbViewportUIContainer.Position = new Point(this.thumbViewportUIContainer.Position.X, pos);
        }

        /// <summary>
        /// Sets both coordinates, but the label still shows only Y.
        /// </summary>
        public void setPosition(Point pos)
        {
            this.tbToolTip.Text = pos.Y.ToString("0.##");
            this.thumbViewportUIContainer.Position = pos;
        }

        /// <summary>
        /// Hidden stops both elements from drawing while keeping them in layout.
        /// </summary>
        public void SetVisibility(bool vis)
        {
            if (vis)
            {
                this.toolViewportUIContainer.Visibility = Visibility.Visible;
                this.thumbViewportUIContainer.Visibility = Visibility.Visible;
            }
            else
            {
                this.toolViewportUIContainer.Visibility = Visibility.Hidden;
                this.thumbViewportUIContainer.Visibility = Visibility.Hidden;
            }
        }

        public void RemoveFromPlotter()
        {
            this.plotter.Children.Remove(this.thumbViewportUIContainer);
            this.plotter.Children.Remove(this.toolViewportUIContainer);
        }
    }
}
