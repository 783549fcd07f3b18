using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>What the Excel and text exports can write, one sheet (or section) kind each.</summary>
    public enum ExperExportItem
    {
        SampleSetup,
        RawData,
        AmplificationData,
        Results,
        MeltData,
        StandardCurve,
        RelativeQuantification,
    }

    public static class ExperExportHelper
    {
        /// <summary>The items the experiment holds data for as it is analysed now.</summary>
        public static List<ExperExportItem> GetAvailableExportExcelItems(Experiment exp)
        {
            var result = exp.Analysis.Result;
            var items = new List<ExperExportItem> { ExperExportItem.SampleSetup };
            Add(items, ExperExportItem.RawData, exp.HasResult());
            Add(items, ExperExportItem.AmplificationData, exp.HasQuanResult());
            Add(items, ExperExportItem.Results, result.WcResults.Any() || exp.HasMeltResult() || result.SnpResult.WdResults.Any() || result.HRMResult.AssayResults.Any());
            Add(items, ExperExportItem.MeltData, exp.HasMeltResult());
            Add(items, ExperExportItem.StandardCurve, result.StandardResults.Any());
            Add(items, ExperExportItem.RelativeQuantification, result.RqResult.SdResults.Any());
            return items;
        }

        /// <summary>
        /// The items of the export stage by stage, where each stage is analysed in turn: they
        /// follow from the run program's stages and the experiment type rather than from the
        /// current analysis.
        /// </summary>
        public static List<ExperExportItem> GetNPOIAvailableExportExcelItems(Experiment exp)
        {
            var stages = exp.Run_Program.Stages;
            bool amplification = stages.Any(s => s.StageType == RunStageType.PreStage && s.CycleCount >= 6 && s.ScanCount > 0);
            bool melt = stages.Any(s => s.StageType == RunStageType.MeltStage);
            var type = exp.Experiment_Property.ExperimentType;
            var items = new List<ExperExportItem> { ExperExportItem.SampleSetup };
            Add(items, ExperExportItem.RawData, exp.HasResult());
            Add(items, ExperExportItem.AmplificationData, amplification);
            Add(items, ExperExportItem.Results, amplification || melt);
            Add(items, ExperExportItem.MeltData, melt);
            Add(items, ExperExportItem.StandardCurve, amplification && type == ExperimentType.STANDARD);
            Add(items, ExperExportItem.RelativeQuantification, amplification && type == ExperimentType.RELATIVE);
            return items;
        }

        private static void Add(List<ExperExportItem> items, ExperExportItem item, bool available)
        {
            if (available)
            {
                items.Add(item);
            }
        }
    }
}
