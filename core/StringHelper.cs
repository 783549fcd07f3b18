namespace PellaRa.BridaRa
{
    public static class StringHelper
    {
        /// <summary>True for null, empty or blank text.</summary>
        public static bool IsNullOrEmptyOrBackspace(this string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }
    }
}
