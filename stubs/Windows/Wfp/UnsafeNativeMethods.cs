// Stand-in for the Windows Filtering Platform management API (fwpuclnt.dll, Base Filtering Engine):
// engine sessions, providers, sublayers and filters kept in memory by key, as the engine keeps them.
using System.Runtime.InteropServices;
using UnifiedSDK.Tunnel.Model.Interop;

namespace UnifiedSDK.Tunnel.Model.WfpInterop;

internal static class UnsafeNativeMethods
{
    internal const uint RcpCAuthnDefault = 0xFFFFFFFF;

    // FWP_E_* codes the engine answers with.
    private const int FwpEAlreadyExists = unchecked((int)0x80320009);
    private const int FwpEProviderNotFound = unchecked((int)0x80320005);
    private const int FwpESubLayerNotFound = unchecked((int)0x80320007);
    private const int FwpEFilterNotFound = unchecked((int)0x80320003);
    private const int FwpELayerNotFound = unchecked((int)0x80320004);

    internal static readonly Guid FwpmConditionIpLocalAddress = new("d9ee00de-c1ef-4617-bfe3-ffd8f5a08957");
    internal static readonly Guid FwpmConditionIpRemoteAddress = new("b235ae9a-1d64-49b8-a44c-5ff3d9095045");
    internal static readonly Guid FwpmConditionIpSourceAddress = new("ae96897e-2e94-4bc9-b313-b27ee80e574d");
    internal static readonly Guid FwpmConditionIpDestinationAddress = new("2d79133b-b390-45c6-8699-acaceaafed33");
    internal static readonly Guid FwpmConditionIpLocalPort = new("0c1ba1af-5765-453f-af22-a8f791ac775b");
    internal static readonly Guid FwpmConditionIpRemotePort = new("c35a604d-d22b-4e1a-91b4-68f674ee674b");
    internal static readonly Guid FwpmConditionIpSourcePort = FwpmConditionIpLocalPort;
    internal static readonly Guid FwpmConditionIpDestinationPort = FwpmConditionIpRemotePort;
    internal static readonly Guid FwpmConditionInterfaceIndex = new("667fd755-d695-434a-8af5-d3835a1259bc");
    internal static readonly Guid FwpmConditionSourceInterfaceIndex = new("2311334d-c92d-45bf-9496-edf447820b2d");
    internal static readonly Guid FwpmConditionDestinationInterfaceIndex = new("35cf6522-4139-45ee-a0d5-67b80949d879");
    internal static readonly Guid FwpmConditionFlags = new("632ce23b-5167-435c-86d7-e903684aa80c");
    internal static readonly Guid FwpmConditionDirection = new("8784c146-ca97-44d6-9fd1-19fb1840cbf7");
    internal static readonly Guid FwpmConditionIpProtocol = new("3971ef2b-623e-4f9a-8cb1-6e79b806b9a7");
    internal static readonly Guid FwpmConditionAleAppId = new("d78e1e87-8644-4ea5-9437-d809ecefc971");

    internal enum FwpDataType : uint
    {
        FwpEmpty = 0,
        FwpUint8 = 1,
        FwpUint16 = 2,
        FwpUint32 = 3,
        FwpUint64 = 4,
        FwpInt8 = 5,
        FwpInt16 = 6,
        FwpInt32 = 7,
        FwpInt64 = 8,
        FwpByteArray16Type = 11,
        FwpByteBlobType = 12,
        FwpV4AddrMask = 0x100,
        FwpV6AddrMask = 0x101,
    }

