/*
 * Reads the thermal program from RunInfo.Program, or from Run_Program when that is null, and shows
 * a one-line summary above a step table. The stages are flattened into anonymous row objects, and
 * the grid columns bind to their property names.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>The thermal program (as run, else as set up): lid and volume, then one row per step.</summary>
    public partial class ReportRunProgramControl : UserControl
    {
        public ReportRunProgramControl()
        {
            InitializeComponent();
        }

        public void UpdateView(ExperimentViewModel experimentViewModel)
        {
            var exp = experimentViewModel.Experiment;
            var program = exp.RunInfo.Program ?? exp.Run_Program;
            // With the lid off, "-" is shown instead of its temperature; "0.#" keeps at most one
            // decimal, e.g. 105 or 104.5.
            txtSummary.Text = I18nHelper.GetMessage("ConsolidatedReport.RunProgramSummaryB",
                program.IsCoverEnabled ? program.CoverTemp.ToString("0.#") : "-", program.TubeVolume);
            // Only a stage's first step carries the stage number, type and cycles; e.g. a second
            // stage of three steps gives Stage "2", "", "". An Infinite stage shows ∞ for its
            // cycles and for every step's time.
            dgSteps.ItemsSource = program.Stages.SelectMany((stage, s) => stage.Steps.Select((step, i) => new
            {
                Stage = i == 0 ? (s + 1).ToString() : "",
                Type = i == 0 ? I18nHelper.GetMessage("ConsolidatedReport.StageType" + (int)stage.StageType) : "",
                Cycles = i > 0 ? "" : stage.StageType == RunStageType.Infinite ? "∞" : stage.CycleCount.ToString(),
                Step = i + 1,
                Temperature = step.TargetTemp.ToString("0.0"),
                Time = stage.StageType == RunStageType.Infinite ? "∞" : TimeSpan.FromSeconds(step.HoldSeconds).ToString(),
                Ramp = step.RampRate.ToString("0.0#"),
                Scan = step.IsScan ? "✓" : "",
            })).ToList();
        }
    }
}
