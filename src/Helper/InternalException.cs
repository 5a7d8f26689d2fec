/*
 * Exception type of its own with the standard constructor set, so internal failures can be thrown
 * and caught apart from other exceptions.
 */
namespace Ellemex.Recode.Helper
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class InternalException : Exception
    {
        public InternalException()
        {
        }

        public InternalException(string message)
            : base(message)
        {
        }

        public InternalException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets a [Serializable] exception be rebuilt when it is deserialized.
        /// </summary>
        protected InternalException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
