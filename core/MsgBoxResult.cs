namespace PellaRa.BridaRa
{
    /// <summary>The button the user chose in a message box.</summary>
    public enum MsgBoxResult
    {
        OK,
        Cancel,
        Yes,
        No
    }
}
