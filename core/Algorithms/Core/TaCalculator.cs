using System;
using System.Linq;

namespace PellaRa.BridaRa.Algorithms.Core
{
    /// <summary>Primer melting and annealing temperatures.</summary>
    public static class TaCalculator
    {
        /// <summary>
        /// Tm of a primer from its A, C, G and T bases (other letters ignored): the Wallace rule
        /// 2(A+T) + 4(G+C) below 14 bases, else 64.9 + 41(G+C - 16.4)/N; NaN without bases.
        /// </summary>
        public static double PrimerTm(string sequence)
        {
            var bases = sequence.ToUpperInvariant().Where(c => "ACGT".IndexOf(c) >= 0).ToList();
            int n = bases.Count, gc = bases.Count(c => c == 'G' || c == 'C');
            if (n == 0)
            {
                return double.NaN;
            }
            return n < 14 ? 2 * (n - gc) + 4 * gc : 64.9 + 41 * (gc - 16.4) / n;
        }

        /// <summary>Annealing temperature of a primer pair: the lower primer Tm less 5 °C.</summary>
        public static double Ta(string forward, string reverse)
        {
            return Math.Min(PrimerTm(forward), PrimerTm(reverse)) - 5;
        }
    }
}
