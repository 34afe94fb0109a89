/*
 * XML payload naming, by its integer id, which speed limit to remove.
 */
using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC
{
    [Serializable()]
    [XmlRoot("RemoveSpeedLimit")]
    public class RemoveSpeedLimitRequest
    {
        public int SpeedLimitId { get; set; }
    }
}
