using System.Windows;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.Commons.Util
{
    public static class TreeHelper
    {
        /// <summary>The nearest element of type T above the element in the visual tree, or null.</summary>
        public static T FindVisualAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(element);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return (T)parent;
        }
    }
}
