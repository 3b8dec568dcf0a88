using System;

namespace Rendario.AppliedMath.Alignment
{
    /// <summary>
    /// Exception thrown when an alignment cannot be calculated or an alignment operation is invalid.
    /// </summary>
    public class InvalidAlignmentOperationException : InvalidOperationException
    {
        /// <summary>
        /// Only the message constructor is public.
        /// </summary>
        private InvalidAlignmentOperationException()
        {
        }

        /// <summary>
        /// Creates the exception with the given message.
        /// </summary>
        /// <param name="message">The error message.</param>
        public InvalidAlignmentOperationException(string message) : base(message)
        {
        }

        /// <summary>
        /// This constructor is private and is not called from the shown code.
        /// </summary>
        private InvalidAlignmentOperationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
