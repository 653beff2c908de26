/*
 * Exception for signing failures. IsExpected is set only by the two constructors taking it and is
 * false otherwise, letting callers tell anticipated failures from others.
 */
using System;

namespace Pilot.Xps.Domain.Signatures
{
    public class SignatureException : Exception
    {
        public bool IsExpected { get; private set; }

        public SignatureException(string message)
            : base(message)
        {
        }

        public SignatureException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public SignatureException(string message, bool isExpected)
            : base(message)
        {
            IsExpected = isExpected;
        }

        public SignatureException(string message, Exception innerException, bool isExpected)
            : base(message, innerException)
        {
            IsExpected = isExpected;
        }
    }
}
