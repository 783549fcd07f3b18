using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>
    /// A layer over the whole of a grid: a dark mask with one of its elements on top, which
    /// blocks the grid's content while shown.
    /// </summary>
    public class JLayer
    {
        private readonly Grid layer = new Grid { Visibility = Visibility.Collapsed };
        private readonly Border mask = new Border { Background = Brushes.Black };
        private bool closeOnMaskClick;

        public JLayer(Grid host)
        {
            layer.Children.Add(mask);
            Grid.SetRowSpan(layer, Math.Max(1, host.RowDefinitions.Count));
            Grid.SetColumnSpan(layer, Math.Max(1, host.ColumnDefinitions.Count));
            Panel.SetZIndex(layer, int.MaxValue);
            host.Children.Add(layer);
            mask.MouseLeftButtonDown += (s, e) =>
            {
                if (closeOnMaskClick)
                {
                    foreach (var element in Elements)
                    {
                        Hide(element.Name);
                    }
                }
            };
        }

        private IEnumerable<FrameworkElement> Elements
        {
            get { return layer.Children.OfType<FrameworkElement>().Where(c => c != mask).ToList(); }
        }

        /// <summary>Adds an element, hidden; Show and Hide find it by its Name.</summary>
        public void Add(FrameworkElement element)
        {
            element.Visibility = Visibility.Collapsed;
            layer.Children.Add(element);
        }

        /// <summary>Shows the named element over a mask of the given opacity.</summary>
        public void Show(string name, double opacity, bool closeOnMaskClick)
        {
            this.closeOnMaskClick = closeOnMaskClick;
            mask.Opacity = opacity;
            Elements.First(c => c.Name == name).Visibility = Visibility.Visible;
            layer.Visibility = Visibility.Visible;
        }

        /// <summary>Hides the named element, and the layer once nothing on it is shown.</summary>
        public void Hide(string name)
        {
            Elements.First(c => c.Name == name).Visibility = Visibility.Collapsed;
            if (Elements.All(c => c.Visibility != Visibility.Visible))
            {
                layer.Visibility = Visibility.Collapsed;
            }
        }
    }
}
