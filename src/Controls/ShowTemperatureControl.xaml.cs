using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// Block, cover and target temperature against the seconds of the run; below, the set
    /// temperature of each plate column in the program's gradient steps.
    /// </summary>
    public partial class ShowTemperatureControl : UserControl, IDisposable
    {
        private int columnCount = PlateType.Pt96.ColumnCount;
        private string gradTempText;

        public ShowTemperatureControl()
        {
            InitializeComponent();
            AddLine(SourceRealTemp, Colors.Red, "RunView.BlockTemp");
            AddLine(SourceCoverTemp, Colors.Orange, "RunView.CoverTemp");
            AddLine(SourceTargetTemp, Colors.RoyalBlue, "RunView.TargetTemp");
        }

        public ObservableCollection<TempTimeModel> SourceRealTemp { get; } = new ObservableCollection<TempTimeModel>();
        public ObservableCollection<TempTimeModel> SourceCoverTemp { get; } = new ObservableCollection<TempTimeModel>();
        public ObservableCollection<TempTimeModel> SourceTargetTemp { get; } = new ObservableCollection<TempTimeModel>();

        /// <summary>Shows these cover and block temperatures in place of the ones shown (the target line is left).</summary>
        public void SetTemps(List<TempTimeModel> coverTemp, List<TempTimeModel> realTemp)
        {
            Refill(SourceCoverTemp, coverTemp);
            Refill(SourceRealTemp, realTemp);
        }

        /// <summary>The plate whose columns the gradient temperatures are given for.</summary>
        public void SetPlateType(PlateType plateType)
        {
            columnCount = plateType.ColumnCount;
        }

        public void FitToView()
        {
            chart.FitToView();
        }

        /// <summary>Lists, for each gradient step of the run's program, the columns' set temperatures from the step's temperature (first column) to it plus the gradient (last column).</summary>
        public void UpdateGradTemp(Experiment exp)
        {
            var program = exp.RunInfo.Program ?? exp.Run_Program;
            var lines = new List<string>();
            for (int stage = 0; stage < program.Stages.Count; stage++)
            {
                var steps = program.Stages[stage].Steps;
                for (int step = 0; step < steps.Count; step++)
                {
                    double? grad = steps[step].GradTemp;
                    if (grad == null)
                    {
                        continue;
                    }
                    double from = steps[step].TargetTemp;
                    var temps = Enumerable.Range(0, columnCount).Select(c => (from + grad.Value * c / Math.Max(1, columnCount - 1)).ToString("0.0"));
                    lines.Add(I18nHelper.GetMessage("RunView.GradTempA", stage + 1, step + 1, string.Join("  ", temps)));
                }
            }
            string text = string.Join("\n", lines);
            if (text != gradTempText)
            {
                gradTempText = text;
                lstGradTemps.ItemsSource = lines;
                lstGradTemps.Visibility = lines.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>Takes the lines off the chart, so that their data no longer holds them.</summary>
        public void Dispose()
        {
            chart.Children.Clear();
        }

        private void AddLine(ObservableCollection<TempTimeModel> source, Color color, string nameKey)
        {
            var data = new EnumerableDataSource<TempTimeModel>(source);
            data.SetXMapping(t => t.Time);
            data.SetYMapping(t => t.Value);
            chart.AddLineGraph(data, color, 2, I18nHelper.GetMessage(nameKey));
        }

        private static void Refill(ObservableCollection<TempTimeModel> target, IEnumerable<TempTimeModel> items)
        {
            target.Clear();
            foreach (var item in items)
            {
                target.Add(item);
            }
        }
    }
}
