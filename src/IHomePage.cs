namespace PellaRa.BridaRa.View.UI
{
    /// <summary>The Home document's page.</summary>
    public interface IHomePage
    {
    }
}
