using System.Collections.Generic;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.Models.Models
{
    /// <summary>An entry of a target choice: all targets (Detectors), one target, one assay, or a plain Text/Value item.</summary>
    public class TargetSelectItem
    {
        public TargetSelectItem() { }

        public TargetSelectItem(DetectorCollection detectors)
        {
            Detectors = detectors;
            Text = I18nHelper.GetMessage("Analysis.Plot.AllTargets");
        }

        public TargetSelectItem(Detector detector)
        {
            Detector = detector;
            Text = detector.Name;
        }

        public TargetSelectItem(Assay assay)
        {
            Assay = assay;
            Text = assay.Detector?.Name + "-" + assay.DyeName;
        }

        public string Text { get; set; }
        public object Value { get; set; }
        public DetectorCollection Detectors { get; private set; }
        public Detector Detector { get; private set; }
        public Assay Assay { get; private set; }

        public bool IsAll => Detectors != null;
        public bool IsDetector => Detector != null && Assay == null;
        public bool IsAssay => Assay != null;

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>What a curve's tooltip shows.</summary>
    public class GraphTooltipModel
    {
        public string WellName { get; set; }
        public string SampleName { get; set; }
        public bool IsShowSampleName { get; set; } = true;
        public string SampleId { get; set; }
        public bool IsShowSampleId { get; set; } = true;
        public string CustomString { get; set; }
        public string CustomString2 { get; set; }
        public string XValue { get; set; }
        public string YValue { get; set; }
        public string XYValue { get; set; }
        public string CtValue { get; set; }
        public string Concentration { get; set; }
        public bool IsShowKnownConcentration { get; set; }
    }

    /// <summary>Horizon is the platecontrol's spelling of Horizontal.</summary>
    public enum ArrangeType
    {
        Horizontal = 0,
        Horizon = 0,
        Vertical = 1,
    }

    /// <summary>The sample order picked in the sample setup window and how it fills the selected wells.</summary>
    public class SampleArrangeResult
    {
        public ArrangeType ArrangeType { get; set; }
        public List<string> SampleList { get; set; } = new List<string>();
    }

    /// <summary>The result slot of a busy call run off the UI thread.</summary>
    public class BusyExecReslut<T>
    {
        public T Result { get; set; }
    }

    /// <summary>A point of the temperature chart: seconds since the run started, °C.</summary>
    public class TempTimeModel
    {
        public double Time { get; set; }
        public double Value { get; set; }
    }
}
