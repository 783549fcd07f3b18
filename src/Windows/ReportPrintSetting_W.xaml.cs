/*
 * Edits one report type's print template: a title and an on/off flag for each part, stored in the
 * user settings under keys that start with a per-type prefix. On load, Load fills the title box
 * and builds one check box per part from the stored values. OK calls Save, which writes them back
 * and signals the template change, then closes with a true result. Load and Save take the controls
 * as arguments, so they work with any text box and panel.
 */
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.ConfigStorage;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// The title and the parts printed on a report of the chosen type: its template, kept in the
    /// user settings as ReportTemplate describes.
    /// </summary>
    public partial class ReportPrintSetting_W : Window
    {
        public ReportPrintSetting_W()
        {
            InitializeComponent();
        }

        public ReportType ReportType { get; set; }

        /// <summary>
        /// ReportType must be set before the window loads, because the prefix and the part list
        /// both come from it.
        /// </summary>
        private string Prefix
        {
            get { return ReportTemplate.SettingPrefix(ReportType); }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Load(txtTitle, pnlItems, Prefix, ReportTemplate.Parts(ReportType));
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Save(txtTitle, pnlItems, Prefix);
            DialogResult = true;
        }

        /// <summary>Shows the stored title and one check box per part.</summary>
        internal static void Load(TextBox title, Panel items, string prefix, string[] parts)
        {
            // A title that was never stored shows as empty text.
            title.Text = AppHelper.UserConfig.GetValue(prefix + ".title") ?? "";
            items.Children.Clear();
            foreach (string part in parts)
            {
                // A part counts as printed unless its stored value is exactly "false", so a part
                // with no stored value starts checked. Tag keeps the part name for Save.
                items.Children.Add(new CheckBox
                {
                    Tag = part,
                    Content = I18nHelper.GetMessage("ReportPrintPart." + part),
                    IsChecked = AppHelper.UserConfig.GetValue(prefix + "." + part) != "false",
                    Margin = new Thickness(0, 3, 0, 3)
                });
            }
        }

        internal static void Save(TextBox title, Panel items, string prefix)
        {
            // The cast requires the user config to be a GenericUserConfig; any other type throws
            // here, before anything is written.
            var config = (GenericUserConfig)AppHelper.UserConfig;
            config.Set(prefix + ".title", title.Text.Trim());
            foreach (CheckBox box in items.Children)
            {
                // An unchecked or indeterminate box is stored as "false", which Load then shows as
                // unchecked.
                config.Set(prefix + "." + box.Tag, box.IsChecked == true ? "true" : "false");
            }
            Views.ReportTemplates.InspectionSheetHelper.OnTemplateChanged();
        }
    }
}
