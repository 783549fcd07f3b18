// Stand-in for the outside library GongSolutions.Wpf.DragDrop, written from the program's calls.
using System.Windows;
using System.Windows.Controls;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class HitTestUtilities
    {
        /// <summary>The item container of itemsControl that holds element; null when none does.</summary>
        public static FrameworkElement GetItemContainer(ItemsControl itemsControl, DependencyObject element)
        {
            var container = element == null ? null : ItemsControl.ContainerFromElement(itemsControl, element) as FrameworkElement;
            return container != null && itemsControl.ItemContainerGenerator.IndexFromContainer(container) >= 0 ? container : null;
        }
    }
}
