namespace PellaRa.BridaRa.Services
{
    public static class MaxMinValueConsts
    {
        /// <summary>The most samples an experiment holds.</summary>
        public const int MaxSampleAddCount = 96;

        /// <summary>The most targets an experiment holds.</summary>
        public const int MaxTargetDisplayCount = 30;

        /// <summary>The block temperature range of a step, in °C.</summary>
        public const double MaxTempValue = 100;

        public const double MinTempValue = 4;
    }
}
