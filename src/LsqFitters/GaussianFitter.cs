using System;
using Rendario.NonLinearMinimizers;
using Rendario.LinearAlgebra;

namespace Rendario.LsqFitters
{
  /// <summary>
  /// GaussianFitter class.
  /// This is an application specific implementation that uses the Nelder-Mead library.
  /// </summary>
  public class GaussianFitter
  {
    private double[] _dataForFitX;
    private double[] _dataForFitY;

    /// <summary>
    /// PerformFit method.
    /// Fits gaussian and returns a fit result
    /// </summary>
    /// <param name="dataX">X Data.</param>
    /// <param name="dataY">Y Data.</param>
    /// <returns>GaussianFitResult.</returns>
    public GaussianFitResult PerformFit(double[] dataX, double[] dataY)
    {
      // The data arrays are kept in fields because the minimiser callback reads them on every
      // evaluation.
      _dataForFitX = dataX;
      _dataForFitY = dataY;

      //Create a CalculateErrorCallback delegate for the Nelder-Mead library.
      //This delegate is responsible for reporting the value of the SSE error function
      //(which we are trying to minimize) for various proposed paramter values.
      CalculateErrorCallback calculateErrorCallback = CalculateErrorCallback;

      //Define some relative precision values using the initial guess.
      double[] initPrecision = new[] { 0.001, 0.001, 0.001, 0.001 };
      double[] initGuessForPrecision = new[] { 0.001, 0.001, 0.001, 0.001 };

      try
      {
        // use the parameters yNot, amp, Mean, and sigma
        initGuessForPrecision = ComputeInitialGuessForGaussian(dataX, dataY);
        for (int i = 0; i < initGuessForPrecision.Length; i++)
        {
          // The initial simplex step for each parameter is a tenth of its guess. A parameter
          // guessed as zero keeps the default step, because the minimizer refuses a zero step.
          if (initGuessForPrecision[i] != 0)
            initPrecision[i] = initGuessForPrecision[i] / 10;
        }
      }
      catch (Exception)
      {
       // we just won't prime the initial guess...
      }

      //Create the Nelder-Mead minimizer.
      SearchNelderMead sd = new SearchNelderMead();

      //Initialize the minimizer to do the search.
      sd.Initialize(initGuessForPrecision, initPrecision, 0.001, 10000, calculateErrorCallback);

      //Do the search and report the minumum we found.
      SearchStatus status = sd.DoSearch();

      //The search has returned a minimum.  Restart the minimizer at that location to double-check the results.
      sd.Initialize(status.Parameters, initPrecision, 0.001, 10000, calculateErrorCallback);

      //Do a second search for a second opinion.
      status = sd.DoSearch();

      //Store away the best search results and return them to the caller.
      GaussianFitFunctor gaussianFitFunctor = new GaussianFitFunctor(_dataForFitX, status.Parameters[1], status.Parameters[2], status.Parameters[3], status.Parameters[0]);

      return new GaussianFitResult
                 {
                     NumIterations = status.NumberOfIterations,
                     Ynot = status.Parameters[0],
                     Amp = status.Parameters[1],
                     Mean = status.Parameters[2],
                     Sigma = status.Parameters[3],
                     R2A = LsqError.GetR2A(gaussianFitFunctor, _dataForFitY)
                 };
    }

    /// <summary>
    /// Gaussian method.
    /// Returns ordinate value at x according to a Gaussian distribution with parameters yo, amp, mean, and sigma.
    /// </summary>
    /// <param name="x">X value.</param>
    /// <param name="yo">Background value.</param>
    /// <param name="amp">Amplitude.</param>
    /// <param name="mean">Mean.</param>
    /// <param name="sigma">Sigma parameter.</param>
    /// <returns>Value.</returns>
    public static double Gaussian(double x, double yo, double amp, double mean, double sigma)
    {
      // Sigma of zero would divide by zero; the curve is then treated as the flat background yo.
      if (sigma == 0)
      {
        return yo;
      }
      var temp = ((x - mean) * (x - mean)) / (2 * sigma * sigma);
     return  amp * Math.Exp(-temp) +  yo;
    }

    /// <summary>
    /// Gaussian method.
    /// Returns ordinate values at x array according to a Gaussian distribution with parameters yo, amp, mean, and sigma.
    /// </summary>
    /// <param name="x">X value.</param>
    /// <param name="yo">Background value.</param>
    /// <param name="amp">Amplitude.</param>
    /// <param name="mean">Mean.</param>
    /// <param name="sigma">Sigma parameter.</param>
    /// <returns>Value array.</returns>
    public static double[] Gaussian(double[] x, double yo, double amp, double mean, double sigma)
    {
      int length = x.Length;
      double[] ys = new double[length];
      for (int i = 0; i < length; i++)
      {
        ys[i] = Gaussian(x[i],  yo,  amp, mean, sigma);
      }
      return ys;
    }


    /// <summary>
    /// Callback function for the Nelder-Mead minimizer.
    /// </summary>
    /// <param name="parameters">Input parameters provided by the Nelder-Mead search.</param>
    /// <param name="sseError">SSE result.</param>
    /// <param name="cancelRequest">Cancel request flag.</param>
    private void CalculateErrorCallback(double[] parameters, out double sseError, out bool cancelRequest)
    {
      sseError = 0;
      cancelRequest = false;

      //For this particular implementation of the non-linear least squares
      //fit problem, the parameters passed by to this function will be
      //   parameters[0] - y nought
      //   parameters[1] - Amplitude
      //   parameters[2] - Mean
      //   parameters[3] - Sigma.

      GaussianFitFunctor gaussianFitFunctor = new GaussianFitFunctor(_dataForFitX, parameters[1], parameters[2], parameters[3], parameters[0]);

      sseError = LsqError.GetSSE(gaussianFitFunctor, _dataForFitY);
    }

