/*
 * Fills a panel with one checkbox per report item, bound two-way to the item's IsSelected, and
 * attaches curve-setting combo boxes under the amplification curve and relative result items. The
 * combo boxes use view-model instances owned by this control, which the window passes to the
 * report helper, so the choices made here are what the document build reads. Each check, uncheck
 * or combo selection change is reported through the SettingsChanged callback.
 */
using PellaRa.BridaRa.View.Commons.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports
{
    public partial class ConsolidatedReportPrintItemsControl : UserControl
    {
        internal RqCurveSettingViewModel RqCurveSetting
        {
            get
            {
                return this._rqCurveSetting;
            }
        }

        internal AmpCurveSettingViewModel AmpCurveSetting
        {
            get
            {
                return this._ampCurveSetting;
            }
        }

        public Action SettingsChanged { get; set; }

        public ConsolidatedReportPrintItemsControl()
        {
            this.InitializeComponent();
        }

        internal void Initialize(IEnumerable<ConsolidatedReportItem> reportItems)
        {
            this._reportItems = reportItems;
            // LoadContent produces a fresh element tree from the template, and the setting panels
            // are taken from it.
            FrameworkElement defaultContent = (FrameworkElement)((ControlTemplate)base.Resources["myTemplate"]).LoadContent();
            foreach (ConsolidatedReportItem consolidatedReportItem in reportItems)
            {
                // Unselectable items get a disabled checkbox, which matches IsSelected ignoring
                // writes for them.
                CheckBox checkBox = new CheckBox
                {
                    Style = (Style)base.FindResource("circleCheckBoxWithContent"),
                    Content = consolidatedReportItem.Text,
                    FontSize = 15.0,
                    Foreground = new SolidColorBrush(Colors.DimGray),
                    IsEnabled = consolidatedReportItem.IsSelectable
                };
                checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsSelected")
                {
                    Mode = BindingMode.TwoWay
                });
                checkBox.DataContext = consolidatedReportItem;
                checkBox.Checked += this.OnCheckChanged;
                checkBox.Unchecked += this.OnCheckChanged;
                StackPanel stackPanel = new StackPanel
                {
                    Margin = new Thickness(0.0, 5.0, 0.0, 0.0)
                };
                stackPanel.Children.Add(checkBox);
                if (consolidatedReportItem.ItemType == ConsolidatedReportItemType.AmpCurve)
                {
                    // A WPF element can have only one parent, so the panel is removed from its
                    // template parent before it is added under the checkbox. Adding it while still
                    // attached throws.
                    StackPanel part = (StackPanel)defaultContent.FindName("AmpCurveSetting_Part");
                    ((StackPanel)part.Parent).Children.Remove(part);
                    // The settings are enabled only while this item is checked.
                    part.SetBinding(UIElement.IsEnabledProperty, new Binding("IsChecked")
                    {
                        Source = checkBox
                    });
                    stackPanel.Children.Add(part);
                    // The panel must hold a ComboBox, or First throws InvalidOperationException.
                    ComboBox comboBox = part.Children.OfType<ComboBox>().First<ComboBox>();
                    comboBox.DataContext = this._ampCurveSetting;
                    comboBox.SelectionChanged += this.Combobox_SelectionChanged;
                }
                else if (consolidatedReportItem.ItemType == ConsolidatedReportItemType.PlotRelativeResult)
                {
                    StackPanel rqPart = (StackPanel)defaultContent.FindName("PlotRelativeResultSetting_Part");
                    ((StackPanel)rqPart.Parent).Children.Remove(rqPart);
                    rqPart.SetBinding(UIElement.IsEnabledProperty, new Binding("IsChecked")
                    {
                        Source = checkBox
                    });
                    stackPanel.Children.Add(rqPart);
                    // Each nested StackPanel must hold a ComboBox, and all of them share the
                    // relative-quantification settings object.
                    foreach (StackPanel comboPanel in rqPart.Children.OfType<StackPanel>())
                    {
                        ComboBox rqComboBox = comboPanel.Children.OfType<ComboBox>().First<ComboBox>();
                        rqComboBox.DataContext = this._rqCurveSetting;
                        rqComboBox.SelectionChanged += this.Combobox_SelectionChanged;
                    }
                }
                this.mainPanel.Children.Add(stackPanel);
            }
        }

        /// <summary>
        /// Handles both Checked and Unchecked, so any toggle re-evaluates the report state.
        /// </summary>
        private void OnCheckChanged(object sender, RoutedEventArgs e)
        {
            if (this.SettingsChanged != null)
            {
                this.SettingsChanged();
            }
        }

        private void Combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.SettingsChanged != null)
            {
                this.SettingsChanged();
            }
        }

        private IEnumerable<ConsolidatedReportItem> _reportItems;

        private RqCurveSettingViewModel _rqCurveSetting = new RqCurveSettingViewModel();

        private AmpCurveSettingViewModel _ampCurveSetting = new AmpCurveSettingViewModel();
    }
}
