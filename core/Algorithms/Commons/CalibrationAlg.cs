using System;
using System.Linq;

namespace PellaRa.BridaRa.Algorithms.Commons
{
    /// <summary>
    /// Fluorescence calibration on plain arrays. Partial, so that the experiment-level
    /// Calibrate can be written beside the model.
    /// </summary>
    public partial class CalibrationAlg
    {
        /// <summary>
        /// Crosstalk correction of one reading of a well: solves crosstalk * corrected = raw, where
        /// crosstalk[i, j] is the share of dye j's signal seen in channel i (1 on the diagonal).
        /// </summary>
        public static double[] CorrectCrosstalk(double[,] crosstalk, double[] raw)
        {
            int n = raw.Length;
            var a = (double[,])crosstalk.Clone();
            var x = (double[])raw.Clone();
            // Gaussian elimination with partial pivoting.
            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < n; r++)
                {
                    if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col]))
                    {
                        pivot = r;
                    }
                }
                if (a[pivot, col] == 0)
                {
                    throw new ArgumentException("The crosstalk matrix is singular.");
                }
                for (int c = 0; c < n; c++)
                {
                    var t = a[col, c]; a[col, c] = a[pivot, c]; a[pivot, c] = t;
                }
                var tx = x[col]; x[col] = x[pivot]; x[pivot] = tx;
                for (int r = col + 1; r < n; r++)
                {
                    double f = a[r, col] / a[col, col];
                    for (int c = col; c < n; c++)
                    {
                        a[r, c] -= f * a[col, c];
                    }
                    x[r] -= f * x[col];
                }
            }
            for (int r = n - 1; r >= 0; r--)
            {
                for (int c = r + 1; c < n; c++)
                {
                    x[r] -= a[r, c] * x[c];
                }
                x[r] /= a[r, r];
            }
            return x;
        }

        /// <summary>
        /// Fluorescence-proportion correction: divides by the well's proportion (its response
        /// relative to the plate's mean response).
        /// </summary>
        public static double[] CorrectProportion(double[] values, double proportion)
        {
            return values.Select(v => v / proportion).ToArray();
        }

        /// <summary>
        /// Gain correction: scales values read at usedGain to referenceGain.
        /// </summary>
        public static double[] CorrectGain(double[] values, double referenceGain, double usedGain)
        {
            return values.Select(v => v * referenceGain / usedGain).ToArray();
        }
    }
}
