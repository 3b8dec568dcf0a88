using System.Collections.Generic;
using Rendario.LinearAlgebra;
using System;

namespace Rendario.LsqFitters
{
  /// <summary>
  /// This class provides methods to compute the sum of the squares error and the correlation r^2 value.
  /// These methods can be applied to data sets that have one dependent and one independent variable.
  /// Example, y = f(x) where data for y is known and estimates for xs can be computed (estimatedY).
  /// </summary>
  public class LsqError
  {
    #region Public Methods

    /// <summary>
    /// Compute the SSE given the data and estimated data.
    /// </summary>
    /// <param name="f">estimator function.</param>
    /// <param name="yData">Y value list.</param>
    /// <returns>SSE error.</returns>
    public static double GetSSE(IFunctor f, IList<double> yData)
    {
      // Sums squared residuals over yData.Count entries; the functor must supply at least that
      // many.
      double sumSquaredErrors = 0;
      for (int i = 0; i < yData.Count; i++)
      {
        double temp = f.getEstimatedValue(i);
        sumSquaredErrors += (temp - yData[i]) * (temp - yData[i]);
      }

      return sumSquaredErrors;
    }




    /// <summary>
    /// Compute the correlation r^2 value.
    /// </summary>
    /// <param name="functor">estimator function.</param>
    /// <param name="measuredData">actual supplied data.</param>
    /// <returns>r^2 value.</returns>
    public static double GetRSquared(IFunctor functor, IList<double> measuredData)
    {
      // The functor is evaluated twice per point, once for the mean and once for the sums.
      double estimatedMean = 0;
      double measuredMean = 0;
      for (int i = 0; i < measuredData.Count; i++)
      {
        estimatedMean += functor.getEstimatedValue(i);
        measuredMean += measuredData[i];
      }
      estimatedMean /= measuredData.Count;
      measuredMean /= measuredData.Count;

      double q1 = 0;
      double q2 = 0;
      double q3 = 0;
      for (int i = 0; i < measuredData.Count; i++)
      {
        double estimatedValue = functor.getEstimatedValue(i);
        q1 += Math.Pow(estimatedValue, 2);
        q2 += Math.Pow(measuredData[i], 2);
        q3 += measuredData[i] * estimatedValue;
      }

      // Subtracting n·mean² turns the raw sums into centred sums of squares and cross-products.
      q1 -= measuredData.Count * estimatedMean * estimatedMean;
      q2 -= measuredData.Count * measuredMean * measuredMean;
      q3 -= measuredData.Count * measuredMean * estimatedMean;

      // Square of the Pearson correlation. The result is NaN or infinity when either series is
      // constant.
      return q3 * q3 / (q1 * q2);
    }




    /// <summary>
    /// Compute the coefficient of determination.
    /// </summary>
    /// <param name="functor">functor.</param>
    /// <param name="dataY">Y value list.</param>
    /// <returns>Coefficient of determination.</returns>
    public static double GetR2A(IFunctor functor, IList<double> dataY)
    {
      // With n = 0 the mean divides by zero.
      int n = dataY.Count;
      double yMean = 0;

      // compute the average of the Y-values in the dataset
      for (int i = 0; i < n; i++)
      {
        yMean += dataY[i];
      }
      yMean /= n;

      double q1 = 0;
      double q2 = 0;

      for (int i = 0; i < n; i++)
      {
        double estimatedValue = functor.getEstimatedValue(i);
        q1 += (estimatedValue - dataY[i]) * (estimatedValue - dataY[i]);
        q2 += (dataY[i] - yMean) * (dataY[i] - yMean);
      }

      // R² = 1 - SSres/SStot. For example, SSres 2 and SStot 10 give 0.8. If every y is equal,
      // SStot is zero.
      return 1 - (q1 / q2);
    }

    /// <summary>
    /// Compute root mean squared deviation.
    /// </summary>
    /// <param name="functor">Functor.</param>
    /// <param name="measuredData">Measured data.</param>
    /// <returns>RMSD error.</returns>
    public static double GetRMSDError(IFunctor functor, IList<double> measuredData)
    {
      double error = 0;
      for (int i = 0; i < measuredData.Count; i++)
      {
        error += Math.Pow(measuredData[i] - functor.getEstimatedValue(i), 2);
      }
      // Root of the mean squared residual. For example, residuals 1 and -3 give sqrt(10 / 2) ≈
      // 2.24.
      return Math.Sqrt(error / measuredData.Count);
    }

    /// <summary>
    /// Compute "chi squared" of a data set.
    /// </summary>
    /// <param name="functor">Functor.</param>
    /// <param name="measuredData">Measured data.</param>
    /// <returns>Chisquared.</returns>
    public static double GetChiSquared(IFunctor functor, IList<double> measuredData)
    {
      double chiSquared = 0;
      for (int i = 0; i < measuredData.Count; i++)
      {
        double estimatedValue = functor.getEstimatedValue(i);
        // Each term is divided by the estimate, so estimated values of zero or below give infinite
        // or negative terms.
        chiSquared += Math.Pow(measuredData[i] - estimatedValue, 2) / estimatedValue;
      }

      return chiSquared;
    }
    #endregion
  }
}
