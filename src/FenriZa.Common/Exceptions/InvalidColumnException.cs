/*
 * Exception that the settings base class throws when AssignColumn or RetrieveColumn is given a
 * column name missing from its settings table.
 */
using System;
using System.Runtime.Serialization;

namespace FenriZa.Common.Exceptions
{
    [Serializable]
    public class InvalidColumnException : Exception
    {
        public InvalidColumnException() { }

        public InvalidColumnException(string message) : base(message) { }

        public InvalidColumnException(string message, Exception inner) : base(message, inner) { }

        protected InvalidColumnException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
