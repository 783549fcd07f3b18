using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using Newtonsoft.Json;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.MsgBoxHelper;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.Enums;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.Models.Models
{
    /// <summary>
    /// An open document of the main window: Home, an experiment (ExperimentViewModel) or a gene study
    /// (StudyViewModel), with its main page and its page navigator.
    /// </summary>
    public class PcrDocument : INotifyPropertyChanged
    {
        private const string ViewsNamespace = "PellaRa.BridaRa.View.UI.Views.";

        private string title;
        private string tooltip;
        private string filePath;
        private bool isRunning;
        private bool isSelected;
        private string savedStudy;

        public PcrDocument(PcrDocumentType documentType, ExperimentViewModel experimentViewModel, GeneStudyInfoViewModel studyViewModel)
        {
            DocumentType = documentType;
            ExperimentViewModel = experimentViewModel;
            StudyViewModel = studyViewModel;
            if (studyViewModel != null)
            {
                savedStudy = StudyContent();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; set; }

        public PcrDocumentType DocumentType { get; private set; }

        public ExperimentViewModel ExperimentViewModel { get; private set; }

        public GeneStudyInfoViewModel StudyViewModel { get; private set; }

        public Experiment Experiment
        {
            get { return ExperimentViewModel == null ? null : ExperimentViewModel.Experiment; }
        }

        public UserControl MainPage { get; set; }

        public PcrPageNavigator PcrPageNavigator { get; set; }

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                Changed(nameof(Title));
                Changed(nameof(Tooltip));
            }
        }

        /// <summary>The tab's tooltip: as set, else the file path, else the title.</summary>
        public string Tooltip
        {
            get { return tooltip ?? FilePath ?? Title; }
            set
            {
                tooltip = value;
                Changed(nameof(Tooltip));
            }
        }

        public string FilePath
        {
            get { return filePath; }
            set
            {
                filePath = value;
                Changed(nameof(FilePath));
                Changed(nameof(Tooltip));
            }
        }

        public bool IsRunning
        {
            get { return isRunning; }
            set
            {
                isRunning = value;
                Changed(nameof(IsRunning));
            }
        }

        /// <summary>The document's tab is selected (two-way with the main window's tab strip).</summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value) return;
                isSelected = value;
                Changed(nameof(IsSelected));
            }
        }

        /// <summary>An experiment that is not archived, for a user who may edit.</summary>
        public bool IsDocumentEditAble
        {
            get
            {
                return Experiment != null && !Experiment.IsArchivedExperiment()
                    && UserManager.Instance.HasPermission(PermissionItems.User_Edit);
            }
        }

        /// <summary>
        /// Writes the document to its file, in the format of the file's extension. A document without a
        /// file asks for one when askFileName is set (else it is not saved). False when not saved.
        /// </summary>
        public bool Save(bool askFileName)
        {
            if (string.IsNullOrEmpty(FilePath))
            {
                return askFileName && SaveAs(Title);
            }
            Write(FilePath);
            return true;
        }

        /// <summary>Asks for a file (a study file for a study, an experiment file otherwise), offering the name, and writes to it.</summary>
        public bool SaveAs(string name)
        {
            string filter = I18nHelper.GetMessage(StudyViewModel != null ? "PcrFileFilter.Study" : "PcrFileFilter.Experiment");
            return SaveTo(filter, name);
        }

        /// <summary>Asks for an Android experiment file, offering the name, and writes the experiment to it.</summary>
        public bool SaveAsAndroid(string name)
        {
            return Experiment != null && SaveTo(I18nHelper.GetMessage("PcrFileFilter.Android"), name);
        }

        /// <summary>
        /// Whether the document may close: refused while it runs; with unsaved changes the user saves
        /// (a save that does not happen keeps it open), discards, or cancels.
        /// </summary>
        public bool Close()
        {
            var manager = RunExperimentManager.Instance;
            if (IsRunning || (manager.IsRunning && manager.OwnerDocument == this))
            {
                MsgBox.ShowWarning(I18nHelper.GetMessage("Document.CannotCloseWhileRunningA", Title));
                return false;
            }
            if (!HasChanges())
            {
                return true;
            }
            switch (MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("Document.SaveBeforeCloseA", Title)))
            {
                case MsgBoxResult.Yes:
                    return Save(true);
                case MsgBoxResult.No:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>The URI of the page the main page shows, e.g. "AnalysisCtCurve_P.xaml".</summary>
        internal string CurrentPageUri()
        {
            var page = MainPage as ISubMainWindowPage;
            if (page == null || page.CurrentPage == null)
            {
                return null;
            }
            string name = page.CurrentPage.GetType().FullName;
            return (name.StartsWith(ViewsNamespace) ? name.Substring(ViewsNamespace.Length) : name) + ".xaml";
        }

        private bool HasChanges()
        {
            if (ExperimentViewModel != null)
            {
                return ExperimentViewModel.PartHasChanged();
            }
            return StudyViewModel != null && (string.IsNullOrEmpty(FilePath) || StudyContent() != savedStudy);
        }

        private bool SaveTo(string filter, string name)
        {
            string file = FileHelper.AsFileName(name ?? Title);
            string path = FileDlgHelper.Save(filter, c =>
            {
                c.DefaultFileName = string.IsNullOrEmpty(FilePath) ? file : Path.Combine(Path.GetDirectoryName(FilePath), file);
            }).GetFilename();
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            Write(path);
            return true;
        }

        private void Write(string path)
        {
            if (StudyViewModel != null)
            {
                RecentOpenExperHelper.SaveStudy(StudyViewModel.StudyInfo, path);
                savedStudy = StudyContent();
            }
            else
            {
                ExperimentViewModel.OnContentChanged();
                ExperimentFileHelper.Save(Experiment, path);
                ExperimentViewModel.AcceptChange();
            }
            FilePath = path;
        }

        /// <summary>What a study file keeps that the user edits: its name, experiments and RQ settings.</summary>
        private string StudyContent()
        {
            var study = StudyViewModel.StudyInfo;
            return JsonConvert.SerializeObject(new object[] { study.Name, study.Experiments.Select(e => e.FilePath), study.RqSetting });
        }

        private void Changed(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
