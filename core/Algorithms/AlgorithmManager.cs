namespace PellaRa.BridaRa.Algorithms
{
    public static class AlgorithmManager
    {
        /// <summary>
        /// Version of the algorithm library: the version of the assembly that holds it.
        /// </summary>
        public static string GetAlgVersion()
        {
            return typeof(AlgorithmManager).Assembly.GetName().Version.ToString();
        }
    }
}
