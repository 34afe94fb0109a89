/*
 * Bit values for WFP condition flags; [Flags] lets them combine, so Loopback | Fragment gives
 * 0x21, for use with the flag matches in MatchType.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.WfpInterop
{
    [Flags]
    internal enum ConditionFlag : int
    {
        Loopback = 0x00000001,
        IPsecSecured = 0x00000002,
        Reauthorize = 0x00000004,
        WildcardBind = 0x00000008,
        RawEndpoint = 0x00000010,
        Fragment = 0x00000020,
        FragmentGroup = 0x00000040,
        IPsecNattReclassify = 0x00000080,
        RequiresAleClassify = 0x00000100,
        ImplicitBind = 0x00000200,
        Reassembled = 0x00000400,
        /// <summary>
        /// Bits 0x800 through 0x2000 have no member, so Enum.ToString prints the whole value as a
        /// number whenever one of them is set.
        /// </summary>
        NameAppSpecified = 0x00004000,
        Promiscuous = 0x00008000,
        AuthFw = 0x00010000,
        Reclassify = 0x00020000,
        OutboundPassThru = 0x00040000,
        InboundPassThru = 0x00080000,
        ConnectionRedirected = 0x00100000
    }
}
