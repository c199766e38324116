/*
 * Signals that no mail program could be chosen; getBestEmailProgram raises it with a message when
 * the list of available programs is empty. Every constructor sets AnotherClientExist from an
 * optional argument that defaults to false (the two-argument serialization constructor passes
 * false), and it has no public setter, so the flag is fixed once
 * the exception exists.
 */
using System;
using System.Runtime.Serialization;

namespace dorvodor
{
    [Serializable()]
    public class EmailClientNotFoundException : System.Exception
    {
        public EmailClientNotFoundException(bool anotherClientExist = false)
        {
            this.AnotherClientExist = anotherClientExist;
        }

        public EmailClientNotFoundException(string message, bool anotherClientExist = false)
            : base(message)
        {
            this.AnotherClientExist = anotherClientExist;
        }

        public EmailClientNotFoundException(string message, Exception innerException, bool anotherClientExist = false)
            : base(message, innerException)
        {
            this.AnotherClientExist = anotherClientExist;
        }

        protected EmailClientNotFoundException(SerializationInfo info, StreamingContext context)
            : this(info, context, false)
        {
        }

        protected EmailClientNotFoundException(SerializationInfo info, StreamingContext context, bool anotherClientExist = false)
            : base(info, context)
        {
            this.AnotherClientExist = anotherClientExist;
        }

        public bool AnotherClientExist
        {
            get;
            private set;
        }
    }
}
