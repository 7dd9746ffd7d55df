/*
 * Defines an exception type whose three constructors pass an optional message and inner exception
 * straight to the base Exception.
 */
using System;

namespace Galderex.Common.Exceptions
{
    /// <summary>
    /// With no access modifier the class is internal, so code outside its assembly can only catch
    /// it as Exception.
    /// </summary>
    class InvalidEnumeratorValueException : Exception 
    {
        public InvalidEnumeratorValueException()
        {
        }

        public InvalidEnumeratorValueException(string message)
            : base(message)
        {
        }

        public InvalidEnumeratorValueException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
