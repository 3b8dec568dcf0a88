/*
 * Checks the thresholding and chi-square helpers against synthetic histograms and closed-form
 * values. Histogram builds bell-shaped peaks with empty valleys between them, and each threshold
 * test asserts that the split falls strictly between neighbouring peaks.
 */
using System;
using System.Linq;
using Rendario.Statistics;
using Xunit;

namespace Rendario.Tests
{
    public class StatisticsTests
    {
        private static int[] Histogram(params int[] peaks)
        {
            // Each of the 32 levels sums 100·exp(-d²/4) over the peaks and truncates to int. At
            // distance 0 this gives 100, at 1 it gives 77, at 3 it gives 10, and from 5 on it
            // gives 0, so distant peaks leave zero-count levels between them.
            return Enumerable.Range(0, 32)
                .Select(level => peaks.Sum(peak => (int)(100 * Math.Exp(-(level - peak) * (level - peak) / 4.0))))
                .ToArray();
        }

        [Fact]
        public void OtsuSplitsTwoPeaks()
        {
            var histogram = Histogram(6, 24);
            int threshold = new AutoThresholding().GetThesholdOtsusMethod(histogram, histogram.Sum());
            Assert.InRange(threshold, 7, 23);
        }

        [Fact]
        public void DoubleThresholdSplitsThreePeaks()
        {
            var histogram = Histogram(4, 15, 26);
            var thresholds = new AutoThresholding().ComputeDoubleThreshold(histogram, histogram.Sum());
            Assert.InRange(thresholds[0], 5, 14);
            Assert.InRange(thresholds[1], 16, 25);
        }

        [Fact]
        public void ChiSquarePValues()
        {
            var chiSquare = new ChiSquareDistribution();
            Assert.Equal(0.05, chiSquare.ChiSqrPValue(3, 7.815), 4);
            // With 2 degrees of freedom the upper tail is exp(-x/2), so x = 2 gives e^-1.
            Assert.Equal(Math.Exp(-1), chiSquare.ChiSqrPValue(2, 2), 12);
            // A negative statistic or zero degrees of freedom is expected to yield 0 rather than
            // throw.
            Assert.Equal(0, chiSquare.ChiSqrPValue(3, -1));
            Assert.Equal(0, chiSquare.ChiSqrPValue(0, 1));
        }

        [Fact]
        public void GammaFunctions()
        {
            var chiSquare = new ChiSquareDistribution();
            // Gamma(5) = 4! = 24. For a = 1 the incomplete gamma expected here is 1 - e^-x.
            Assert.Equal(24, chiSquare.Gamma(5), 9);
            Assert.Equal(1 - Math.Exp(-2), chiSquare.IncompleteGamma(1, 2), 12);
        }
    }
}
