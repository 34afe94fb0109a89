namespace UnifiedSDK.Tunnel.Model.WfpInterop;

/// <summary>
/// WFP filtering conditions functionality is based around fields. These fields are used to identify data on a specific layer or layers that is applicable to the filter.
/// Each layer will have a different field set on which filtering can be performed. The field set capabilities will be outlined in the WFP fixed layer documentation for the respective layer(s).
/// In addition to the filtering layer itself, some other notable fields can be filtered on. These include the interface, sub-interface and profile ‘vswitch port’ on which the packet was received on or will be sent to,
/// application ID, ALE user ID and mandatory integrity control
/// If the field is not applicable for a layer, the filter will still apply and is treated as implicitly ‘passing’.
/// For example, performing a check on ‘Interface’ field on a packet arriving at receive side will have no effect because at transport receive side of the TCP/IP stack, there is no ‘Interface’ (some
/// information will be routed up through here such as local/remote transport ports, next hop etc.). As a result, the filter condition will essentially resolve to ‘true’.
/// The available fields are listed in the ‘Code’ section of the fixed layer documentation.
/// </summary>
internal abstract class Field
{
    /// <summary>
    /// Shared singleton field descriptors, each pairing a WFP condition key with the name used when
    /// a condition is printed.
    /// </summary>
    internal static IpAddr LocalIpAddress { get; } = new(UnsafeNativeMethods.FwpmConditionIpLocalAddress, "IP_LOCAL_ADDRESS");

    internal static IpAddr RemoteIpAddress { get; } = new(UnsafeNativeMethods.FwpmConditionIpRemoteAddress, "IP_REMOTE_ADDRESS");

    internal static IpAddr SourceIpAddress { get; } = new(UnsafeNativeMethods.FwpmConditionIpSourceAddress, "IP_SOURCE_ADDRESS");

    internal static IpAddr DestinationIpAddress { get; } = new(UnsafeNativeMethods.FwpmConditionIpDestinationAddress, "IP_DESTINATION_ADDRESS");

    internal static PortField LocalPort { get; } = new(UnsafeNativeMethods.FwpmConditionIpLocalPort, "IP_LOCAL_PORT");

    internal static PortField RemotePort { get; } = new(UnsafeNativeMethods.FwpmConditionIpRemotePort, "IP_REMOTE_PORT");

    internal static PortField SourcePort { get; } = new(UnsafeNativeMethods.FwpmConditionIpSourcePort, "IP_SOURCE_PORT");

    internal static PortField DestinationPort { get; } = new(UnsafeNativeMethods.FwpmConditionIpDestinationPort, "IP_DESTINATION_PORT");

    /// <summary>
    /// All three interface fields use ItfIxField, so their conditions are built the same way.
    /// </summary>
    internal static ItfIxField InterfaceIndex { get; } = new(UnsafeNativeMethods.FwpmConditionInterfaceIndex, "INTERFACE_INDEX");

    internal static ItfIxField SourceInterfaceIndex { get; } = new(UnsafeNativeMethods.FwpmConditionSourceInterfaceIndex, "SOURCE_INTERFACE_INDEX");

    internal static ItfIxField DestinationInterfaceIndex { get; } = new(UnsafeNativeMethods.FwpmConditionDestinationInterfaceIndex, "DESTINATION_INTERFACE_INDEX");

    internal static FlagsField Flags { get; } = new(UnsafeNativeMethods.FwpmConditionFlags, "FLAGS");

    internal static DirectionField Direction { get; } = new(UnsafeNativeMethods.FwpmConditionDirection, "DIRECTION");

    internal static IpProtocolField IpProtocol { get; } = new IpProtocolField(UnsafeNativeMethods.FwpmConditionIpProtocol, "IP_PROTOCOL");

    internal static AppIdField AleAppId { get; } = new(UnsafeNativeMethods.FwpmConditionAleAppId, "ALE_APP_ID");

    /// <summary>
    /// The name is for display only. Matching in the engine uses FieldKey.
    /// </summary>
    protected Field(Guid fieldKey, string name)
    {
        FieldKey = fieldKey;
        Name = name;
    }

    internal Guid FieldKey { get; }

    internal string Name { get; }
}
