/*
 * Finds the smallest circle around a point set by randomized incremental construction and an
 * enclosing ellipse by repeatedly reweighting the points. It also measures how much of a circle's
 * circumference lies inside an image rectangle. The circle search shuffles a copy of the points.
 * ComputeCircleOnePoint and ComputeCircleTwoPoints then rebuild the circle whenever
 * IsPointInCircle finds a point outside it. The ellipse search works on 3×N and 2×N coordinate
 * matrices built by the helper region and uses the LinearAlgebra solvers. FindRegionInBox
 * intersects the circle with the four image edges and keeps the arcs whose midpoints land inside
 * the image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Rendario.LinearAlgebra;

namespace Rendario.AppliedMath
{
    public class ComputationalGeometry
    {
        /// <summary>
        /// Returns null for an empty list and a zero-radius circle at the point for a single point.
        /// Each point found outside the current circle is put on the boundary of a new circle built
        /// from it and the points before it, so after step i the circle encloses p[0..i].
        /// </summary>
        public CircleParameters ComputeMinimimEnclosingCircle(List<PointF> points)
        {
            // Shuffling a copy leaves the caller's list in its original order.
            var p = new List<PointF>(points);
            Shuffle(p); //shuffle points to be random
            CircleParameters c = null;
            for (int i = 0; i < p.Count; i++) // iterate over all points
                                              //  for each p[i] that is not enclosed by circle: c=ComputeCircleOnePoint(p[i])
                if (c == null || !IsPointInCircle(p[i], c))
                {
                    c = ComputeCircleOnePoint(p, i);
                }

            return c;
        }

        /// <summary>
        /// The weights u start at 1/N each and always sum to 1. Each pass shifts weight toward the
        /// point with the largest T diagonal entry, until successive weight vectors differ by no
        /// more than tolerance. After about a thousand passes the method returns null. Q·diag(u)·Qᵀ
        /// is 3×3 and has full rank only when the points include three that are not collinear.
        /// </summary>
        public EllipseParameters ComputeMinimumEnclosingEllipse(List<Point> points, double tolerance=0.001)
        {
            var u = new Vector(points.Count);
            for (int i = 0; i < u.Count; i++)
            {
                u[i] = 1.0/points.Count;
            }
            // Column i is (X, Y, 1) of point i.
            var Q = ToDiagMatrixHomogeneous(points);

            var count = 1;
            var err = 1.0;

            while (err > tolerance)
            {
                var QT = Q.Transpose();

                // Scales column i of Q by u[i], giving Q·diag(u).
                var Matrix = DiagMult(Q, u);

                var Matrix2 = Matrix * QT;

                var solver = new LinearSystemSolver(Matrix2);
                var inverse = solver.Inverse();
                // T is N×N, and its diagonal entry i is q_iᵀ·(Q·diag(u)·Qᵀ)⁻¹·q_i for the
                // homogeneous column q_i of point i.
                var T = QT * inverse * Q;
                int index;
                var maxT = GetDiagMax(T, out index);

                // With maxT = 5 the step is 2/12 = 1/6: every weight is scaled by 5/6 and the
                // chosen point gains 1/6, so the total stays 1.
                var stepsize = (maxT - 3.0)/(3.0*(maxT - 1.0));
                var newU = ScalarMult(u, 1.0 - stepsize);
                newU[index] += stepsize;

                // SSD returns the Euclidean distance between the new and old weight vectors, not a
                // sum of squares.
                err = SSD(newU, u);
                count++;
                u = newU;

                if (count > 1000) return null;
            }
            var D = ToDiagMatrix(points); //Matrix Form D 
            // c is the weighted mean of the points, using the converged weights.
            var c = D*u;
            var Matrix30 = DiagMult(D, u);
            var Matrix31 = Matrix30 * D.Transpose();
            var Matrix32 = OuterProduct(c, c);
            var Matrix3 = Matrix31 - Matrix32;
            var Ainv = new LinearSystemSolver(Matrix3);
            // A2 = ½·(D·diag(u)·Dᵀ − c·cᵀ)⁻¹, the shape matrix of the ellipse (x − c)ᵀ·A2·(x − c)
            // = 1.
            var A2 = 1.0/2.0*Ainv.Inverse();

            // A2 is symmetric, so the eigenvalues of A2·A2ᵀ are the squares of A2's eigenvalues.
            var evSolver = new EigenSolver(A2*A2.Transpose());
            var eigenValues = evSolver.GetRealEigenValues();

            // The inner root recovers an eigenvalue λ of A2, and 1/√λ is a semi-axis: an
            // eigenvalue of 0.0016 gives λ = 0.04 and an axis of 5.
            var a = Math.Sqrt(1.0/Math.Sqrt(eigenValues[0]));
            var b = Math.Sqrt(1.0/Math.Sqrt(eigenValues[1]));

            var realEigenVectors = evSolver.GetEigenVectors();
            var arbitrary = new Vector(2);
            arbitrary[0] = 1.0;
            arbitrary[1] = 0.0;
            // Multiplying by (1, 0) picks the first column of the eigenvector matrix; the returned
            // angle is that column's direction minus π/2.
            var xAxis = realEigenVectors*arbitrary;

            return new EllipseParameters
                       {CenterX = c[0], CenterY = c[1], AxisA = a, AxisB = b, AxisAngle = Math.Atan2(xAxis[1], xAxis[0]) - Math.PI/2.0};
        }

        /// <summary>
        /// Returns the signed perpendicular distance of p3 from the line through p1 and p2, whose
        /// sign tells the side. For p1 = (0,0) and p2 = (1,0): A = 0, B = 1, C = 0, so the result
        /// is p3.Y.
        /// </summary>
        public double dPerpSq(PointF p1, PointF p2, PointF p3)
        {
            var A = p1.Y - p2.Y;
            var B = p2.X - p1.X;
            var C = (p1.X - p2.X)*p1.Y + (p2.Y - p1.Y)*p1.X;
            return (A*p3.X + B*p3.Y + C)/Math.Sqrt(A*A + B*B);
        }

        /// <summary>
        /// The strict comparisons require the disk to lie within pixel indices 0..Width−1: centre
        /// 10, radius 10 fits a width of 21 but not 20.
        /// </summary>
        public bool DiskInBox(CircleParameters bp, Size imgSize)
        {
            if ((bp.CenterX - bp.Radius >= 0 && bp.CenterX + bp.Radius < imgSize.Width) &&
                (bp.CenterY - bp.Radius >= 0 && bp.CenterY + bp.Radius < imgSize.Height))
            {
                return true;
            }
            return false;
        }

        public bool DiskSmallerThanBox(CircleParameters bp, Size imgSize)
        {
            // Width/2 is integer division, so a width of 5 allows only radii below 2.
            if ((bp.Radius < imgSize.Width/2) && (bp.Radius < imgSize.Height/2))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the angle in radians of circumference inside the image: 2π when the circle lies
        /// wholly inside and 0 when wholly outside.
        /// </summary>
        public double FindRegionInBox(CircleParameters bp, Size imgSize)
        {
            var r2 = bp.Radius*bp.Radius;
            var pointAngles = new List<PointAngle>();
            int x;
            int y;

            int sweep;

            //scan top row
            sweep = 0;
            // The circle meets the line y = 0 only when |CenterY| ≤ Radius; each crossing x is
            // rounded and kept only inside [0, Width).
            if (r2 - Math.Pow(bp.CenterY - sweep, 2) >= 0)
            {
                x = (int) Math.Round(bp.CenterX - Math.Sqrt(r2 - Math.Pow((bp.CenterY - sweep), 2)));
                if (x >= 0 && x < imgSize.Width)
                {
                    pointAngles.Add(new PointAngle(x, sweep, bp));
                }
                x = (int) Math.Round(bp.CenterX + Math.Sqrt(r2 - Math.Pow((bp.CenterY - sweep), 2)));
                if (x >= 0 && x < imgSize.Width)
                {
                    pointAngles.Add(new PointAngle(x, sweep, bp));
                }
            }

            //scan bottom row
            sweep = imgSize.Height;
            // The bottom edge is taken at y = Height, one past the last row; the right column uses
            // x = Width the same way.
            if (r2 - Math.Pow(bp.CenterY - sweep, 2) >= 0)
            {
                x = (int) Math.Round(bp.CenterX - Math.Sqrt(r2 - Math.Pow((bp.CenterY - sweep), 2)));
                if (x >= 0 && x < imgSize.Width)
                {
                    pointAngles.Add(new PointAngle(x, sweep, bp));
                }
                x = (int) Math.Round(bp.CenterX + Math.Sqrt(r2 - Math.Pow((bp.CenterY - sweep), 2)));
                if (x >= 0 && x < imgSize.Width)
                {
                    pointAngles.Add(new PointAngle(x, sweep, bp));
                }
            }

            //scan left column
            sweep = 0;
            if (r2 - Math.Pow(bp.CenterX - sweep, 2) >= 0)
            {
                y = (int) Math.Round(bp.CenterY - Math.Sqrt(r2 - Math.Pow((bp.CenterX - sweep), 2)));
                if (y >= 0 && y < imgSize.Height)
                {
                    pointAngles.Add(new PointAngle(sweep, y, bp));
                }
                y = (int) Math.Round(bp.CenterY + Math.Sqrt(r2 - Math.Pow((bp.CenterX - sweep), 2)));
                if (y >= 0 && y < imgSize.Height)
                {
                    pointAngles.Add(new PointAngle(sweep, y, bp));
                }
            }

            // scan right column
            sweep = imgSize.Width;
            if (r2 - Math.Pow(bp.CenterX - sweep, 2) >= 0)
            {
                y = (int) Math.Round(bp.CenterY - Math.Sqrt(r2 - Math.Pow((bp.CenterX - sweep), 2)));
                if (y >= 0 && y < imgSize.Height)
                {
                    pointAngles.Add(new PointAngle(sweep, y, bp));
                }
                y = (int) Math.Round(bp.CenterY + Math.Sqrt(r2 - Math.Pow((bp.CenterX - sweep), 2)));
                if (y >= 0 && y < imgSize.Height)
                {
                    pointAngles.Add(new PointAngle(sweep, y, bp));
                }
            }

            //for every augmented (angle, x, y) compute the arc in the circle. For any arc add to total length of arc if the angle bisectrix is not in the img.
            var totalAngle = 2*Math.PI;
            // After sorting, each consecutive pair of crossings bounds one arc, and the
            // last-to-first pair closes the circle.
            pointAngles.Sort((p1, p2) => p1.Angle.CompareTo(p2.Angle));
            // With no crossings the loop does not run: the circle lies wholly inside or wholly
            // outside the image, and its rightmost point tells which.
            if (pointAngles.Count == 0 &&
                !new Rectangle(Point.Empty, imgSize).Contains((int) Math.Floor(bp.CenterX + bp.Radius), (int) Math.Floor(bp.CenterY)))
                return 0;
            for (int i = 1; i <= pointAngles.Count; i++)
            {
                // Modulus puts the difference in [0, 2π), so the closing arc stays positive: from
                // π/2 to −π/2 the difference is π and the bisector is π.
                var bisector = Modulus(pointAngles[i%pointAngles.Count].Angle - pointAngles[i - 1].Angle, 2*Math.PI)/
                               2.0 + pointAngles[i - 1].Angle;
                var testPoint =
                    new PointAngle((int) Math.Round(bp.Radius*Math.Cos(bisector) + bp.CenterX),
                                   (int) Math.Round(bp.Radius*Math.Sin(bisector) + bp.CenterY), bp);
                // Each arc is kept or removed whole, judged by its rounded midpoint. Duplicate
                // crossings, such as one at an image corner, form zero-length arcs and remove
                // nothing.
                if ((testPoint.X < 0 || testPoint.X >= imgSize.Width) || (testPoint.Y < 0 || testPoint.Y >= imgSize.Height))
                {
                    //Angle not inside
                    totalAngle -= Modulus(pointAngles[i%pointAngles.Count].Angle - pointAngles[i - 1].Angle, 2*Math.PI);
                }
            }


            return totalAngle; //Return angle in rad
        }

        /// <summary>
        /// Angle is measured at the circle centre with Atan2, in [−π, π].
        /// </summary>
        private sealed class PointAngle
        {
            public int X;
            public int Y;
            public double Angle;

            public PointAngle(int x, int y, CircleParameters bp)
            {
                X = x;
                Y = y;
                Angle = Math.Atan2(y - bp.CenterY, x - bp.CenterX);
            }
        }

        #region Helper Functions

        /// <summary>
        /// C# % keeps the dividend's sign, so −1 mod 2π first gives −1 and then 2π − 1.
        /// </summary>
        public double Modulus(double dividend, double divisor)
        {
            var mod = dividend%divisor;
            if (mod < 0) mod += divisor;
            return mod;
        }

        /// <summary>
        /// Builds a circle with points[i] on its boundary that encloses points[0..i−1].
        /// </summary>
        private CircleParameters ComputeCircleOnePoint(List<PointF> points, int i)
        {
            var c = new CircleParameters {CenterX = points[i].X, CenterY = points[i].Y, Radius = 0};
            for (int j = 0; j < i; j++)
                if (!IsPointInCircle(points[j], c) && c != null)
                {
                    // While the radius is still 0, every earlier point tested inside a zero-radius
                    // circle, so it coincides with points[i] within tolerance. The circle with
                    // points[i]–points[j] as diameter therefore covers them.
                    if (c.Radius == 0)
                        c = ComputeCircumscribedCircleLine(points[i], points[j]);
                    else
                        c = ComputeCircleTwoPoints(points, i, j);
                }
            return c;
        }

        /// <summary>
        /// First tries the circle with points[i]–points[j] as diameter against the points before j.
        /// Otherwise it takes circumcircles through points i, j and k, one chosen per side of line
        /// i→j, and returns the one with the smaller radius.
        /// </summary>
        private CircleParameters ComputeCircleTwoPoints(List<PointF> points, int i, int j)
        {
            var temp = ComputeCircumscribedCircleLine(points[i], points[j]);
            //if valid return it.
            if (ArePointsInCircle(points, temp, j)) return temp;
            //otherwise search for largest angle
            CircleParameters leftCircle = null;
            CircleParameters rightCircle = null;
            for (int k = 0; k < j; k++)
            {
                // Points exactly on line i→j (side 0) join neither candidate.
                var side = dPerpSq(points[i], points[j], points[k]);
                var newCircle = ComputeCircumscribedCircle(points[i], points[j], points[k]);
                if (newCircle != null)
                {
                    if (side > 0 && (leftCircle == null ||
                                     dPerpSq(points[i], points[j],
                                             new PointF((float)newCircle.CenterX, (float)newCircle.CenterY)) >
                                     dPerpSq(points[i], points[j],
                                             new PointF((float)leftCircle.CenterX, (float)leftCircle.CenterY))))
                        leftCircle = newCircle;
                    else if (side < 0 && (rightCircle == null ||
                                          dPerpSq(points[i], points[j],
                                                  new PointF((float)newCircle.CenterX, (float)newCircle.CenterY)) <
                                          dPerpSq(points[i], points[j],
                                                  new PointF((float)rightCircle.CenterX, (float)rightCircle.CenterY))))
                        rightCircle = newCircle;
                }
            }
            // Returns null when no k gave a non-collinear triple.
            if (rightCircle == null || (leftCircle != null && leftCircle.Radius <= rightCircle.Radius))
                return leftCircle;

            else return rightCircle;
        }

        /// <summary>
        /// The centre solves the perpendicular bisectors of p1–p2 and p2–p3 by Cramer's rule, so
        /// vertical and horizontal segments need no slope.
        /// </summary>
        internal CircleParameters ComputeCircumscribedCircle(PointF p1, PointF p2, PointF p3)
        {
            double ax = p2.X - p1.X, ay = p2.Y - p1.Y, bx = p3.X - p2.X, by = p3.Y - p2.Y;
            var det = ax*by - ay*bx;
            if (det == 0) return null; //Points Co-Linear
            // Each bisector equation has the form (q − p)·centre = (q − p)·(p + q)/2; e and f are
            // its right-hand sides.
            var e = (ax*(p1.X + p2.X) + ay*(p1.Y + p2.Y))/2d;
            var f = (bx*(p2.X + p3.X) + by*(p2.Y + p3.Y))/2d;
            var cx = (e*by - ay*f)/det;
            var cy = (ax*f - e*bx)/det;
            double radius = Math.Sqrt((cx - p1.X)*(cx - p1.X) + (cy - p1.Y)*(cy - p1.Y));
            return new CircleParameters {CenterX = cx, CenterY = cy, Radius = radius};
        }

        private CircleParameters ComputeCircumscribedCircleLine(PointF p1, PointF p2)
        {
            var cx = (p1.X + p2.X)/2d;
            var cy = (p1.Y + p2.Y)/2d;
            // Half the distance between the points.
            var radius = Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2))/2;
            return new CircleParameters {CenterX = cx, CenterY = cy, Radius = radius};
        }

        /// <summary>
        /// Checks only indices below j, the points already placed before j.
        /// </summary>
        private bool ArePointsInCircle(List<PointF> points, CircleParameters c, int j)
        {
            for (int k = 0; k < j; k++)
                if (!IsPointInCircle(points[k], c))
                    return false;
            return true;
        }

        private bool IsPointInCircle(PointF p, CircleParameters c)
        {
            if (c == null) return false;
            // The 1e-7 slack lets boundary points, such as those defining the circle, test inside
            // despite rounding.
            return Math.Sqrt(Math.Pow(p.X - c.CenterX, 2) + Math.Pow(p.Y - c.CenterY, 2)) < c.Radius + 0.0000001;
        }

        /// <summary>
        /// Fisher–Yates: each pass swaps position n with a random index in [0, n].
        /// </summary>
        private void Shuffle<T>(IList<T> list)
        {
            var random = new Random();

            int n = list.Count;
            while (n > 1)
            {
                n--;
                int k = random.Next((n + 1));
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        //Helper functions For the Silvey algorithm

        private double SSD(Vector v, Vector u)
        {
            var total = 0.0;
            for (int i = 0; i < v.Count; i++)
            {
                total += Math.Pow(v[i] - u[i], 2);
            }
            return Math.Sqrt(total);
        }

        private void InPlacePerElementSubtraction(Matrix m, double s)
        {
            for (int x = 0; x < m.Columns(); x++)
            {
                for (int y = 0; y < m.Rows(); y++)
                {
                    m[y][x] -= s;
                }
            }
        }

        private Vector ScalarMult(Vector v, double s)
        {
            var answer = new Vector(v.Count);
            for (int i = 0; i < v.Count; i++)
            {
                answer[i] = v[i]*s;
            }
            return answer;
        }

        /// <summary>
        /// Ties keep the first index; with no columns it returns Double.MinValue and index −1.
        /// </summary>
        private double GetDiagMax(Matrix m, out int index)
        {
            index = -1;
            var answer = Double.MinValue;
            for (int i = 0; i < m.Columns(); i++)
            {
                if (m[i][i] > answer)
                {
                    answer = m[i][i];
                    index = i;
                }
            }
            return answer;
        }

        /// <summary>
        /// Returns m·diag(v): column x is scaled by v[x], and m itself is unchanged.
        /// </summary>
        private Matrix DiagMult(Matrix m, Vector v)
        {
            var answer = new Matrix(m.Rows(), m.Columns());
            for (int x = 0; x < m.Columns(); x++)
            {
                for (int y = 0; y < m.Rows(); y++)
                {
                    answer[y][x] = v[x]*m[y][x];
                }
            }
            return answer;
        }


        /// <summary>
        /// A 3×N matrix whose column i is (X, Y, 1).
        /// </summary>
        private Matrix ToDiagMatrixHomogeneous(List<Point> points)
        {
            var answer = new Matrix(3, points.Count);

            for (int i = 0; i < points.Count; i++)
            {
                answer[0][i] = points[i].X;
                answer[1][i] = points[i].Y;
                answer[2][i] = 1;
            }

            return answer;
        }

        private Matrix ToDiagMatrix(List<Point> points)
        {
            var answer = new Matrix(2, points.Count);

            for (int i = 0; i < points.Count; i++)
            {
                answer[0][i] = points[i].X;
                answer[1][i] = points[i].Y;
            }

            return answer;
        }

        /// <summary>
        /// Entry [x][y] is u[x]·v[y], the matrix u·vᵀ.
        /// </summary>
        private Matrix OuterProduct(Vector u, Vector v)
        {
            var answer = new Matrix(u.Count, v.Count);

            for (int x = 0; x < u.Count; x++)
            {
                for (int y = 0; y < v.Count; y++)
                {
                    answer[x][y] = u[x]*v[y];
                }
            }
            return answer;
        }

        #endregion
    }

    [Serializable]
    public class CircleParameters
    {
        public double Radius;
        public double CenterX;
        public double CenterY;
    }

    /// <summary>
    /// ComputeMinimumEnclosingEllipse fills only the centre, axes and angle.
    /// </summary>
    [Serializable]
    public class EllipseParameters
    {
        public bool Success;
        public double AxisA;
        public double AxisB;
        public double AxisAngle;
        public double CenterX;
        public double CenterY;
        public double[] Coefficients;
        public double RMSD;
    }
}
