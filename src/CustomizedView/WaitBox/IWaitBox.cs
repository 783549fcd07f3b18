using PellaRa.BridaRa.WaitBoxHelper;

namespace PellaRa.BridaRa.CustomizedView.WaitBox
{
    /// <summary>The modal box that WaitBox.Process shows while its work runs (a Window fits).</summary>
    public interface IWaitBox : IWaitBoxProcessing
    {
        string Title { get; set; }

        bool? ShowDialog();

        void Close();
    }
}
