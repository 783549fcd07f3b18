using System;
using System.Collections;
using System.ComponentModel;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.Models
{
    /// <summary>
    /// One cell of the sample table: the typed value of a sample's column. Setting it (typed, or
    /// as text the column parses) stores the column's text form in the sample.
    /// </summary>
    public class EditableSampleCellWrap : INotifyPropertyChanged, IComparable
    {
        private readonly Sample sample;
        private readonly ColumnDef column;

        public EditableSampleCellWrap(Sample sample, ColumnDef column)
        {
            this.sample = sample;
            this.column = column;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Value
        {
            get { return column.Parse(sample.Get(column.Name)); }
            set
            {
                var text = value as string;
                sample.Set(column.Name, column.AsString(text != null ? column.Parse(text) : value));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        /// <summary>Orders by value, so the sample grid sorts by a column.</summary>
        public int CompareTo(object obj)
        {
            return Comparer.Default.Compare(Value, (obj as EditableSampleCellWrap)?.Value);
        }

        public override string ToString()
        {
            return column.Format(sample.Get(column.Name));
        }
    }
}
