/*
 * Event argument types for a changed value (old and new) and for lists of added or selected items,
 * plus a delegate with no arguments; each type holds only what its constructor receives.
 */
using System;
using System.Collections.Generic;

namespace PellaRa.BridaRa.View.Models.Events
{
    public class ChangedEventArgs<T> : EventArgs
    {
        public ChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }

    public class AddedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// The list is stored as passed, and the private setter lets handlers read AddedItems but
        /// not replace it.
        /// </summary>
        public AddedEventArgs(IList<T> addedItems)
        {
            AddedItems = addedItems;
        }

        public IList<T> AddedItems { get; private set; }
    }

    public class SelectedEventArgs<T> : EventArgs
    {
        public SelectedEventArgs(IList<T> selectedItems)
        {
            SelectedItems = selectedItems;
        }

        public IList<T> SelectedItems { get; private set; }
    }
}

namespace PellaRa.BridaRa.View.Models.Events.Delegates
{
    public delegate void NoArgDelegate();
}
