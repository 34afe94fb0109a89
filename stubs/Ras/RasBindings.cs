// Stand-in for the RAS bindings (rasapi32.h / ras.h declarations: RASCONNSTATE, the phonebook and
// connection structures, their enums and the RasDialFunc2 callback) that the IPsec RAS stack
// marshals to and from rasapi32. Layouts follow ras.h (Unicode); members the callers use.
using System.Runtime.InteropServices;
using UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop.RasBindings.Enums;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras
{
    /// <summary>
    /// RASCONNSTATE.
    /// </summary>
    internal enum RasDialState
    {
        /// <summary>
        /// Only some RASCONNSTATE values are declared here, while ras.h defines a state for every
        /// dialing step; any other state that rasapi32 reports still arrives in this enum as an
        /// unnamed number.
        /// </summary>
        OpenPort = 0,
        PortOpened = 1,
        ConnectDevice = 2,
        DeviceConnected = 3,
        AllDevicesConnected = 4,
        Authenticate = 5,
        Authenticated = 14,
        Connected = 0x2000,
        Disconnected = 0x2001
    }
}

namespace UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop.RasBindings.Delegates
{
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate bool RasDialFunc2(IntPtr callbackId, int subEntryId, IntPtr handle, int message, RasDialState state, int errorCode, int extendedErrorCode);
}

namespace UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop.RasBindings.Enums
{
    internal enum RASTUNNELENDPOINTTYPE
    {
        Unknown = 0,
        IPv4 = 1,
        IPv6 = 2
    }

    /// <summary>
    /// This and the following enums hold only some of the constants ras.h defines for each type;
    /// any other value or flag bit can still be cast to them and passes through unchanged.
    /// </summary>
    [Flags]
    internal enum RASCN
    {
        Disconnection = 0x2
    }

    internal enum RasEncryptionType
    {
        Require = 1
    }

    internal enum RasEntryType
    {
        Vpn = 2
    }

    [Flags]
    internal enum RASNP
    {
        IP = 0x4
    }

    [Flags]
    internal enum RASEO : uint
    {
        RemoteDefaultGateway = 0x10,
        RequireDataEncryption = 0x1000,
        RequireEap = 0x20000
    }

    [Flags]
    internal enum RASEO2 : uint
    {
        DoNotNegotiateMultilink = 0x4,
        Internet = 0x20,
        UseTypicalSettings = 0x800,
        DisableClassBasedStaticRoute = 0x80000
    }

    internal enum RasVpnStrategy
    {
        IkeV2Only = 7
    }
}

namespace UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop.RasBindings.Structures
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct RASCONN
    {
        public int size;
        public IntPtr handle;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)] public string entryName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)] public string deviceType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)] public string deviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string phoneBook;
        public int subEntryId;
        public Guid entryId;
        public int flags;
        public long luid;
        public Guid correlationId;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct RASTUNNELENDPOINT
    {
        public RASTUNNELENDPOINTTYPE type;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] addr;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct RASCONNSTATUS
    {
        public int size;
        public RasDialState connectionState;
        public int errorCode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)] public string deviceType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)] public string deviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)] public string phoneNumber;
        public RASTUNNELENDPOINT localEndPoint;
        public RASTUNNELENDPOINT remoteEndPoint;
        public int connectionSubState;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct RAS_STATS
    {
        public int size;
        public uint bytesTransmitted;
        public uint bytesReceived;
        public uint framesTransmitted;
        public uint framesReceived;
        public uint crcErr;
        public uint timeoutErr;
        public uint alignmentErr;
        public uint hardwareOverrunErr;
        public uint framingErr;
        public uint bufferOverrunErr;
        public uint compressionRatioIn;
        public uint compressionRatioOut;
        public uint bps;
        public uint connectDuration;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct RASENTRYNAME
    {
        public int size;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)] public string name;
        public int flags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 261)] public string phoneBookPath;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct RASIPADDR
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] addr;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct RASIPV6ADDR
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] addr;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct RASENTRY
    {
        public int size;
        public RASEO options;
        public int countryId;
        public int countryCode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)] public string areaCode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)] public string phoneNumber;
        public int alternateOffset;
        public RASIPADDR address;
        public RASIPADDR dnsAddress;
        public RASIPADDR dnsAddressAlt;
        public RASIPADDR winsAddress;
        public RASIPADDR winsAddressAlt;
        public int frameSize;
        public RASNP networkProtocols;
        public int framingProtocol;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string script;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string autoDialDll;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string autoDialFunc;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)] public string deviceType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)] public string deviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string x25PadType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 201)] public string x25Address;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 201)] public string x25Facilities;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 201)] public string x25UserData;
        public int channels;
        public int reserved1;
        public int reserved2;
        public int subentries;
        public int dialMode;
        public int dialExtraPercent;
        public int dialExtraSampleSeconds;
        public int hangUpExtraPercent;
        public int hangUpExtraSampleSeconds;
        public int idleDisconnectSeconds;
        public RasEntryType entryType;
        public RasEncryptionType encryptionType;
        public int customAuthKey;
        public Guid id;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string customDialDll;
        public RasVpnStrategy vpnStrategy;
        public RASEO2 options2;
        public int options3;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string dnsSuffix;
        public int tcpWindowSize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string prerequisitePhoneBook;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)] public string prerequisiteEntryName;
        public int redialCount;
        public int redialPause;
        public RASIPV6ADDR ipv6DnsAddress;
        public RASIPV6ADDR ipv6DnsAddressAlt;
        public int ipv4InterfaceMetric;
        public int ipv6InterfaceMetric;
        public RASIPV6ADDR ipv6Address;
        public int ipv6PrefixLength;
        public int networkOutageTime;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct RASDIALPARAMS
    {
        public int size;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)] public string entryName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)] public string phoneNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)] public string callbackNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)] public string userName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)] public string password;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string domain;
        public int subEntryId;
        public IntPtr callbackId;
        public int interfaceIndex;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct RASDEVSPECIFICINFO
    {
        public int size;
        public IntPtr cookie;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct RASEAPINFO
    {
        public int sizeOfEapData;
        public IntPtr eapData;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct RASDIALEXTENSIONS
    {
        public int size;
        public int options;
        public IntPtr parentWindow;
        public IntPtr reserved;
        public IntPtr reserved1;
        public RASEAPINFO eapInfo;
        public int skipPppAuth;
        public RASDEVSPECIFICINFO devSpecificInfo;
    }
}
