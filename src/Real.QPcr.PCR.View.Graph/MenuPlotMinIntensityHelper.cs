/*
 * Builds a small modal input box in code and keeps the user's number as a string property of the
 * experiment, so the value goes with the experiment rather than with the chart. The constructor
 * adds the menu item. A click runs Ask, which writes MinIntensity before raising SetAdjustPoint,
 * so handlers read the new value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Windows.Controls;
using PellaRa.BridaRa;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.UI.Controls;

namespace PellaRa.Real.QPcr.PCR.View.Graph.Controls.MenuPlottAdjust.Window
{
    public enum MenuPlotMinIntensityKind
    {
        MeltCurve,
    }

    /// <summary>
    /// Adds "Minimum intensity..." to a chart's context menu: the intensity the chart's fitted
    /// range reaches at least. It is kept per kind in the experiment's properties; after a change
    /// SetAdjustPoint is raised and the chart fitted again.
    /// </summary>
    public class MenuPlotMinIntensityHelper
    {
        private readonly Experiment experiment;
        private readonly string key;

        public MenuPlotMinIntensityHelper(Experiment exp, PcrGraphBase plotter, MenuPlotMinIntensityKind kind)
        {
            experiment = exp;
            // Example: MeltCurve gives the key "MinIntensity.MeltCurve", so each kind keeps its
            // own value.
            key = "MinIntensity." + kind;
            var item = new MenuItem { Header = I18nHelper.GetMessage("Graph.Menu.MinIntensity") };
            item.Click += (s, e) => Ask(plotter);
            // Inserted at index 3, so the menu must already hold three or more items, or Insert
            // throws.
            plotter.CoustomContextMenu.Items.Insert(3, item);
        }

        public event EventHandler<EventArgs> SetAdjustPoint;

        /// <summary>The chosen minimum, 0 when none was chosen.</summary>
        public int MinIntensity
        {
            get
            {
                int value;
                // Stored text that is missing or not an integer reads as 0.
                return int.TryParse(experiment.Experiment_Property.Properties.Get(key), out value) ? value : 0;
            }
            set { experiment.Experiment_Property.Properties.Set(key, value.ToString()); }
        }

        private void Ask(PcrGraphBase plotter)
        {
            var box = new IntegerUpDown { Minimum = 0, Value = MinIntensity, Width = 160, Margin = new Thickness(10) };
            var ok = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(10, 0, 10, 10), HorizontalAlignment = HorizontalAlignment.Right };
            var panel = new StackPanel();
            panel.Children.Add(box);
            panel.Children.Add(ok);
            var dialog = new System.Windows.Window
            {
                Title = I18nHelper.GetMessage("Graph.Menu.MinIntensity"),
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            ok.Click += (s, e) => dialog.DialogResult = true;
            // Closing the window without OK leaves DialogResult unset, so ShowDialog returns false
            // and nothing is stored.
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            // An emptied box gives null, which is stored as 0.
            MinIntensity = box.Value ?? 0;
            SetAdjustPoint?.Invoke(this, EventArgs.Empty);
            plotter.FitToView();
        }
    }
}
