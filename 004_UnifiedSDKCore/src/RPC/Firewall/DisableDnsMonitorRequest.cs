/*
 * Empty message; XmlSerializer writes it as a bare DisableDnsMonitor root element.
 */
namespace UnifiedSDK.Core.RPC.Firewall
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    [XmlRoot("DisableDnsMonitor")]
    public class DisableDnsMonitorRequest
    {
    }
}
