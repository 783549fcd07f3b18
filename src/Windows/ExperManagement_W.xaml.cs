using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// Experiment management (modeless): the experiments, Android experiments and gene studies of
    /// the user's experiment folder, or of the archive folder; open, rename and delete them.
    /// </summary>
    public partial class ExperManagement_W : FileManagementWindow
    {
        /// <param name="archived">True: the archive folder (a folder chosen here is not kept); false: the user's experiment folder.</param>
        public ExperManagement_W(bool archived)
            : base(false, archived ? null : "experiment_management_directory", archived ? AppHelper.UserConfig.ExperimentArchivedDirectory : null)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the file to the main window the way a second start of the program does
        /// (FileAssociationHelper.Registry), so it opens through the main window's own checks.
        /// </summary>
        protected override void Open(string path)
        {
            if (!FileHandOver.Send(FileHandOver.Name, path, 3000))
            {
                MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("FileManagement.CannotOpen"));
            }
        }
    }
}
