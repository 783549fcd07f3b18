/*
 * Binds an AnalysisSettingEditor's lists to the controls. On OK it copies the control selections
 * back into the editor, validates them, and applies them. The edited values reach the experiment
 * only through editor.Apply, so closing the window any other way leaves them unwritten.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.MsgBoxHelper;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Edits the analysis settings of an experiment (AnalysisSettingEditor); OK writes them when they are valid.</summary>
    public partial class AnalysisSetting_W : Window
    {
        private readonly AnalysisSettingEditor editor;

        public AnalysisSetting_W(Experiment exp)
        {
            InitializeComponent();
            editor = new AnalysisSettingEditor(exp);
            lstCtStages.ItemsSource = editor.CtStages;
            cmbMeltStage.ItemsSource = editor.MeltStages;
            cmbMeltStage.SelectedItem = editor.MeltStage;
            // With no melt stage offered the combo is disabled and its SelectedItem stays null, so
            // no melt stage is stored.
            cmbMeltStage.IsEnabled = editor.MeltStages.Count > 0;
            dgAssays.ItemsSource = editor.Assays;
            pnlRq.Visibility = editor.IsRelative ? Visibility.Visible : Visibility.Collapsed;
            lstRqControls.ItemsSource = editor.RqTargets;
            // SelectedItems cannot be assigned as a whole, so the stored controls are added one by
            // one. ItemsSource is set first, so each name matches an item.
            editor.RqControls.ForEach(c => lstRqControls.SelectedItems.Add(c));
            cmbRqReference.ItemsSource = editor.RqSamples;
            cmbRqReference.SelectedItem = editor.RqReferenceSample;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Commits a row still being edited, so its values reach the CtAssayRow before Validate
            // reads them.
            dgAssays.CommitEdit(DataGridEditingUnit.Row, true);
            editor.MeltStage = cmbMeltStage.SelectedItem as StageChoice;
            editor.RqControls = lstRqControls.SelectedItems.Cast<string>().ToList();
            editor.RqReferenceSample = cmbRqReference.SelectedItem as string;
            string error = editor.Validate();
            if (error != null)
            {
                MsgBox.ShowWarning(error);
                return;
            }
            editor.Apply();
            DialogResult = true;
        }
    }
}
