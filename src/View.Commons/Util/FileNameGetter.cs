using System.IO;
using Microsoft.Win32;
using PellaRa.BridaRa.CustomizedView.FileDlg.FileNameOperations;

namespace PellaRa.BridaRa.View.Commons.Util
{
    /// <summary>Asks for the program's files to open; null (or none) when cancelled.</summary>
    public static class FileNameGetter
    {
        /// <summary>Experiments, studies and templates.</summary>
        public static string GetOpenAllFileName()
        {
            return FileDlgHelper.Open(I18nHelper.GetMessage("PcrFileFilter.OpenAll")).GetFilename();
        }

        public static string GetOpenTemplateFileName()
        {
            return FileDlgHelper.Open(I18nHelper.GetMessage("PcrFileFilter.OpenTemplate")).GetFilename();
        }

        public static string GetOpenExperimentFileName()
        {
            return FileDlgHelper.Open(I18nHelper.GetMessage("PcrFileFilter.OpenExperiment")).GetFilename();
        }

        /// <summary>Several files of the filter, starting in the folder when it is given.</summary>
        public static string[] GetOpenFileNames(string filter, string directory)
        {
            var dialog = new OpenFileDialog { Filter = filter };
            if (!string.IsNullOrEmpty(directory) && Directory.Exists(directory))
            {
                dialog.InitialDirectory = directory;
            }
            return new FileNameOperation(dialog).GetFilenames();
        }
    }
}
