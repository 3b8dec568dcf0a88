using System;

namespace Rendario
{
    /// <summary>
    /// Variables that cannot be serialized should be decorated with this attribute.
    /// </summary>
    public class HDF5IgnoreAttribute : Attribute
    {
    }
}
