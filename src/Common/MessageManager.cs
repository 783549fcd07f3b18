using System;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>Holds the one popup message the main window shows; null means none.</summary>
    public class MessageManager
    {
        public static MessageManager Instance { get; } = new MessageManager();

        private MessageButtonContext message;

        public event EventHandler MessageChanged;

        public MessageButtonContext Message
        {
            get { return message; }
            set
            {
                message = value;
                MessageChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
