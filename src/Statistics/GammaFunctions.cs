/*
 * Special functions for the statistics classes: igam and igamc compute the regularized lower and
 * upper incomplete gamma functions, and lgam the log of the gamma function. igam sums a power
 * series for small x and igamc a continued fraction for large x, each handing the other region to
 * its partner as one minus the partner's value, and both scale by the prefactor exp(a ln x − x −
 * lgam(a)). polevl and p1evl evaluate the polynomials lgam uses for its rational approximation and
 * its asymptotic correction.
 */
using System;

namespace Rendario.Statistics
{
    /// <summary>
    /// Port of boost dist.cpp from C++.
    /// Limitations include degrees of freedom less than 100,000.
    /// </summary>
    static class GammaFunctions
    {
        /// <summary>
        /// MACHEP is the relative size below which both iterations stop.
        /// </summary>
        private const double MACHEP = 1.11022302462515654042E-16;
        private const double MAXLOG = 7.09782712893383996732E2;     /* log(MAXNUM) */
        private const double LOGPI = 1.14472988584940017414;
        private const double MAXLGM = 2.556348e305;
        private const double LS2PI = 0.91893853320467274178;

        /** Computes the normalised complemented incomplete gamma function.
         *
         * Given two arguments a and x it computes:
         * 
         *
         * @param a The \f$a\f$ parameter.
         * @param x The x parameter.
         * @returns The function value.
         * @throws ArithmeticException Thrown if x is less than zero or a is zero or less.
         */
        public static double igamc(double a, double x)
        {
            // big and biginv rescale the continued-fraction terms before they overflow; scaling
            // numerators and denominators alike leaves their ratio unchanged.
            double big = 4.503599627370496e15;
            double biginv = 2.22044604925031308085e-16;
            
            // Unlike igam, x = 0 is not handled first here, so igamc(a, 0) with a > 0 goes through
            // 1 − igam and yields 1.
            if ((x < 0) || (a <= 0))
            {
                throw new ArithmeticException(string.Format("igamc: Invalid igamc arguments", a, x));
            }

            // For x < 1 or x < a the series in igam converges faster, so its complement is
            // returned; igam hands back only when x > 1 and x > a, so the two never recurse into
            // each other endlessly.
            if ((x < 1.0) || (x < a))
                return 1.0 - igam(a, x);

            // ax is the log of the prefactor x^a e^−x / Γ(a); below −MAXLOG the result is returned
            // as 0 without calling Math.Exp.
            var ax = a * Math.Log(x) - x - lgam(a);
            if (ax < -MAXLOG)
                return 0.0;

            ax = Math.Exp(ax);
            double yc, r, tt2;
            // These seed the two previous convergents pkm2/qkm2 and pkm1/qkm1; each pass derives
            // the next by the three-term recurrence pk = pkm1·z − pkm2·yc.
            var t = 1.0 - a;
            var z = x + t + 1.0;
            double c = 0.0;
            double pkm2 = 1.0;
            double qkm2 = x;
            double pkm1 = x + 1.0;
            double qkm1 = z * x;
            var ans = pkm1 / qkm1;
            do
            {
                c += 1.0;
                t += 1.0;
                z += 2.0;
                yc = t * c;
                var pk = pkm1 * z - pkm2 * yc;
                var qk = qkm1 * z - qkm2 * yc;
                // A zero denominator skips the update and forces another pass by setting tt2 to 1.
                if (qk != 0)
                {
                    r = pk / qk;
                    tt2 = Math.Abs((ans - r) / r);
                    ans = r;
                }
                else
                    tt2 = 1.0;

                pkm2 = pkm1;
                pkm1 = pk;
                qkm2 = qkm1;
                qkm1 = qk;
                if (Math.Abs(pk) > big)
                {
                    pkm2 *= biginv;
                    pkm1 *= biginv;
                    qkm2 *= biginv;
                    qkm1 *= biginv;
                }
            } while (tt2 > MACHEP);

            // The loop ended once successive convergents differed by at most MACHEP relative to
            // the newest; the fraction times the prefactor is the upper tail.
            return ans * ax;
        }


        /** Computes the normalised incomplete gamma function.
         *
         * Given two arguments a and x it computes:
         * \f[ \mbox{igam}(a,x)=\frac{\int_{0}^{x} e^{-t}t^{a-1} dt}{\int_{0}^{\infty} e^{-t}t^{a-1} dt} \f]
         *
         * It can be used to obtain the probability that the gamma distributed
         * random variable is lass than or equal to x for shape parameter \f$a\f$.
         *
         * @param a The \f$a\f$ paramater.
         * @param x The x parameter.
         * @returns The function value.
         * @throws ArithmeticException Thrown if x is less than zero or a is zero or less.
         */
        public static double igam(double a, double x)
        {
            // x = 0 returns before the argument checks, so even an invalid a gives 0 there.
            if (x == 0.0)
                return 0.0;

            if ((x < 0.0) || (a <= 0.0))
            {
                throw new ArithmeticException(string.Format("igam: Invalid igam arguments", a, x));
            }

            // Large x is handed to the continued fraction in igamc.
            if ((x > 1.0) && (x > a))
                return 1.0 - igamc(a, x);

            var ax = a * Math.Log(x) - x - lgam(a);
            if (ax < -MAXLOG)
                return 0.0;

            ax = Math.Exp(ax);
            // The series sums x^n / ((a+1)(a+2)…(a+n)) starting from 1 and stops when the latest
            // term adds less than MACHEP relative to the total; dividing by a supplies the 1/a of
            // the first term.
            double r = a;
            double term = 1.0;
            var ans = 1.0;
            do
            {
                r += 1.0;
                term *= x / r;
                ans += term;
            } while (term / ans > MACHEP);

            return ans * ax / a;
        }

