/*
 * Builds and opens the program's documents. The helper wraps an experiment or gene study in a view
 * model and has DocumentCreator make the document. PcrDocumentInitializer then gives it page
 * groups, a navigator and a main page. Only after that is the document added to the shared
 * open-document list and, when asked, made current. The Home document bypasses that path and gets
 * its page straight from the creator.
 */
using System;
using System.Windows.Controls;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Enums;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Common
{
    public static class DocumentCreator
    {
        /// <summary>The document of an experiment's view model; null gives the Home document with its page.</summary>
        public static PcrDocument CreateDocument(ExperimentViewModel viewModel)
        {
            if (viewModel == null)
            {
                return new PcrDocument(PcrDocumentType.HOME, null, null) { MainPage = (UserControl)ControlCreator.Create<IHomePage>() };
            }
            // Each call draws a new Guid, so opening the same experiment twice yields two
            // documents with different Ids; the Home document above gets no Id or Title.
            return new PcrDocument(PcrDocumentType.NORMAL, viewModel, null)
            {
                Id = Guid.NewGuid().ToString(),
                Title = viewModel.Experiment.Experiment_Property.Name
            };
        }

        public static PcrDocument CreateStudyDocument(GeneStudyInfoViewModel viewModel)
        {
            return new PcrDocument(PcrDocumentType.NORMAL, null, viewModel) { Id = Guid.NewGuid().ToString(), Title = viewModel.StudyName };
        }
    }

    public static class PcrDocumentInitializer
    {
        /// <summary>Gives an experiment or study document its page groups and its main page (which creates the pages).</summary>
        public static void Initialize(PcrDocument document)
        {
            // A document holding a study view model gets the study groups; any other document must
            // have an Experiment to read its type from.
            var groups = document.StudyViewModel != null
                ? PcrPageNavigator.CreateStudyPageGroups()
                : PcrPageNavigator.CreateExperimentPageGroups(document.Experiment.Experiment_Property.ExperimentType);
            document.PcrPageNavigator = new PcrPageNavigator(groups, document.CurrentPageUri);
            document.MainPage = (UserControl)ControlCreator.Create<ISubMainWindowPage>(groups, document);
        }
    }

    public static class PcrDocumentHelper
    {
        /// <summary>Opens the experiment as a new document (the current one when active); null for no experiment.</summary>
        public static PcrDocument OpenPcrDocument(Experiment exp, bool active = true)
        {
            return exp == null ? null : Open(DocumentCreator.CreateDocument(new ExperimentViewModel(exp)), active);
        }

        public static PcrDocument OpenPcrDocument(GeneStudyInfo study, bool active = true)
        {
            return study == null ? null : Open(DocumentCreator.CreateStudyDocument(new GeneStudyInfoViewModel(study)), active);
        }

        private static PcrDocument Open(PcrDocument document, bool active)
        {
            // Initialization comes first, so the document already has its navigator and main page
            // when it joins the list and, if active, becomes Current.
            PcrDocumentInitializer.Initialize(document);
            AppCommon.PcrDocuments.Add(document);
            if (active)
            {
                AppCommon.PcrDocuments.Current = document;
            }
            return document;
        }
    }
}
