using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports
{
    /// <summary>The value axis of a report chart: the values themselves or their log10.</summary>
    public enum ReportGraphScale
    {
        Linear,
        Log,
    }

    /// <summary>How the RQ bars are grouped along the X axis.</summary>
    public enum RqPlotType
    {
        BySample,
        ByTarget,
    }

    /// <summary>The amplification-curve choice under its report item (bound by the print-items combobox).</summary>
    public class AmpCurveSettingViewModel
    {
        public ReportGraphScale GraphType { get; set; }

        public List<KeyValuePair<ReportGraphScale, string>> GraphTypes { get; } = Choices<ReportGraphScale>();

        /// <summary>Each member of the enum with its text (message key "EnumType.Member").</summary>
        internal static List<KeyValuePair<T, string>> Choices<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>().Select(v => new KeyValuePair<T, string>(v, ((Enum)(object)v).GetEnumText())).ToList();
        }
    }

    /// <summary>The RQ chart choices under its report item: value scale and bar grouping.</summary>
    public class RqCurveSettingViewModel
    {
        public ReportGraphScale GraphType { get; set; }

        public RqPlotType PlotType { get; set; }

        public List<KeyValuePair<ReportGraphScale, string>> GraphTypes { get; } = AmpCurveSettingViewModel.Choices<ReportGraphScale>();

        public List<KeyValuePair<RqPlotType, string>> PlotTypes { get; } = AmpCurveSettingViewModel.Choices<RqPlotType>();
    }
}
