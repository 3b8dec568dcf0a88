/*
 * A plain pair of a width and a height of any type T, with no checks or arithmetic; ToString
 * prints it as (width x height).
 */
namespace Rendario.Common.Quantities
{
    /// <summary>
    /// A width and a height.
    /// </summary>
    public struct Size<T>
    {
        public Size(T width, T height)
            : this()
        {
            Width = width;
            Height = height;
        }

        public T Width { get; private set; }

        public T Height { get; private set; }

        public override string ToString()
        {
            return string.Format("({0} x {1})", Width, Height);
        }
    }
}
