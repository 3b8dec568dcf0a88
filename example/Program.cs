/*
 * The library's one short example: fits a circle to points of a known circle, finds the Otsu
 * threshold of a two-peak histogram and aligns two coordinate systems with two alignment pairs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Rendario.AppliedMath.Alignment;
using Rendario.LsqFitters;
using Rendario.Statistics;
using Rendario.Types;

namespace Rendario.Example
{
    public static class Program
    {
        public static void Main()
        {
            // Points of the circle with centre (50, 40) and radius 20.
            var points = new List<PointF>();
            for (int degree = 0; degree < 360; degree += 30)
            {
                double radians = degree * Math.PI / 180;
                points.Add(new PointF((float)(50 + 20 * Math.Cos(radians)), (float)(40 + 20 * Math.Sin(radians))));
            }
            var circle = new CircleFitter().CircleFit(points);
            Console.WriteLine("Circle fit: centre ({0:F3}, {1:F3}), radius {2:F3}", circle.CenterX, circle.CenterY, circle.Radius);

            // A histogram with one peak around 60 and another around 190.
            var histogram = new int[256];
            for (int level = 0; level < 256; level++)
                histogram[level] = (int)(1000 * (Math.Exp(-Math.Pow(level - 60, 2) / 200) + Math.Exp(-Math.Pow(level - 190, 2) / 200)));
            int total = 0;
            foreach (int count in histogram)
                total += count;
            Console.WriteLine("Otsu threshold: {0}", new AutoThresholding().GetThesholdOtsusMethod(histogram, total));

            // The aligned system is the base system turned by 90 degrees and shifted by (10, 5).
            var alignment = new Alignment3Point();
            alignment.AddLockPair(new AlignmentPair(new DoublePoint(10, 5), new DoublePoint(0, 0)));
            alignment.AddLockPair(new AlignmentPair(new DoublePoint(10, 15), new DoublePoint(10, 0)));
            Console.WriteLine("Base (5, 5) in aligned coordinates: {0}", alignment.TransformToAlignedCoordinates(new DoublePoint(5, 5)));
        }
    }
}
