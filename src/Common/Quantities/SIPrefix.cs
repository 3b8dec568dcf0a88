namespace Rendario.Common.Quantities
{
    /// <summary>
    /// Prefixes of the SI units; each value is the power of ten that the prefix stands for.
    /// </summary>
    public enum SIPrefix
    {
        Micro = -6,
        Milli = -3,
        None = 0
    }
}
