/*
 * Serializes a request to remove one speed limit, identified by its integer SpeedLimitId, under
 * the XML root RemoveSpeedLimit.
 */
using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC
{
    [Serializable]
    [XmlRoot("RemoveSpeedLimit")]
    public class RemoveSpeedLimitRequest
    {
        private int _speedLimitId;

        public int SpeedLimitId
        {
            get => _speedLimitId;
            set => _speedLimitId = value;
        }
    }
}
