namespace Rendario.LsqFitters
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using Rendario.AppliedMath;
  using Rendario.LinearAlgebra;
  #region EllipseFitter
  /// <summary>
  /// Class for fitting an ellipse to a group of points.
  /// </summary>
  [System.Serializable]
  public class EllipseFitter
  {


    /// <summary>
    /// Method for fitting an ellipse to points using a Monte Carlo approach.
    /// </summary>
    /// <param name="ellipsePoints">List of points that are on the ellipse's edge, called the ellipse's "figure."
    /// This is all the points that could possibly lie along the ellipses edge, and it is expected to be larger than the number of Monte Carlo trials.</param>
    /// <param name="mcTrials">The number of Monte Carlo tirals to offer.</param>
    /// <param name="plotscale">The ?scale factor between the center of the ellipse and the semi-major axis.</param>
    /// <param name="plotrange">The ?number of data points to plot.</param>
    /// <returns>The 6 conic coefficients that make up the fit to an ellipse.</returns>
    public double[] FitTheEllipseMC(List<Point> ellipsePoints, int mcTrials, int plotscale, int plotrange)
    {
      // One accumulator per conic coefficient; cells are indexed by the rounded pair of axis
      // lengths.
      int[,] votes = new int[plotrange, plotrange];
      double[,] a = new double[plotrange, plotrange];
      double[,] b = new double[plotrange, plotrange];
      double[,] c = new double[plotrange, plotrange];
      double[,] d = new double[plotrange, plotrange];
      double[,] f = new double[plotrange, plotrange];
      double[,] g = new double[plotrange, plotrange];

      // The loop below runs while count <= 6, so each trial collects seven distinct points, not
      // six.
      int numMCpoints = 6;
      Random rnd1 = new Random();

      // get Monte Carlo points from the ellipse 'figure'
      for (int mcCount = 0; mcCount < mcTrials; mcCount++)
      {
        // get a collection of MC points, the same size as the number of points to fit to.
        int randomMCPointCount = 0;
        // The set keeps the sampled points distinct. If the input has fewer than seven distinct
        // points, this loop never ends.
        HashSet<Point> randomMCPoints = new HashSet<Point>();
        while (randomMCPointCount <= numMCpoints)
        {
          // select a random point.
          Point randomPoint = ellipsePoints[rnd1.Next(0, ellipsePoints.Count)];
          if (!randomMCPoints.Contains(randomPoint))
          {
            randomMCPoints.Add(randomPoint);
            randomMCPointCount++;
          }
        }
        // convert the set of points into a list
        List<Point> monteCarloPoints = new List<Point>(randomMCPoints);
        // fit the correct number of points to the ellipse
        double[] vote = FitTheEllipse(monteCarloPoints);
        EllipseParameters coefficientsEllipseParms = EllipseFitHelper.GetEllipseParameters(vote[0], vote[1], vote[2], vote[3], vote[4], vote[5]);

        {
          // convert the values of the two axes into a single index on a 2D array to tally 'votes'
          int x, y;
          // Axis lengths are scaled by plotscale and rounded to a cell index. NaN axis lengths
          // cast to an unspecified int and usually fall outside the grid.
          y = (int)((coefficientsEllipseParms.AxisB / plotscale) + 0.5);
          x = (int)((coefficientsEllipseParms.AxisA / plotscale) + 0.5);
          // deposit vote elements into the voting arrays
          if ((x >= 0 && x < plotrange) && (y >= 0 && y < plotrange))
          {
            votes[x, y]++;
            a[x, y] += vote[0];
            b[x, y] += vote[1];
            c[x, y] += vote[2];
            d[x, y] += vote[3];
            f[x, y] += vote[4];
            g[x, y] += vote[5];
          }
        }
      } // end generating points

      // pass array to the peak finder
      int inMax = 0; // holds the maximum number of votes found for one particular point
      int indexMaxX = 0; // keeps track of the x location
      int indexMaxY = 0; // keeps track of the y location
      for (int x = 0; x < plotrange; x++)
      {
        for (int y = 0; y < plotrange; y++)
        {
          // Strict '>' keeps the first cell found with the highest count. If nothing voted, inMax
          // stays zero and the averages below are NaN.
          if (votes[x, y] > inMax)
          {
            inMax = votes[x, y];
            indexMaxX = x;
            indexMaxY = y;
          }
        }
      }

      double aFit, bFit, cFit, dFit, fFit, gFit;
      // take the average of all points with the maximum number of votes; use these conic coefficients to draw a fit
      aFit = a[indexMaxX, indexMaxY] / inMax;
      bFit = b[indexMaxX, indexMaxY] / inMax;
      cFit = c[indexMaxX, indexMaxY] / inMax;
      dFit = d[indexMaxX, indexMaxY] / inMax;
      fFit = f[indexMaxX, indexMaxY] / inMax;
      gFit = g[indexMaxX, indexMaxY] / inMax;

      return new[] { aFit, bFit, cFit, dFit, fFit, gFit };
    }

    /// <summary>
    /// Finds the conic coefficients that fit an ellipse to a set of points.
    /// </summary>
    /// <param name="ellipsePoints">List of points that fall along the ellips's border, which is called a figure.</param>
    /// <returns>A 6 element array containing the conic coefficient (a,b,c,d,e,f) that are a best fit to the ellipse.</returns>
    public double[] FitTheEllipse(List<Point> ellipsePoints)
    {
      // create the equation of the best fit ellipse that will pass through those six points... create a D matrix
      Matrix D = new Matrix(ellipsePoints.Count, 6);

      // create D Matrix
      for (int row = 0; row < ellipsePoints.Count; row++)
      {
        // Each row is the conic design row [x², xy, y², x, y, 1] for one point.
        D[row][0] = ellipsePoints[row].X * ellipsePoints[row].X;
        D[row][1] = ellipsePoints[row].X * ellipsePoints[row].Y;
        D[row][2] = ellipsePoints[row].Y * ellipsePoints[row].Y;
        D[row][3] = ellipsePoints[row].X;
        D[row][4] = ellipsePoints[row].Y;
        D[row][5] = 1;
      }
      // Products are formed in int arithmetic before going into the matrix, so very large pixel
      // coordinates can overflow.
      return FitTheEllipse(D);
    }

    /// <summary>
    /// Fits the conic coefficients that describe an ellipse to a set of points.
    /// </summary>
    /// <param name="ellipsePoints">List of points that fall along the ellips's border, which is called a figure.</param>
    /// <returns>A 6 element array containing the conic coefficient (a,b,c,d,e,f) that are a best fit to the ellipse.</returns>
    public double[] FitTheEllipse(List<PointF> ellipsePoints)
    {
      // create the equation of the best fit ellipse that will pass through those six points... create a D matrix
      Matrix D = new Matrix(ellipsePoints.Count, 6);

      // create D Matrix
      for (int row = 0; row < ellipsePoints.Count; row++)
      {
        D[row][0] = ellipsePoints[row].X * ellipsePoints[row].X;
        D[row][1] = ellipsePoints[row].X * ellipsePoints[row].Y;
        D[row][2] = ellipsePoints[row].Y * ellipsePoints[row].Y;
        D[row][3] = ellipsePoints[row].X;
        D[row][4] = ellipsePoints[row].Y;
        D[row][5] = 1;
      }
      return FitTheEllipse(D);
    }



    /// <summary>
    /// Fits a four-point ellipse to the collection of points.
    /// </summary>
    /// <param name="ellipsePoints">List of points that fall along the ellips's border, which is called a figure.</param>
    /// <param name="Origin">The point to to an origin to the set of points.</param>
    /// <returns>A 6 element array containing the conic coefficient (a,b,c,d,e,f) that are a best fit to the ellipse.</returns>
    public double[] FitTheEllipse(List<Point> ellipsePoints, Point Origin)
    {
      Matrix D;

      // using the origin as a selector, switch between equations and create the appropriate 
      // matrix D
      D = new Matrix(ellipsePoints.Count, 4);

      // take each point from the list, subtract out the origin, then dump it into a D matrix
      for (int row = 0; row < ellipsePoints.Count; row++)
      {
        // version for x1, y1 elements
        double x, y;
        // Coordinates are taken relative to Origin, and the linear x and y terms are left out.
        // This forces a conic centred on Origin with four unknowns.
        x = ellipsePoints[row].X - Origin.X;
        y = ellipsePoints[row].Y - Origin.Y;
        D[row][0] = x * x;
        D[row][1] = x * y;
        D[row][2] = y * y;
        D[row][3] = 1;
      }
      return FitTheEllipse(D);
    }




    /// <summary>
    /// Fits a four-point ellipse to the collection of points.
    /// </summary>
    /// <param name="ellipsePoints">List of points that fall along the ellips's border, which is called a figure.</param>
    /// <param name="Origin">The point to to an origin to the set of points.</param>
    /// <returns>A 6 element array containing the conic coefficient (a,b,c,d,e,f) that are a best fit to the ellipse.</returns>
    public double[] FitTheEllipse(List<PointF> ellipsePoints, PointF Origin)
    {
      Matrix D;

      // using the origin as a selector, switch between equations and create the appropriate 
      // matrix D
      D = new Matrix(ellipsePoints.Count, 4);

      // take each point from the list, subtract out the origin, then dump it into a D matrix
      for (int row = 0; row < ellipsePoints.Count; row++)
      {
        // version for x1, y1 elements
        double x, y;
        x = ellipsePoints[row].X - Origin.X;
        y = ellipsePoints[row].Y - Origin.Y;
        D[row][0] = x * x;
        D[row][1] = x * y;
        D[row][2] = y * y;
        D[row][3] = 1;
      }
      return FitTheEllipse(D);
    }




    /// <summary>
    /// Fits conic coefficients to a set of points.
    /// </summary>
    /// <param name="D">D is a Nx6 or a Mx4 matrix of point values depending on the equation of the conic section that is appropriate.</param>
    /// <returns>A 6 element array containing the conic coefficient (a,b,c,d,e,f) that are a best fit to the ellipse.</returns>
    public double[] FitTheEllipse(Matrix D)
    {
      // Fit the equation to say that the ellipse is such that 4ac - b^2 = 1

      // create the constraint matrix, S
      Matrix S = new Matrix(D.Columns(), D.Columns());

      S[0][2] = 2;
      S[1][1] = -1;
      S[2][0] = 2;

      // solve the generalized eigensystem
      LinearSystemSolver inverter = new LinearSystemSolver(D.Transpose() * D);
      // Solves the generalized eigenproblem through inv(DᵀD)·S; DᵀD must be invertible, so the
      // points need to span all columns.
      EigenSolver eig = new EigenSolver(inverter.Inverse() * S);

      Vector eigenValues = eig.GetRealEigenValues();
      Matrix eigenvectors = eig.GetEigenVectors();

      // The first eigenvector column is taken. This assumes the solver orders the wanted
      // eigenvector first.
      if (eigenValues.Count == 6)
      {
        // return the coefficient associated with the eigenvector associated with the single positive eigenvalue
        return new[] { eigenvectors[0][0], eigenvectors[1][0], eigenvectors[2][0], eigenvectors[3][0], eigenvectors[4][0], eigenvectors[5][0] };
      }
      else if (eigenValues.Count == 4)
      {
        // The 4-column form has no linear terms, so d and e are returned as zero to keep the
        // six-element layout.
        return new[] { eigenvectors[0][0], eigenvectors[1][0], eigenvectors[2][0], 0, 0, eigenvectors[3][0] };
      }
      else
      {
        throw new InvalidOperationException("Ellipse fitter must have a Nx4 or Nx6 matrix");
      }
    }

  }
  #endregion

  #region EllipseFitHelper

  /// <summary>
  /// Helper class for finding an ellipse's paramters, given a set of conic coefficients.
  /// </summary>
  public static class EllipseFitHelper
  {

    /// <summary>
    /// Reveals the ellipse parameters (centers and axis lengths) given the ellipse's conic coefficient equations.
    /// </summary>
    /// <param name="a">Conic coefficient.</param>
    /// <param name="b">Conic coefficient.</param>
    /// <param name="c">Conic coefficient.</param>
    /// <param name="d">Conic coefficient.</param>
    /// <param name="f">Conic coefficient.</param>
    /// <param name="g">Conic coefficient.</param>
    /// <returns>A structure containing the ellipse parameters.</returns>
    public static EllipseParameters GetEllipseParameters(double a, double b, double c, double d, double f, double g)
    {
      // Converts the general conic a x² + b xy + c y² + d x + f y + g = 0 into centre, axis
      // lengths and angle.
      EllipseParameters returnValue = new EllipseParameters();

      // The formulas below use the half-coefficient form, so b, d and f are halved here.
      // Coefficients holds these halved values.
      b /= 2;
      d /= 2;
      f /= 2;

      // The centre is undefined when b² - ac = 0, which is the parabolic case.
      returnValue.CenterX = ((c * d) - (b * f)) / ((b * b) - (a * c));
      returnValue.CenterY = ((a * f) - (b * d)) / ((b * b) - (a * c));

      returnValue.Coefficients = new[] { a, b, c, d, f, g };

      double num = 2 * ((a * f * f) + (c * d * d) + (g * (b * b)) - (2 * b * d * f) - (a * c * g));
      double denom1 = (b * b - a * c) * (Math.Sqrt((a - c) * (a - c) + 4 * (b * b)) - (a + c));
      double denom2 = (b * b - a * c) * (-Math.Sqrt((a - c) * (a - c) + 4 * (b * b)) - (a + c));

      // If a equals c, no branch runs and AxisAngle keeps its default value.
      if (b == 0 && a < c)
      {
        returnValue.AxisAngle = 0;
      }
      else if (b == 0 && a > c)
      {
        returnValue.AxisAngle = 0.5 * Math.PI;
      }
      else if (b != 0 && a < c)
      {
        returnValue.AxisAngle = (0.5 * Math.Atan((2 * b) / (a - c)));
      }
      else if (b != 0 && a > c)
      {
        returnValue.AxisAngle = 0.5 * Math.PI + 0.5 * Math.Atan(2 * b / (a - c));
      }
      // The two semi-axes come from the two roots of the angle term. A NaN result here means the
      // coefficients do not describe a real ellipse.
      returnValue.AxisA = Math.Sqrt(num / denom1);
      returnValue.AxisB = Math.Sqrt(num / denom2);

      // Success is always set to true, even when the axes above are NaN.
      returnValue.Success = true;

      return returnValue;
    }


    #region TEST??????????????????????????????????????????????????????????
    /// <summary>
    /// figures out the perimeter of an ellipse given the axes and the degree of precision sought.
    /// </summary>
    /// <param name="a">semi-major axis</param>
    /// <param name="b">semi-minor axis</param>
    /// <param name="n">precision factor</param>
    /// <returns>ellipse perimeter</returns>
    static public double GetEllipsePerimeter(double a, double b, double n)
    {
      const double pi = Math.PI;

      // For a circle, k = (a - b)/(a + b) is zero and the perimeter reduces to 2πa.
      double k = (a - b) / (a + b);

      double summer = 1; // this will hold the sum of the series we'll be building for the perimeter

      var sqrt_pi_2 = Math.Sqrt(pi) / 2;
      var sqrt_pi = Math.Sqrt(pi);
      double fact = 1;

      double res;

      // Terms are added in powers of k², k², k⁴, and so on; n - 1 terms are added after the
      // leading 1.
      for (int i = 1; i < n; i++)
      {
        res = sqrt_pi_2 / (sqrt_pi * fact);
        summer = summer + (res * res) * Math.Pow(k, 2 * i);

        sqrt_pi *= -(2.0 / ((2.0 * i) - 1));
        fact *= i + 1;
      }

      summer = summer * (a + b) * Math.PI;

      return summer;
    }

    /// <summary>
    /// Determines the area of an ellipse, given its two semi axis.
    /// </summary>
    /// <param name="a">semi-major axis</param>
    /// <param name="b">semi-minor axis</param>
    /// <returns>ellipse area</returns>
    static public double GetEllipseArea(double a, double b)
    {

      return Math.PI * a * b;
    }


    #endregion






  }
  #endregion

  #region EllipseFunctor
  /// <summary>
  /// Helper class for implementaton of Least Squares values.
  /// </summary>
  public class EllipseFunctor : IFunctor
  {
    List<Point> mData;
    EllipseParameters ellipseParms;
    public EllipseFunctor(List<Point> data, EllipseParameters parms)
    {
      mData = data;
      ellipseParms = parms;
    }
    #region IFunctor Members

    /// <summary>
    /// Add the expected value of the corresponddig radius here.
    /// </summary>
    /// <param name="index">The index at which to find the matching point on the ellipse.</param>
    /// <returns>The value of the radius at the index point, which mirrors the measured value.</returns>
    public double getEstimatedValue(int index)
    {

      // Angle of the point about the centre, measured from the ellipse's rotated axis.
      var angle = Math.Atan2(mData[index].Y - ellipseParms.CenterY, mData[index].X - ellipseParms.CenterX) - ellipseParms.AxisAngle;
      // rotate angle by the axis angle
      return (ellipseParms.AxisB * ellipseParms.AxisA) / Math.Sqrt(Math.Pow(ellipseParms.AxisB * Math.Cos(angle), 2) + Math.Pow(ellipseParms.AxisA * Math.Sin(angle), 2));
    }

    #endregion

    #region IFunctor Members


    /// <summary>
    /// Returns the measured distance of each point from the ellipse center.
    /// </summary>
    /// <returns>Vector of measured radii.</returns>
    public Vector getMeasuredData()
    {
      Vector returnValue = new Vector(mData.Count);

      for (int i = 0; i < mData.Count; i++)
      {
        returnValue[i] = Math.Sqrt(Math.Pow(mData[i].X - ellipseParms.CenterX, 2) + Math.Pow(mData[i].Y - ellipseParms.CenterY, 2));
      }

      return returnValue;
    }

    #endregion
  }
  #endregion

}
