using System;
using Rendario.LinearAlgebra;

namespace Rendario.LsqFitters
{
  /// <summary>
  /// helper class used to do the polynomial fit implementation.
  /// </summary>
  public class PolynomialFunctor: IFunctor
  {
    private double[] mCoeff;
    private Vector mXData;

    /// <summary>
    /// Construct a PolynomialFunctor with the specified values.
    /// </summary>
    /// <param name="xData">X values.</param>
    /// <param name="coeff">Coefficients.</param>
    public PolynomialFunctor(Vector xData, double[] coeff)
    {
      mCoeff = coeff;
      mXData = xData;
    }

    #region IFunctor Members
    /// <summary>
    /// getEstimatedValue - returns a computed polynomial value for
    /// polynomial values stored in mCoeff, and x values stored in mXData.
    /// </summary>
    /// <param name="index">Index of value to return.</param>
    /// <returns>Computed polynomial value.</returns>
    public double getEstimatedValue(int index)
    {
      double valA = 0;

      // calculate the answer for the particular index point.
      for (int i = 0; i < mCoeff.Length; i++)
      {
        // Coefficients are stored highest power first, so index i pairs with mCoeff[Length-1-i].
        valA += (Math.Pow(mXData[index], i) * (mCoeff[mCoeff.Length - 1 - i]));
      }

      return valA;
    }
    #endregion
  }
}
