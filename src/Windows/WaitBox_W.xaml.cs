using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using PellaRa.BridaRa.CustomizedView.WaitBox;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>The wait box: its title's text and a running bar, over the active window.</summary>
    public partial class WaitBox_W : Window, IWaitBox
    {
        /// <summary>Turns the wait title into the text shown; the App sets it at start.</summary>
        public static Func<string, string> TitleToTextConveter { get; set; }

        private bool closeAllowed;

        public WaitBox_W()
        {
            InitializeComponent();
            Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
        }

        /// <summary>Closes the box; the user cannot close it while the work runs.</summary>
        public new void Close()
        {
            closeAllowed = true;
            base.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtMessage.Text = TitleToTextConveter == null ? Title : TitleToTextConveter(Title);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = !closeAllowed;
        }
    }
}
