/*
 * An UpdateException type for validation failures. Its constructors forward either a plain message
 * or a message paired with an UpdateError code to the base class. It also adds that code to the
 * serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Foundation.Update.Validation
{
    internal class UpdateValidationException : UpdateException
    {
        public UpdateValidationException()
        {
        }

        public UpdateValidationException(string message)
            : base(message)
        {
        }

        public UpdateValidationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Forwards a null inner exception, so this matches the three-argument form without a
        /// cause.
        /// </summary>
        public UpdateValidationException(UpdateError updaterError, string message)
            : base(updaterError, message, null)
        {
        }

        public UpdateValidationException(UpdateError updaterError, string message, Exception inner)
            : base(updaterError, message, inner)
        {
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData( info, context );
            // The base Error value is stored under the key "UpdaterError", so anything reading the
            // serialized data must use that exact name.
            info.AddValue( "UpdaterError", Error );
        }
    }
}
