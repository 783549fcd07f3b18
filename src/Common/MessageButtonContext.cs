using System;
using System.Collections.Generic;
using System.Windows;
using PellaRa.BridaRa.View.Models.Models;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>A popup message of a document, with its buttons.</summary>
    public class MessageButtonContext
    {
        /// <summary>The document the message is about; closing it clears the message.</summary>
        public PcrDocument OwnerDocument { get; set; }

        public string Message { get; set; }

        public bool CloseAble { get; set; }

        /// <summary>The caller's own buttons; when set they replace DefaultButtons.</summary>
        public IList<MessageCustomButton> CustomButtons { get; set; }

        public MessageDefaultButtons DefaultButtons { get; set; }
    }

    public class MessageCustomButton
    {
        public object Content { get; set; }

        public Action ClickAction { get; set; }
    }

    /// <summary>A standard button set and what a click on one of them does.</summary>
    public class MessageDefaultButtons
    {
        public MessageBoxButton DefaultButtons { get; set; }

        public Action<MessageBoxResult> OnButtonClicked { get; set; }
    }
}
