// Stand-in for the outside library DynamicDataDisplay, written from the program's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    /// <summary>Points in data coordinates; DataChanged tells the graphs to redraw.</summary>
    public interface IPointDataSource
    {
        event EventHandler DataChanged;

        IEnumerable<Point> GetPoints();
    }

    /// <summary>A fixed set of points.</summary>
    public class RawDataSource : IPointDataSource
    {
        private readonly Point[] data;

        public RawDataSource(IEnumerable<Point> data)
        {
            this.data = data.ToArray();
        }

        event EventHandler IPointDataSource.DataChanged
        {
            add { }
            remove { }
        }

        public IEnumerable<Point> GetPoints()
        {
            return data;
        }
    }

    /// <summary>
    /// Points made from a sequence of items by the X and Y mappings, read afresh at each draw. An
    /// observable sequence and items that notify property changes raise DataChanged.
    /// </summary>
    public class EnumerableDataSource<T> : IPointDataSource
    {
        private readonly IEnumerable<T> data;
        private Func<T, double> xMapping;
        private Func<T, double> yMapping;

        public EnumerableDataSource(IEnumerable<T> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            this.data = data;
            var observable = data as INotifyCollectionChanged;
            if (observable != null)
            {
                observable.CollectionChanged += OnCollectionChanged;
            }
            Watch(data, true);
        }

        public event EventHandler DataChanged;

        public void SetXMapping(Func<T, double> mapping)
        {
            xMapping = mapping;
            RaiseDataChanged();
        }

        public void SetYMapping(Func<T, double> mapping)
        {
            yMapping = mapping;
            RaiseDataChanged();
        }

        public IEnumerable<Point> GetPoints()
        {
            if (xMapping == null || yMapping == null)
            {
                return Enumerable.Empty<Point>();
            }
            return data.Select(item => new Point(xMapping(item), yMapping(item))).ToArray();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Watch(e.OldItems, false);
            Watch(e.NewItems, true);
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                Watch(data, true);
            }
            RaiseDataChanged();
        }

        private void Watch(IEnumerable items, bool watch)
        {
            if (items == null)
            {
                return;
            }
            foreach (INotifyPropertyChanged item in items.OfType<INotifyPropertyChanged>())
            {
                // Removing first keeps one subscription per item however often it is watched.
                item.PropertyChanged -= OnItemChanged;
                if (watch)
                {
                    item.PropertyChanged += OnItemChanged;
                }
            }
        }

        private void OnItemChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseDataChanged();
        }

        private void RaiseDataChanged()
        {
            DataChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
