/*
 * Integer enums for WFP interop: filtering layers, traffic direction, filter actions and condition
 * comparisons. Every member has an explicit int, so renumbering one changes the value that is
 * stored or passed.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.WfpInterop
{
    /// <summary>
    /// V4 layers run from 1 to 34 and V6 layers from 35 to 68 in the same order, so adding 34 to a
    /// V4 value gives its V6 twin: AleAuthConnectV4 is 25, and 25 + 34 = 59 = AleAuthConnectV6.
    /// </summary>
    internal enum Layer : int
    {
        /// <summary>
        /// Zero is the enum default, so an unset Layer reads as None.
        /// </summary>
        None = 0,
        InboundIpPacketV4 = 1,
        InboundIpPacketV4Discard = 2,
        OutboundIpPacketV4 = 3,
        OutboundIpPacketV4Discard = 4,
        IpForwardV4 = 5,
        IpForwardV4Discard = 6,
        InboundTransportV4 = 7,
        InboundTransportV4Discard = 8,
        OutboundTransportV4 = 9,
        OutboundTransportV4Discard = 10,
        StreamV4 = 11,
        StreamV4Discard = 12,
        DatagramDataV4 = 13,
        DatagramDataV4Discard = 14,
        InboundIcmpErrorV4 = 15,
        InboundIcmpErrorV4Discard = 16,
        OutboundIcmpErrorV4 = 17,
        OutboundIcmpErrorV4Discard = 18,
        AleResourceAssignmentV4 = 19,
        AleResourceAssignmentV4Discard = 20,
        AleAuthListenV4 = 21,
        AleAuthListenV4Discard = 22,
        AleAuthRecvAcceptV4 = 23,
        AleAuthRecvAcceptV4Discard = 24,
        AleAuthConnectV4 = 25,
        AleAuthConnectV4Discard = 26,
        AleFlowEstablishedV4 = 27,
        AleFlowEstablishedV4Discard = 28,
        /// <summary>
        /// From here through StreamPacketV4 no layer has a Discard member; before this point, each
        /// layer's Discard member follows at value + 1.
        /// </summary>
        NameResolutionCacheV4 = 29,
        AleResourceReleaseV4 = 30,
        AleEndpointClosureV4 = 31,
        AleConnectRedirectV4 = 32,
        AleBindRedirectV4 = 33,
        StreamPacketV4 = 34,
        InboundIpPacketV6 = 35,
        InboundIpPacketV6Discard = 36,
        OutboundIpPacketV6 = 37,
        OutboundIpPacketV6Discard = 38,
        IpForwardV6 = 39,
        IpForwardV6Discard = 40,
        InboundTransportV6 = 41,
        InboundTransportV6Discard = 42,
        OutboundTransportV6 = 43,
        OutboundTransportV6Discard = 44,
        StreamV6 = 45,
        StreamV6Discard = 46,
        DatagramDataV6 = 47,
        DatagramDataV6Discard = 48,
        InboundIcmpErrorV6 = 49,
        InboundIcmpErrorV6Discard = 50,
        OutboundIcmpErrorV6 = 51,
        OutboundIcmpErrorV6Discard = 52,
        AleResourceAssignmentV6 = 53,
        AleResourceAssignmentV6Discard = 54,
        AleAuthListenV6 = 55,
        AleAuthListenV6Discard = 56,
        AleAuthRecvAcceptV6 = 57,
        AleAuthRecvAcceptV6Discard = 58,
        AleAuthConnectV6 = 59,
        AleAuthConnectV6Discard = 60,
        AleFlowEstablishedV6 = 61,
        AleFlowEstablishedV6Discard = 62,
        NameResolutionCacheV6 = 63,
        AleResourceReleaseV6 = 64,
        AleEndpointClosureV6 = 65,
        AleConnectRedirectV6 = 66,
        AleBindRedirectV6 = 67,
        StreamPacketV6 = 68,
        /// <summary>
        /// KmAuthorization has no V4 or V6 counterpart.
        /// </summary>
        KmAuthorization = 69
    }

    internal enum Direction : int
    {
        /// <summary>
        /// Outbound is 0 and is therefore the default Direction.
        /// </summary>
        Outbound = 0,
        Inbound = 1
    }

    internal enum FilterAction : int
    {
        /// <summary>
        /// Block is 0, so an unset FilterAction blocks.
        /// </summary>
        Block = 0,
        Permit = 1
    }

    internal enum MatchType : int
    {
        Equal = 0,
        Greater = 1,
        Less = 2,
        GreaterOrEqual = 3,
        LessOrEqual = 4,
        /// <summary>
        /// Range compares against a low and a high bound rather than against a single value.
        /// </summary>
        Range = 5,
        /// <summary>
        /// These three test bit masks such as ConditionFlag values, matching when all bits are set,
        /// any bit is set, or no bit is set.
        /// </summary>
        AllFlags = 6,
        AnyFlag = 7,
        NoFlags = 8,
        EqualCaseInsensitive = 9,
        NotEqual = 10
    }
}
