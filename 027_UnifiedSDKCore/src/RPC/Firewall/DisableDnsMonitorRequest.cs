/*
 * Empty request; its XML root name DisableDnsMonitor alone carries the command.
 */
using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.Firewall
{
    [Serializable]
    [XmlRoot("DisableDnsMonitor")]
    public class DisableDnsMonitorRequest
    {
    }
}
