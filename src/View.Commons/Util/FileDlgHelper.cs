/*
 * Creates open and save dialogs with the given filter and wraps each in a FileNameOperation, from
 * which callers read the chosen file names.
 */
using System;
using System.IO;
using Microsoft.Win32;
using PellaRa.BridaRa.CustomizedView.FileDlg;
using PellaRa.BridaRa.CustomizedView.FileDlg.FileNameOperations;

namespace PellaRa.BridaRa.View.Commons.Util
{
    /// <summary>Open and save dialogs with a filter ("Text|*.ext|...").</summary>
    public static class FileDlgHelper
    {
        public static FileNameOperation Open(string filter)
        {
            return new FileNameOperation(new OpenFileDialog { Filter = filter });
        }

        public static FileNameOperation Save(string filter, Action<FileDlgConfig> configure = null)
        {
            var config = new FileDlgConfig();
            // A null configure keeps the FileDlgConfig defaults.
            configure?.Invoke(config);
            var dialog = new SaveFileDialog { Filter = filter, OverwritePrompt = config.OverwritePrompt };
            if (!string.IsNullOrEmpty(config.DefaultFileName))
            {
                // For C:\data\run.pcr the dialog opens in C:\data if that folder exists and
                // proposes run.pcr; a bare name such as run.pcr has no folder part, so it sets
                // only the file name.
                string dir = Path.GetDirectoryName(config.DefaultFileName);
                if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                {
                    dialog.InitialDirectory = dir;
                }
                dialog.FileName = Path.GetFileName(config.DefaultFileName);
            }
            return new FileNameOperation(dialog);
        }
    }
}
