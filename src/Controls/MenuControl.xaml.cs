using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.View.Models.Enums;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// The main menu: an item for each command the main window binds, with the parameter its handler reads.
    /// </summary>
    public partial class MenuControl : UserControl
    {
        public MenuControl()
        {
            InitializeComponent();
            Localize(menu.Items);
        }

        /// <summary>Shows the maintenance items; the main window calls it once the user may use them.</summary>
        public void ShowSystemMaintainChildren()
        {
            foreach (var item in miSystemMaintain.Items.OfType<MenuItem>())
            {
                item.Visibility = Visibility.Visible;
            }
        }

        private static void Localize(ItemCollection items)
        {
            foreach (var item in items.OfType<MenuItem>())
            {
                item.Header = I18nHelper.GetMessage((string)item.Header);
                Localize(item.Items);
            }
        }

        /// <summary>Close closes the current experiment or study; Home stays.</summary>
        private void FileMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            var current = AppCommon.PcrDocuments.Current;
            miClose.CommandParameter = current != null && current.DocumentType == PcrDocumentType.NORMAL ? current : null;
        }
    }
}
