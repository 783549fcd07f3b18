using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.Models.Models
{
    /// <summary>
    /// A document's pages by step: an experiment has the seven steps of the step bar (project info, program,
    /// samples, plate, running, analysis, report), a gene study its one group of study pages. The main page
    /// creates every page up front and hands it ExperimentViewModel.Get(DataContextKey).
    /// </summary>
    public class PcrPageNavigator
    {
        private readonly Func<string> currentPageUri;

        /// <param name="currentPageUri">The URI of the page the document shows (null: none yet).</param>
        public PcrPageNavigator(ICollection<PageGroup> pageGroups, Func<string> currentPageUri)
        {
            PageGroups = pageGroups;
            this.currentPageUri = currentPageUri;
            foreach (var group in pageGroups)
            {
                group.Navigator = this;
            }
        }

        public ICollection<PageGroup> PageGroups { get; private set; }

        public PageGroup GetPageGroup(string groupName)
        {
            return PageGroups.FirstOrDefault(g => g.GroupName == groupName);
        }

        /// <summary>The group of the page shown; null before the first page.</summary>
        public string GetCurrentPageGroupName()
        {
            string uri = currentPageUri();
            var group = uri == null ? null : PageGroups.FirstOrDefault(g => g.Pages.Any(p => p.PageUri == uri));
            return group == null ? null : group.GroupName;
        }

        /// <summary>
        /// The seven steps of an experiment. The result pages shown are those of its type (standard curve,
        /// relative quantification, SNP, HRM, QC summary); the first page of each group is the checked one.
        /// </summary>
        public static List<PageGroup> CreateExperimentPageGroups(ExperimentType type)
        {
            bool quantitative = type == ExperimentType.STANDARD || type == ExperimentType.RELATIVE;
            bool hrm = type == ExperimentType.HRM || type == ExperimentType.HRM_TM;
            return new List<PageGroup>
            {
                new PageGroup(UIConsts.GroupName_ProjectInfo, new PageInfo(UIConsts.Uri_Setup_BaseInfoPage, nameof(BaseInfoViewModel))),
                new PageGroup(UIConsts.GroupName_Program, new PageInfo(UIConsts.Uri_Setup_RunMethodPage, nameof(RunMethodViewModel))),
                new PageGroup(UIConsts.GroupName_Sample, new PageInfo(UIConsts.Uri_Setup_SampleInfoPage, nameof(SampleInfoViewModel))),
                new PageGroup(UIConsts.GroupName_Plate, new PageInfo(UIConsts.Uri_Setup_PlateSettingPage, nameof(PlateSettingViewModel))),
                new PageGroup(UIConsts.GroupName_ProgramRunning,
                    new PageInfo(UIConsts.Uri_RunRunMethodPage, nameof(RunMonitorViewModel)),
                    new PageInfo(UIConsts.Uri_Run_FlrGraphPage, null),
                    new PageInfo(UIConsts.Uri_Run_TemperaturePage, nameof(RunInfoViewModel))),
                new PageGroup(UIConsts.GroupName_Analysis,
                    new PageInfo(UIConsts.Uri_Analysis_CtCurvePage, null),
                    new PageInfo(UIConsts.Uri_Analysis_StandardCurvePage, null, type == ExperimentType.STANDARD),
                    new PageInfo(UIConsts.Uri_Analysis_RelativePage, null, type == ExperimentType.RELATIVE),
                    new PageInfo(UIConsts.Uri_Analysis_SnpPage, null, type == ExperimentType.SNP),
                    new PageInfo(UIConsts.Uri_Analysis_MeltCurvePage, null, !hrm),
                    new PageInfo(UIConsts.Uri_Analysis_HighMeltCurvePage, null, hrm)),
                new PageGroup(UIConsts.GroupName_Report,
                    new PageInfo(UIConsts.Uri_Report_ReportDesignPage, null),
                    new PageInfo(UIConsts.Uri_Report_QcSummaryPage, null, quantitative)),
            };
        }

        /// <summary>A gene study: its setup page (checked) and its analysis page; both read the study from the document.</summary>
        public static List<PageGroup> CreateStudyPageGroups()
        {
            return new List<PageGroup>
            {
                new PageGroup(UIConsts.GroupName_GeneStudySteup,
                    new PageInfo(UIConsts.Uri_GeneStudy_SetupPage, null),
                    new PageInfo(UIConsts.Uri_GeneStudy_AnalysisPage, null)),
            };
        }
    }

    public class PageGroup : ViewModelBase
    {
        private bool isSelected;

        /// <summary>The first page is checked.</summary>
        public PageGroup(string groupName, params PageInfo[] pages)
        {
            GroupName = groupName;
            Pages = new ObservableCollection<PageInfo>(pages);
            foreach (var page in pages)
            {
                page.OwnerPageGroup = this;
            }
            if (pages.Length > 0)
            {
                pages[0].IsChecked = true;
            }
        }

        public string GroupName { get; private set; }

        public ObservableCollection<PageInfo> Pages { get; private set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set { Set(ref isSelected, value); }
        }

        /// <summary>The document shows a page of this group.</summary>
        public bool GroupVisibility
        {
            get { return Navigator != null && Navigator.GetCurrentPageGroupName() == GroupName; }
        }

        internal PcrPageNavigator Navigator { get; set; }
    }

    /// <summary>A page of a group: its URI, the key of its view model, whether its tab shows and is checked.</summary>
    public class PageInfo : ViewModelBase
    {
        private bool visibility;
        private bool isChecked;

        public PageInfo(string pageUri, string dataContextKey, bool visibility = true)
        {
            PageUri = pageUri;
            DataContextKey = dataContextKey;
            this.visibility = visibility;
        }

        public string PageUri { get; private set; }

        /// <summary>The ExperimentViewModel part the page gets as Data_Context; null for none.</summary>
        public string DataContextKey { get; private set; }

        public bool Visibility
        {
            get { return visibility; }
            set { Set(ref visibility, value); }
        }

        public bool IsChecked
        {
            get { return isChecked; }
            set { Set(ref isChecked, value); }
        }

        public PageGroup OwnerPageGroup { get; internal set; }

        /// <summary>The tab text: the page's title (message "Page.&lt;class name&gt;").</summary>
        public override string ToString()
        {
            string name = PageUri.Replace(".xaml", "");
            return I18nHelper.GetMessage("Page." + name.Substring(name.LastIndexOf('.') + 1));
        }
    }
}
