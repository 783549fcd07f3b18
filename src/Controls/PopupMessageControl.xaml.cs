using System;
using System.Windows;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>Why a popup message closed: the standard button clicked, or None for its close button.</summary>
    public class PopupMessageCloseEventArgs : EventArgs
    {
        public PopupMessageCloseEventArgs(MessageBoxResult result)
        {
            Result = result;
        }

        public MessageBoxResult Result { get; private set; }
    }

    /// <summary>
    /// The main window's popup message: its text, a close button when it may be closed, and either the
    /// caller's buttons or a standard set. A standard button reports its result and closes the message.
    /// </summary>
    public partial class PopupMessageControl : UserControl
    {
        public PopupMessageControl()
        {
            InitializeComponent();
        }

        public event Action<PopupMessageCloseEventArgs> OnClose;

        /// <summary>Called with the standard button clicked.</summary>
        public Action<MessageBoxResult> ButtonClickAction { get; set; }

        public string MessageString
        {
            get { return txtMessage.Text; }
            set { txtMessage.Text = value; }
        }

        public bool CloseAble
        {
            get { return btnClose.Visibility == Visibility.Visible; }
            set { btnClose.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public void AddButton(object content, Action click)
        {
            Add(content, () =>
            {
                if (click != null)
                {
                    click();
                }
            });
        }

        /// <summary>Adds the buttons of a standard set (OK, OK Cancel, Yes No, Yes No Cancel).</summary>
        public void AddButton(MessageBoxButton buttons)
        {
            if (buttons == MessageBoxButton.YesNo || buttons == MessageBoxButton.YesNoCancel)
            {
                AddResultButton("Yes", MessageBoxResult.Yes);
                AddResultButton("No", MessageBoxResult.No);
            }
            else
            {
                AddResultButton("OK", MessageBoxResult.OK);
            }
            if (buttons == MessageBoxButton.OKCancel || buttons == MessageBoxButton.YesNoCancel)
            {
                AddResultButton("Cancel", MessageBoxResult.Cancel);
            }
        }

        private void AddResultButton(string key, MessageBoxResult result)
        {
            Add(I18nHelper.GetMessage(key), () =>
            {
                if (ButtonClickAction != null)
                {
                    ButtonClickAction(result);
                }
                Close(result);
            });
        }

        private void Add(object content, Action click)
        {
            var button = new Button { Content = content, MinWidth = 60, Margin = new Thickness(4, 0, 0, 0) };
            button.Click += (s, e) => click();
            buttonPanel.Children.Add(button);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close(MessageBoxResult.None);
        }

        private void Close(MessageBoxResult result)
        {
            if (OnClose != null)
            {
                OnClose(new PopupMessageCloseEventArgs(result));
            }
        }
    }
}
