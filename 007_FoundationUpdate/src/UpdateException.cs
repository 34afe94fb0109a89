/*
 * Exception that carries an update error code alongside the usual message and inner exception. The
 * three public constructors all pass through the protected three-argument constructor, and those
 * without a code use UpdateError.Unknown.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Foundation.Update
{
    [Serializable]
    public class UpdateException : Exception
    {
        private readonly UpdateError _updaterError;

        public UpdateException(string message)
            : this(UpdateError.Unknown, message, null)
        {
        }

        public UpdateException(string message, Exception inner)
            : this(UpdateError.Unknown, message, inner)
        {
        }

        public UpdateException(UpdateError updaterError, string message)
            : this(updaterError, message, null)
        {
        }

        protected UpdateException(UpdateError updaterError, string message, Exception inner)
            : base(message, inner)
        {
            _updaterError = updaterError;
        }

        protected UpdateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public UpdateError Error => _updaterError;

        /// <summary>
        /// Builds the error's string form, then ": " and the message only when the message is
        /// non-empty. For example, Unknown with message "timeout" gives "Unknown: timeout". The
        /// inner exception and stack trace are left out.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(Error.ToString());
            if (!string.IsNullOrEmpty(Message))
            {
                builder.Append(": " + Message);
            }
            
            return builder.ToString();
        }

        /// <summary>
        /// Stores the error code under the key "Error" next to the base exception's serialized
        /// data.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(Error), Error);
        }
    }
}
