using System;

namespace Mystique.Reporting
{
    /// <summary>
    ///     The exception that is thrown when there is an error during sending a report to server.
    /// </summary>
    [Serializable]
    public class ReportException : Exception
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ReportException" /> class.
        /// </summary>
        public ReportException() : base("Cannot send report")
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ReportException" /> class with a specified error message.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public ReportException(string message) : base(message)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ReportException" /> class with a specified error
        ///     message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">
        ///     The exception that is the cause of the current exception, or a null reference if no inner exception is specified.
        /// </param>
        public ReportException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ReportException" /> class with a specified error
        ///     message and the name of the event.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="eventName">Name of the event.</param>
        public ReportException(string message, string eventName) : base(message)
        {
            // Only this constructor and the one below set EventName; the others leave it null.
            // While ReportSender resends saved events, a ReportException puts the event back in
            // the queue and stops the retry timer for good, unlike other errors, which only end
            // the current pass.
            EventName = eventName;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ReportException" /> class with a specified error
        ///     message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="innerException">
        ///     The exception that is the cause of the current exception, or a null reference if no inner exception is specified.
        /// </param>
        public ReportException(string message, Exception innerException, string eventName) : base(message, innerException)
        {
            // Like the two-argument form, but keeps the cause. Here the inner exception comes
            // before the event name, the reverse of the string overload.
            EventName = eventName;
        }

        /// <summary>
        ///     Gets the name of the event that has been lost.
        /// </summary>
        /// <value>The name of the event.</value>
        public string EventName { get; set; }
    }
}
