using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>The run method as a table: one row per step, with its stage.</summary>
    public partial class ShowRunStage_W : Window
    {
        public ShowRunStage_W(ObservableCollection<RunStageViewModel> stages)
        {
            InitializeComponent();
            dgStages.ItemsSource = stages.SelectMany((stage, i) => stage.Steps.Select((step, j) => new
            {
                Stage = i + 1,
                // The editor's names: the enum's text of a cycling stage is PreStage.
                Type = stage.StageType == RunStageType.MeltCurve ? "Melt curve" : stage.StageType == RunStageType.Infinite ? "Infinite hold" : "Amplification",
                Cycles = stage.CycleCount,
                Step = j + 1,
                Temperature = step.TargetTemp,
                Hold = TimeSpan.FromSeconds(step.HoldSeconds),
                Ramp = step.RampRate,
                Scan = step.IsScan,
                Gradient = step.GradTemp
            })).ToList();
        }
    }
}
