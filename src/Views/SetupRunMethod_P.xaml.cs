/*
 * A WPF control that edits the run stages of a PCR experiment by handing the document's stage list
 * and experiment to the ctrlStageSetup child control. Setting MainPage subscribes to the
 * document's PropertyChanged event and the run method's OnSetupOptionsImported event, then loads
 * the data. The Loaded event and each import reload it. Editability is recomputed on each load and
 * whenever the document's IsRunning changes. Leaving the page raises the experiment's
 * content-changed notification.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Models.RealTimePCRModel;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Controls;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>
    /// Interaction logic for SetupRunMethod_P.xaml
    /// </summary>
    public partial class SetupRunMethod_P : UserControl, IPcrSubPage
    {
        private IPcrMainPage _MainPage;

        /// <summary>
        /// Starts empty and is replaced by the run method's own RunStages collection, so
        /// ctrlStageSetup receives that view model's instance itself.
        /// </summary>
        private ObservableCollection<RunStageViewModel> runStageList = new ObservableCollection<RunStageViewModel>();

        /// <summary>
        /// Defaults to false, and the change callback is empty, so setting it only updates the
        /// stored value and any bindings to it.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(SetupRunMethod_P), new UIPropertyMetadata(false, IsReadOnlyChangedCallback));

        public SetupRunMethod_P()
        {
            InitializeComponent();
            // Reloads the data each time the control is loaded, in addition to the load done when
            // MainPage is set.
            this.Loaded += SetupRunMethodPage_Loaded;
        }

        private void SetupRunMethodPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.initDataSource();
        }

        /// <summary>
        /// 控制只读属性
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return (bool)GetValue(IsReadOnlyProperty);
            }
            set
            {
                SetValue(IsReadOnlyProperty, value);
            }
        }

        private static void IsReadOnlyChangedCallback(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
        }


        /// <summary>
        /// Checks run in order and the first match returns. A non-normal experiment is locked even
        /// when idle, while a normal experiment that is not running and has no result ends up
        /// editable.
        /// </summary>
        private void controlTargetPanelEnable(PcrDocument doc)
        {
            //不是常规实验类型时，禁止编辑
            if (!ExperimentPurpose.IsNormalExperiment(doc.Experiment))
            {
                IsReadOnly = true;
                ctrlStageSetup.IsEditable = false;
                return;
            }

            //运行中或者存在实验数据，禁止编辑
            if (doc.IsRunning || doc.Experiment.HasResult())
            {
                IsReadOnly = true;
                ctrlStageSetup.IsEditable = false;
                return;
            }

            IsReadOnly = false;
            ctrlStageSetup.IsEditable = true;
        }

        #region DocumentProperty
        private void BaseDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsRunning triggers a recheck, so editability is reevaluated when a run starts
            // or stops.
            if (e.PropertyName == "IsRunning")
            {
                PcrDocument useDoc = sender as PcrDocument;
                controlTargetPanelEnable(useDoc);
            }
        }
        #endregion

        private void initDataSource()
        {
            RunMethodViewModel runMethod = MainPage.BaseDocument.ExperimentViewModel.RunMethodViewModel;

            // With no run method, the stage list keeps its previous value, but the experiment and
            // editability are still refreshed.
            if (runMethod != null)
            {
                runStageList = runMethod.RunStages;
                ctrlStageSetup.StageList = this.runStageList;
            }

            ctrlStageSetup.Experiment = _MainPage.BaseDocument.Experiment;

            this.controlTargetPanelEnable(_MainPage.BaseDocument);
            // Applied after the read-only checks, so a document that cannot be edited disables the
            // whole control whatever those checks decided.
            this.IsEnabled = _MainPage.BaseDocument.IsDocumentEditAble;
        }

        private void RunMethodViewModel_OnSetupOptionsImported(object sender, EventArgs e)
        {
            // Rebinds the stage list, experiment and editability after setup options are imported.
            this.initDataSource();
        }

        public IPcrMainPage MainPage
        {
            get { return _MainPage; }
            set
            {
                _MainPage = value;
                if (_MainPage == null)
                {
                    return;
                }

                //监视，当文档处于运行状态时，禁止编辑
                _MainPage.BaseDocument.PropertyChanged += new PropertyChangedEventHandler(this.BaseDocument_PropertyChanged);

                _MainPage.BaseDocument.ExperimentViewModel.RunMethodViewModel.OnSetupOptionsImported += RunMethodViewModel_OnSetupOptionsImported;

                // This early read-only flag is recomputed by controlTargetPanelEnable when
                // initDataSource runs just below.
                if (_MainPage.BaseDocument.Experiment.HasResult())
                {
                    IsReadOnly = true;
                }

                initDataSource();
            }
        }

        public object Data_Context
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }

        public void PageNavigated()
        {
        }

        public bool RequireNavigateOut()
        {
            // Raises the content-changed notification before leaving; the method returns true, so
            // navigating out is never refused.
            _MainPage.BaseDocument.ExperimentViewModel.OnContentChanged();

            return true;
        }

        public bool RequireNavigateIn()
        {
            return true;
        }
    }
}