    /// <summary>
    /// ComputeInitialGuessForGaussian method.
    /// </summary>
    /// <param name="x">X data.</param>
    /// <param name="y">Y data.</param>
    /// <returns>Gaussian initial guess.</returns>
    private static double[] ComputeInitialGuessForGaussian(double[] x, double[] y)
    {
      // Check sources
      if (x == null)
      {
        throw new ArgumentNullException("x");
      }
      if (y == null)
      {
        throw new ArgumentNullException("y");
      }
      if(x.Length != y.Length)
      {
        throw new ArgumentException("Data arrays must be of the same length");
      }

      double ynot, amp, mean, sigma;
      int n = x.Length; // number of data points

      // FIND NOT
      // get minimum and maximum values for y
      double minimum, maximum;
      // Throws on an empty y array; PerformFit catches this and keeps the default guess.
      minimum = maximum = y[0];
      for (int i = 0; i < n; i++)
      {
        if (minimum > y[i])
        {
          minimum = y[i];
        }
        if (maximum < y[i])
        {
          maximum = y[i];
        }
      }

      // ynot and amplitude
      ynot = minimum;
      amp = maximum - minimum;

      // FIND MEAN AND VARIANCE
      // calculate yPrime (we subtract the background offset from the data);
      double[] yPrime = new double[n];
      for (int i = 0; i < n; i++)
      {
        yPrime[i] = y[i] - minimum;
      }

      // double integrate to find the "first moment"
      double integral = 0;
      for (int i = 0; i < n - 1; i++)
      {
        // Trapezoid-like sum over the x spacing; the ordering of x sets the sign of the area.
        integral += (x[i + 1] - x[i]) * (yPrime[i] + yPrime[i + 1] / 2);
      }

      // don't want to risk dividing by zero (we're happy using any arbitrary value)
      if (integral == 0)
      {
        integral = 1.0;
      }

      double[] yNormalized = new double[n];
      for (int i = 0; i < n; i++)
      {
        // Normalising by the area turns the baseline-subtracted data into weights for the moment
        // sums.
        yNormalized[i] = yPrime[i] / integral;
      }

      // now take the "zeroth" moment
      double zeroMoment = 0;
      for (int i = 0; i < n; i++)
      {
        zeroMoment += yNormalized[i];
      }

      // don't want to risk dividing by zero (we're happy using any arbitrary value)
      if (zeroMoment == 0)
      {
        zeroMoment = 1.0;
      }

      // calcualte the mean
      mean = 0;
      for (int i = 0; i < n; i++)
      {
        // Weighted mean of x; the zeroth moment corrects for the weights not summing to one.
        mean += x[i] * yNormalized[i] / zeroMoment;
      }

      // now calculate the variance
      double variance = 0;
      for (int i = 0; i < n; i++)
      {
        variance += yNormalized[i] * (x[i] - mean) * (x[i] - mean);
      }

      // sigma = sqrt(variance)
      sigma = Math.Sqrt(variance / zeroMoment);

      // return all essential paramteres (ynot, amp, mean, sigma) as an array
      return new[] { ynot, amp, mean, sigma };
    }
  }

  /// <summary>
  /// Gaussian Fit Functor class (IFunctor)
  /// </summary>
  public class GaussianFitFunctor : IFunctor
  {
    /// <summary>
    /// Estimated value for index i is the Gaussian at x[i]; the index must be valid for xdata.
    /// </summary>
    private double[] x;
    private double a;
    private double m;  
    private double s;
    private double y;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="xdata">X data.</param>
    /// <param name="amp">Amplitude.</param>
    /// <param name="mean">Mean.</param>
    /// <param name="sigma">Sigma.</param>
    /// <param name="yNot">Y intercept.</param>
    public GaussianFitFunctor(double[] xdata, double amp, double mean, double sigma, double yNot)
    {
      x = xdata;
      a = amp;
      m = mean;
      s = sigma;
      y = yNot;
    }

    #region IFunctor Members

    /// <summary>
    /// getEstimatedValue method
    /// returns the estimated value on the Gaussian curve as computed by the Gaussian equation.
    /// </summary>
    /// <param name="index">Index of x.</param>
    /// <returns>Estimated value.</returns>
    public double getEstimatedValue(int index)
    {
      return GaussianFitter.Gaussian(x[index], y, a, m, s);
    }

    #endregion
  }

  /// <summary>
  /// Contains output from a gaussian fit
  /// </summary>
  public class GaussianFitResult
  {
    /// <summary>
    /// Number of iterations performed.
    /// </summary>
    public int NumIterations;

    /// <summary>
    /// Y-intercept parameter.
    /// </summary>
    public double Ynot;

    /// <summary>
    /// Amplitude parameter.
    /// </summary>
    public double Amp;

    /// <summary>
    /// Mean parameter.
    /// </summary>
    public double Mean;

    /// <summary>
    /// Sigma parameter.
    /// </summary>
    public double Sigma;

    /// <summary>
    /// R2A value.
    /// </summary>
    public double R2A;
  }
}
