/*
 * Exercises the fitting and minimising routines on synthetic data whose answers are known: sampled
 * circles, a turned ellipse, an exact quadratic, a generated Gaussian, a line against four
 * measurements and a quadratic bowl. Helper builders make the inputs, and each fact compares the
 * result with the generating parameters within a tolerance. Further asserts expect exceptions for
 * too few points, a matrix of another width or bad search settings. Minimise keeps one counter in
 * its callback's closure, so a test can see how many error evaluations a search made and can
 * cancel it after a set count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rendario.AppliedMath;
using Rendario.LinearAlgebra;
using Rendario.LsqFitters;
using Rendario.NonLinearMinimizers;
using Xunit;

namespace Rendario.Tests
{
    public class FitterTests
    {
        /// <summary>
        /// Samples 36 points at steps of pi/18 rad (10 degrees), i from 0 to 35, so the circle is
        /// covered once. The float cast adds single-precision rounding, which is why the exact fit
        /// is only held to 4 decimals.
        /// </summary>
        private static List<PointF> CirclePoints(double x, double y, double radius)
        {
            return Enumerable.Range(0, 36)
                .Select(i => new PointF((float)(x + radius * Math.Cos(i * Math.PI / 18)), (float)(y + radius * Math.Sin(i * Math.PI / 18))))
                .ToList();
        }

        /// <summary>
        /// Integer points rounded from the ellipse with centre (50, 40), semi-axes 30 and 15, turned
        /// by 0.3 rad.
        /// </summary>
        private static List<Point> EllipsePoints()
        {
            var points = new List<Point>();
            // 72 samples at steps of pi/36 rad (5 degrees) around the ellipse, before rotation and
            // shift.
            for (int i = 0; i < 72; i++)
            {
                double t = i * Math.PI / 36;
                double x = 30 * Math.Cos(t), y = 15 * Math.Sin(t);
                // Rotates the axis-aligned point (x, y) by 0.3 rad and moves it to (50, 40), then
                // rounds it to whole pixels.
                var p = new Point((int)Math.Round(50 + x * Math.Cos(0.3) - y * Math.Sin(0.3)), (int)Math.Round(40 + x * Math.Sin(0.3) + y * Math.Cos(0.3)));
                // Rounding can put neighbouring samples on the same pixel, so a point already in
                // the list is skipped and every point appears once.
                if (!points.Contains(p))
                    points.Add(p);
            }
            return points;
        }

        /// <summary>
        /// Passes the six conic coefficients c[0] to c[5] in order, so the array needs at least six
        /// entries.
        /// </summary>
        private static EllipseParameters Parameters(double[] c)
        {
            return EllipseFitHelper.GetEllipseParameters(c[0], c[1], c[2], c[3], c[4], c[5]);
        }

        /// <summary>
        /// Checks the larger axis against 30 and the smaller against 15, so the test does not
        /// depend on which of AxisA or AxisB the helper reports as the longer one.
        /// </summary>
        private static void AssertAxes(EllipseParameters ellipse, double precision)
        {
            Assert.InRange(Math.Max(ellipse.AxisA, ellipse.AxisB), 30 - precision, 30 + precision);
            Assert.InRange(Math.Min(ellipse.AxisA, ellipse.AxisB), 15 - precision, 15 + precision);
        }

        [Fact]
        public void CircleFitFindsCentreAndRadius()
        {
            var fit = new CircleFitter().CircleFit(CirclePoints(10, -5, 20));
            Assert.Equal(10, fit.CenterX, 4);
            Assert.Equal(-5, fit.CenterY, 4);
            Assert.Equal(20, fit.Radius, 4);

            // The Monte Carlo variant gets the same exact points but is only held to within 0.5 of
            // each value.
            var monteCarlo = new CircleFitter().CircleFitMonteCarlo(CirclePoints(10, -5, 20), 500, 1, 100);
            Assert.InRange(monteCarlo.CenterX, 9.5, 10.5);
            Assert.InRange(monteCarlo.CenterY, -5.5, -4.5);
            Assert.InRange(monteCarlo.Radius, 19.5, 20.5);
            // The same call with the circle moved to (500, 500) is expected to throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new CircleFitter().CircleFitMonteCarlo(CirclePoints(500, 500, 20), 500, 1, 100));
        }

        [Fact]
        public void CircleFitNeedsEnoughPoints()
        {
            var points = CirclePoints(0, 0, 5).Take(3).ToList();
            // Two points are fewer than either circle fitter accepts, so both must throw.
            Assert.Throws<InvalidOperationException>(() => new CircleFitter().CircleFit(points.Take(2).ToList()));
            Assert.Throws<InvalidOperationException>(() => new CircleFitter().CircleFitMonteCarlo(points.Take(2).ToList(), 10, 1, 10));
        }

        [Fact]
        public void PolynomialFitReturnsHighestPowerFirst()
        {
            // x runs from -2 to 3 (six values) and y = 2x^2 - 3x + 1 is an exact integer, e.g. x =
            // -2 gives 15.
            var data = Enumerable.Range(-2, 6).Select(x => new Point(x, 2 * x * x - 3 * x + 1)).ToList();
            var coefficients = new PolynomialFitter().FitThePolynomial(data, 2);
            // Rounding to 9 decimals absorbs floating error, so the fit must return exactly 2, -3,
            // 1 with the x^2 coefficient first.
            Assert.Equal(new[] { 2.0, -3, 1 }, coefficients.Select(c => Math.Round(c, 9)));
            // Two points cannot fix three coefficients, and the fitter must throw
            // ArithmeticException.
            Assert.Throws<ArithmeticException>(() => new PolynomialFitter().FitThePolynomial(data.Take(2).ToList(), 2));
        }

        [Fact]
        public void GaussianFitFindsItsParameters()
        {
            var x = Enumerable.Range(0, 101).Select(i => (double)i).ToArray();
            // The arguments after x go, in order, to the fields asserted below: background 2,
            // amplitude 10, mean 50, sigma 8.
            var y = GaussianFitter.Gaussian(x, 2, 10, 50, 8);
            var fit = new GaussianFitter().PerformFit(x, y);
            Assert.Equal(2, fit.Ynot, 1);
            Assert.Equal(10, fit.Amp, 1);
            Assert.Equal(50, fit.Mean, 1);
            // Only the magnitude of Sigma is checked, so a fit that returns -8 also passes.
            Assert.Equal(8, Math.Abs(fit.Sigma), 1);
            // The data have no noise, so the adjusted R squared must be at least 0.999.
            Assert.InRange(fit.R2A, 0.999, 1);
            // Counts with a zero background give a zero first guess for it.
            var counts = GaussianFitter.Gaussian(x, 0, 100, 50, 8).Select(v => Math.Round(v)).ToArray();
            var counted = new GaussianFitter().PerformFit(x, counts);
            Assert.Equal(0, counted.Ynot, 1);
            Assert.Equal(50, counted.Mean, 1);
            // A zero sigma leaves the flat background.
            Assert.Equal(2, GaussianFitter.Gaussian(50, 2, 10, 50, 0));
        }

        [Fact]
        public void EllipseFitFindsCentreAndAxes()
        {
            var points = EllipsePoints();
            var fitter = new EllipseFitter();

            // The points are rounded to pixels, so the general fit is allowed one pixel of error
            // in the centre and each axis.
            var ellipse = Parameters(fitter.FitTheEllipse(points));
            Assert.InRange(ellipse.CenterX, 49, 51);
            Assert.InRange(ellipse.CenterY, 39, 41);
            AssertAxes(ellipse, 1);

            // Given (50, 40), the fitted conic has its centre at the origin to 9 decimals, so its
            // coefficients are relative to that point.
            var centred = Parameters(fitter.FitTheEllipse(points, new Point(50, 40)));
            Assert.Equal(0, centred.CenterX, 9);
            Assert.Equal(0, centred.CenterY, 9);
            AssertAxes(centred, 1);

            // The PointF overload must give the same centre as the Point overload, to 6 decimals.
            var floats = Parameters(fitter.FitTheEllipse(points.Select(p => (PointF)p).ToList()));
            Assert.Equal(ellipse.CenterX, floats.CenterX, 6);

            // The Monte Carlo ellipse fit is given a looser window of 2 pixels around the centre.
            var monteCarlo = Parameters(fitter.FitTheEllipseMC(points, 200, 1, 100));
            Assert.InRange(monteCarlo.CenterX, 48, 52);
            Assert.InRange(monteCarlo.CenterY, 38, 42);
        }

        [Fact]
        public void EllipseFitOfAMatrixOfOtherWidthThrows()
        {
            // A six-row matrix with five columns must be refused with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new EllipseFitter().FitTheEllipse(LinearAlgebraTests.MatrixOf(new double[,] { { 1, 2, 3, 4, 5 }, { 2, 1, 4, 3, 5 }, { 0, 1, 0, 1, 1 }, { 1, 0, 2, 0, 1 }, { 3, 3, 1, 1, 1 }, { 2, 5, 7, 1, 1 } })));
        }

        [Fact]
        public void EllipseHelperGivesCirclePerimeterAndArea()
        {
            // With both axes 3 the ellipse is a circle: the perimeter is 2 * pi * 3, about 18.85,
            // and the area is 9 * pi.
            Assert.Equal(2 * Math.PI * 3, EllipseFitHelper.GetEllipsePerimeter(3, 3, 10), 9);
            Assert.Equal(Math.PI * 9, EllipseFitHelper.GetEllipseArea(3, 3), 9);
        }

        [Fact]
        public void LsqErrorFigures()
        {
            // The functor gives x + 1 for x = 0..3, against measured values 2, 2, 4, 4.
            var functor = new PolynomialFunctor(LinearAlgebraTests.VectorOf(0, 1, 2, 3), new[] { 1.0, 1 });
            var measured = new[] { 2.0, 2, 4, 4 };
            // The residuals are 1, 0, 1, 0, so the SSE is 2.
            Assert.Equal(2, LsqError.GetSSE(functor, measured), 12);
            // 0.8 is the squared correlation of predictions 1, 2, 3, 4 with measurements 2, 2, 4,
            // 4: the covariance sum is 4, the variance sums are 5 and 4, and 16 / 20 = 0.8.
            Assert.Equal(0.8, LsqError.GetRSquared(functor, measured), 12);
            // 0.5 equals 1 - SSE / SST = 1 - 2 / 4, where SST is the spread of the measurements
            // around their mean of 3.
            Assert.Equal(0.5, LsqError.GetR2A(functor, measured), 12);
            // The RMSD is sqrt(SSE / n) = sqrt(2 / 4).
            Assert.Equal(Math.Sqrt(0.5), LsqError.GetRMSDError(functor, measured), 12);
            // The sum of (measured - predicted)^2 / predicted is 1/1 + 0 + 1/3 + 0 = 4/3.
            Assert.Equal(4.0 / 3, LsqError.GetChiSquared(functor, measured), 12);
        }

        /// <summary>
        /// Minimises (p0 - 1)^2 + (p1 + 2)^2, whose minimum is 0 at (1, -2). The search starts at
        /// (0, 0) with steps of 0.5, and abortAfter = int.MaxValue means it is never cancelled.
        /// </summary>
        private static SearchStatus Minimise(int maxIterations, int abortAfter, out int evaluations)
        {
            int count = 0;
            var search = new SearchNelderMead();
            search.Initialize(new[] { 0.0, 0 }, new[] { 0.5, 0.5 }, 1e-12, maxIterations, (double[] p, out double error, out bool cancel) =>
            {
                error = (p[0] - 1) * (p[0] - 1) + (p[1] + 2) * (p[1] + 2);
                // Counts every evaluation, and sets cancel on the evaluation that brings the count
                // to abortAfter.
                cancel = ++count >= abortAfter;
            });
            var status = search.DoSearch();
            // The count is copied out after DoSearch has returned, so it holds every evaluation
            // the search made.
            evaluations = count;
            return status;
        }

        [Fact]
        public void NelderMeadFindsTheMinimum()
        {
            int evaluations;
            var status = Minimise(5000, int.MaxValue, out evaluations);
            Assert.Equal(1, status.Parameters[0], 4);
            Assert.Equal(-2, status.Parameters[1], 4);
            // A real search needs at least 20 evaluations of the bowl, and must stay within the
            // iteration cap.
            Assert.InRange(evaluations, 20, 5000);
        }

        [Fact]
        public void NelderMeadStopsAtTheCapOrOnAbort()
        {
            int capped, aborted;
            // Reaching the cap of 10 iterations still reports Succeeded, with between 10 and 20
            // evaluations.
            Assert.Equal(ResultType.Succeeded, Minimise(10, int.MaxValue, out capped).Result1);
            Assert.InRange(capped, 10, 20);
            // Cancelling on the fifth evaluation must report Aborted, and the search may make at
            // most three more evaluations after that.
            Assert.Equal(ResultType.Aborted, Minimise(5000, 5, out aborted).Result1);
            Assert.InRange(aborted, 5, 8);
        }

        [Fact]
        public void NelderMeadRejectsZeroStepAndNoIterations()
        {
            CalculateErrorCallback callback = (double[] p, out double error, out bool cancel) => { error = 0; cancel = false; };
            // A zero step size must be rejected by Initialize itself, before any search.
            Assert.Throws<ArgumentException>(() => new SearchNelderMead().Initialize(new[] { 0.0 }, new[] { 0.0 }, 1e-6, 10, callback));
            // A maximum of zero iterations is rejected the same way.
            Assert.Throws<ArgumentException>(() => new SearchNelderMead().Initialize(new[] { 0.0 }, new[] { 1.0 }, 1e-6, 0, callback));
        }
    }
}
