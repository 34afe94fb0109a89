namespace UnifiedSDK.Core.RPC.Throttling
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Newtonsoft.Json;

    /// <summary>
    /// Represents the content of the Throttling request.
    /// </summary>
    [Serializable]
    public class ThrottlingRequest
    {
        private List<RemoveProcessRequest> removeprocess;
        private EmptyRequest removeallprocesses;
        private List<ClearSpeedLimitRequest> clearspeedlimits;
        private List<RemoveSpeedLimitRequest> removespeedlimit;
        private EmptyRequest removeallspeedlimits;
        private DefaultSpeedLimitRequest defaultspeedlimit;
        private List<SetSpeedLimitRequest> setspeedlimit;
        private List<AddProcessesRequest> addprocesses;
        private EmptyRequest enable;
        private EmptyRequest disable;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThrottlingRequest"/> class.
        /// </summary>
        public ThrottlingRequest()
        {
            // The empty lists still appear in JSON as empty arrays, since Ignore skips only nulls.
            this.removespeedlimit = new List<RemoveSpeedLimitRequest>();
            // A new request always carries an empty RemoveAllSpeedLimits element. Set it to null
            // unless removing every limit is intended.
            this.removeallspeedlimits = new EmptyRequest();
            this.setspeedlimit = new List<SetSpeedLimitRequest>();
        }

        /// <summary>
        /// Remove a processes from the speed limits.
        /// </summary>
        [XmlElement(Order = 0)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 0)]
        public List<RemoveProcessRequest> RemoveProcesses
        {
            get { return this.removeprocess; }
            set { this.removeprocess = value; }
        }

        /// <summary>
        /// Removes all process from the speed limits.
        /// </summary>
        [XmlElement("RemoveAllProcesses", Order = 1)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 1)]
        public EmptyRequest RemoveAllProcesses
        {
            get { return this.removeallprocesses; }
            set { this.removeallprocesses = value; }
        }

        /// <summary>
        /// Clears the speed limits.
        /// </summary>
        [XmlElement(Order = 2)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 2)]
        public List<ClearSpeedLimitRequest> ClearSpeedLimit
        {
            get { return this.clearspeedlimits; }
            set { this.clearspeedlimits = value; }
        }

        /// <summary>
        /// A list of speed limits the shall be removed.
        /// </summary>
        [XmlElement(Order = 3)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 3)]
        public List<RemoveSpeedLimitRequest> RemoveSpeedLimit
        {
            get { return this.removespeedlimit; }
            set { this.removespeedlimit = value; }
        }

        /// <summary>
        /// Removes all speed limits.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 4)]
        [XmlElement(Order = 4)]
        public EmptyRequest RemoveAllSpeedLimits
        {
            get { return this.removeallspeedlimits; }
            set { this.removeallspeedlimits = value; }
        }

        /// <summary>
        /// Creates or overrides a default speed limit.
        /// </summary>
        [XmlElement(Order = 5)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 5)]
        public DefaultSpeedLimitRequest DefaultSpeedLimit
        {
            get { return this.defaultspeedlimit; }
            set { this.defaultspeedlimit = value; }
        }

        /// <summary>
        /// A list of new speed limits.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 6)]
        [XmlElement(Order = 6)]
        public List<SetSpeedLimitRequest> SetSpeedLimit
        {
            get { return this.setspeedlimit; }
            set { this.setspeedlimit = value; }
        }

        /// <summary>
        /// A list of Paths to the executable files.
        /// </summary>
        [XmlElement(Order = 7)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 7)]
        public List<AddProcessesRequest> AddProcesses
        {
            get { return this.addprocesses; }
            set { this.addprocesses = value; }
        }

        /// <summary>
        /// <para>Enables the speed limits for running processes that are added to the speed limit tool.</para>
        /// <para>Do not use "Enabled" with empty value.</para>
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 8)]
        [XmlElement(Order = 8)]
        public EmptyRequest Enable
        {
            get { return this.enable; }
            set { this.enable = value; }
        }

        /// <summary>
        /// <para>Disables the speed limits for running processes that are added to the speed limit tool.</para>
        /// <para>Do not use "Disabled" with empty value.</para>
        /// </summary>
        [XmlElement(Order = 9)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 9)]
        public EmptyRequest Disable
        {
            get { return this.disable; }
            set { this.disable = value; }
        }
    }
}
