/*
 * Gives upper-tail p-values of the chi-square distribution through the regularized incomplete
 * gamma function in GammaFunctions, plus thin wrappers for the complete and incomplete gamma
 * functions.
 */
using System;

namespace Rendario.Statistics
{
    /// <summary>
    /// Implements the Incomplete Gamma Function ported from boost C++ library.
    /// </summary>
    [Serializable]
    public class ChiSquareDistribution
    {
        private bool mMaxAccuracy;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="maxAccuracy"></param>
        public ChiSquareDistribution(bool maxAccuracy = false)
        {
            mMaxAccuracy = maxAccuracy;
        }

        /// <summary>
        /// Computes the ChiSqr distribution p value.
        /// </summary>
        /// <param name="Dof">Degrees of freedom.</param>
        /// <param name="Cv">Chi squared.</param>
        /// <returns>P value.</returns>
        /// <exception cref="System.ArithmeticException">Unable to complete P value.</exception>
        public double ChiSqrPValue(int Dof, double Cv)
        {
            const int LOW_DOF = 2;
            
            // A negative chi-square or fewer than one degree of freedom returns 0.0 instead of
            // throwing.
            if (Cv < 0.0 || Dof < 1.0)
                return 0.0;

            // The chi-square CDF with k degrees of freedom at x equals the regularized lower
            // incomplete gamma P(k/2, x/2), so both inputs are halved.
            var newDof = Dof * 0.5;
            var newCv = Cv * 0.5;
            // With two degrees of freedom the tail has the closed form exp(−x/2); e.g. Cv = 2
            // gives exp(−1) ≈ 0.368.
            if (Dof == LOW_DOF)
                return Math.Exp(-1.0 * newCv);

            double result;
            result = GammaFunctions.igam(newDof, newCv);

            // A NaN or infinite result becomes ArithmeticException; Cv = 0 gives igam 0 and a
            // p-value of 1.
            if (double.IsNaN(result) || double.IsInfinity(result))
                throw new ArithmeticException(string.Format("Cannot compute P value because either degrees of Freedom: {0} or Chi Square: {1} is too high",
                    Dof, Cv));

            return 1.0 - GammaFunctions.igam(newDof, newCv);
        }
 
        /// <summary>
        /// Computes the complete gamma fucntion.
        /// </summary>
        /// <param name="N">The input value.</param>
        /// <returns>Calculated value.</returns>
        public double Gamma(double N)
        {
            // Exponentiating lgam gives Γ(N) for positive N and |Γ(N)| for negative non-integers,
            // since lgam drops the sign.
            return Math.Exp(GammaFunctions.lgam(N));
        }

        /// <summary>
        /// Computes the  incomplete gamma function.
        /// </summary>
        /// <param name="N">N input value.</param>
        /// <param name="Z">The z input value.</param>
        /// <returns>Computed value.</returns>
        public double IncompleteGamma(double N, double Z)
        {
            return GammaFunctions.igam(N, Z);
        }
    }
}
