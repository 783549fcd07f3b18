/*
 * Shows one experiment type's target library in a grid and, depending on the mode, lets the user
 * edit it or pick targets from it. Each grid row wraps a library Detector, and selecting a row
 * fills the edit fields. Add, Update and Delete read those fields into a new Detector and run the
 * change through Change, which saves the library and rebuilds the grid. SNP libraries use a second
 * dye and colour pair, one for each allele. TargetLibraryEditor and IsSelectAble must be set
 * before the window loads, because Window_Loaded reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// The stored target library of one experiment type. In "tool" mode targets are added,
    /// changed and deleted, each change saved at once; when IsSelectAble, the targets chosen
    /// with OK are in SelectedDetectors. A library target has one assay, two (the alleles) for SNP.
    /// </summary>
    public partial class TargetLibrary_W : Window
    {
        /// <summary>
        /// True only for the mode string "tool"; any other mode hides the edit group.
        /// </summary>
        private readonly bool _editable;
        /// <summary>
        /// Built once on load, one brush per ColorTables.DetectorColors entry in the same order, so
        /// a colour combo index is also a table index.
        /// </summary>
        private List<Brush> _colors;

        public TargetLibrary_W(string mode)
        {
            InitializeComponent();
            _editable = mode == "tool";
        }

        public TargetLibraryEditor TargetLibraryEditor { get; set; }

        public bool IsSelectAble { get; set; }

        public List<Detector> SelectedDetectors { get; private set; }

        private bool IsSnp
        {
            get { return TargetLibraryEditor.ExperimentType == ExperimentType.SNP; }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title += " - " + TargetLibraryEditor.ExperimentType.GetTypeText();
            grpEdit.Visibility = _editable ? Visibility.Visible : Visibility.Collapsed;
            btnOk.Visibility = IsSelectAble ? Visibility.Visible : Visibility.Collapsed;
            btnOk.IsDefault = IsSelectAble;
            btnClose.Content = IsSelectAble ? "Cancel" : "Close";
            // Several rows can be selected only when picking; while editing, Delete removes at
            // most the one selected row.
            dgTargets.SelectionMode = IsSelectAble ? DataGridSelectionMode.Extended : DataGridSelectionMode.Single;
            _colors = ColorTables.DetectorColors.Select(c => (Brush)new SolidColorBrush(c.DrawingColor2MediaColor())).ToList();
            cmbDye1.ItemsSource = cmbDye2.ItemsSource = DyeHelper.UsedDyes;
            cmbColor1.ItemsSource = cmbColor2.ItemsSource = _colors;
            // The second dye and colour controls appear only for SNP, where they describe allele
            // 2.
            cmbDye2.Visibility = cmbColor2.Visibility = lblDye2.Visibility = lblColor2.Visibility = IsSnp ? Visibility.Visible : Visibility.Collapsed;
            if (IsSnp)
            {
                lblDye1.Text = I18nHelper.GetMessage("SetupView.Target.Allele1");
                lblDye2.Text = I18nHelper.GetMessage("SetupView.Target.Allele2");
            }
            // Null selects no row, so the fields start with the defaults for a new target.
            Reload(null);
        }

        private void Reload(string selectName)
        {
            // The rows are rebuilt from the editor each time, so after every change the grid shows
            // the library as stored.
            var rows = TargetLibraryEditor.Targets.Select(t => new TargetRow(t)).ToList();
            dgTargets.ItemsSource = rows;
            // When no row has that name, including a null name, nothing is selected and the fields
            // are reset. A matching row fills them through SelectionChanged.
            dgTargets.SelectedItem = rows.FirstOrDefault(r => r.Name == selectName);
            if (dgTargets.SelectedItem == null)
            {
                ShowTarget(null);
            }
        }

        private IEnumerable<Detector> SelectedTargets()
        {
            return dgTargets.SelectedItems.Cast<TargetRow>().Select(r => r.Detector);
        }

        private void dgTargets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With several rows selected, only the first fills the fields.
            ShowTarget(SelectedTargets().FirstOrDefault());
        }

        /// <summary>Fills the edit fields from the target; with none, defaults for a new one.</summary>
        private void ShowTarget(Detector target)
        {
            txtName.Text = target?.Name ?? "";
            txtRemark.Text = target?.Remark ?? "";
            // The default colour index for a new target follows the colours already in use. With 3
            // SNP targets, next is 6, so allele 1 gets colour 6 and allele 2 gets colour 7, before
            // ShowAssay wraps them by the table size.
            int next = TargetLibraryEditor.Targets.Count * (IsSnp ? 2 : 1);
            ShowAssay(target?.Assays.ElementAtOrDefault(0), cmbDye1, cmbColor1, 0, next);
            // For a non-SNP target this pair is hidden and only receives defaults.
            ShowAssay(target?.Assays.ElementAtOrDefault(1), cmbDye2, cmbColor2, 1, next + 1);
        }

        private void ShowAssay(Assay assay, ComboBox dye, ComboBox color, int defaultDye, int defaultColor)
        {
            var dyes = DyeHelper.UsedDyes;
            // A new assay gets the used dye at the default position (first or second). A stored
            // assay is matched by channel, and nothing is selected when no used dye has that
            // channel.
            dye.SelectedItem = assay?.Dye == null ? dyes.ElementAtOrDefault(defaultDye) : dyes.FirstOrDefault(d => d.Channel == assay.Dye.Channel);
            // The default index wraps by the table size: with 8 colours, index 9 becomes 1. A
            // stored colour missing from the table gives -1, so no colour is selected.
            color.SelectedIndex = assay == null ? defaultColor % _colors.Count : Array.FindIndex(ColorTables.DetectorColors, c => c.ToArgb() == assay.RenderSetting.BackColor.ToArgb());
        }

        /// <summary>The target the edit fields describe, or null (after a warning) when they are incomplete.</summary>
        private Detector ReadTarget(Detector old)
        {
            var dye1 = cmbDye1.SelectedItem as Dye;
            var dye2 = cmbDye2.SelectedItem as Dye;
            // SNP needs both dyes, on different channels. A non-SNP target uses only the first
            // dye.
            if (dye1 == null || IsSnp && dye2 == null)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("TargetLibrary.SelectDye"));
                return null;
            }
            if (IsSnp && dye1.Channel == dye2.Channel)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("TargetLibrary.SameDye"));
                return null;
            }
            string name = txtName.Text.Trim();
            // An updated target keeps its old tube arrangement; a new one starts as "Horizontal".
            var target = new Detector { Name = name, Remark = txtRemark.Text, TubeArrangement = old?.TubeArrangement ?? "Horizontal" };
            // Every assay gets the same tube name: the localized tube word followed by 1.
            string tube = I18nHelper.GetMessage("SetupView.Target.TubeName") + 1;
            if (IsSnp)
            {
                // Allele assays are named after the target plus the allele label, added in allele
                // order, so assay 0 is allele 1.
                target.Assays.Add(NewAssay(name + " " + I18nHelper.GetMessage("SetupView.Target.Allele1"), tube, dye1, cmbColor1, old, 0));
                target.Assays.Add(NewAssay(name + " " + I18nHelper.GetMessage("SetupView.Target.Allele2"), tube, dye2, cmbColor2, old, 1));
            }
            else
            {
                target.Assays.Add(NewAssay(name, tube, dye1, cmbColor1, old, 0));
            }
            return target;
        }

        private static Assay NewAssay(string name, string tube, Dye dye, ComboBox color, Detector old, int index)
        {
            // A new Dye is built from the selected dye's name and channel, so the assay does not
            // hold the combo's Dye object.
            var assay = new Assay { Name = name, TubeName = tube, Dye = new Dye(dye.Name, dye.Channel, false) };
            // A colour outside the table (none picked) stays as it was.
            assay.RenderSetting.BackColor = color.SelectedIndex >= 0 ? ColorTables.DetectorColors[color.SelectedIndex]
                : old?.Assays.ElementAtOrDefault(index)?.RenderSetting.BackColor ?? ColorTables.DetectorColors[0];
            return assay;
        }

        /// <summary>Runs a change of the library and saves it; a refused change is shown as a warning.</summary>
        private void Change(Action change, string selectName)
        {
            try
            {
                change();
                // Save runs only when the change itself did not throw.
                TargetLibraryEditor.Save();
            }
            catch (InvalidOperationException ex)
            {
                // A refused change is only warned about: no reload, so the edit fields keep the
                // input for correction.
                MsgBoxHelper.MsgBox.ShowWarning(ex.Message);
                return;
            }
            catch (Exception ex)
            {
                // Any other failure is logged and shown, then the grid still reloads below to show
                // what is stored.
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
            Reload(selectName);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Passing null as the old target gives the new one the "Horizontal" tube arrangement.
            var target = ReadTarget(null);
            if (target != null)
            {
                Change(() => TargetLibraryEditor.Add(target), target.Name);
            }
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            var old = SelectedTargets().FirstOrDefault();
            if (old == null)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("SetupView.Target.ChooseOneDetector"));
                return;
            }
            var target = ReadTarget(old);
            if (target != null)
            {
                // The update is keyed by the old name, so renaming is possible; the grid then
                // reselects the target under its new name.
                Change(() => TargetLibraryEditor.Update(old.Name, target), target.Name);
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            var names = SelectedTargets().Select(t => t.Name).ToList();
            if (names.Count == 0)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("SetupView.Target.ChooseOneDetector"));
                return;
            }
            if (MsgBoxHelper.MsgBox.ShowYesNo(I18nHelper.GetMessage("SureToDelete")) != MsgBoxResult.Yes)
            {
                return;
            }
            // All the removals run before a single Save, and the null name leaves no row selected
            // afterwards.
            Change(() => names.ForEach(n => TargetLibraryEditor.Remove(n)), null);
        }

        private void dgTargets_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click picks only when picking is allowed and a row is selected.
            if (IsSelectAble && dgTargets.SelectedItem != null)
            {
                btnOk_Click(sender, e);
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the list is empty and the window stays open after the
            // warning.
            SelectedDetectors = SelectedTargets().ToList();
            if (SelectedDetectors.Count == 0)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("SetupView.Target.ChooseOneDetector"));
                return;
            }
            DialogResult = true;
        }

        /// <summary>
        /// One read-only grid row for a Detector, with one brush per assay and the dye names joined
        /// by " / ", so two alleles with dyes A and B show "A / B".
        /// </summary>
        internal class TargetRow
        {
            public TargetRow(Detector target)
            {
                Detector = target;
                // The brushes are fixed when the row is made; Reload builds new rows after each
                // change.
                Colors = target.Assays.Select(a => new SolidColorBrush(a.RenderSetting.BackColor.DrawingColor2MediaColor())).ToList();
            }

            public Detector Detector { get; }
            public string Name => Detector.Name;
            public string Dyes => string.Join(" / ", Detector.Assays.Select(a => a.DyeName));
            public List<SolidColorBrush> Colors { get; }
            public string Remark => Detector.Remark;
        }
    }
}
