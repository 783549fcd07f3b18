using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.Models.Models
{
    /// <summary>
    /// The view models of one experiment document. The pages edit the experiment through its
    /// parts; Get(key) hands a page its part by the part's property name (the DataContextKey of
    /// the page's PageInfo).
    /// </summary>
    public class ExperimentViewModel : ViewModelBase
    {
        private string acceptedContent;

        public ExperimentViewModel(Experiment experiment)
        {
            Experiment = experiment;
            AnalysisSettingInfoModel = new AnalysisSettingInfoModel(experiment);
            BaseInfoViewModel = new BaseInfoViewModel(experiment);
            SampleInfoViewModel = new SampleInfoViewModel(experiment);
            PlateSettingViewModel = new PlateSettingViewModel(this);
            RunMethodViewModel = new RunMethodViewModel(experiment);
            RunMonitorViewModel = new RunMonitorViewModel(experiment);
            WatchDetectors();
            AcceptChange();
        }

        public event EventHandler<EventArgs> OnClearRunAndResultEvent;
        public event EventHandler OnViewUpdated;
        public event EventHandler OnAnalysisSuccessEvent;

        public Experiment Experiment { get; private set; }
        public AnalysisSettingInfoModel AnalysisSettingInfoModel { get; private set; }
        public BaseInfoViewModel BaseInfoViewModel { get; private set; }
        public SampleInfoViewModel SampleInfoViewModel { get; private set; }
        public PlateSettingViewModel PlateSettingViewModel { get; private set; }
        public RunMethodViewModel RunMethodViewModel { get; private set; }
        public RunMonitorViewModel RunMonitorViewModel { get; private set; }

        /// <summary>Set while the consolidated report window shows this experiment.</summary>
        public bool IsInConsolidatedReport { get; set; }

        /// <summary>The part named by a page's DataContextKey: a property name of this class, or "ExperimentViewModel" / "RunInfoViewModel".</summary>
        public object Get(string key)
        {
            switch (key)
            {
                case nameof(ExperimentViewModel): return this;
                case nameof(BaseInfoViewModel): return BaseInfoViewModel;
                case nameof(SampleInfoViewModel): return SampleInfoViewModel;
                case nameof(PlateSettingViewModel): return PlateSettingViewModel;
                case nameof(RunMethodViewModel): return RunMethodViewModel;
                case nameof(RunMonitorViewModel): return RunMonitorViewModel;
                case nameof(RunInfoViewModel): return RunMonitorViewModel.RunInfoViewModel;
                case nameof(AnalysisSettingInfoModel): return AnalysisSettingInfoModel;
                default: throw new ArgumentException("No view model under the key " + key + ".", nameof(key));
            }
        }

        /// <summary>Pushes what the pages hold into the experiment, so it can be read or saved.</summary>
        public void OnContentChanged()
        {
            SampleInfoViewModel.SaveViewDataToExperiment();
            foreach (var well in PlateSettingViewModel.Wells.SelectMany(r => r.RowWells))
            {
                well.WriteTasks();
            }
        }

        /// <summary>The setup, program or run differ from when the document was opened or last saved.</summary>
        public bool PartHasChanged()
        {
            OnContentChanged();
            return Content() != acceptedContent;
        }

        /// <summary>Marks the current content as saved.</summary>
        public void AcceptChange()
        {
            OnContentChanged();
            acceptedContent = Content();
        }

        /// <summary>Rebuilds every part from the experiment (after it was changed underneath) and tells the pages to rebind.</summary>
        public void UpdateView()
        {
            BaseInfoViewModel.Reload();
            WatchDetectors();
            SampleInfoViewModel.Reload();
            PlateSettingViewModel.Reload();
            RunMethodViewModel.Reload();
            OnViewUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>An analysis ran on the current settings: records that and tells the pages.</summary>
        public void FireAnalysisSuccessEvent()
        {
            AnalysisSettingInfoModel.AcceptAnalysis();
            OnAnalysisSuccessEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Drops the run data and results (a new run starts) and tells the run pages.</summary>
        public void ClearRunAndResult()
        {
            Experiment.ClearRunAndResult();
            RunMonitorViewModel.RuntimeInfoViewModel = new RuntimeInfoViewModel(Experiment);
            OnClearRunAndResultEvent?.Invoke(this, EventArgs.Empty);
        }

        private string Content()
        {
            var e = Experiment;
            return JsonConvert.SerializeObject(new object[]
            {
                e.Experiment_Property, e.Plate, e.Sample_Collection, e.ColumnSetting, e.Detector_Collection, e.Dye_Collection,
                e.Run_Program, e.RunState, e.HasResult(), e.Analysis.Setting, e.AnalysisSetting2, e.Calibration.Gain
            });
        }

        /// <summary>Removing an assay row takes its targets off the wells; renaming a target renames the wells' tasks.</summary>
        private void WatchDetectors()
        {
            var rows = BaseInfoViewModel.Detectors;
            rows.CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    return;
                }
                foreach (var well in PlateSettingViewModel.Wells.SelectMany(r => r.RowWells))
                {
                    foreach (var target in well.Targets.Where(t => !rows.Contains(t.DetectorViewModel)).ToList())
                    {
                        well.Targets.Remove(target);
                    }
                }
            };
            foreach (var row in rows)
            {
                row.PropertyChanged += Row_PropertyChanged;
            }
            rows.CollectionChanged += (s, e) =>
            {
                foreach (DetectorDisplayViewModels row in e.NewItems ?? new DetectorDisplayViewModels[0])
                {
                    row.PropertyChanged += Row_PropertyChanged;
                }
            };
        }

        private void Row_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DetectorDisplayViewModels.TargetName) || e.PropertyName == nameof(DetectorDisplayViewModels.DyeName))
            {
                OnContentChanged();
                AnalysisSettingInfoModel.PlateChanged();
            }
        }
    }
}
