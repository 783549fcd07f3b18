namespace PellaRa.BridaRa.MsgBoxHelper
{
    /// <summary>A message box: what MsgBox hands its calls to.</summary>
    public interface IMsgBox
    {
        void ShowError(string message);

        void ShowWarning(string message);

        void ShowInformation(string message);

        MsgBoxResult ShowYesNo(string message);

        MsgBoxResult ShowYesNoCancel(string message);
    }

    /// <summary>The program's message boxes, shown by the Provider that the App sets at start.</summary>
    public static class MsgBox
    {
        public static IMsgBox Provider { get; set; }

        public static void ShowError(string message)
        {
            Provider.ShowError(message);
        }

        public static void ShowWarning(string message)
        {
            Provider.ShowWarning(message);
        }

        public static void ShowInformation(string message)
        {
            Provider.ShowInformation(message);
        }

        public static MsgBoxResult ShowYesNo(string message)
        {
            return Provider.ShowYesNo(message);
        }

        public static MsgBoxResult ShowYesNoCancel(string message)
        {
            return Provider.ShowYesNoCancel(message);
        }
    }
}
