/*
 * Lets the user build a gene study from saved experiment files. The page binds to the study view
 * model of the main page's document, lists the study's experiments in a grid, and adds or removes
 * experiments there. The grid's collection and the study's own experiment list are kept in step by
 * changing both together. Each successful change runs the study analysis again. MainPage must be
 * assigned before the page loads, because the load handler reads the view model that the setter
 * stores.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using Microsoft.Windows.Controls;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>
    /// GeneStudySetup_P.xaml 的交互逻辑
    /// </summary>
    public partial class GeneStudySetup_P : UserControl, IPcrSubPage
    {
        /// <summary>
        /// View model taken from the main page's document; it stays null until MainPage is set.
        /// </summary>
        private GeneStudyInfoViewModel _studyInfo;
        /// <summary>
        /// Grid-bound copy of the study's experiment list; every add or remove here is repeated on
        /// StudyInfo.Experiments so the two lists stay equal.
        /// </summary>
        private ObservableCollection<StudyExperiment> _studyExpers;
        private IPcrMainPage _MainPage;


        public GeneStudySetup_P()
        {
            InitializeComponent();
        }

        public IPcrMainPage MainPage
        {
            get { return _MainPage; }
            set
            {
                _MainPage = value;
                // Assigning the main page also rebinds the whole view to that document's study, so
                // the XAML bindings resolve against it.
                _studyInfo = _MainPage.BaseDocument.StudyViewModel;
                this.DataContext = _studyInfo;
            }

        }

        public object Data_Context
        {
            get
            {
                // The page exposes its binding only through MainPage; both accessors of this
                // interface member throw.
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

        private void This_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again whenever the control re-enters the visual tree; the null check
            // makes the subscription and the grid fill happen only once.
            if (dgExper.ItemsSource == null)
            {
                _studyInfo.PropertyChanged += GeneStudyExperViewModel_PropertyChanged;
                // Copying into an ObservableCollection lets the grid react to adds and removes
                // made through _studyExpers.
                _studyExpers = new ObservableCollection<StudyExperiment>(_studyInfo.StudyInfo.Experiments);
                dgExper.ItemsSource = _studyExpers;
            }
        }

        private void GeneStudyExperViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a study rename is handled: the window title is rebuilt and the document title
            // follows the new name.
            if(e.PropertyName == "StudyName")
            {
                (Application.Current.MainWindow as MainWindow).ResetWindowTitle();
                MainPage.BaseDocument.Title = _studyInfo.StudyName;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            int addCnt = 0;
            var filePaths = FileNameGetter.GetOpenFileNames(I18nHelper.GetMessage("PcrFileFilter.OpenExperiment"),null);
            using (ProcessWaiting.Start(this, true))
            {
                foreach (var filePath in filePaths)
                {
                    try
                    {
                        var expr = ExperimentFileHelper.AutoLoad(filePath);
                        var errMsg = GeneStudyHelper.CheckMergeExperiment(_studyInfo.StudyInfo, expr, filePath);
                        // A non-null result is a reason code that becomes part of a message key;
                        // the file is reported as a warning and skipped, and the loop goes on with
                        // the next file.
                        if (errMsg != null)
                        {
                            var msg = I18nHelper.GetMessage("GeneStudySetupPage.AddExperimentFailedB",
                                                            Path.GetFileName(filePath),
                                                            I18nHelper.GetMessage("GeneStudy.MergeExperErr." + errMsg));
                            MsgBoxHelper.MsgBox.ShowWarning(msg);
                            continue;
                        }

                        var se = new StudyExperiment(expr, filePath);
                        _studyExpers.Add(se);
                        _studyInfo.StudyInfo.Experiments.Add(se);
                        addCnt++;
                    }
                    catch(Exception ex)
                    {
                        // An exception from loading or checking is shown for that one file only;
                        // the remaining files are still tried.
                        var msg = I18nHelper.GetMessage("GeneStudySetupPage.AddExperimentFailedB",
                                                       Path.GetFileName(filePath),ex.Message);
                        MsgBoxHelper.MsgBox.ShowError(msg);
                    }
                } //foreach
            }
            // Analysis runs once after the whole batch, and only if at least one file was added;
            // e.g. three files picked with two rejected still analyze once.
            if(addCnt > 0)
            {
                AnalyzeStudy();
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            var removeArray = dgExper.SelectedItems.OfType<StudyExperiment>().ToList();
            if (removeArray.Count() == 0)
                return;

            // Only an explicit Yes proceeds; both No and Cancel abort the removal.
            if(MsgBoxHelper.MsgBox.ShowYesNoCancel(
                I18nHelper.GetMessage("GeneStudySetupPage.ConfirmRemoveSelectedExperiments")) != MsgBoxResult.Yes)
            {
                return;
            }

            // Removing the experiment in the first grid row clears the study's RqSetting before
            // the analysis below runs again.
            if(removeArray.Contains(_studyExpers.First())) //当删除第一个分析时
            {
                _studyInfo.StudyInfo.RqSetting = null;
            }

            foreach (var expr in removeArray)
            {
                _studyExpers.Remove(expr);
                _studyInfo.StudyInfo.Experiments.Remove(expr);
            }

            AnalyzeStudy();
        }

        private void AnalyzeStudy()
        {
            // The change flag is set before analyzing, so it stays set even if the analysis
            // throws.
            _studyInfo.IsStudyExperimentChanged = true;

            //分析当前基因研究中所有实验数据
            try
            {
                // The analysis runs inside the wait box under the localized message; an exception
                // from it is caught below and reported, and the collections keep the edits already
                // made.
                WaitBoxHelper.WaitBox.Process(
                    x => {
                        GeneStudyAnalyzer.Analyze(_studyInfo.StudyInfo);
                    }
                ,
                I18nHelper.GetMessage("WaitBox.AnalyzeStudy")
                );
            }
            catch (Exception ex)
            {
                MsgBoxHelper.MsgBox.ShowError(
                   I18nHelper.GetMessage("GeneStudy.AnalyzeFailed") + "\n\n" + ex.Message);          
            }
        }

    }
}
