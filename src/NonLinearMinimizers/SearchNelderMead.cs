/*
 * Minimizes a caller-supplied error function over n parameters with the Nelder–Mead downhill
 * simplex. Initialize copies the start point, per-parameter steps, tolerance, evaluation cap and
 * callback; DoSearch then builds and evaluates n + 1 vertices and lets amoeba reflect, expand,
 * contract or shrink the worst one until the spread of values falls below the tolerance, the cap
 * is reached or the callback asks to abort. Every evaluation passes through EvaluateFit, which
 * also updates the shared SearchStatus, and the lowest vertex of the final simplex is returned.
 */
using System;

namespace Rendario.NonLinearMinimizers
{
    /// <summary>
    /// DoSearch returns a copy of this struct, so later changes to the searcher's field do not
    /// reach the caller's value, though the Parameters array is shared.
    /// </summary>
    public struct SearchStatus
    {
        #region Properties

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        public ResultType Result1 { get; set; }

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        public double[] Parameters { get; set; }

        /// <summary>
        /// Gets or sets the number of iterations.
        /// </summary>
        /// <value>
        /// The number of iterations.
        /// </value>
        public int NumberOfIterations { get; set; }

        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        /// <value>
        /// The error.
        /// </value>
        public double Error { get; set; }
        #endregion
    }

    public class SearchNelderMead : ISearch
    {
        #region Class Variables

        private DateTime _startTime;

        /// <summary>
        /// Invoked by EvaluateFit with a parameter vector; it returns the error through its first
        /// out value and sets its second to request an abort.
        /// </summary>
        private CalculateErrorCallback _calculateFitErrorCallback;

        /// <summary>
        /// Gets the initial guess. ya[0..ndim-1] holds the first coordinate of the vertex; ya[ndim] is the value of the function at that vertex.
        /// </summary>
        /// <value>
        /// The initial guess.
        /// </value>
        double[] _initialGuess;

        /// <summary>
        /// A zero entry would make two vertices identical, so Initialize rejects it.
        /// </summary>
        double[] _delta;

        double _tolerance;

        /// <summary>
        /// Will contain the search result upon return.
        /// </summary>
        SearchStatus _sr;

        /// <summary>
        /// The number of evaluations.
        /// </summary>
        int nfunk;

        /// <summary>
        /// Keeps the convergence ratio defined when the best and worst values are both zero.
        /// </summary>
        private double TINY = 1.0e-10;
        /// <summary>
        /// Cap on the evaluation count nfunk, exposed as MaximumNumberOfIterations.
        /// </summary>
        private int NMAX = 5000;

        // for changing the size of the amoeba tehtrahedron
        private double alpha = -1;
        /// <summary>
        /// Contraction factor; alpha −1 reflects the worst vertex through the centroid of the
        /// others and gamma 2 expands twice as far, as worked out in amotry.
        /// </summary>
        private double beta = .5;
        private double gamma = 2;
        #endregion

        #region Callback
        /// <summary>
        /// Bound to EvaluateFit so every trial point in amoeba and amotry goes through its
        /// bookkeeping.
        /// </summary>
        private delegate double CalculateSSECallback(double[] parameters);
        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes the specified guess.
        /// </summary>
        /// <param name="initialGuess">start up values. ya[1..ndim] holds the first vertex in the multidimensional space; ya[1..ndim] is the initial guess.</param>
        /// <param name="delta">delta step values.</param>
        /// <param name="tolerance"></param>
        /// <param name="maxIterations"></param>
        /// <param name="calcFit">call back function.</param>
        public void Initialize(double[] initialGuess, double[] delta, double tolerance, int maxIterations, CalculateErrorCallback calcFit)
        {
            // Inputs are cloned, so later edits to the caller's arrays do not affect the search;
            // Initialize must run before DoSearch.
            _initialGuess = initialGuess.Clone() as double[];

            // Only zero steps are rejected; a negative step moves that vertex downward.
            for (int i = 0; i < delta.Length; i++)
            {
                if (delta[i] == 0.0)
                    throw new ArgumentException("Delta step values cannot be zero!");
            }

            _delta = delta.Clone() as double[];
            _tolerance = tolerance;
            _calculateFitErrorCallback = calcFit;
            MaximumNumberOfIterations = maxIterations;
        }

