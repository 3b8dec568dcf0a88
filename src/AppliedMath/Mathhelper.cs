using System;
using System.Linq;
using Rendario.LinearAlgebra;
using Rendario.Types;

namespace Rendario.AppliedMath
{
    public static class ConvertUnit
    {
        private static readonly double _ConvertToRadians;
        private const double _ConvertMMToMicrons = 1e3;
        static ConvertUnit()
        {
            _ConvertToRadians = Math.PI / 180d;
        }

        public static double RadianFromDegree(double degrees)
        {
            return degrees * _ConvertToRadians;
        }

        public static double DegreeFromRadian(double radians)
        {
            return radians / _ConvertToRadians;
        }

        public static double MMFromMicrons(double microns)
        {
            return microns / _ConvertMMToMicrons;
        }

        public static double MicronsFromMM(double mm)
        {
            return mm * _ConvertMMToMicrons;
        }

        public static DoublePoint MicronsFromMM(DoublePoint mm)
        {
            return new DoublePoint(mm.X * _ConvertMMToMicrons, mm.Y * _ConvertMMToMicrons);
        }

        public static DoublePoint MMFromMicrons(DoublePoint microns)
        {
            return microns / _ConvertMMToMicrons;
        }
    }

    public static class Normalize
    {
        /// <summary>
        /// Normalize takes a angle in degrees and finds a measure within the interval -180 to 180 
        /// </summary>
        public static double AngleTo180(double angle)
        {
            // Rounding by Convert.ToInt32 is banker's rounding. Subtracting 1e-12 makes positive
            // half-turns stay at +180 instead of wrapping. Example: 540 gives 1.5 − ε, which
            // rounds to 1, so the result is 180.
            var multiple = angle/360;
            if (multiple > 0)
            {
                multiple -= 1E-12;
            }
            var factor = Convert.ToInt32(multiple);

            return angle - factor*360d;
        }
    }

    /// <summary>
    /// Calculates the center and radius of a circle from three points on its circumference.
    /// </summary>
    public static class CenterFinder
    {
        /// <summary>
        /// CalculateCircle takes 3 points that make up a circle and calculates the center and radius of that circle
        /// It creates a matrix and a vector to solve a system of linear equations to obtain the values
        /// </summary>
        public static void CalculateCircle(DoublePoint p1, DoublePoint p2, DoublePoint p3, /*OUT*/ out DoublePoint center, /*OUT*/ out double radius)
        {
            // This solves x² + y² + Dx + Ey + F = 0 through the three points. The centre is (−D/2,
            // −E/2) and r² = a² + b² − F. Collinear points make A singular.
            var A = new Matrix(3, 3); //Creation of a matrix.
             //We insert the values of the points into the matrix
            A[0][0] = p1.X; A[0][1] = p1.Y; A[0][2] = 1.0;
            A[1][0] = p2.X; A[1][1] = p2.Y; A[1][2] = 1.0;
            A[2][0] = p3.X; A[2][1] = p3.Y; A[2][2] = 1.0;

            
            var B = new Vector(3); //Creation of a vector
            //We insert the values into in the after performing some math
            B[0] = -(p1.X * p1.X) - (p1.Y * p1.Y);
            B[1] = -(p2.X * p2.X) - (p2.Y * p2.Y);
            B[2] = -(p3.X * p3.X) - (p3.Y * p3.Y);
  

            var solver = new LinearSystemSolver(A); //Using our LinearSystemSolver from Rendario.LinearAlgebra we create a system of linearr systems to solve for
            var X = solver.Inverse() * B;           //the values of a, b,and c in this case. 

            var a = (-X[0] / 2);
            var b = (-X[1] / 2);

            center = new DoublePoint(a, b);
            radius = Math.Sqrt((a * a) + (b * b) - X[2]);  //Based on the circle equation created above we return a center and radius
        }
    }
}
