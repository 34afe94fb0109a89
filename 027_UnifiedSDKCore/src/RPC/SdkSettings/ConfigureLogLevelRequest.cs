namespace UnifiedSDK.Core.RPC.SdkSettings
{
    using System;
    using System.Xml.Serialization;
    using LogLevel = UnifiedSDK.Core.Model.Enums.LogLevel;

    /// <summary>
    /// Represents a configure LogLevel request.
    /// </summary>
    [Serializable]
    [XmlRoot("ConfigureLogLevel")]
    public class ConfigureLogLevelRequest
    {
        private LogLevel logLevel;

        /// <summary>
        /// <para>Min log value of the current log file.</para>
        /// </summary>
        [XmlElement(IsNullable = false)]
        public LogLevel LogLevel
        {
            get { return this.logLevel; }
            set { this.logLevel = value; }
        }
    }
}
