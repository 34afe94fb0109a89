namespace UnifiedSDK.Core.RPC.Throttling
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// This method is obsolete and will be removed.
    /// </summary>
    [Serializable]
    [XmlRoot("RemoveSpeedLimitProcesses")]
    [Obsolete("Use ClearSpeedLimit instead. This method will be removed in on of the future releases.")]
    public class RemoveSpeedLimitProcessesRequest
    {
        /// <summary>
        /// Only the id is sent; the matching non-obsolete request is the one the Obsolete message
        /// names.
        /// </summary>
        private int speedLimitId;

        /// <summary>
        /// Id of the Speed Limit.
        /// </summary>
        public int SpeedLimitId
        {
            get { return this.speedLimitId; }
            set { this.speedLimitId = value; }
        }
    }
}
