namespace Rendario.Common.Quantities.Positioning
{
    /// <summary>
    /// The straight segment from P1 to P2.
    /// </summary>
    public class LineSegment
    {
        public LineSegment(Point<Length> p1, Point<Length> p2)
        {
            P1 = p1;
            P2 = p2;
        }

        public Point<Length> P1 { get; private set; }

        public Point<Length> P2 { get; private set; }

        /// <summary>
        /// Gets the distance from P1 to P2.
        /// </summary>
        public Length Length
        {
            get { return (P2 - P1).Magnitude(); }
        }

        /// <summary>
        /// Keeps P1 and moves P2 along the line from P1, so that the segment gets the new length.
        /// </summary>
        public void Resize(Length newLength)
        {
            double scale = newLength.GetValue(SIPrefix.None) / Length.GetValue(SIPrefix.None);
            P2 = new Point<Length>(P1.X + scale * (P2.X - P1.X), P1.Y + scale * (P2.Y - P1.Y));
        }

        public Point<Length> GetMidPoint()
        {
            return new Point<Length>((P1.X + P2.X) / 2, (P1.Y + P2.Y) / 2);
        }
    }
}
