using System;

namespace SylaVia
{
    /// <seealso cref="System.Exception" />
    internal sealed class InternalServerErrorException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InternalServerErrorException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        internal InternalServerErrorException(string message) : base(message) { }
    }
}
