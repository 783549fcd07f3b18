namespace PellaRa.BridaRa.CustomizedView.FileDlg
{
    /// <summary>What a caller may set on a save dialog before it opens.</summary>
    public class FileDlgConfig
    {
        public string DefaultFileName { get; set; }

        public bool OverwritePrompt { get; set; } = true;
    }
}
