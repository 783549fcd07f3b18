/*
 * Declares the program's routed UI commands as static fields, each built by one helper that uses
 * the field's own name as both the command's Text and Name, with this class as owner. Only
 * NewDocument, Open and SaveCurrent carry keyboard gestures. A command does nothing by itself and
 * runs only where an element in the route has a CommandBinding for that same instance.
 */
using System.Windows.Input;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>The commands of the main menu, the document tabs and the pages; the main window binds them.</summary>
    public static class ManagedDocumentCommands
    {
        /// <summary>
        /// nameof is fixed at compile time, so renaming a field also changes its command's Text and
        /// Name, and with them the header of any menu item that takes its text from the command.
        /// </summary>
        public static readonly RoutedUICommand About = Command(nameof(About));
        public static readonly RoutedUICommand AbsoluteTargetLibrary = Command(nameof(AbsoluteTargetLibrary));
        public static readonly RoutedUICommand AdjustXAxis = Command(nameof(AdjustXAxis));
        public static readonly RoutedUICommand AdjustYAxis = Command(nameof(AdjustYAxis));
        public static readonly RoutedUICommand AnalysisSettings = Command(nameof(AnalysisSettings));
        public static readonly RoutedUICommand Analyze = Command(nameof(Analyze));
        public static readonly RoutedUICommand BaselineMeasurement = Command(nameof(BaselineMeasurement));
        public static readonly RoutedUICommand BuzzerAlarmSetting = Command(nameof(BuzzerAlarmSetting));
        /// <summary>
        /// The Command suffix is part of the field name, so this command's Text reads
        /// CloseTabCommand as well; the same holds for the other fields ending in Command.
        /// </summary>
        public static readonly RoutedUICommand CloseTabCommand = Command(nameof(CloseTabCommand));
        public static readonly RoutedUICommand Connect = Command(nameof(Connect));
        public static readonly RoutedUICommand ConsolidatedReports = Command(nameof(ConsolidatedReports));
        public static readonly RoutedUICommand CrosstalkCorrectionParameterMeasurement = Command(nameof(CrosstalkCorrectionParameterMeasurement));
        public static readonly RoutedUICommand CrosstalkGainParameterMeasurement = Command(nameof(CrosstalkGainParameterMeasurement));
        public static readonly RoutedUICommand CurrentInfo = Command(nameof(CurrentInfo));
        public static readonly RoutedUICommand CustomizeDye = Command(nameof(CustomizeDye));
        public static readonly RoutedUICommand DataQuery = Command(nameof(DataQuery));
        public static readonly RoutedUICommand DataQueryBatch = Command(nameof(DataQueryBatch));
        public static readonly RoutedUICommand DefaultNegativeJudgementSetting = Command(nameof(DefaultNegativeJudgementSetting));
        public static readonly RoutedUICommand Disconnect = Command(nameof(Disconnect));
        public static readonly RoutedUICommand EfficiencyParameterExtraction = Command(nameof(EfficiencyParameterExtraction));
        public static readonly RoutedUICommand Exit = Command(nameof(Exit));
        public static readonly RoutedUICommand ExpManagement = Command(nameof(ExpManagement));
        public static readonly RoutedUICommand ExportCorrection = Command(nameof(ExportCorrection));
        public static readonly RoutedUICommand ExportRawData = Command(nameof(ExportRawData));
        public static readonly RoutedUICommand ExportStandardCurve = Command(nameof(ExportStandardCurve));
        /// <summary>
        /// ExportToExcelCommand and ExportToTextCommand are separate instances from ExportRawData
        /// and ExportStandardCurve, so a binding for one of them never handles another, despite the
        /// shared Export prefix.
        /// </summary>
        public static readonly RoutedUICommand ExportToExcelCommand = Command(nameof(ExportToExcelCommand));
        public static readonly RoutedUICommand ExportToTextCommand = Command(nameof(ExportToTextCommand));
        public static readonly RoutedUICommand FileInfo = Command(nameof(FileInfo));
        public static readonly RoutedUICommand FirmwareUpgrade = Command(nameof(FirmwareUpgrade));
        public static readonly RoutedUICommand GainSetting = Command(nameof(GainSetting));
        public static readonly RoutedUICommand HRMTargetLibrary = Command(nameof(HRMTargetLibrary));
        public static readonly RoutedUICommand HelpContent = Command(nameof(HelpContent));
        public static readonly RoutedUICommand Import = Command(nameof(Import));
        public static readonly RoutedUICommand ImportCorrection = Command(nameof(ImportCorrection));
        public static readonly RoutedUICommand ImportInstrumentCalibrationParameter = Command(nameof(ImportInstrumentCalibrationParameter));
        public static readonly RoutedUICommand InstrumentCalibrationParameter = Command(nameof(InstrumentCalibrationParameter));
        public static readonly RoutedUICommand InstrumentInformation = Command(nameof(InstrumentInformation));
        public static readonly RoutedUICommand Log = Command(nameof(Log));
        public static readonly RoutedUICommand NegativeJudgementSetting = Command(nameof(NegativeJudgementSetting));
        /// <summary>
        /// Ctrl+N sits in the command's InputGestures, so pressing it raises NewDocument when the
        /// focus route holds a CommandBinding for it; without such a binding the keys do nothing.
        /// </summary>
        public static readonly RoutedUICommand NewDocument = Command(nameof(NewDocument), new KeyGesture(Key.N, ModifierKeys.Control));
        /// <summary>
        /// This command gets no gesture, so Ctrl+N goes to NewDocument alone and never to this
        /// neighbour with the same prefix.
        /// </summary>
        public static readonly RoutedUICommand NewDocumentWithFile = Command(nameof(NewDocumentWithFile));
        public static readonly RoutedUICommand NewGeneStudy = Command(nameof(NewGeneStudy));
        public static readonly RoutedUICommand OldFileUpgrade = Command(nameof(OldFileUpgrade));
        /// <summary>
        /// Ctrl+O belongs to Open alone; OpenCover and OpenTemplate get no gesture, so no key
        /// reaches them through this class.
        /// </summary>
        public static readonly RoutedUICommand Open = Command(nameof(Open), new KeyGesture(Key.O, ModifierKeys.Control));
        public static readonly RoutedUICommand OpenCover = Command(nameof(OpenCover));
        public static readonly RoutedUICommand OpenTemplate = Command(nameof(OpenTemplate));
        public static readonly RoutedUICommand PMTInfo = Command(nameof(PMTInfo));
        public static readonly RoutedUICommand ProportionMeasurement = Command(nameof(ProportionMeasurement));
        public static readonly RoutedUICommand ProportionSet = Command(nameof(ProportionSet));
        public static readonly RoutedUICommand QcSummary = Command(nameof(QcSummary));
        public static readonly RoutedUICommand ReferenceGainMeasurement = Command(nameof(ReferenceGainMeasurement));
        public static readonly RoutedUICommand RelativeTargetLibrary = Command(nameof(RelativeTargetLibrary));
        public static readonly RoutedUICommand ReportPrintSetting = Command(nameof(ReportPrintSetting));
        public static readonly RoutedUICommand ReportTemplateDesign = Command(nameof(ReportTemplateDesign));
        public static readonly RoutedUICommand RequireNavCommand = Command(nameof(RequireNavCommand));
        public static readonly RoutedUICommand RunTime = Command(nameof(RunTime));
        public static readonly RoutedUICommand SampleColumnSet = Command(nameof(SampleColumnSet));
        public static readonly RoutedUICommand SaveAs = Command(nameof(SaveAs));
        public static readonly RoutedUICommand SaveAsAndroid = Command(nameof(SaveAsAndroid));
        public static readonly RoutedUICommand SaveAsAndroidTemplate = Command(nameof(SaveAsAndroidTemplate));
        public static readonly RoutedUICommand SaveAsTemplate = Command(nameof(SaveAsTemplate));
        /// <summary>
        /// Ctrl+S is tied to SaveCurrent, not to SaveAs or its template and Android variants around
        /// it, which take no gesture.
        /// </summary>
        public static readonly RoutedUICommand SaveCurrent = Command(nameof(SaveCurrent), new KeyGesture(Key.S, ModifierKeys.Control));
        public static readonly RoutedUICommand ScanMethod = Command(nameof(ScanMethod));
        public static readonly RoutedUICommand SearchInstrument = Command(nameof(SearchInstrument));
        public static readonly RoutedUICommand SelectColorCommand = Command(nameof(SelectColorCommand));
        public static readonly RoutedUICommand SerialNo = Command(nameof(SerialNo));
        public static readonly RoutedUICommand SnpTargetLibrary = Command(nameof(SnpTargetLibrary));
        public static readonly RoutedUICommand SwitchLanguage = Command(nameof(SwitchLanguage));
        public static readonly RoutedUICommand SystemMaintain = Command(nameof(SystemMaintain));
        public static readonly RoutedUICommand TaCalculator = Command(nameof(TaCalculator));
        public static readonly RoutedUICommand TargetLibrary = Command(nameof(TargetLibrary));
        public static readonly RoutedUICommand TemplateManagement = Command(nameof(TemplateManagement));
        public static readonly RoutedUICommand UserAutoTimeSet = Command(nameof(UserAutoTimeSet));
        public static readonly RoutedUICommand UserEditPsw = Command(nameof(UserEditPsw));
        public static readonly RoutedUICommand UserManager = Command(nameof(UserManager));
        public static readonly RoutedUICommand UserSwitch = Command(nameof(UserSwitch));
        public static readonly RoutedUICommand WellDiffMeasurement = Command(nameof(WellDiffMeasurement));
        /// <summary>
        /// The list is alphabetical up to WellDiffMeasurement, and these five follow it out of that
        /// order; field order has no effect on binding, since commands are matched by instance.
        /// </summary>
        public static readonly RoutedUICommand ArchivedExperimentDirectory = Command(nameof(ArchivedExperimentDirectory));
        public static readonly RoutedUICommand ExperimentArchive = Command(nameof(ExperimentArchive));
        public static readonly RoutedUICommand ExportSampleResultToDb = Command(nameof(ExportSampleResultToDb));
        public static readonly RoutedUICommand InspectionResultSummary = Command(nameof(InspectionResultSummary));
        public static readonly RoutedUICommand InspectionSchedule = Command(nameof(InspectionSchedule));

        /// <summary>
        /// params lets most fields pass no gesture; the empty array then gives an empty
        /// InputGestureCollection, not null.
        /// </summary>
        private static RoutedUICommand Command(string name, params InputGesture[] gestures)
        {
            // Text and Name are both the given name, and every command records this class as its
            // owner type.
            return new RoutedUICommand(name, name, typeof(ManagedDocumentCommands), new InputGestureCollection(gestures));
        }
    }
}
