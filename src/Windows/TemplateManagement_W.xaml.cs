namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Template management (modeless): the templates of the user's template folder; rename and delete them.</summary>
    public partial class TemplateManagement_W : FileManagementWindow
    {
        public TemplateManagement_W()
            : base(true, "template_management_directory", null)
        {
            InitializeComponent();
        }
    }
}
