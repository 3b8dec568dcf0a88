namespace Rendario.LsqFitters
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using Rendario.AppliedMath;
  using LinearAlgebra;

  /// <summary>
  /// This is a class for fitting an nth-degree polynomial to a set of data points.
  /// </summary>
  public class PolynomialFitter
  {

    /// <summary>
    /// This method is used to fit a polynomial of a certain degree to a set of data points (as Points).
    /// </summary>
    /// <param name="data">List of data points to fit.</param>
    /// <param name="degree">The degree to fit to the list of data points.</param>
    /// <returns>Array containing the fitted polynomial's coefficients. The term with the highest degree (indicated by the first element)
    ///as resulted in the first element in the returned array.</returns>
    public double[] FitThePolynomial(List<Point> data, int degree)
    {
      List<PointF> tlist = new List<PointF>(data.Count);
      foreach (Point p in data)
      {
        tlist.Add(new PointF(p.X, p.Y));
      }
      return FitThePolynomial(tlist, degree);
    }
    /// <summary>
    /// This method is used to fit a polynomial of a certain degree to a set of data points (as PointFs).
    /// </summary>
    /// <param name="data">List of data points to fit.</param>
    /// <param name="degree">The degree to fit to the list of data points.</param>
    /// <returns>Array containing the fitted polynomial's coefficients. The term with the highest degree (indicated by the first element)
    ///as resulted in the first element in the returned array.</returns>
    public double[] FitThePolynomial(List<PointF> data, int degree)
    {
      // The degree + 1 coefficients need at least degree + 1 points for a unique fit.
      if (data.Count <= degree)
      {
        throw new ArithmeticException(String.Format("There must be at least {0} data points, for a degree {1} fit", degree + 1, degree));
      }

      // set up the matrices
      int m = data.Count;

      // first create the coefficient matrix
      Matrix A = new Matrix(m, degree + 1);

      Vector B = new Vector(m);



      // create the coefficient matrix.
      for (int i = 0; i < m; i++) // down the matrix
      {
        for (int j = 0; j <= degree; j++) // across the matrix
        {
          // Columns run from x^degree down to x^0, so the first coefficient returned belongs to
          // the highest power.
          A[i][j] = Math.Pow(data[i].X, degree - j);
        }
        B[i] = data[i].Y;

      }


      LeastSquaresFit lsfSolver = new LeastSquaresFit(A);

      return lsfSolver.Solve(B).ToArray();

    }
  }
}
