using System;

namespace UnifiedSDK.Core.Model.EventArgs
{
    /// <summary>
    /// Represents the arguments for the event which indicates a firewall action was performed on the system (if allowed).
    /// </summary>
    public class FireshieldActionEventArgs : System.EventArgs
    {
        /// <summary>
        /// Constructs the arguments for the event which indicates a firewall action was performed on the system.
        /// </summary>
        /// <param name="fireshieldActionJson">The firewall rule that was triggered.</param>
        public FireshieldActionEventArgs(string fireshieldActionJson)
        {
            // The JSON text is passed through as given, neither parsed nor checked, so it may be
            // null or malformed.
            this.FireshieldActionJson = fireshieldActionJson;
        }

        /// <summary>
        /// The firewall rule.
        /// </summary>
        public string FireshieldActionJson { get; }
    }
}
