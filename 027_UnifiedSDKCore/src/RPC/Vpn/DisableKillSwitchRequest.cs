/*
 * Empty request; its XML root name DisableKillSwitch alone carries the command.
 */
using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.Vpn
{
    [Serializable]
    [XmlRoot("DisableKillSwitch")]
    public class DisableKillSwitchRequest
    {
    }

}
