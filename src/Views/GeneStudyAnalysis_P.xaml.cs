/*
 * Runs the relative-quantification page of a gene study. Assigning MainPage makes the document's
 * study view model the DataContext, and the load and analyze handlers use it. On load, an RQ
 * result view model is built when the study's experiments have changed or none exists yet, and one
 * instance is shared by the chart and the results table. The Analyze button opens a settings
 * dialog, runs the study analysis under a wait box and rebuilds the shared result; an error is
 * shown in a message box. Zoom events from the chart enlarge cell (0, 0) of gridRelative.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Windows;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.WaitBoxHelper;
using PellaRa.BridaRa.MsgBoxHelper;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>
    /// GeneStudyAnalysis_P.xaml 的交互逻辑
    /// </summary>
    public partial class GeneStudyAnalysis_P : UserControl, IPcrSubPage
    {
        #region Fields
        GeneStudyInfoViewModel _studyInfo;
        GridCellZoomer _zoomer;
        #endregion

        private PellaRa.BridaRa.View.Models.Models.IPcrMainPage _MainPage;
        #region Ctor

        public GeneStudyAnalysis_P()
        {
            InitializeComponent();

            // The zoomer works on cell (0, 0) of gridRelative, and the chart's zoom events are
            // routed to it.
            _zoomer = new GridCellZoomer(new GridCellZoomer.ZoomCellPosition(this.gridRelative, 0, 0));
            this.ctrlAnalysisRelativeControl.OnZoomIn += (sender, e) => _zoomer.ZoomIn();
            this.ctrlAnalysisRelativeControl.OnZoomOut += (sender, e) => _zoomer.ZoomOut();
            
        }

        #endregion


        #region IPcrSubPage Members

        public IPcrMainPage MainPage
        {
            get
            {
                return this._MainPage;
            }
            set
            {
                this._MainPage = value;
                _studyInfo = _MainPage.BaseDocument.StudyViewModel;
                this.DataContext = _studyInfo;
            }
        }
        /// <summary>
        /// Both accessors throw, so this page only gets its DataContext through MainPage.
        /// </summary>
        public object Data_Context
        {
            get
            {
                throw new NotSupportedException("Data_Context");
            }
            set
            {
                throw new NotSupportedException("Data_Context");
            }
        }

        public void PageNavigated()
        {
            
        }

        public bool RequireNavigateOut()
        {
            return true;
        }

        public bool RequireNavigateIn()
        {
            return true;
        }

        #endregion

        #region private method

        private void This_Loaded(object sender, RoutedEventArgs e)
        {
            // The changed flag is cleared once the result is rebuilt, so later loads reuse the
            // same result until the study changes again.
            if (_studyInfo.IsStudyExperimentChanged || this.ctrlAnalysisRelativeControl.RqResult == null)
            {
                this.ctrlAnalysisRelativeControl.RqResult = new RqResultViewModel(_studyInfo.StudyInfo);
                this.ctrlRqAnalysisResultTableControl.RqResult = this.ctrlAnalysisRelativeControl.RqResult;
                _studyInfo.IsStudyExperimentChanged = false;
            }

            // The bottom button panel is enabled only when the study has at least one experiment.
            pnlButtom.IsEnabled = _studyInfo.StudyInfo.Experiments.Count > 0;
        }

        #endregion
        private void btnAnalyze_Click(object sender, RoutedEventArgs e)
        {
            var window = new GeneStudyAnalysisSetting_W()
            {
                Owner = Application.Current.MainWindow,
                StudyInfoViewModel = _studyInfo,
            };
            var result = window.ShowDialog();
            // ShowDialog returns a nullable bool; a cancel or a null result skips the analysis.
            if (result == true)
            {
                try
                {
                    WaitBox.Process(x => {
                        GeneStudyAnalyzer.Analyze(_studyInfo.StudyInfo);
                    }, I18nHelper.GetMessage("WaitBox.AnalyzeStudy"));
                    // A new view model is built after the analysis so both controls show the new
                    // results through one shared instance.
                    this.ctrlAnalysisRelativeControl.RqResult = new RqResultViewModel(_studyInfo.StudyInfo);
                    this.ctrlRqAnalysisResultTableControl.RqResult = this.ctrlAnalysisRelativeControl.RqResult;
                }
                catch (Exception ex)
                {
                    // The message text is the localized failure text, a blank line, then the
                    // exception message.
                    MsgBox.ShowError(I18nHelper.GetMessage("GeneStudy.AnalyzeFailed") + "\n\n" + ex.Message);
                }
            }
        }
    }
}
