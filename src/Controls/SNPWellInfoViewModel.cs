/*
 * Holds one SNP result row for a well, bound through PropertyChanged notifications raised by every
 * setter. The constructor copies identity fields from the WellViewModel and then result fields
 * from the SnpWdResult in AnalysisInfo whose WellIndex matches the well. UpdateAnalysisInfo swaps
 * in new analysis info and refreshes only the result fields, leaving the identity fields as they
 * were.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.ViewModels;
using System.Linq;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public class SNPWellInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// Must be set before the CT setters run, because they read the experiment's SNP settings
        /// through it.
        /// </summary>
        public WellViewModel WellViewModel;
        private AnalysisInfo AnalysisInfo;
        #region Properties

        private int _WellNum;
        public int WellNum
        {
            get { return _WellNum; }
            set
            {
                _WellNum = value;
                OnPropertyChanged("WellNum");
            }
        }
        private string _WellName;
        public string WellName
        {
            get { return _WellName; }
            set
            {
                _WellName = value;
                OnPropertyChanged("WellName");
            }
        }
        private string _TargetName;
        public string TargetName
        {
            get { return _TargetName; }
            set
            {
                _TargetName = value;
                OnPropertyChanged("TargetName");
            }
        }
        private string _TaskName;
        public string TaskName
        {
            get { return _TaskName; }
            set
            {
                _TaskName = value;
                OnPropertyChanged("TaskName");
            }
        }
        private string _Allele1;
        public string Allele1
        {
            get { return _Allele1; }
            set
            {
                _Allele1 = value;
                OnPropertyChanged("Allele1");
            }
        }
        private string _Allele2;
        public string Allele2
        {
            get { return _Allele2; }
            set
            {
                _Allele2 = value;
                OnPropertyChanged("Allele2");
            }
        }
        private string _SampleId;
        public string SampleId
        {
            get { return _SampleId; }
            set
            {
                _SampleId = value;
                OnPropertyChanged("SampleId");
            }
        }
        private string _Call;
        public string Call
        {
            get { return _Call; }
            set
            {
                _Call = value;
                OnPropertyChanged("Call");
            }
        }
        private string _Method;
        public string Method
        {
            get { return _Method; }
            set
            {
                _Method = value;
                OnPropertyChanged("Method");
            }
        }
        private string _Allele1CTValue;
        public string Allele1CTValue
        {
            get { return _Allele1CTValue; }
            set
            {
                // When the first detector setting uses CT data, a value of "0" is stored as "-";
                // only DetectorSettings[0] is consulted.
                if (WellViewModel.ExperimentViewModel.Experiment.Analysis.Setting.SnpSetting.DetectorSettings[0].DataKind==SnpAnalysisDataKind.CT&&value == "0")
                {
                    _Allele1CTValue = "-";
                }
                else
                {
                    _Allele1CTValue = value;
                }
                OnPropertyChanged("Allele1CTValue");
            }
        }
        private string _Allele1Fluorescence;
        public string Allele1Fluorescence
        {
            get { return _Allele1Fluorescence; }
            set
            {
                _Allele1Fluorescence = value;
                OnPropertyChanged("Allele1Fluorescence");
            }
        }
        private string _Allele2CTValue;
        public string Allele2CTValue
        {
            get { return _Allele2CTValue; }
            set
            {
                if (WellViewModel.ExperimentViewModel.Experiment.Analysis.Setting.SnpSetting.DetectorSettings[0].DataKind == SnpAnalysisDataKind.CT && value == "0")
                {
                    _Allele2CTValue = "-";
                }
                else
                {
                    _Allele2CTValue = value;
                }
                
                OnPropertyChanged("Allele2CTValue");
            }
        }
        private string _Allele2Fluorescence;
        public string Allele2Fluorescence
        {
            get { return _Allele2Fluorescence; }
            set
            {
                _Allele2Fluorescence = value;
                OnPropertyChanged("Allele2Fluorescence");
            }
        }


        #endregion
        /// <summary>
        /// Identity fields are filled before result fields, and both depend on wvm being set first.
        /// </summary>
        public SNPWellInfoViewModel(WellViewModel wvm,AnalysisInfo analysisInfo)
        {
            this.WellViewModel = wvm;
            this.AnalysisInfo = analysisInfo;
            updataBaseValues();
            updateAnalysisInfoValue();
        }

        private void updataBaseValues()
        {
            // WellNum is one-based: well index 0 shows as 1.
            this.WellNum = this.WellViewModel.WellIndex + 1;
            this.WellName = this.WellViewModel.WellName;
            // Target, task and allele fields are filled only with two or more targets, from the
            // first two targets' dye names; otherwise they keep their previous values, null after
            // construction.
            if (this.WellViewModel.Targets.Count > 1)
            {
                var target1 = this.WellViewModel.Targets.First();
                var target2 = this.WellViewModel.Targets[1];
                this.TargetName = target1.TargetName;
                this.TaskName = target1.TaskName;
                this.Allele1 = target1.DyeName;
                this.Allele2 = target2.DyeName;
            }
            this.SampleId = this.WellViewModel.SampleId;
           
        }

        private void updateAnalysisInfoValue()
        {
            var result = this.SnpWdResult;
            // With no matching result the result fields keep their previous values, so a refresh
            // with new analysis info does not clear them.
            if (result != null)
            {
                // Method stays empty unless the call was made manually.
                string method = "";
                if (result.IsManual)
                {
                    method = I18nHelper.GetMessage("Yes");
                }
                this.Method = method;
                // The CT and fluorescence columns for an allele both come from the same Data
                // entry. Format "0.##" turns 12.345 into "12.35" and 0 into "0", which the CT
                // setter may then replace with "-".
                this.Allele1CTValue = result.Data[0].ToString("0.##");
                this.Allele1Fluorescence = result.Data[0].ToString("0.##");
                this.Call =EnumHelper.GetLocalizationString(result.Genotype);
                this.Allele2CTValue = result.Data[1].ToString("0.##");
                this.Allele2Fluorescence = result.Data[1].ToString("0.##");
            }
            
        }

        public void UpdateAnalysisInfo(AnalysisInfo analysisInfo)
        {
            this.AnalysisInfo = analysisInfo;
            updateAnalysisInfoValue();

        }

        private SnpWdResult SnpWdResult
        {
            get
            {
                // Returns the first result with this well's index, or null when the result list
                // has none.
                return this.AnalysisInfo.Result.SnpResult.WdResults.FirstOrDefault(r => r.WellIndex == this.WellViewModel.WellIndex);
            }
        }
    }
}
