/*
 * Searches an exception and its chain of inner exceptions for one of a requested type.
 */
using System;

namespace Rendario
{
    /// <summary>
    /// Useful exception methods.
    /// </summary>
    public static class ExceptionHelper
    {
        /// <summary>
        /// Finds the exception of the type, go to the innermost exception type.
        /// </summary>
        /// <typeparam name="T">exception type</typeparam>
        /// <param name="exception">exception</param>
        /// <returns>exception of null</returns>
        public static T FindException<T>(Exception exception) where T : Exception
        {
            // The first match on the way inward is returned, so an outer exception of type T hides
            // any deeper one; a null argument or no match gives null.
            for (; exception != null; exception = exception.InnerException)
                if (exception is T)
                    return (T)exception;

            return null;
        }
    }
}
