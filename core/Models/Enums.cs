using System;

namespace PellaRa.BridaRa.Models
{
    /// <summary>
    /// The callers use several spellings for one kind of experiment; each spelling of a kind
    /// has the same value.
    /// </summary>
    public enum ExperimentType
    {
        STANDARD = 0,
        Absolute = 0,
        AbsoluteQuantification = 0,
        RELATIVE = 1,
        Relative = 1,
        RelativeQuantification = 1,
        SNP = 2,
        Snp = 2,
        SnpGenotyping = 2,
        HRM = 3,
        HighResolutionMelt = 3,
        HRM_TM = 4,
        QualitativeDetection = 5,
        MeltingCurve = 6,
        MultipleMelting = 7,
    }

    /// <summary>
    /// Analyzed is the same state as FINISH: a finished run is the one that can be analysed.
    /// </summary>
    public enum RunStatus
    {
        NONE = 0,
        RUNNING = 1,
        FINISH = 2,
        Analyzed = 2,
    }

    /// <summary>
    /// The method editor uses Normal/MeltCurve/Infinite (the Tag strings of its XAML), the run
    /// and export code PreStage/MeltStage/HoldStage/InfiniteHoldStage; each pair is one value.
    /// </summary>
    public enum RunStageType
    {
        Normal = 0,
        PreStage = 0,
        MeltCurve = 1,
        MeltStage = 1,
        Infinite = 2,
        InfiniteHoldStage = 2,
        HoldStage = 2,
    }

    public enum AssayTaskType
    {
        None = 0,
        UnKnown,
        Standard,
        NTC,
        NegativeControl,
        PositiveControl,
    }

    /// <summary>The first value is the undetermined call; the last, NTC, is a no-template well.</summary>
    public enum SnpGenotype
    {
        无效结果 = 0,
        纯合突变型1,
        纯合突变型2,
        杂合突变型,
        NTC,
    }

    public enum SnpAnalysisDataKind
    {
        CT = 0,
        RealTimeCt = 0,
        Fluorescence = 1,
        EndPointFluorescence = 1,
    }

    public enum ReportType
    {
        BlankSheet,
        DefaultRelativeReportA4,
        DefaultMeltReportA4,
    }

    public enum ExperExportWellArrangeMethod
    {
        Horizontal,
        Vertical,
    }

    /// <summary>What a template carries besides the setup; stored as an int in the experiment properties.</summary>
    [Flags]
    public enum ExperTemplateContents
    {
        None = 0,
        IncludeAnalysisSettings = 1,
        IncludeGainSettings = 2,
        IncludeYinAndYangWells = 4,
        All = IncludeAnalysisSettings | IncludeGainSettings | IncludeYinAndYangWells,
    }

    public enum GainType
    {
        Normal_Gain = 0,
        Auto_Gain,
        Add_Gain,
    }

    public enum NegativeJudgementTargets
    {
        Default = 0,
        Ct,
        Concentration,
    }

    public enum ColumnDataType
    {
        String = 0,
        Int,
        Double,
        Date1,
        UtcDateTime,
        Color,
    }
}
