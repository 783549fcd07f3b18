using System.Windows.Controls;

namespace PellaRa.BridaRa.View.Models.Models
{
    /// <summary>A document's main page, which hosts its pages.</summary>
    public interface IPcrMainPage
    {
        PcrDocument BaseDocument { get; set; }

        void Maximized();

        void Minimized();
    }

    /// <summary>A page of a document: it may refuse to be left or entered.</summary>
    public interface IPcrSubPage
    {
        IPcrMainPage MainPage { get; set; }

        object Data_Context { get; set; }

        bool RequireNavigateOut();

        bool RequireNavigateIn();

        /// <summary>Called once the page is shown.</summary>
        void PageNavigated();
    }

    /// <summary>The main page of an experiment or study document.</summary>
    public interface ISubMainWindowPage
    {
        UserControl CurrentPage { get; }

        /// <summary>Shows the document's analysis step (after its run).</summary>
        void NavigateToRun(PcrDocument pcrDoc);
    }
}
