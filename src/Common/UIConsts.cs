namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>
    /// The document's page groups (one per step of the step bar; a study has one) and its pages. A page
    /// URI is the class name of a page in PellaRa.BridaRa.View.UI.Views (sub-namespace included) plus ".xaml".
    /// </summary>
    public static class UIConsts
    {
        /// <summary>Documents that may be open besides Home.</summary>
        public const int MaxAvailableDocuments = 10;

        public const string GroupName_ProjectInfo = "ProjectInfo";
        public const string GroupName_Program = "Program";
        public const string GroupName_Sample = "Sample";
        public const string GroupName_Plate = "Plate";
        public const string GroupName_ProgramRunning = "ProgramRunning";
        public const string GroupName_Analysis = "Analysis";
        public const string GroupName_Report = "Report";
        public const string GroupName_GeneStudySteup = "GeneStudySteup";

        public const string Uri_Setup_BaseInfoPage = "SetupBaseInfo_P.xaml";
        public const string Uri_Setup_RunMethodPage = "SetupRunMethod_P.xaml";
        public const string Uri_Setup_SampleInfoPage = "SetupSampleInfo_P.xaml";
        public const string Uri_Setup_PlateSettingPage = "SetupPlateSetting_P.xaml";
        public const string Uri_RunRunMethodPage = "RunRunning_P.xaml";
        public const string Uri_Run_FlrGraphPage = "RunFlrGraph_P.xaml";
        public const string Uri_Run_TemperaturePage = "RunTemperature_P.xaml";
        public const string Uri_Analysis_CtCurvePage = "AnalysisCtCurve_P.xaml";
        public const string Uri_Analysis_StandardCurvePage = "AnalysisStandardCurve_P.xaml";
        public const string Uri_Analysis_RelativePage = "AnalysisRelative_P.xaml";
        public const string Uri_Analysis_SnpPage = "AnalysisSnp_P.xaml";
        public const string Uri_Analysis_MeltCurvePage = "AnalysisMeltCurve_P.xaml";
        public const string Uri_Analysis_HighMeltCurvePage = "AnalysisHighMeltCurve_P.xaml";
        public const string Uri_Report_ReportDesignPage = "ReportTemplates.Inspection_P.xaml";
        public const string Uri_Report_QcSummaryPage = "QcSummaryReport_P.xaml";
        public const string Uri_GeneStudy_SetupPage = "GeneStudySetup_P.xaml";
        public const string Uri_GeneStudy_AnalysisPage = "GeneStudyAnalysis_P.xaml";
    }
}
