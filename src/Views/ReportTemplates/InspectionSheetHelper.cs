using System;
using System.Windows;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.UI.Windows;

namespace PellaRa.BridaRa.View.UI.Views.ReportTemplates
{
    /// <summary>
    /// The report templates (ReportTemplate): a template is a title and the parts printed, so its
    /// designer is the print-setting window of all the type's parts. Shown reports follow a
    /// changed template at once.
    /// </summary>
    public static class InspectionSheetHelper
    {
        /// <summary>Raised after a template has been saved.</summary>
        internal static event EventHandler TemplateChanged;

        public static void StartDesigner(ReportType type)
        {
            var designer = new ReportPrintSetting_W { ReportType = type, Owner = Application.Current == null ? null : Application.Current.MainWindow };
            designer.Title += " - " + type.GetEnumText();
            designer.ShowDialog();
        }

        internal static void OnTemplateChanged()
        {
            var handler = TemplateChanged;
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }
    }
}