        /// <summary>
        /// Performs the search.
        /// </summary>
        /// <returns>search status.</returns>
        public SearchStatus DoSearch()
        {
            // Resetting _sr clears the count, abort flag and result of any earlier search.
            _sr = default(SearchStatus);
            _startTime = DateTime.Now;

            var nd = _initialGuess.Length;
            double[,] pp = new double[nd + 1, nd];
            double[] yy = new double[nd + 1];

            var ftol = _tolerance;

            // preparing initial simplex points and values
            for (int i = 0; i < nd + 1; i++)
            {
                // Row i adds _delta[i] to coordinate i and the last row, i = nd, is the unchanged
                // guess; e.g. guess (1, 1) with delta (0.1, 0.2) gives rows (1.1, 1), (1, 1.2) and
                // (1, 1).
                for (int j = 0; j < nd; j++)
                {
                    // vertices of simplex are identified with the columns of the matrix p[0..ndim][0..ndim-1]
                    if (i == j)
                        pp[i, j] = _initialGuess[j] + _delta[j];
                    else
                        pp[i, j] = _initialGuess[j];
                }
            }

            var innerCallback = new CalculateSSECallback(EvaluateFit);

            // These n + 1 evaluations count in NumberOfIterations but not in nfunk, which amoeba
            // resets to zero.
            for (int i = 0; i < nd + 1; i++)
            {
                var t = new double[nd];
                // for each vertex extract its point to t
                for (int j = 0; j < nd; j++)
                    t[j] = pp[i, j];

                // find the value of the function at this vertex i.e. y[0..ndim]
                yy[i] = EvaluateFit(t);
            }

            amoeba(pp, yy, nd, ftol, innerCallback);

            // amoeba leaves the best vertex in row 0 only when it converges, not on the cap or an
            // abort, so the minimum is searched again here.
            var ilo = 0;
            var emin = yy[0];
            // find the minimum value
            for (int i = 1; i < nd + 1; i++)
                if (emin > yy[i])
                {
                    emin = yy[i];
                    ilo = i;
                }

            // The reported parameters and error are replaced by the best vertex, overwriting
            // whatever EvaluateFit stored last.
            _sr.Parameters = new double[nd];
            for (int j = 0; j < nd; j++)
                _sr.Parameters[j] = pp[ilo, j];

            _sr.Error = yy[ilo];

            if (_sr.Result1 != ResultType.Aborted)
                _sr.Result1 = ResultType.Succeeded;
            return _sr;
        }

        /// <summary>
        /// Gets the evaluation count.
        /// </summary>
        /// <value>
        /// The evaluation count.
        /// </value>
        public int EvaluationCount { get { return nfunk; } }

