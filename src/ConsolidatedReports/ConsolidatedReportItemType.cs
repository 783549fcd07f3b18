namespace PellaRa.BridaRa.View.UI.ConsolidatedReports
{
    /// <summary>
    /// 报告对象类型
    /// </summary>
    internal enum ConsolidatedReportItemType
    {
        /// <summary>
        /// 基本信息
        /// </summary>
        ExperimentBaseInfo,

        /// <summary>
        /// 检测目标
        /// </summary>
        Detector,

        /// <summary>
        /// 检测样本
        /// </summary>
        Sample,

        /// <summary>
        /// 运行程序
        /// </summary>
        RunProgram,

        /// <summary>
        /// 板-图片
        /// </summary>
        PlotPlate,

        /// <summary>
        /// 板-表格
        /// </summary>
        TablePlate,

        /// <summary>
        /// 扩增曲线
        /// </summary>
        AmpCurve,

        /// <summary>
        /// 定量结果表格
        /// </summary>
        TableQuanResult,

        /// <summary>
        /// 熔解曲线
        /// </summary>
        MeltingCurve,

        /// <summary>
        /// 熔解曲线一阶导数
        /// </summary>
        DerivativeMeltingCurve,

        /// <summary>
        /// 熔解曲线
        /// </summary>
        MeltResult,

        /// <summary>
        /// 标准曲线
        /// </summary>
        StandardCurve,

        /// <summary>
        /// 相对定量结果图片
        /// </summary>
        PlotRelativeResult,

        /// <summary>
        /// 相对定量结果表格
        /// </summary>
        TableRelativeResult,

        /// <summary>
        /// SNP
        /// </summary>
        TableSnpResult,

        /// <summary>
        /// SNP
        /// </summary>
        PlotSnpResult,

        /// <summary>
        /// HRM分析-曲线
        /// </summary>
        HRMAlignedResult,

        /// <summary>
        /// HRM分析-差异图
        /// </summary>
        HRMDifferenceResult
    }
}
