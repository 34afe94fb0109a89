// Stand-in for the ole32/oleaut32 calls the Hydra host uses: the Running Object Table (objects
// registered under item monikers, kept in memory), CreateItemMoniker, QueryPathOfRegTypeLib (no type library is
// registered here), MAKELCID, and the type-library proxy/stub factory (TlbPSFactoryBuffer)
// that registers interfaces for marshalling.
using System.Runtime.InteropServices;

namespace UnifiedSDK.Tunnel.Model.Interop;

internal static partial class UnsafeNativeMethods
{
    private const int TypeELibNotRegistered = unchecked((int)0x8002801D);

    private static readonly RunningObjectTable Rot = new();
    private static readonly HashSet<Guid> ProxyStubInterfaces = new();

    /// <summary>An item moniker: names one object in the running object table.</summary>
    internal sealed record ItemMoniker(string? Delimiter, string Item);

    /// <summary>The running object table: objects registered under a moniker until revoked.</summary>
    internal sealed class RunningObjectTable
    {
        private readonly Dictionary<int, (string Item, object Object)> entries = new();
        private int lastCookie;

        internal int Register(int flags, object punkObject, ItemMoniker moniker, out int cookie)
        {
            lock (entries)
            {
                if (entries.Values.Any(p => p.Item == moniker.Item))
                {
                    cookie = 0;
                    return HRESULT.MK_S_MONIKERALREADYREGISTERED;
                }

                cookie = ++lastCookie;
                entries.Add(cookie, (moniker.Item, punkObject));
                return 0;
            }
        }

        internal int Revoke(int cookie)
        {
            lock (entries)
            {
                return entries.Remove(cookie) ? 0 : HRESULT.E_INVALIDARG;
            }
        }

        internal int GetObject(ItemMoniker moniker, out object? runningObject)
        {
            lock (entries)
            {
                runningObject = entries.Values.FirstOrDefault(p => p.Item == moniker.Item).Object;
                return runningObject == null ? HRESULT.MK_E_UNAVAILABLE : 0;
            }
        }
    }

    /// <summary>Registers the interfaces described by a type library for marshalling.</summary>
    internal sealed class TlbPSFactoryBuffer : IOleMarshaller
    {
        private readonly string file;
        private readonly List<Guid> registered = new();

        internal TlbPSFactoryBuffer(string file)
        {
            this.file = file;
        }

        public void Register(Type interfaceType)
        {
            lock (ProxyStubInterfaces)
            {
                if (ProxyStubInterfaces.Add(interfaceType.GUID))
                    registered.Add(interfaceType.GUID);
            }
        }

        public void Unregister()
        {
            lock (ProxyStubInterfaces)
            {
                registered.ForEach(p => ProxyStubInterfaces.Remove(p));
                registered.Clear();
            }
        }

        public override string ToString() => file;
    }

    internal static HRESULT GetRunningObjectTable(int reserved, out RunningObjectTable rot)
    {
        rot = Rot;
        return new HRESULT(0);
    }

    internal static HRESULT CreateItemMoniker(string? delimiter, string item, out ItemMoniker moniker)
    {
        moniker = new ItemMoniker(delimiter, item);
        return new HRESULT(0);
    }

    internal static uint MAKELCID(ushort languageId, ushort sortId) => ((uint)sortId << 16) | languageId;

    internal static HRESULT QueryPathOfRegTypeLib(ref Guid guid, ushort major, ushort minor, uint lcid, out string path)
    {
        // No type library is registered on this host (nothing here runs RegisterTypeLib).
        path = string.Empty;
        return new HRESULT(TypeELibNotRegistered);
    }
}
