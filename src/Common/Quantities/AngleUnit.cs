namespace Rendario.Common.Quantities
{
    /// <summary>
    /// Units in which an Angle is given or read.
    /// </summary>
    public enum AngleUnit
    {
        Degree,
        Radian
    }
}
