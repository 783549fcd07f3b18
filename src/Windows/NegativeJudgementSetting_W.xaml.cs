/*
 * Shows the default rule through DefaultNegativeJudgementSetting_W's shared Show and Read, and a
 * grid with one row per assay of every detector; the grid's judgement column offers each
 * NegativeJudgementTargets value. Rows hold copies of each assay's judgement and reference values,
 * so edits reach the assays only when OK passes both checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// Edits an experiment's positive/negative rules: the default rule and, per assay, its own
    /// rule or "Default". The assays are changed only on OK.
    /// </summary>
    public partial class NegativeJudgementSetting_W : Window
    {
        private List<AssayRow> _rows;

        public NegativeJudgementSetting_W()
        {
            InitializeComponent();
            // Pairs each enum value with its display text for the grid's combo column.
            colJudgement.ItemsSource = Enum.GetValues(typeof(NegativeJudgementTargets)).Cast<NegativeJudgementTargets>()
                .Select(t => new KeyValuePair<NegativeJudgementTargets, string>(t, t.GetEnumText())).ToList();
        }

        public DetectorCollection Detectors { get; set; }

        /// <summary>In: the experiment's default rule (null: the program's default); out on OK: the edited one.</summary>
        public NegativeJudgementSetting DefaultJudgementSetting { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With no rule passed in, the stored program default is shown.
            DefaultNegativeJudgementSetting_W.Show(DefaultJudgementSetting ?? DefaultNegativeJudgementSetting_W.LoadDefault(),
                rdoCt, rdoConcentration, txtReferenceCt, txtReferenceConcentration);
            // Detectors without assays add no rows.
            _rows = (Detectors ?? new DetectorCollection()).SelectMany(d => d.Assays.Select(a => new AssayRow
            {
                Assay = a,
                Target = d.Name,
                Dye = a.DyeName,
                Judgement = a.Judgement,
                ReferenceCt = a.ReferenceCt,
                ReferenceConcentration = a.ReferenceConcentration
            })).ToList();
            dgAssays.ItemsSource = _rows;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Commits the cell being edited so its value reaches the row before the checks.
            dgAssays.CommitEdit();
            NegativeJudgementSetting setting = DefaultNegativeJudgementSetting_W.Read(rdoConcentration, txtReferenceCt, txtReferenceConcentration);
            // A null from Read keeps the window open with nothing changed.
            if (setting == null)
            {
                return;
            }
            // A null reference value passes this check, because a lifted comparison with null is
            // false; only values of zero or less are refused.
            if (_rows.Any(r => r.ReferenceCt <= 0 || r.ReferenceConcentration <= 0))
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("NegativeJudgement.InvalidReference"));
                return;
            }
            foreach (AssayRow row in _rows)
            {
                // The assays are changed only here, all together, after every row has been
                // checked.
                row.Assay.Judgement = row.Judgement;
                row.Assay.ReferenceCt = row.ReferenceCt;
                row.Assay.ReferenceConcentration = row.ReferenceConcentration;
            }
            DefaultJudgementSetting = setting;
            DialogResult = true;
        }

        internal class AssayRow
        {
            public Assay Assay { get; set; }

            public string Target { get; set; }

            public string Dye { get; set; }

            public NegativeJudgementTargets Judgement { get; set; }

            public double? ReferenceCt { get; set; }

            public double? ReferenceConcentration { get; set; }
        }
    }
}
