using System;
using System.Collections.ObjectModel;
using PellaRa.BridaRa.View.Models.EventArgsSet;

namespace PellaRa.BridaRa.View.Models.Models
{
    /// <summary>The open documents, Home first, and the current one.</summary>
    public class PcrDocumentCollection : ObservableCollection<PcrDocument>
    {
        private PcrDocument current;

        public event EventHandler CurrentChanged;

        public event EventHandler<DocumentRemovedEventArgs> DocumentRemoved;

        /// <summary>The document shown; setting it selects its tab and no other.</summary>
        public PcrDocument Current
        {
            get { return current; }
            set
            {
                if (current == value) return;
                current = value;
                foreach (var document in this)
                {
                    document.IsSelected = document == value;
                }
                CurrentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void InsertPcrDocument(PcrDocument document, int index)
        {
            Insert(index, document);
        }

        public void RemoveDocument(PcrDocument document)
        {
            Remove(document);
        }

        /// <summary>
        /// A removed document's main page is disposed; when it was the current one, the document before it
        /// (or the first) becomes current.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            var document = this[index];
            base.RemoveItem(index);
            if (document == current)
            {
                Current = Count == 0 ? null : this[Math.Max(0, index - 1)];
            }
            DocumentRemoved?.Invoke(this, new DocumentRemovedEventArgs(document));
            (document.MainPage as IDisposable)?.Dispose();
        }
    }
}
