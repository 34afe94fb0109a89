/*
 * Empty message; XmlSerializer writes it as a bare EnableKillSwitch root element.
 */
namespace UnifiedSDK.Core.RPC.Vpn
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    [XmlRoot("EnableKillSwitch")]
    public class EnableKillSwitchRequest
    {
    }
}