    internal enum FwpMatchType : uint
    {
        FwpMatchEqual = 0,
        FwpMatchGreater,
        FwpMatchLess,
        FwpMatchGreaterOrEqual,
        FwpMatchLessOrEqual,
        FwpMatchRange,
        FwpMatchFlagsAllSet,
        FwpMatchFlagsAnySet,
        FwpMatchFlagsNoneSet,
        FwpMatchEqualCaseInsensitive,
        FwpMatchNotEqual,
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct FwpmDisplayData0
    {
        [MarshalAs(UnmanagedType.LPWStr)] public string? name;
        [MarshalAs(UnmanagedType.LPWStr)] public string? description;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct FwpValue0
    {
        public FwpDataType type;
        public IntPtr any;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct FwpmFilterCondition0
    {
        public Guid fieldKey;
        public FwpMatchType matchType;
        public FwpValue0 conditionValue;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct FwpmAction0
    {
        public uint type;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct FwpmSession0
    {
        public Guid sessionKey;
        public FwpmDisplayData0 displayData;
        public uint flags;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct FwpmProvider0
    {
        public Guid providerKey;
        public FwpmDisplayData0 displayData;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct FwpmSublayer0
    {
        public Guid subLayerKey;
        public FwpmDisplayData0 displayData;
        public IntPtr providerKey;
        public ushort weight;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct FwpmFilter0
    {
        public Guid filterKey;
        public FwpmDisplayData0 displayData;
        public IntPtr providerKey;
        public Guid layerKey;
        public Guid subLayerKey;
        public FwpValue0 weight;
        public uint numFilterConditions;
        public IntPtr filterCondition;
        public FwpmAction0 action;
        public ulong filterId;
    }

    /// <summary>A value as the engine stores it: the union word, or a copy of the bytes it points to.</summary>
    private sealed record StoredValue(FwpDataType Type, IntPtr Any, byte[]? Data);

    private sealed record StoredFilter(FwpmFilter0 Filter, Guid? ProviderKey, StoredValue Weight, (Guid Field, FwpMatchType Match, StoredValue Value)[] Conditions, IntPtr Owner);

    private static readonly object Sync = new();
    private static readonly Dictionary<IntPtr, FwpmSession0> Sessions = new();
    private static readonly Dictionary<Guid, (FwpmProvider0 Provider, IntPtr Owner)> Providers = new();
    private static readonly Dictionary<Guid, (FwpmSublayer0 SubLayer, Guid? ProviderKey, IntPtr Owner)> SubLayers = new();
    private static readonly Dictionary<Guid, StoredFilter> Filters = new();
    private static readonly Dictionary<IntPtr, Queue<StoredFilter>> Enumerations = new();
    private static readonly Dictionary<IntPtr, (int Count, List<IntPtr> Blocks)> Allocations = new();
    private static long nextHandle;
    private static ulong nextFilterId;

    internal static Guid GetLayerGuid(Layer? layer)
    {
        // The stand-in engine keys each filtering layer by its number.
        if (layer is null)
            return Guid.Empty;
        return new Guid((int)layer, 0x5746, 0x5046, 0x4c, 0x41, 0x59, 0x45, 0x52, 0x4b, 0x45, 0x59);
    }

    /// <summary>
    /// Every argument except session0 is ignored and opening always succeeds, whereas the real
    /// engine can refuse a session, for example for lack of rights or an unsupported authentication
    /// service.
    /// </summary>
    internal static Win32Error FwpmEngineOpen0(string? serverName, uint authnService, object? authIdentity, ref FwpmSession0 session0, out FwpmEngineHandle engineHandle)
    {
        engineHandle = new FwpmEngineHandle();
        lock (Sync)
        {
            var handle = (IntPtr)(++nextHandle);
            Sessions.Add(handle, session0);
            Marshal.InitHandle(engineHandle, handle);
        }

        return Win32Error.ERROR_SUCCESS;
    }

    /// <summary>
    /// Objects added by a session without the dynamic flag last only as long as this process here,
    /// while the real engine keeps them after the process ends, until they are deleted or, unless
    /// persistent, until the engine restarts.
    /// </summary>
    internal static Win32Error FwpmEngineClose0(IntPtr engineHandle)
    {
        lock (Sync)
        {
            if (!Sessions.Remove(engineHandle, out var session))
            {
                return Win32Error.ERROR_INVALID_HANDLE;
            }

            // Flag 1 (dynamic): everything the session added goes away with it.
            if ((session.flags & 1) != 0)
            {
                foreach (var key in Filters.Where(p => p.Value.Owner == engineHandle).Select(p => p.Key).ToList())
                    Filters.Remove(key);
                foreach (var key in SubLayers.Where(p => p.Value.Owner == engineHandle).Select(p => p.Key).ToList())
                    SubLayers.Remove(key);
                foreach (var key in Providers.Where(p => p.Value.Owner == engineHandle).Select(p => p.Key).ToList())
                    Providers.Remove(key);
            }
        }

        return Win32Error.ERROR_SUCCESS;
    }

    /// <summary>
    /// A copy of the stored struct is returned and nothing needs freeing, whereas the real call
    /// hands back engine-allocated memory that the caller releases with FwpmFreeMemory0.
    /// </summary>
    internal static Win32Error FwpmProviderGetByKey0(FwpmEngineHandle engineHandle, ref Guid key, out FwpmProvider0 provider)
    {
        lock (Sync)
        {
            provider = default;
            if (!Sessions.ContainsKey(engineHandle.DangerousGetHandle()))
                return Win32Error.ERROR_INVALID_HANDLE;
            if (!Providers.TryGetValue(key, out var stored))
                return FwpEProviderNotFound;
            provider = stored.Provider;
            return Win32Error.ERROR_SUCCESS;
        }
    }

    /// <summary>
    /// The security argument is ignored here, as it is in the sublayer and filter adds, while the
    /// real engine applies it to the new object.
    /// </summary>
    internal static Win32Error FwpmProviderAdd0(FwpmEngineHandle engineHandle, ref FwpmProvider0 provider0, object? security)
    {
        lock (Sync)
        {
            var owner = engineHandle.DangerousGetHandle();
            if (!Sessions.ContainsKey(owner))
                return Win32Error.ERROR_INVALID_HANDLE;
            if (!Providers.TryAdd(provider0.providerKey, (provider0, owner)))
                return FwpEAlreadyExists;
            return Win32Error.ERROR_SUCCESS;
        }
    }

    internal static Win32Error FwpmSubLayerAdd0(FwpmEngineHandle engineHandle, ref FwpmSublayer0 subLayer0, object? security)
    {
        lock (Sync)
        {
            var owner = engineHandle.DangerousGetHandle();
            if (!Sessions.ContainsKey(owner))
                return Win32Error.ERROR_INVALID_HANDLE;
            var providerKey = ReadGuid(subLayer0.providerKey);
            if (providerKey != null && !Providers.ContainsKey(providerKey.Value))
                return FwpEProviderNotFound;
            if (!SubLayers.TryAdd(subLayer0.subLayerKey, (subLayer0, providerKey, owner)))
                return FwpEAlreadyExists;
            return Win32Error.ERROR_SUCCESS;
        }
    }

    internal static Win32Error FwpmFilterAdd0(FwpmEngineHandle engineHandle, ref FwpmFilter0 filter0, object? security, out ulong id)
    {
        lock (Sync)
        {
            id = 0;
            var owner = engineHandle.DangerousGetHandle();
            if (!Sessions.ContainsKey(owner))
                return Win32Error.ERROR_INVALID_HANDLE;
            // Any non-empty layer key passes, so the layer is never looked up and conditions are
            // never checked against it, whereas the real engine rejects an unknown layer and
            // conditions that the layer does not support.
            if (filter0.layerKey == Guid.Empty)
                return FwpELayerNotFound;
            if (!SubLayers.ContainsKey(filter0.subLayerKey))
                return FwpESubLayerNotFound;
            var providerKey = ReadGuid(filter0.providerKey);
            if (providerKey != null && !Providers.ContainsKey(providerKey.Value))
                return FwpEProviderNotFound;
            if (Filters.ContainsKey(filter0.filterKey))
                return FwpEAlreadyExists;

            var size = Marshal.SizeOf<FwpmFilterCondition0>();
            var conditions = new (Guid, FwpMatchType, StoredValue)[filter0.numFilterConditions];
            for (var i = 0; i < conditions.Length; i++)
            {
                var condition = Marshal.PtrToStructure<FwpmFilterCondition0>(filter0.filterCondition + i * size);
                conditions[i] = (condition.fieldKey, condition.matchType, Store(condition.conditionValue));
            }

            id = ++nextFilterId;
            var stored = filter0;
            stored.filterId = id;
            Filters.Add(filter0.filterKey, new StoredFilter(stored, providerKey, Store(filter0.weight), conditions, owner));
            return Win32Error.ERROR_SUCCESS;
        }
    }

    internal static Win32Error FwpmFilterDeleteByKey0(FwpmEngineHandle engineHandle, ref Guid key)
    {
        lock (Sync)
        {
            if (!Sessions.ContainsKey(engineHandle.DangerousGetHandle()))
                return Win32Error.ERROR_INVALID_HANDLE;
            return Filters.Remove(key) ? Win32Error.ERROR_SUCCESS : FwpEFilterNotFound;
        }
    }

    /// <summary>
    /// The enumeration template is ignored and every filter is listed, whereas the real engine
    /// returns only the filters that match the template.
    /// </summary>
    internal static Win32Error FwpmFilterCreateEnumHandle0(FwpmEngineHandle engineHandle, IntPtr enumTemplate, out IntPtr enumHandle)
    {
        lock (Sync)
        {
            enumHandle = IntPtr.Zero;
            if (engineHandle == null || !Sessions.ContainsKey(engineHandle.DangerousGetHandle()))
                return Win32Error.ERROR_INVALID_HANDLE;
            // The enumeration sees the filters as they are when it starts.
            enumHandle = (IntPtr)(++nextHandle);
            Enumerations.Add(enumHandle, new Queue<StoredFilter>(Filters.Values.OrderBy(p => p.Filter.filterId)));
            return Win32Error.ERROR_SUCCESS;
        }
    }

    internal static Win32Error FwpmFilterEnum0(FwpmEngineHandle engineHandle, IntPtr enumHandle, uint numEntriesRequested, out IntPtr entries, out uint numEntriesReturned)
    {
        lock (Sync)
        {
            entries = IntPtr.Zero;
            numEntriesReturned = 0;
            if (!Enumerations.TryGetValue(enumHandle, out var pending))
                return Win32Error.ERROR_INVALID_HANDLE;

            var page = new List<StoredFilter>();
            while (page.Count < numEntriesRequested && pending.Count > 0)
                page.Add(pending.Dequeue());

            // One block of pointers to filter structs; everything allocated for it is freed by
            // FwpmFreeMemory0 on that block.
            var blocks = new List<IntPtr>();
            entries = Marshal.AllocHGlobal(Math.Max(1, page.Count) * IntPtr.Size);
            for (var i = 0; i < page.Count; i++)
            {
                var filter = page[i].Filter;
                filter.weight = Load(page[i].Weight, blocks);
                filter.providerKey = page[i].ProviderKey is Guid providerKey ? Alloc(providerKey.ToByteArray(), blocks) : IntPtr.Zero;
                var size = Marshal.SizeOf<FwpmFilterCondition0>();
                filter.filterCondition = page[i].Conditions.Length == 0 ? IntPtr.Zero : Marshal.AllocHGlobal(size * page[i].Conditions.Length);
                if (filter.filterCondition != IntPtr.Zero)
                    blocks.Add(filter.filterCondition);
                for (var j = 0; j < page[i].Conditions.Length; j++)
                {
                    var (field, match, value) = page[i].Conditions[j];
                    var condition = new FwpmFilterCondition0 { fieldKey = field, matchType = match, conditionValue = Load(value, blocks) };
                    Marshal.StructureToPtr(condition, filter.filterCondition + j * size, false);
                }

                var item = Marshal.AllocHGlobal(Marshal.SizeOf<FwpmFilter0>());
                Marshal.StructureToPtr(filter, item, false);
                Marshal.WriteIntPtr(entries, i * IntPtr.Size, item);
            }

            Allocations.Add(entries, (page.Count, blocks));
            numEntriesReturned = (uint)page.Count;
            return Win32Error.ERROR_SUCCESS;
        }
    }

    internal static void FwpmFreeMemory0(ref IntPtr p)
    {
        lock (Sync)
        {
            if (Allocations.Remove(p, out var allocation))
            {
                for (var i = 0; i < allocation.Count; i++)
                {
                    var item = Marshal.ReadIntPtr(p, i * IntPtr.Size);
                    Marshal.DestroyStructure<FwpmFilter0>(item);
                    Marshal.FreeHGlobal(item);
                }

                allocation.Blocks.ForEach(Marshal.FreeHGlobal);
                Marshal.FreeHGlobal(p);
            }

            p = IntPtr.Zero;
        }
    }

    private static Guid? ReadGuid(IntPtr pointer)
    {
        if (pointer == IntPtr.Zero)
            return null;
        var bytes = new byte[16];
        Marshal.Copy(pointer, bytes, 0, 16);
        return new Guid(bytes);
    }

    private static StoredValue Store(FwpValue0 value)
    {
        int size;
        switch (value.type)
        {
            case FwpDataType.FwpUint64:
            case FwpDataType.FwpInt64:
            case FwpDataType.FwpV4AddrMask:
                size = 8;
                break;
            case FwpDataType.FwpByteArray16Type:
                size = 16;
                break;
            case FwpDataType.FwpV6AddrMask:
                size = 17;
                break;
            case FwpDataType.FwpByteBlobType:
                var blob = Marshal.PtrToStructure<FwpmBlobMemory.WfpByteBlob>(value.any);
                var blobData = new byte[blob.Size];
                Marshal.Copy(blob.DataPtr, blobData, 0, blob.Size);
                return new StoredValue(value.type, IntPtr.Zero, blobData);
            default:
                // Values that fit in the union travel in it.
                return new StoredValue(value.type, value.any, null);
        }

        var data = new byte[size];
        Marshal.Copy(value.any, data, 0, size);
        return new StoredValue(value.type, IntPtr.Zero, data);
    }

    private static FwpValue0 Load(StoredValue value, List<IntPtr> blocks)
    {
        if (value.Data == null)
            return new FwpValue0 { type = value.Type, any = value.Any };

        var data = Alloc(value.Data, blocks);
        if (value.Type != FwpDataType.FwpByteBlobType)
            return new FwpValue0 { type = value.Type, any = data };

        var blob = Marshal.AllocHGlobal(Marshal.SizeOf<FwpmBlobMemory.WfpByteBlob>());
        Marshal.StructureToPtr(new FwpmBlobMemory.WfpByteBlob { Size = value.Data.Length, DataPtr = data }, blob, false);
        blocks.Add(blob);
        return new FwpValue0 { type = value.Type, any = blob };
    }

    private static IntPtr Alloc(byte[] data, List<IntPtr> blocks)
    {
        var pointer = Marshal.AllocHGlobal(Math.Max(1, data.Length));
        Marshal.Copy(data, 0, pointer, data.Length);
        blocks.Add(pointer);
        return pointer;
    }
}