        /**  Computes the natural logarithm of an argument's complete gamma function.
         *
         * Computes the natural logarithm of the complete gamma function for the given argument.
         *
         * @param x The argument.
         * @returns The function value.
         * @throws ArithmeticException Thrown on overflow.
         */
        public static double lgam(double x)
        {
            // Coefficients for the Stirling correction (A) and for the ratio B/C used once the
            // argument is shifted into [2, 3); the tables are rebuilt on every call.
            var A = new double[5];
            A[0] = 8.11614167470508450300E-4;
            A[1] = -5.95061904284301438324E-4;
            A[2] = 7.93650340457716943945E-4;
            A[3] = -2.77777777730099687205E-3;
            A[4] = 8.33333333333331927722E-2;

            var B = new double[6];
            B[0] = -1378.25152569120859100;
            B[1] = -38801.6315134637840924;
            B[2] = -331612.992738871184744;
            B[3] = -1162370.97492762307383;
            B[4] = -1721737.00820839662146;
            B[5] = -853555.664245765465627;

            var C = new double[6];
            C[0] = -351.815701436523470549;
            C[1] = -17064.2106651881159223;
            C[2] = -220528.590553854454839;
            C[3] = -1139334.44367982507207;
            C[4] = -2532523.07177582951285;
            C[5] = -2018891.41433532773231;

            // Infinities are returned unchanged.
            if (double.IsInfinity(x))
                return x;

            double q, w, p, z;
            // Arguments below −34 use the reflection formula Γ(x)Γ(1−x) = π / sin(πx), written as
            // LOGPI − log(q·sin(πz)) − lgam(q) with q = −x; a negative integer is a pole and
            // throws.
            if (x < -34.0)
            {
                q = -x;
                w = lgam(q);
                p = Math.Floor(q);
                if (p == q)
                {
                    throw new ArithmeticException("lgam: Overflow");
                }
                // z becomes the distance from q to the nearest integer, at most 0.5, so sin(πz)
                // stays positive and its magnitude matches the sine at q.
                z = q - p;
                if (z > 0.5)
                {
                    p += 1.0;
                    z = p - q;
                }
                z = q * Math.Sin(Math.PI * z);

                if (z == 0.0)
                {
                    throw new ArithmeticException("lgam: Overflow");
                }

                z = LOGPI - Math.Log(z) - w;
                return z;
            }

            // Between −34 and 13 the recurrence Γ(u+1) = uΓ(u) moves the argument into [2, 3),
            // collecting factors in z; e.g. x = 4.5 multiplies z by 3.5 and 2.5, leaving u = 2.5,
            // and the result is log 8.75 plus the rational term at 0.5.
            if (x < 13.0)
            {
                z = 1.0;
                p = 0.0;
                var u = x;
                while (u >= 3.0)
                {
                    p -= 1.0;
                    u = x + p;
                    z *= u;
                }
                // Arguments below 2 divide instead; reaching u = 0 means x was zero or a negative
                // integer, a pole, so it throws.
                while (u < 2.0)
                {
                    if (u == 0.0)
                    {
                        throw new ArithmeticException("lgam: Overflow");
                    }
                    z /= u;
                    p += 1.0;
                    u = x + p;
                }
                // The sign is dropped, so negative arguments yield log|Γ(x)|.
                if (z < 0.0)
                    z = -z;

                // Γ(2) = 1, so an argument landing exactly on 2 needs only log z.
                if ((u == 2.0))
                {
                    return Math.Log(z);
                }
                // Subtracting 2 turns x + p into u − 2, the offset in [0, 1) at which B/C is
                // evaluated.
                p -= 2.0;
                x = x + p;
                p = x * polevl(x, B, 5) / p1evl(x, C, 6);
                return (Math.Log(z) + p);
            }

            // Larger arguments throw instead of returning a value.
            if (x > MAXLGM)
            {
                throw new ArithmeticException("lgam: Overflow");
            }

            // From 13 up the Stirling series is used; past 1e8 the correction is skipped, from
            // 1000 a three-term correction in 1/x² is written inline, and below that polevl uses
            // table A.
            q = (x - 0.5) * Math.Log(x) - x + LS2PI;
            if (x > 1.0e8)
                return q;

            p = 1.0 / (x * x);
            if (x >= 1000.0)
                q += ((7.9365079365079365079365e-4 * p - 2.7777777777777777777778e-3) * p + 0.0833333333333333333333) / x;
            else
                q += polevl(p, A, 4) / x;

            return q;
        }


        /// <summary>
        /// Evaluate polynomial of degree N
        /// </summary>
        /// <param name="x">input value.</param>
        /// <param name="coef">coefficients.</param>
        /// <param name="N"></param>
        /// <returns>evaluations</returns>
        private static double polevl(double x, double[] coef, int N)
        {
            // Horner's rule with coef[0] as the leading coefficient and N + 1 coefficients read;
            // e.g. polevl(x, {a, b, c}, 2) = (a·x + b)·x + c.
            double ans = coef[0];
            for (int i = 1; i <= N; i++)
                ans = ans * x + coef[i];
            return ans;
        }

        /// <summary>
        /// Evaluate polynomial of degree N
        /// </summary>
        /// <param name="x">input value.</param>
        /// <param name="coef">coefficients.</param>
        /// <param name="N"></param>
        /// <returns>evaluations</returns>
        private static double p1evl(double x, double[] coef, int N)
        {
            // Like polevl but with an implied leading coefficient of 1, so only N coefficients are
            // read; e.g. p1evl(x, {b, c}, 2) = (x + b)·x + c.
            double ans = x + coef[0];
            for (int i = 1; i < N; i++)
                ans = ans * x + coef[i];
            return ans;
        }
    }
}
