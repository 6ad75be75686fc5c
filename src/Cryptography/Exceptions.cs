/*
 * Defines the exceptions the token code throws when a step fails, when input is bad, when a key is
 * missing or the wrong length, and when a token is invalid or expired. ProcessFailedException
 * builds its message from a step name and the inner exception's message, and keeps that inner
 * exception as the cause. The other types each have three constructors with a default message, and
 * the token-based ones put the token text into their message.
 */
using System;

namespace Mobile.Core.Cryptography
{
    public class ProcessFailedException : Exception
    {
        /// <summary>
        /// The step name is lowercased into the message, so "Encryption" with an inner message "Bad
        /// data" gives "The encryption process failed: Bad data". A null process or exception
        /// throws NullReferenceException while the message is built.
        /// </summary>
        public ProcessFailedException(string process, Exception exception)
            : base("The " + process.ToLowerInvariant() + " process failed: " + exception.Message, exception)
        {
        }
    }

    public class InvalidEncryptableDataException : Exception
    {
        public InvalidEncryptableDataException() : base("The provided data for encryption is invalid.") { }
        public InvalidEncryptableDataException(string message) : base(message) { }
        public InvalidEncryptableDataException(string message, Exception inner) : base(message, inner) { }
    }

    public class InvalidKeyException : Exception
    {
        public InvalidKeyException() : base("The provided Key is invalid.") { }
        public InvalidKeyException(string message) : base(message) { }
        public InvalidKeyException(string message, Exception inner) : base(message, inner) { }
    }

    public class NullKeyException : Exception
    {
        public NullKeyException() : base("Please specify a Key before encrypting or decrypting.") { }
        public NullKeyException(string message) : base(message) { }
        public NullKeyException(string message, Exception inner) : base(message, inner) { }
    }

    public class InvalidTokenException : Exception
    {
        public InvalidTokenException() : base("The provided token is invalid.") { }
        /// <summary>
        /// Here the single string is treated as the token and quoted inside a fixed sentence,
        /// unlike the message-taking constructors of the other types.
        /// </summary>
        public InvalidTokenException(string token) : base(String.Format("The token '{0}' is invalid.", token)) { }
        public InvalidTokenException(string token, Exception inner) : base(String.Format("The token '{0}' is invalid.", token), inner) { }
    }

    public class ExpiredTokenException : Exception
    {
        public ExpiredTokenException() : base("The provided token has expired.") { }
        public ExpiredTokenException(string token) : base(String.Format("The token '{0}' has expired.", token)) { }
        public ExpiredTokenException(string token, Exception inner) : base(String.Format("The token '{0}' has expired.", token), inner) { }
    }
}