        /// <summary>
        /// Gets or sets the maximum number of iterations.
        /// </summary>
        /// <value>The maximum number of iterations.</value>
        public int MaximumNumberOfIterations 
        { 
            // The limit counts function evaluations as tallied in nfunk, not loop passes.
            get { return NMAX; }
            set 
            {
                if (value <= 0)
                    throw new ArgumentException("The max number of iterations must be set to a reasonable positive integer (e.g. 5000)");

                NMAX = value;
            } 
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Amoebas the specified P.
        /// </summary>
        /// <param name="p">n+1 by n matrix of n-dimension points.</param>
        /// <param name="y">1 x n+1 of the function values for each n-dimensions row.</param>
        /// <param name="ndim">n dimension.</param>
        /// <param name="ftol">The tolerance.</param>
        /// <param name="funk">The call back.</param>
        private void amoeba(double[,] p, double[] y, int ndim, double ftol, CalculateSSECallback funk)
        {

            // psum holds the column sums of all vertices; amotry keeps it current and the shrink
            // step recomputes it.
            var mpts = ndim + 1;
            double[] psum = new double[ndim];
            nfunk = 0;
            for (var j = 0; j < ndim; j++)
            {
                var sum = 0.0;
                for (var i = 0; i < mpts; i++)
                    sum += p[i, j];

                psum[j] = sum;
            }
            while (true)
            {
                // ihi marks the worst vertex, mnmx the second worst and ilo the best; the first
                // two entries seed ihi and mnmx, so at least two vertices, ndim ≥ 1, are required.
                var ilo = 0;
                int ihi, mnmx;
                if (y[0] > y[1])
                {
                    ihi = 0;
                    mnmx = 1;
                }
                else
                {
                    ihi = 1;
                    mnmx = 0;
                }
                for (var i = 0; i < mpts; i++)
                {
                    // put ilo and ihi equal to the index of the vertices, since the relative function values
                    // will be changed
                    if (y[i] <= y[ilo])
                        ilo = i;
                    if (y[i] > y[ihi])
                    {
                        mnmx = ihi;
                        ihi = i;
                    }
                    else if (y[i] > y[mnmx] && i != ihi)
                        mnmx = i;

                }
                // Relative spread between worst and best; e.g. 1.001 and 1.0 give 2·0.001 / 2.001
                // ≈ 0.0009995, which stops the search when ftol is 0.001, after moving the best
                // vertex to row 0.
                if (2.0 * Math.Abs(y[ihi] - y[ilo]) / (Math.Abs(y[ihi]) + Math.Abs(y[ilo]) + TINY) < ftol)
                {
                    var swap = y[0];
                    y[0] = y[ilo];
                    y[ilo] = swap;
                    for (var i = 0; i < ndim; i++)
                    {
                        swap = p[0, i];
                        p[0, i] = p[ilo, i];
                        p[ilo, i] = swap;
                    }
                    break;
                }
                if (nfunk >= NMAX)
                    break;

                // EvaluateFit sets Aborted when the callback asks, so the loop stops before the
                // next trial.
                if (_sr.Result1 == ResultType.Aborted)
                    break;

                // Each pass is counted as two evaluations in advance; a plain reflection that
                // needs no second trial gives one back.
                nfunk += 2;

                // begin a new iteration.
                // first get new point by reflecting it "alpha" around
                var ytry = amotry(p, y, psum, ndim, funk, ihi, alpha);

                // see if the new point improved the objective function
                if (ytry <= y[ilo])
                    ytry = amotry(p, y, psum, ndim, funk, ihi, gamma);
                else if (ytry >= y[mnmx])
                {
                    // in this case that the new point didn't change the result, just reflect in
                    // the multidimensional space
                    var ysave = y[ihi];
                    // The reflected point was no better than the second worst, so a point halfway
                    // between the centroid and the worst vertex is tried.
                    ytry = amotry(p, y, psum, ndim, funk, ihi, beta);
                    // If even that fails to beat the old worst value, every vertex except the best
                    // moves halfway toward it and all n moved vertices are evaluated.
                    if (ytry >= ysave)
                    {
                        for (var i = 0; i < mpts; i++)
                            if (i != ilo)
                            {
                                for (var j = 0; j < ndim; j++)
                                {
                                    // psum is reused as scratch holding the moved vertex so funk
                                    // can evaluate it, then rebuilt as column sums below.
                                    psum[j] = p[i, j] = 0.50 * (p[i, j] + p[ilo, j]);
                                }
                                y[i] = funk.Invoke(psum);
                            }
                        nfunk += ndim;
                        for (var j = 0; j < ndim; j++)
                        {
                            var sum = 0.0;
                            for (var i = 0; i < mpts; i++)
                                sum += p[i, j];
                            psum[j] = sum;
                        }
                    }
                }
                else
                    nfunk--;
            }
        }

        /// <summary>
        /// Amotries the specified p matrix function.
        /// </summary>
        /// <param name="p">n+1 by n matrix with n-dimension points.</param>
        /// <param name="y">1 x n+1 function evaluation for each n-dimensional points.</param>
        /// <param name="psum">1 x n of n-dimensions.</param>
        /// <param name="ndim">dimension n.</param>
        /// <param name="dele">The call back.</param>
        /// <param name="ihi">The index to highest point.</param>
        /// <param name="fac">The factor for scaling.</param>
        /// <returns>function evaluation result from the callback.</returns>
        private double amotry(double[,] p, double[] y, double[] psum, int ndim, CalculateSSECallback dele, int ihi, double fac)
        {
            double[] ptry = new double[ndim];
            // The trial point is (1 − fac)·c + fac·p[ihi], with c = (psum − p[ihi]) / ndim the
            // centroid of the other vertices; in one dimension with vertices 0 and 1 (worst), fac
            // −1 gives fac1 2, fac2 3 and ptry 2·1 − 3·1 = −1, the mirror of 1 about 0.
            var fac1 = (1.0 - fac) / ndim;
            var fac2 = fac1 - fac;

            for (var j = 0; j < ndim; j++)
                // to change the size of the tetrahedron
                ptry[j] = psum[j] * fac1 - p[ihi, j] * fac2;

            // the ptry is the new multidimensional point to try
            var ytry = dele.Invoke(ptry);
            // Only an improvement replaces the worst vertex; psum is adjusted by the difference so
            // it stays the column sum without a full recount.
            if (ytry < y[ihi])
            {
                y[ihi] = ytry;
                for (var j = 0; j < ndim; j++) {
                    psum[j] += ptry[j] - p[ihi, j];
                    p[ihi, j] = ptry[j];
                }
            }
            return ytry;
        }


        /// <summary>
        /// Evaluates the fit callback by the search algorithm.
        /// </summary>
        /// <param name="x">An array of doubles representing parameters to test.</param>
        /// <returns>the 'SSE' for the search algorithm to minimize</returns>
        private double EvaluateFit(double[] x)
        {
            double outputSSE;
            bool cancelRequest;

            // Each call stores the parameters and error just evaluated in _sr and bumps
            // NumberOfIterations, so _sr tracks progress while the search runs.
            _calculateFitErrorCallback(x, out outputSSE, out cancelRequest);
            _sr.NumberOfIterations++;
            _sr.Parameters = x.Clone() as double[];
            _sr.Error = outputSSE;
            ReportProgress();

            if (cancelRequest)
                _sr.Result1 = ResultType.Aborted;

            return outputSSE;
        }

        /// <summary>
        /// Reports the progress.
        /// </summary>
        private void ReportProgress()
        {
            double perCentDone = _sr.Parameters.Length +  MaximumNumberOfIterations + 2 ;
            var percent = 100 * (_sr.NumberOfIterations / perCentDone);
        }
        #endregion       
    }
}
