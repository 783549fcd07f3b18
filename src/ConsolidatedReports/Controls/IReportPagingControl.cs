namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>
    /// A report table that the document splits over pages by rows; implementers are
    /// FrameworkElements, and each page gets its own instance showing a range of the rows.
    /// </summary>
    public interface IReportPagingControl
    {
        /// <summary>Shows rows [index, index + count) of all rows.</summary>
        void UpdateView(int index, int count);

        int GetTotalCount();

        /// <summary>Height of the column header row.</summary>
        double GetHeaderHeight();
    }
}
