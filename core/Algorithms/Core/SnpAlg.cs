namespace PellaRa.BridaRa.Algorithms.Core
{
    /// <summary>Allelic call of a well.</summary>
    public enum SnpCall
    {
        /// <summary>Neither allele: undetermined or no amplification.</summary>
        Undetermined,
        /// <summary>Allele 1 only (homozygous X).</summary>
        Allele1,
        /// <summary>Allele 2 only (homozygous Y).</summary>
        Allele2,
        /// <summary>Both alleles.</summary>
        Heterozygous
    }

    public static class SnpAlg
    {
        /// <summary>
        /// Allelic discrimination of a well from its allele 1 (X) and allele 2 (Y) values: an allele
        /// is present when its Ct is at or below its threshold (isCt; NaN is no Ct), or when its
        /// fluorescence is at or above it.
        /// </summary>
        public static SnpCall Call(double allele1, double allele2, double thresholdX, double thresholdY, bool isCt)
        {
            bool x = IsPresent(allele1, thresholdX, isCt), y = IsPresent(allele2, thresholdY, isCt);
            return x && y ? SnpCall.Heterozygous : x ? SnpCall.Allele1 : y ? SnpCall.Allele2 : SnpCall.Undetermined;
        }

        private static bool IsPresent(double value, double threshold, bool isCt)
        {
            return !double.IsNaN(value) && (isCt ? value <= threshold : value >= threshold);
        }
    }
}
