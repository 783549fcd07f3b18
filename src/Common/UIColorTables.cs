/*
 * Fixed WPF colours for genotype calls, with a lookup that maps a genotype value to its colour.
 */
using System.Windows.Media;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>The program's colour palettes.</summary>
    public static class UIColorTables
    {
        /// <summary>The colour of each genotype call on the HRM and SNP plots.</summary>
        public static class Genotype
        {
            /// <summary>
            /// Color is a struct, not a constant type, so these are static readonly fields.
            /// </summary>
            public static readonly Color Undetermined = Colors.Gray;
            public static readonly Color Homozygote1 = Colors.Blue;
            public static readonly Color Homozygote2 = Colors.Red;
            public static readonly Color Heterozygote = Colors.Green;
            public static readonly Color NTC = Colors.Black;

            public static Color Of(SnpGenotype genotype)
            {
                // The first three listed members get their own colours and 无效结果 gets gray. Every
                // other value, including any member not listed here, falls through to NTC's black.
                switch (genotype)
                {
                    case SnpGenotype.纯合突变型1: return Homozygote1;
                    case SnpGenotype.纯合突变型2: return Homozygote2;
                    case SnpGenotype.杂合突变型: return Heterozygote;
                    case SnpGenotype.无效结果: return Undetermined;
                    default: return NTC;
                }
            }
        }
    }
}
