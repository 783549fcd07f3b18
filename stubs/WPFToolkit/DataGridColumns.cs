// Stand-in for the outside library WPFToolkit, written from the program's calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Wpf = System.Windows.Controls;

namespace Microsoft.Windows.Controls
{
    /// <summary>The toolkit's column: a WPF column, so WPF's DataGrid lays it out and edits it.</summary>
    public abstract class DataGridColumn : Wpf.DataGridColumn
    {
    }

    /// <summary>A column whose cells show and edit one property of the row item through Binding.</summary>
    public abstract class DataGridBoundColumn : DataGridColumn
    {
        private BindingBase binding;

        /// <summary>Also gives the column its sort path when none is set.</summary>
        public BindingBase Binding
        {
            get { return binding; }
            set
            {
                binding = value;
                var path = (value as Binding)?.Path?.Path;
                if (string.IsNullOrEmpty(SortMemberPath) && !string.IsNullOrEmpty(path))
                {
                    SortMemberPath = path;
                }
            }
        }

        public Style ElementStyle { get; set; }

        /// <summary>The property of the generated elements that Binding fills.</summary>
        protected abstract DependencyProperty BoundProperty { get; }

        protected FrameworkElement Bind(FrameworkElement element, bool editing)
        {
            if (!editing && ElementStyle != null)
            {
                element.Style = ElementStyle;
            }
            if (binding != null)
            {
                element.SetBinding(BoundProperty, binding);
            }
            return element;
        }

        protected override bool CommitCellEdit(FrameworkElement editingElement)
        {
            BindingOperations.GetBindingExpressionBase(editingElement, BoundProperty)?.UpdateSource();
            // In this stub every commit reports success, unlike the toolkit, which refuses the
            // commit while the editing element still shows a validation error.
            return true;
        }

        protected override void CancelCellEdit(FrameworkElement editingElement, object uneditedValue)
        {
            BindingOperations.GetBindingExpressionBase(editingElement, BoundProperty)?.UpdateTarget();
        }
    }

    public class DataGridTextColumn : DataGridBoundColumn
    {
        protected override DependencyProperty BoundProperty => TextBlock.TextProperty;

        protected override FrameworkElement GenerateElement(Wpf.DataGridCell cell, object dataItem)
        {
            return Bind(new TextBlock { Margin = new Thickness(2, 0, 2, 0) }, false);
        }

        protected override FrameworkElement GenerateEditingElement(Wpf.DataGridCell cell, object dataItem)
        {
            return Bind(new TextBox { BorderThickness = new Thickness(0), Padding = new Thickness(0) }, true);
        }

        /// <summary>An edit begun by typing starts from the typed text; otherwise all is selected.</summary>
        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            var box = (TextBox)editingElement;
            var original = box.Text;
            box.Focus();
            var typed = editingEventArgs as TextCompositionEventArgs;
            if (typed != null)
            {
                box.Text = typed.Text;
                box.Select(typed.Text.Length, 0);
            }
            else
            {
                // In this stub an edit started by a mouse click also selects all the text, unlike
                // the toolkit, which puts the caret where the click landed.
                box.SelectAll();
            }
            return original;
        }
    }

    public class DataGridCheckBoxColumn : DataGridBoundColumn
    {
        protected override DependencyProperty BoundProperty => CheckBox.IsCheckedProperty;

        protected override FrameworkElement GenerateElement(Wpf.DataGridCell cell, object dataItem)
        {
            return Bind(new CheckBox { IsHitTestVisible = false, Focusable = false, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }, false);
        }

        protected override FrameworkElement GenerateEditingElement(Wpf.DataGridCell cell, object dataItem)
        {
            return Bind(new CheckBox { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }, true);
        }

        /// <summary>An edit begun by a click toggles the box at once.</summary>
        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            var box = (CheckBox)editingElement;
            var original = box.IsChecked;
            box.Focus();
            // In this stub any mouse button toggles the box and Space does not, unlike the
            // toolkit, which toggles on a left click over the box or on Space.
            if (editingEventArgs is MouseButtonEventArgs)
            {
                box.IsChecked = box.IsChecked != true;
            }
            return original;
        }
    }

    /// <summary>A column whose cells show the row item through CellTemplate.</summary>
    public class DataGridTemplateColumn : DataGridColumn
    {
        public DataTemplate CellTemplate { get; set; }

        protected override FrameworkElement GenerateElement(Wpf.DataGridCell cell, object dataItem)
        {
            var presenter = new ContentPresenter { ContentTemplate = CellTemplate };
            presenter.SetBinding(ContentPresenter.ContentProperty, new Binding());
            return presenter;
        }

        protected override FrameworkElement GenerateEditingElement(Wpf.DataGridCell cell, object dataItem)
        {
            return GenerateElement(cell, dataItem);
        }
    }
}
