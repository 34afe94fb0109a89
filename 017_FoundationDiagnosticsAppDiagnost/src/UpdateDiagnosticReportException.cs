/*
 * A sealed, serializable exception type offering message-only, message-plus-inner-exception,
 * parameterless and serialization constructors, all passing straight through to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Foundation.Diagnostics.AppDiagnostics
{
    [Serializable]
    public sealed class UpdateDiagnosticReportException : Exception
    {
        public UpdateDiagnosticReportException()
        {
           
        }

        public UpdateDiagnosticReportException(string message) : base(message)
        {
        }

        public UpdateDiagnosticReportException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Private is enough because the class is sealed; serialization finds this constructor by
        /// reflection when rebuilding the exception.
        /// </summary>
        private UpdateDiagnosticReportException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
