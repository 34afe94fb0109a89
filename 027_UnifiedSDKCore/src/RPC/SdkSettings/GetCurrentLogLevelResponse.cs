/*
 * Carries a log level back from a settings call, added to what MethodResponse already holds; the
 * second constructor hands an existing MethodResponse to the base constructor.
 */
namespace UnifiedSDK.Core.RPC.SdkSettings
{
    using System;
    using LogLevel = UnifiedSDK.Core.Model.Enums.LogLevel;

    [Serializable]
    public class GetCurrentLogLevelResponse : MethodResponse
    {
        /// <summary>
        /// Stays at the enum's default value until the setter runs, including after the
        /// MethodResponse constructor.
        /// </summary>
        private LogLevel logLevel;

        public GetCurrentLogLevelResponse()
        {
        }

        public GetCurrentLogLevelResponse(MethodResponse response) : base(response)
        {
        }

        /// <summary>
        /// <para>Min log value of the current log file.</para>
        /// </summary>
        public LogLevel LogLevel
        {
            get { return this.logLevel; }
            set { this.logLevel = value; }
        }
    }
}
