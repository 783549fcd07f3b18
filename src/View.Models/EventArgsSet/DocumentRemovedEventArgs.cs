/*
 * Event data that carries the removed PcrDocument, set in the constructor and not changeable from
 * outside.
 */
using System;
using PellaRa.BridaRa.View.Models.Models;

namespace PellaRa.BridaRa.View.Models.EventArgsSet
{
    public class DocumentRemovedEventArgs : EventArgs
    {
        public DocumentRemovedEventArgs(PcrDocument document)
        {
            Document = document;
        }

        public PcrDocument Document { get; private set; }
    }
}
