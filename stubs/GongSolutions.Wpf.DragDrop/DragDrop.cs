// Stand-in for the outside library GongSolutions.Wpf.DragDrop, written from the program's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Drag and drop of items between ItemsControls over WPF's drag and drop. A drag source starts
    /// a drag with the pressed item, or with the whole selection when the pressed item is in it. A
    /// drop target asks its DropHandler, or DefaultDropHandler, whether and how to take the drop.
    /// </summary>
    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        private static readonly string Format = typeof(DragInfo).FullName;

        /// <summary>The press that may become a drag, until the mouse moves far enough or is released.</summary>
        private static DragInfo pressed;

        public static IDropTarget DefaultDropHandler { get; } = new DefaultDropHandler();

        public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);

        public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);

        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);

        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);

        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
            element.PreviewMouseLeftButtonUp -= DragSource_PreviewMouseLeftButtonUp;
            element.PreviewMouseMove -= DragSource_PreviewMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseLeftButtonUp += DragSource_PreviewMouseLeftButtonUp;
                element.PreviewMouseMove += DragSource_PreviewMouseMove;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewDragEnter -= DropTarget_PreviewDragOver;
            element.PreviewDragOver -= DropTarget_PreviewDragOver;
            element.PreviewDrop -= DropTarget_PreviewDrop;
            element.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                element.PreviewDragEnter += DropTarget_PreviewDragOver;
                element.PreviewDragOver += DropTarget_PreviewDragOver;
                element.PreviewDrop += DropTarget_PreviewDrop;
            }
        }

        /// <summary>
        /// A press on an item of a multiple selection, without modifier keys, is kept from the
        /// control so that the selection stays whole for the drag.
        /// </summary>
        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            pressed = null;
            var itemsControl = sender as ItemsControl;
            var container = itemsControl == null || e.ClickCount > 1 ? null : HitTestUtilities.GetItemContainer(itemsControl, e.OriginalSource as DependencyObject);
            if (container == null)
            {
                return;
            }
            var item = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
            var selected = (itemsControl as MultiSelector)?.SelectedItems ?? (itemsControl as ListBox)?.SelectedItems;
            var items = selected != null && selected.Contains(item) ? selected.Cast<object>().ToList() : new List<object> { item };
            pressed = new DragInfo(itemsControl, items, e.GetPosition(itemsControl));
            if (items.Count > 1 && Keyboard.Modifiers == ModifierKeys.None)
            {
                pressed.PressedItem = item;
                e.Handled = true;
            }
        }

        /// <summary>A press kept from the control that ends without a drag selects just its item.</summary>
        private static void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var selector = sender as Selector;
            if (pressed?.PressedItem != null && selector != null)
            {
                selector.SelectedItem = pressed.PressedItem;
            }
            pressed = null;
        }

        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (pressed == null || pressed.VisualSource != sender || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            var moved = e.GetPosition(pressed.VisualSource) - pressed.StartPosition;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            var dragInfo = pressed;
            pressed = null;
            System.Windows.DragDrop.DoDragDrop(dragInfo.VisualSource, new DataObject(Format, dragInfo), DragDropEffects.Copy | DragDropEffects.Move);
        }

        private static void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            var dropInfo = new DropInfo((UIElement)sender, e, e.Data.GetData(Format) as DragInfo);
            (GetDropHandler((UIElement)sender) ?? DefaultDropHandler).DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        private static void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            var dropInfo = new DropInfo((UIElement)sender, e, e.Data.GetData(Format) as DragInfo);
            (GetDropHandler((UIElement)sender) ?? DefaultDropHandler).Drop(dropInfo);
            e.Handled = true;
        }
    }

    /// <summary>Takes the handling of a drop over a drop target.</summary>
    public interface IDropTarget
    {
        /// <summary>Sets dropInfo.Effects to what a drop here would do; None refuses it.</summary>
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    /// <summary>A drag over, or a drop on, a drop target.</summary>
    public interface IDropInfo
    {
        /// <summary>The dragged item, or a list of them when several are dragged.</summary>
        object Data { get; }

        /// <summary>The drag begun at a drag source; null for a drag from elsewhere.</summary>
        DragInfo DragInfo { get; }

        UIElement VisualTarget { get; }

        /// <summary>The target's item under the mouse; null over no item.</summary>
        object TargetItem { get; }

        /// <summary>The items of the target: its ItemsSource, or its Items.</summary>
        IEnumerable TargetCollection { get; }

        /// <summary>Where in TargetCollection the dropped items go: before or after the item under the mouse, by which half of it the mouse is in, or at the end.</summary>
        int InsertIndex { get; }

        DragDropEffects Effects { get; set; }
    }

    /// <summary>A drag begun at a drag source.</summary>
    public class DragInfo
    {
        internal DragInfo(ItemsControl source, IList<object> items, Point startPosition)
        {
            VisualSource = source;
            SourceItems = items;
            SourceCollection = source.ItemsSource ?? source.Items;
            StartPosition = startPosition;
        }

        public ItemsControl VisualSource { get; }

        public IEnumerable SourceCollection { get; }

        public IList<object> SourceItems { get; }

        public object Data => SourceItems.Count == 1 ? SourceItems[0] : SourceItems;

        internal Point StartPosition { get; }

        internal object PressedItem { get; set; }
    }

    internal class DropInfo : IDropInfo
    {
        public DropInfo(UIElement target, DragEventArgs e, DragInfo dragInfo)
        {
            VisualTarget = target;
            DragInfo = dragInfo;
            Data = dragInfo != null ? dragInfo.Data : e.Data;
            var itemsControl = target as ItemsControl;
            if (itemsControl == null)
            {
                return;
            }
            TargetCollection = itemsControl.ItemsSource ?? itemsControl.Items;
            InsertIndex = itemsControl.Items.Count;
            var container = HitTestUtilities.GetItemContainer(itemsControl, itemsControl.InputHitTest(e.GetPosition(itemsControl)) as DependencyObject);
            if (container != null)
            {
                TargetItem = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
                InsertIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                if (e.GetPosition(container).Y > container.ActualHeight / 2)
                {
                    InsertIndex++;
                }
            }
        }

        public object Data { get; }

        public DragInfo DragInfo { get; }

        public UIElement VisualTarget { get; }

        public object TargetItem { get; }

        public IEnumerable TargetCollection { get; }

        public int InsertIndex { get; }

        public DragDropEffects Effects { get; set; }
    }

    /// <summary>
    /// Takes items dragged from a drag source into the target's list: within one control they
    /// move, from another control they are copied in.
    /// </summary>
    internal class DefaultDropHandler : IDropTarget
    {
        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.DragInfo != null && CanInsert(TargetList(dropInfo), dropInfo.DragInfo.SourceItems))
            {
                dropInfo.Effects = dropInfo.DragInfo.VisualSource == dropInfo.VisualTarget ? DragDropEffects.Move : DragDropEffects.Copy;
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            var target = TargetList(dropInfo);
            if (dropInfo.DragInfo == null || !CanInsert(target, dropInfo.DragInfo.SourceItems))
            {
                return;
            }
            var insertIndex = dropInfo.InsertIndex;
            var source = dropInfo.DragInfo.SourceCollection as IList;
            if (dropInfo.DragInfo.VisualSource == dropInfo.VisualTarget && source != null)
            {
                foreach (var item in dropInfo.DragInfo.SourceItems)
                {
                    var index = source.IndexOf(item);
                    if (index >= 0)
                    {
                        source.RemoveAt(index);
                        if (source == target && index < insertIndex)
                        {
                            insertIndex--;
                        }
                    }
                }
            }
            insertIndex = Math.Max(0, Math.Min(insertIndex, target.Count));
            foreach (var item in dropInfo.DragInfo.SourceItems)
            {
                target.Insert(insertIndex++, item);
            }
        }

        private static IList TargetList(IDropInfo dropInfo)
        {
            return dropInfo.TargetCollection as IList;
        }

        /// <summary>The list must be changeable and, when typed, hold items of the dragged kind.</summary>
        private static bool CanInsert(IList target, IEnumerable<object> items)
        {
            if (target == null || target.IsReadOnly || target.IsFixedSize)
            {
                return false;
            }
            var listType = target.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>));
            var itemType = listType?.GetGenericArguments()[0] ?? typeof(object);
            return items.All(itemType.IsInstanceOfType);
        }
    }
}
