using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Commons.Utility;

namespace PellaRa.BridaRa.Services.Configs
{
    /// <summary>
    /// Channel gains (PMT values, index 0 is channel 1): the instrument's base gain, which
    /// calibrated data is scaled to, and the gain the instrument measurements are set up with.
    /// </summary>
    public static class GainSettingConfig
    {
        /// <summary>The highest PMT, as the run control's auto-gain allows.</summary>
        public const int MaxGain = 1000;

        /// <summary>The base gain read from an instrument's basegain.ini; null until one is read.</summary>
        public static int[] BaseGains { get; private set; }

        /// <summary>The gain new instrument measurement experiments are given; null for the instrument's own.</summary>
        public static int[] Gains { get; private set; }

        /// <summary>Reads basegain.ini into BaseGains (see ReadGainConfig).</summary>
        public static void SetGainConfig(string path)
        {
            BaseGains = ReadGainConfig(path);
        }

        /// <summary>
        /// The gains of a basegain.ini: "key=value" lines whose key ends in the 1-based channel
        /// (Channel1=120); other lines and sections are left out, missing channels are 0.
        /// </summary>
        public static int[] ReadGainConfig(string path)
        {
            var gains = new List<int>();
            foreach (var pair in KeyValueFile.Read(path))
            {
                var digits = new string(pair.Key.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
                int channel, gain;
                if (int.TryParse(digits, out channel) && channel > 0 && int.TryParse(pair.Value, out gain))
                {
                    while (gains.Count < channel)
                    {
                        gains.Add(0);
                    }
                    gains[channel - 1] = gain;
                }
            }
            return gains.ToArray();
        }

        /// <summary>Every channel the instrument has at the highest gain, for the instrument measurements.</summary>
        public static void SetDefaultGain()
        {
            Gains = Enumerable.Repeat(MaxGain, AppHelper.Config.GetValidChannelCount()).ToArray();
        }
    }
}
