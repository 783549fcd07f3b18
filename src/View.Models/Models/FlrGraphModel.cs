using System.Linq;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.Enums;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.Models.Models
{
    /// <summary>
    /// A drawn curve (or point) and what it shows: the well, the assay and the result behind it.
    /// Setting GraphColorDisplayType recolours the line by well, sample, target, genotype, or in
    /// one colour.
    /// </summary>
    public class FlrGraphModel
    {
        private static readonly ColumnDef ColorColumn = new ColumnDef { Name = KnownColumns.Color, DataType = ColumnDataType.Color };
        private GraphColorDisplayType graphColorDisplayType;
        private double? standardConcentration;

        public LineGraph LineGraph { get; set; }
        public LineAndMarker<MarkerPointsGraph> LineAndMarker { get; set; }
        public WellViewModel WellInfo { get; set; }
        public Assay Assay { get; set; }

        /// <summary>Which plot or kind of point the curve belongs to, as its creator marks it.</summary>
        public object Tag { get; set; }

        public CtWcResult WdAnalysisResult { get; set; }
        public MeltWcResult WdMeltResult { get; set; }
        public HRMWcResult WdHRMResult { get; set; }
        public SnpGenotype Genotype { get; set; }

        public GraphColorDisplayType GraphColorDisplayType
        {
            get { return graphColorDisplayType; }
            set
            {
                graphColorDisplayType = value;
                var line = LineGraph ?? LineAndMarker?.LineGraph;
                if (line != null)
                {
                    line.Stroke = new SolidColorBrush(LineColor());
                }
            }
        }

        public void SetStandardConcentration(double concentration)
        {
            standardConcentration = concentration;
        }

        /// <summary>The set concentration, else the well's known quantity of the assay; 0 when there is none.</summary>
        public double GetStandardConcentration()
        {
            return standardConcentration ?? Target()?.Quantity ?? 0;
        }

        /// <summary>The target, dye and task of the curve, e.g. "HBV (FAM) Standard".</summary>
        public string GetWellTargetInfoString()
        {
            if (Assay == null)
            {
                return "";
            }
            var target = Target();
            var text = Assay.Detector?.Name + " (" + Assay.DyeName + ")";
            return target == null ? text : text + " " + target.TaskName;
        }

        private TargetSelectViewModel Target()
        {
            return WellInfo?.Targets.FirstOrDefault(t => t.DetectorViewModel.Assay == Assay || t.DetectorViewModel.Assay.AreEqual(Assay));
        }

        private Color LineColor()
        {
            switch (graphColorDisplayType)
            {
                case GraphColorDisplayType.PerSample:
                    var sampleColor = ColorColumn.Parse(WellInfo?.Sample?.Sample.Get(KnownColumns.Color));
                    return sampleColor != null ? ((System.Drawing.Color)sampleColor).DrawingColor2MediaColor() : WellColor();
                case GraphColorDisplayType.PerTarget:
                    return Assay != null ? Assay.RenderSetting.BackColor.DrawingColor2MediaColor() : WellColor();
                case GraphColorDisplayType.None:
                    return Colors.RoyalBlue;
                case GraphColorDisplayType.Color:
                    return UIColorTables.Genotype.Of(Genotype);
                default:
                    return WellColor();
            }
        }

        private Color WellColor()
        {
            return WellInfo != null ? WellInfo.WellColor : Colors.Gray;
        }
    }
}
