using System.Windows.Input;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>What the controllers below the main window use of it.</summary>
    public interface IMainWindow
    {
        /// <summary>The instrument status icon and its text.</summary>
        void setImgStatusInfo(string toolTip, ImageSource source);

        void setImgLabelDoubleClickHandler(MouseButtonEventHandler handler);

        void ShowInstrumentInformation();
    }
}
