/*
 * Adapts the home page's navigation buttons to the control's width. A size change passes the
 * actual width to setPageSize, which picks one of two fixed layouts: one for a width of 1920 or
 * more, and one for anything narrower. Each layout sets the header row height, the width of seven
 * radio buttons, and the left margin of the text block inside each button's template. The layout
 * in use is remembered, so repeated size events within the same range change nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>
    /// Home_P.xaml 的交互逻辑
    /// </summary>
    public partial class Home_P : UserControl, IHomePage
    {
        /// <summary>
        /// Layout now applied, either 1920 or 1280. Because it starts at 1920, a first size event
        /// at 1920 or wider returns at once and leaves the XAML values in place.
        /// </summary>
        private int _currentPageSize = 1920;

        public Home_P()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// The width only chooses a branch; e.g. 1600 takes the narrow branch: header height 40,
        /// project button 180 wide with a left text margin of 90, and the other six buttons 210
        /// wide with 120.
        /// </summary>
        private void setPageSize(double windowWidth)
        {
            // A width of exactly 1920 counts as wide.
            if (windowWidth >= 1920) //1920x1080
            {
                if (_currentPageSize == 1920)
                    return;

                _currentPageSize = 1920;
                NormalPage.Height = 60;
                projectInfoRadio.Width = 270;
                // FindName searches the button's applied control template by name; when it yields
                // null, the null check below leaves only the button width changed.
                System.Windows.Controls.TextBlock projectT = (System.Windows.Controls.TextBlock)projectInfoRadio.Template.FindName("projectBlc", projectInfoRadio);
                if (projectT != null)
                    projectT.Margin = new Thickness(130, 0, 8, 0);
                // In the wide layout the six remaining buttons all get width 300 and a text margin
                // of 170, against 270 and 130 for the project button.
                programRadio.Width  = 300;
                System.Windows.Controls.TextBlock programT = (System.Windows.Controls.TextBlock)programRadio.Template.FindName("programBlc", programRadio);
                if (programT != null)
                    programT.Margin = new Thickness(170, 0, 8, 0);
                sampleInfoRadio.Width  = 300;
                System.Windows.Controls.TextBlock sampleT = (System.Windows.Controls.TextBlock)sampleInfoRadio.Template.FindName("sampleBlc", sampleInfoRadio);
                if (sampleT != null)
                    sampleT.Margin = new Thickness(170, 0, 8, 0);
                plateRadio.Width       = 300;
                System.Windows.Controls.TextBlock plateT = (System.Windows.Controls.TextBlock)plateRadio.Template.FindName("plateBlc", plateRadio);
                if (plateT != null)
                    plateT.Margin = new Thickness(170, 0, 8, 0);
                experRunningRadio.Width  = 300;
                System.Windows.Controls.TextBlock experRunningT = (System.Windows.Controls.TextBlock)experRunningRadio.Template.FindName("experRunningBlc", experRunningRadio);
                if (experRunningT != null)
                    experRunningT.Margin = new Thickness(170, 0, 8, 0);
                experAnalysisRadio.Width = 300;
                System.Windows.Controls.TextBlock experAnalysisT = (System.Windows.Controls.TextBlock)experAnalysisRadio.Template.FindName("experAnalysisBlc", experAnalysisRadio);
                if (experAnalysisT != null)
                    experAnalysisT.Margin = new Thickness(170, 0, 8, 0);
                experReportRadio.Width = 300;
                System.Windows.Controls.TextBlock experReportT = (System.Windows.Controls.TextBlock)experReportRadio.Template.FindName("experReportBlc", experReportRadio);
                if (experReportT != null)
                    experReportT.Margin = new Thickness(170, 0, 8, 0);
                
            }
            else  //1280x720
            {
                if (_currentPageSize == 1280)
                    return;

                // The narrow layout scales the wide one down: height 60 becomes 40, widths 270 and
                // 300 become 180 and 210, and margins 130 and 170 become 90 and 120.
                _currentPageSize = 1280;
                NormalPage.Height = 40;
                projectInfoRadio.Width = 180;
                System.Windows.Controls.TextBlock projectT = (System.Windows.Controls.TextBlock)projectInfoRadio.Template.FindName("projectBlc", projectInfoRadio);
                if (projectT != null)
                    projectT.Margin = new Thickness(90, 0, 8, 0);
                programRadio.Width = 210;
                System.Windows.Controls.TextBlock programT = (System.Windows.Controls.TextBlock)programRadio.Template.FindName("programBlc", programRadio);
                if (programT != null)
                    programT.Margin = new Thickness(120, 0, 8, 0);
                sampleInfoRadio.Width = 210;
                System.Windows.Controls.TextBlock sampleT = (System.Windows.Controls.TextBlock)sampleInfoRadio.Template.FindName("sampleBlc", sampleInfoRadio);
                if (sampleT != null)
                    sampleT.Margin = new Thickness(120, 0, 8, 0);
                plateRadio.Width = 210;
                System.Windows.Controls.TextBlock plateT = (System.Windows.Controls.TextBlock)plateRadio.Template.FindName("plateBlc", plateRadio);
                if (plateT != null)
                    plateT.Margin = new Thickness(120, 0, 8, 0);
                experRunningRadio.Width = 210;
                System.Windows.Controls.TextBlock experRunningT = (System.Windows.Controls.TextBlock)experRunningRadio.Template.FindName("experRunningBlc", experRunningRadio);
                if (experRunningT != null)
                    experRunningT.Margin = new Thickness(120, 0, 8, 0);
                experAnalysisRadio.Width = 210;
                System.Windows.Controls.TextBlock experAnalysisT = (System.Windows.Controls.TextBlock)experAnalysisRadio.Template.FindName("experAnalysisBlc", experAnalysisRadio);
                if (experAnalysisT != null)
                    experAnalysisT.Margin = new Thickness(120, 0, 8, 0);
                experReportRadio.Width = 210;
                System.Windows.Controls.TextBlock experReportT = (System.Windows.Controls.TextBlock)experReportRadio.Template.FindName("experReportBlc", experReportRadio);
                if (experReportT != null)
                    experReportT.Margin = new Thickness(120, 0, 8, 0);
            }
        }

        private void This_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The cast only holds while this handler is attached to a Home_P; the width passed on
            // is the control's rendered width, which setPageSize compares against the 1920
            // threshold.
            Home_P home_Page = (Home_P)sender;
            setPageSize(home_Page.ActualWidth);
        }
    }
}
