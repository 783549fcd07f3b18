/*
 * Enumerates the visual tree below an element lazily, depth first with each parent before its
 * children, so callers searching it can stop at their first match.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.Commons.Extension
{
    public static class DependencyObjectExtension
    {
        /// <summary>Every element below the root in the visual tree, depth first.</summary>
        public static IEnumerable<DependencyObject> GetDescendants(this DependencyObject root)
        {
            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                yield return child;
                // Each level adds a nested iterator, so an element at depth d passes through d
                // enumerators before reaching the caller.
                foreach (var descendant in child.GetDescendants())
                {
                    yield return descendant;
                }
            }
        }
    }
}
