using System.Collections.Generic;
using System.Drawing;

namespace Rendario.AppliedMath
{
    /// <summary>
    /// A hull candidate. Angle and Distance are relative to the pivot and are filled in by
    /// ComputeConvexHull.
    /// </summary>
    public class GrahamPoint : System.IComparable
    {
        public double X;
        public double Y;
        public double Angle;
        public double Distance;
        public bool Flagged;

        /// <summary>
        ///   Constructor for the structure
        /// </summary>
        /// <param name="xCord"> double X coordinate </param>
        /// <param name="yCord"> double Y coordinate </param>
        public GrahamPoint(double xCord, double yCord)
        {
            X = xCord;
            Y = yCord;
            Angle = 0;
            Distance = 0;
            Flagged = false;
        }

        #region IComparable Members

        /// <summary>
        ///   A sorting function that sorts ascending by Angle and then descending by Distance
        /// </summary>
        /// <param name="obj">GrahamPoint</param>
        /// <returns>-1 for less than, 0 for equal 1 for greater than</returns>
        public int CompareTo(object obj)
        {
            // Equal angles put the farther point first, so the collinear nearer points that follow
            // can be dropped.
            GrahamPoint gp = (GrahamPoint)obj;
            // Sort by angle, then by distance
            if (Angle < gp.Angle)
                return -1;
            if (Angle > gp.Angle)
                return 1;
            if (Distance < gp.Distance)
                return 1;
            if (Distance > gp.Distance)
                return -1;
            return 0;
        }

        #endregion

        /// <summary>
        ///   An implicit cast operator to convert to a Point
        /// </summary>
        public static implicit operator Point(GrahamPoint point)
        {
            // The conversion truncates toward zero instead of rounding.
            return new Point((int)point.X, (int)point.Y);
        }

        public static implicit operator PointF(GrahamPoint point)
        {
            return new PointF((float)point.X, (float)point.Y);
        }
    }

    public class ConvexHull
    {
        public List<GrahamPoint> ComputeConvexHull(List<Point> pointsList)
        {
            var pntsList = new List<GrahamPoint>(pointsList.Count);
            foreach (var point in pointsList)
                pntsList.Add(new GrahamPoint(point.X, point.Y));
            return ComputeConvexHull(pntsList);
        }

        public List<GrahamPoint> ComputeConvexHull(List<PointF> pointsList)
        {
            var pntsList = new List<GrahamPoint>(pointsList.Count);
            foreach (var point in pointsList)
                pntsList.Add(new GrahamPoint(point.X, point.Y));
            return ComputeConvexHull(pntsList);
        }

        public List<Point> GetHullPoints(List<GrahamPoint> grahmPoints)
        {
            var list = new List<Point>(grahmPoints.Count);
            foreach (var grahamPoint in grahmPoints)
            {
                list.Add(grahamPoint);
            }
            return list;
        }

        /// <summary>
        ///   Computes the convex hull of a list of points
        ///   Only the points at the hull are returned
        /// </summary>
        /// <returns>Points of convex hull</returns>
        public List<GrahamPoint> ComputeConvexHull(List<GrahamPoint> pointsList)
        {
            // There's no point in continuing if we don't have more than 3 points
            if (pointsList.Count <= 3)
                return pointsList; // return since the points are the convex hull

            // The work is done on a copy, so the caller's list keeps its points.
            pointsList = new List<GrahamPoint>(pointsList);

            // We need to find the starting point, which will be the point
            // with the lowest X value. If a tie, then the point with the lowest Y
            // value

            int index = 0;

            GrahamPoint start = pointsList[0];
            for (int i = 1, c = pointsList.Count; i < c; i++)
            {
                if (pointsList[i].X < start.X ||
                    (pointsList[i].X == start.X && pointsList[i].Y < start.Y))
                {
                    start = pointsList[i];
                    index = i;
                }
            }
            // Take the starting point out of the list
            //
            pointsList.RemoveAt(index);

            // Compute the 
            //  d = pow(X[i]-X[N],2)+pow(Y[i]-Y[N],2),
            //  angle = (X[i]-X[N]==0 ? +infinity : (Y[i]-Y[N])/(X[i]-X[N]))
            //
            for (int i = 0, c = pointsList.Count; i < c; i++)
            {
                double d = pointsList[i].X - start.X;
                double e = pointsList[i].Y - start.Y;

                pointsList[i].Distance = d * d + e * e;
                // The "angle" is the slope e/d. Because the pivot has the lowest X, d is never
                // negative, so the slope orders points by angle. A vertical offset counts as
                // +infinity.
                pointsList[i].Angle = (0 == d ? System.Double.PositiveInfinity : e / (d));
            }

            // Sort by angle then by distance
            pointsList.Sort();

            var stackPoints = new List<GrahamPoint>();

            // The first point will always be on the hull(TOS)
            stackPoints.Add(start);

            // The second is so far the last point on the hull(NOS)
            stackPoints.Add(pointsList[0]);
            pointsList.RemoveAt(0);

            GrahamPoint p2 = stackPoints[1];
            GrahamPoint p1 = stackPoints[0];
            while (pointsList.Count != 0)
            {
                GrahamPoint p = pointsList[0];

                // A point with the same slope as the last hull point, or one equal to the pivot,
                // is dropped.
                if (p.Angle == p2.Angle || p.Distance == 0)
                {
                    // Collinear or equal points
                    // Just ditch the point out
                    pointsList.RemoveAt(0);
                }
                else if ((p.X - p1.X) * (p2.Y - p.Y) - (p2.X - p.X) * (p.Y - p1.Y) < 0)
                {
                    stackPoints.Add(p);
                    pointsList.RemoveAt(0);
                    p1 = p2;
                    p2 = p;
                }
                else
                {
                    stackPoints.RemoveAt(stackPoints.Count - 1);
                    p2 = p1;
                    // With only the pivot and one point left this indexes −1 and throws.
                    p1 = stackPoints[stackPoints.Count - 2];
                }
            }
            return stackPoints; //ref not copy. This will be fine as we are not trying to reuse the list.
        }
    }
}
