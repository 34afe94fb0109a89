namespace UnifiedSDK.Core.RPC.Throttling
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents a set speed limit request.
    /// </summary>
    [Serializable]
    [XmlRoot("SetSpeedLimit")]
    public class SetSpeedLimitRequest
    {
        /// <summary>
        /// Zero is the default for all three fields, so an unset value is sent as zero rather than
        /// left out.
        /// </summary>
        private int speedLimitId;
        /// <summary>
        /// Download and upload are in kb/s according to the property docs; decimal keeps fractional
        /// limits exact.
        /// </summary>
        private decimal downloadSpeed;
        private decimal uploadSpeed;

        /// <summary>
        /// The id of the new speed limit values.
        /// </summary>
        public int SpeedLimitId
        {
            get { return this.speedLimitId; }
            set { this.speedLimitId = value; }
        }

        /// <summary>
        /// The new download speed. Units in kb/s.
        /// </summary>
        public decimal DownloadSpeed
        {
            get { return this.downloadSpeed; }
            set { this.downloadSpeed = value; }
        }

        /// <summary>
        /// The new upload speed. Units in kb/s.
        /// </summary>
        public decimal UploadSpeed
        {
            get { return this.uploadSpeed; }
            set { this.uploadSpeed = value; }
        }
    }
}
