namespace Rendario.LsqFitters
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using Rendario.AppliedMath;
  using Rendario.LinearAlgebra;

  /// <summary>
  /// fits a circle to series of xy values
  /// </summary>
  public class CircleFitter
  {
    /// <summary>
    /// Integer pixel coordinates are widened to PointF so both overloads share one least-squares
    /// implementation.
    /// </summary>
    public CircleParameters CircleFit(List<Point> pointlist)
    {
      List<PointF> tlist = new List<PointF>(pointlist.Count);
      foreach (Point p in pointlist)
      {
        tlist.Add(new PointF(p.X, p.Y));
      }
      return CircleFit(tlist);

    }

    /// <summary>
    /// determines the radius and the center (x,y) for a circle or arc given the ordered xy values (byte) that define the circle
    /// </summary>
    /// <param name="pointlist">list of points that define a circle (or arc)</param>
    /// <returns>circle parameters</returns>
    public CircleParameters CircleFit(List<PointF> pointlist)
    {
      // At least three points are needed; with two or fewer the 2x2 system below has no unique
      // solution.
      if (pointlist.Count <= 2)
      {
        throw new InvalidOperationException("Less than three points were found");
      }

      double Xsquared = 0;		    // sum of (Xi - x*)2 = A
      double Xcubed = 0;		    // sum of (Xi - x*)3 = B
      double Cross = 0;		        // sum of (Xi - x*)(Yi - y*) = C
      double Crossysquared = 0;		// sum of (Xi - x*)(Yi - y*)2 = D
      double Crossxsquared = 0;		// sum of (Xi - x*)2(Yi - y*) = E
      double Ysquared = 0;		    // sum of (Yi - y*)2 =F
      double Ycubed = 0;		    // sum of (Yi - y*)3 = G
      // Sums are taken about the centroid (Xbar, Ybar) so the normal equations reduce to a 2x2
      // system in the centre offset.
      double Xbar = 0;		
      double Ybar = 0;

      foreach (PointF tmp in pointlist)
      {
        Xbar = Xbar + tmp.X;
        Ybar = Ybar + tmp.Y;
      }

      // Centroid of the input points; all the moment sums below are measured from it.
      Xbar = Xbar / pointlist.Count;
      Ybar = Ybar / pointlist.Count;

      // add up the target powers
      foreach (PointF tmp in pointlist)
      {
        double diffx = (tmp.X - Xbar);
        double diffy = (tmp.Y - Ybar);

        Xsquared = Xsquared + ((diffx) * (diffx));
        Xcubed = Xcubed + ((diffx) * (diffx) * (diffx));
        Cross = Cross + (diffx) * (diffy);
        Crossysquared = Crossysquared + (diffx) * (diffy) * (diffy);
        Crossxsquared = Crossxsquared + (diffx) * (diffx) * (diffy);
        Ysquared = Ysquared + (diffy) * (diffy);
        Ycubed = Ycubed + (diffy) * (diffy) * (diffy);
      }  // end for loop

      // solve a matrix equation
      Matrix m = new Matrix(2, 2);
      // Symmetric moment matrix [A C; C F]; it is singular when all points lie on one line, and
      // the solve then has no unique answer.
      m[0][0] = Xsquared;
      m[0][1] = Cross;
      m[1][0] = Cross;
      m[1][1] = Ysquared;

      Vector B = new Vector(2);
      // Right-hand side is half the summed third-order moments, so the solution is the centre
      // offset from the centroid.
      B[0] = (Xcubed + Crossysquared) / 2.0;
      B[1] = (Ycubed + Crossxsquared) / 2.0;

      LinearSystemSolver lss = new LinearSystemSolver(m);
      Vector answers = lss.Solve(B, SolverAlgorithm.GaussianElimination);
      // compute the radius, and the circle center
      double radius = Math.Sqrt((answers[0] * answers[0] + answers[1] * answers[1] + (Xsquared + Ysquared)/pointlist.Count));
      // The offset is in centroid-relative coordinates; adding the centroid back gives the centre
      // in input coordinates.
      answers[0] = answers[0] + Xbar;		// unadjust the answers
      answers[1] = answers[1] + Ybar;

      return new CircleParameters() { Radius = radius, CenterX = answers[0], CenterY = answers[1] };
    }

    /// <summary>
    /// Monte Carlo method for locating the center and determining radius of circle
    /// </summary>
    /// <param name="pointlist">list of points that define a circle (or arc)</param>
    /// <param name="mctrials">number of Monte Carlo trial points to generate</param>
    /// <param name="plotscale">conversion factor between trial centers and corresponding radius (use one in this software)</param>
    /// <param name="plotrange">number of trials to include data from</param>
    /// <returns>circle parameters</returns>
    public CircleParameters CircleFitMonteCarlo(List<Point> pointlist, int mctrials, int plotscale, int plotrange)
    {
      // Widens integer points so both overloads share one voting implementation.
      List<PointF> tlist = new List<PointF>(pointlist.Count);
      foreach (Point p in pointlist)
      {
        tlist.Add(new PointF(p.X, p.Y));
      }
      return CircleFitMonteCarlo(tlist, mctrials, plotscale, plotrange);
    }
    /// <summary>
    /// Monte Carlo method for locating the center and determining radius of circle
    /// </summary>
    /// <param name="pointlist">list of points that define a circle (or arc)</param>
    /// <param name="mctrials">number of Monte Carlo trial points to generate</param>
    /// <param name="plotscale">conversion factor between trial centers and corresponding radius (use one in this software)</param>
    /// <param name="plotrange">number of trials to include data from</param>
    /// <returns>circle parameters</returns>
    public CircleParameters CircleFitMonteCarlo(List<PointF> pointlist, int mctrials, int plotscale, int plotrange)
    {

      // verify that the pointlist has enough points to define a circle
      if (pointlist.Count < 3)
      {
        throw new InvalidOperationException("Less than three border pixels were found");
      }

      // initialize the plot
      int[,] votes = new int[plotrange, plotrange];
      // Per-cell accumulators; each winning cell's sums are divided by its vote count to give an
      // average radius and centre.
      double[,] trialrad = new double[plotrange, plotrange];
      double[,] xout = new double[plotrange, plotrange];
      double[,] yout = new double[plotrange, plotrange];

      PointF point1, point2, point3;

      // instantiate a Random object
      Random rnd1 = new Random();

      ComputationalGeometry geometry = new ComputationalGeometry();
      CircleParameters trialCircle;
      double xcent, ycent, tmpx, tmpy;
      double trialradius;

      int outlistx;
      int outlisty;

      int[] pkcoordinate;
      // for loop MONTE CARLO Search
      for (int i = 0; i < mctrials; i++)
      {
        // get three random points from the list
        point1 = pointlist[rnd1.Next(0, pointlist.Count)];
        point2 = pointlist[rnd1.Next(0, pointlist.Count)];
        point3 = pointlist[rnd1.Next(0, pointlist.Count)];

        // verify that the three do not intersect
        if (point1.X != point2.X || point1.Y != point2.Y)
        {
          if (point2.X != point3.X || point2.Y != point3.Y)
          {
            if (point1.X != point3.X || point1.Y != point3.Y)
            {

              // The circle through the three points; null when they are co-linear
              trialCircle = geometry.ComputeCircumscribedCircle(point1, point2, point3);

              // verify that the three are not co-linear
              if (trialCircle != null)
              {

                // determine circle parameters
                xcent = trialCircle.CenterX;
                ycent = trialCircle.CenterY;
                trialradius = trialCircle.Radius;
                tmpx = xcent / plotscale;
                tmpy = ycent / plotscale;

                // vote
                outlistx = ((int)(tmpx + (plotrange / 2) + 0.5));
                outlisty = ((int)(tmpy + (plotrange / 2) + 0.5));

                // Centres that fall outside the grid are dropped without a vote.
                if ((outlistx >= 0 && outlistx < plotrange) && (outlisty >= 0 && outlisty < plotrange))
                {
                  votes[outlistx, outlisty]++;
                  trialrad[outlistx, outlisty] += trialradius;
                  xout[outlistx, outlisty] += xcent;
                  yout[outlistx, outlisty] += ycent;
                }
              }
            }
          }
        }
      }

      // select winner
      pkcoordinate = PeakFinder(votes, plotrange, plotrange);

      // The returned values are averages over the winning cell, so at least one trial must have
      // voted.
      if (pkcoordinate[0] == 0)
      {
        throw new InvalidOperationException("No trial centre fell inside the plot range");
      }
      return new CircleParameters() { Radius = trialrad[pkcoordinate[1], pkcoordinate[2]] / pkcoordinate[0], CenterX = xout[pkcoordinate[1], pkcoordinate[2]] / pkcoordinate[0], CenterY = yout[pkcoordinate[1], pkcoordinate[2]] / pkcoordinate[0] };
    }

    /// <summary>
    /// Returns {maxVotes, x, y} for the first cell with the highest count in row-major scan order;
    /// ties keep the earlier cell.
    /// </summary>
    private int[] PeakFinder(int[,] votesarray, int xmax, int ymax)
    {
      int xcount;
      int ycount;
      int maxnum;
      int xstore;
      int ystore;

      maxnum = 0;

      xstore = 0;
      ystore = 0;

      for (xcount = 0; xcount < xmax; xcount++)
      {
        for (ycount = 0; ycount < ymax; ycount++)
        {
          if (votesarray[xcount, ycount] > maxnum)
          {
            maxnum = votesarray[xcount, ycount];
            xstore = xcount;
            ystore = ycount;
          }
        }
      }
      return new int[]{maxnum, xstore, ystore};
    }

  

  } // end class CircleFitter

  #region addtl

  /// <summary>
  /// Estimated value for index i is that point's distance from the fitted circle centre.
  /// </summary>
  internal class CircleFunctor : IFunctor
  {
    List<System.Drawing.Point> mData;
    CircleParameters circleParms;
    public CircleFunctor(List<System.Drawing.Point> data, CircleParameters parms)
    {
      mData = data;
      circleParms = parms;
    }
    #region IFunctor Members

    public double getEstimatedValue(int index)
    {
      return Math.Sqrt(Math.Pow(mData[index].X - circleParms.CenterX,2) + Math.Pow(mData[index].Y - circleParms.CenterY,2));
    }

    #endregion
  }

  #endregion
}
