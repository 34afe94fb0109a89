/*
 * Empty message; XmlSerializer writes it as a bare DisableKillSwitch root element.
 */
namespace UnifiedSDK.Core.RPC.Vpn
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    [XmlRoot("DisableKillSwitch")]
    public class DisableKillSwitchRequest
    {
    }
}
