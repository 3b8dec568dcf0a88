/*
 * Chooses gray-level thresholds from a histogram of counts by Otsu's criterion: each candidate
 * split is scored by the between-class variance of the bin probabilities and the highest score
 * wins. GetThesholdOtsusMethod returns one split and ComputeDoubleThreshold searches all pairs for
 * a three-class split. Both first divide counts by numPoints in ComputePDFHistogram, and the
 * probabilities sum to one only when numPoints equals the histogram total.
 */
using System;

namespace Rendario.Statistics
{
    [Serializable]
    public class AutoThresholding 
    {
        public AutoThresholding()
        {
        }

        #region IAnalyzer Members

        /// <summary>
        /// Find thesold using otsu's meothod.
        /// </summary>
        /// <param name="histogram">The histogram to find the threshold on.</param>
        /// <param name="numPoints">The number of points.</param>
        /// <returns>
        /// Threshold value
        /// </returns>
        public int GetThesholdOtsusMethod(int[] histogram, int numPoints)
        {
            double[] PDFHistogram = ComputePDFHistogram(histogram, numPoints);
            // wk[i] is the probability of bins 0..i and uk[i] their first moment, built as running
            // sums so the scan stays linear.
            double[] wk = new double[PDFHistogram.Length];
            double[] uk = new double[PDFHistogram.Length];

            // Calculate some statistics.
            wk[0] = PDFHistogram[0];
            uk[0] = 0.0;

            for (int i = 1; i < PDFHistogram.Length; i++)
            {
                wk[i] = wk[i - 1] + PDFHistogram[i];
                uk[i] = uk[i - 1] + i * PDFHistogram[i];
            }
            // uT is the mean bin index when the probabilities sum to one.
            var uT = uk[PDFHistogram.Length - 1];
            int threshold = 0;
            double maximum = 0.0;
            for (int i = 0; i < PDFHistogram.Length; i++)
            {
                // A split leaving one class empty gives wk of 0 or 1 and would divide by zero, so
                // it is skipped; if every split is skipped the result stays 0.
                if (wk[i] > 0 && wk[i] < 1)
                { 
                    // Between-class variance; e.g. two bins of probability 0.5 at indices 0 and 1
                    // give uT 0.5, and at i = 0 sigB = (0.25 − 0)² / 0.25 = 0.25, so the threshold
                    // is 0.
                    double sigB = Math.Pow((uT * wk[i] - uk[i]), 2) / (wk[i] * (1 - wk[i]));
                    if (sigB > maximum)
                    {
                        maximum = sigB;
                        // The strict comparison keeps the lowest index among equal maxima.
                        threshold = i;
                    }
                }
            }
            return threshold;
        }

        /// <summary>
        /// Find the double threhold values to get two thresholds.
        /// </summary>
        /// <param name="histogram">The histogram.</param>
        /// <param name="numPoints">The number points.</param>
        /// <returns></returns>
        public int[] ComputeDoubleThreshold(int[] histogram, int numPoints)
        {
            double[] PDFHistogram = ComputePDFHistogram(histogram, numPoints);

            // Compute total mean level
            double muTotal = 0.0;
            for (int i = 0; i < PDFHistogram.Length; i++)
                muTotal += i * PDFHistogram[i];

            // Optimal value
            double maximum = 0.0;
            int maximizingT1 = 0;
            int maximizingT2 = 0;

            double[] W0k = new double[PDFHistogram.Length];
            double[] W1k = new double[PDFHistogram.Length];
            // W0Sum and W1Sum hold the running probability and first moment of bins 0..t1; the
            // capacity Length − 2 makes histograms of fewer than two bins throw
            // ArgumentOutOfRangeException.
            System.Collections.Generic.List<double> W0Sum = new System.Collections.Generic.List<double>(PDFHistogram.Length - 2) { PDFHistogram[0] };
            System.Collections.Generic.List<double> W1Sum = new System.Collections.Generic.List<double>(PDFHistogram.Length - 2) { 0.0 };

            // Class one is bins 0..t1, class two t1+1..t2 and class three the rest; t1 starts at 1
            // and t2 at t1 + 2, so the first two classes span at least two bins each, and
            // histograms of fewer than five bins return {0, 0}.
            for (int t1 = 1; t1 < PDFHistogram.Length - 2; t1++)
            {
                double value = PDFHistogram[t1];
                W0Sum.Add(value + W0Sum[t1 - 1]);
                W1Sum.Add(t1 * value + W1Sum[t1 - 1]);

                // The middle-class sums restart for each t1, seeded with bin t1 + 1, and grow as
                // t2 advances.
                System.Collections.Generic.List<double> partialW0Sum = new System.Collections.Generic.List<double>() { PDFHistogram[t1 + 1] };
                System.Collections.Generic.List<double> partialW1Sum = new System.Collections.Generic.List<double>() { (t1 + 1) * PDFHistogram[t1 + 1] };

                for (int t2 = t1 + 2; t2 < PDFHistogram.Length - 1; t2++)
                {
                    value = PDFHistogram[t2];
                    partialW0Sum.Add(value + partialW0Sum[partialW0Sum.Count - 1]);
                    partialW1Sum.Add(t2 * value + partialW1Sum[partialW1Sum.Count - 1]);
                    // The third class takes what remains: probability df2 and first moment
                    // md1Mdf2, found by subtracting from the totals instead of keeping a third
                    // running sum.
                    var df2 = 1.0 - W0Sum[W0Sum.Count - 1] - partialW0Sum[partialW0Sum.Count - 1];
                    var md1Mdf2 = muTotal - W1Sum[W1Sum.Count - 1] - partialW1Sum[partialW1Sum.Count - 1];
                    // A class with zero probability would divide by zero, so such pairs are
                    // skipped.
                    if (W0Sum[W0Sum.Count - 1] != 0 && partialW0Sum[partialW0Sum.Count - 1] != 0 && df2 != 0)
                    {
                        // Sum over the three classes of weight times the squared distance of the
                        // class mean from the total mean; the strict comparison below keeps the
                        // first pair found among ties.
                        double currentObjective = W0Sum[W0Sum.Count - 1] * Math.Pow((W1Sum[W1Sum.Count - 1] / W0Sum[W0Sum.Count - 1]) - muTotal, 2) +
                                                          partialW0Sum[partialW0Sum.Count - 1] * Math.Pow((partialW1Sum[partialW1Sum.Count - 1] / partialW0Sum[partialW0Sum.Count - 1]) - muTotal, 2) +
                                                          df2 * Math.Pow(md1Mdf2 / df2 - muTotal, 2);

                        if (currentObjective > maximum)
                        {
                            maximum = currentObjective;
                            maximizingT1 = t1;
                            maximizingT2 = t2;
                        }
                    }
                }
            }
            return new int[] { maximizingT1, maximizingT2 };
        }

        #region private Method

        /// <summary>
        /// Compute the PDF from the histogram.
        /// </summary>
        /// <param name="histogram">The histogram.</param>
        /// <param name="numPoints">The number points.</param>
        /// <returns></returns>
        private double[] ComputePDFHistogram(int[] histogram, int numPoints)
        {
            // Counts are divided as doubles; a numPoints of zero yields infinite or NaN
            // probabilities.
            double[] PDFHistogram = new double[histogram.Length];

            for (int i = 0; i < histogram.Length; i++)
                PDFHistogram[i] = histogram[i] / (double)(numPoints);

            return (PDFHistogram);
        }
        #endregion
        #endregion
    }
}
