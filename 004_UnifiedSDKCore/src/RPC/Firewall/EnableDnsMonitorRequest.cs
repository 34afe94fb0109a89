/*
 * Empty message; XmlSerializer writes it as a bare EnableDnsMonitor root element.
 */
namespace UnifiedSDK.Core.RPC.Firewall
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    [XmlRoot("EnableDnsMonitor")]
    public class EnableDnsMonitorRequest
    {
    }
}
