/*
 * Opens a WFP engine session and adds providers, sublayers and filters through it, keeping a cache
 * of filter keys to detect duplicates. The expected order is Open, then RegisterProvider, then
 * AddSubLayer, then TryAddFilter or DeleteFilter. Each step checks that the objects it relies on
 * are sealed and that the object it adds is not. The session counts as sealed once it holds an
 * engine handle; providers, sublayers and filters are sealed once their native add has succeeded.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using UnifiedSDK.Core.Properties;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Interop;

namespace UnifiedSDK.Tunnel.Model.WfpInterop;

[DebuggerDisplay("Session {Key}")]
internal sealed class Session : WfpObject, IDisposable
{
    /// <summary>
    /// Random by default. It can be replaced only before Open, because Open passes it to the engine
    /// as the session key.
    /// </summary>
    private Guid key = Guid.NewGuid();

    /// <summary>
    /// Filters known to the engine, keyed by filter key. The cache is filled from the engine on the
    /// first add and kept current by TryAddFilter and DeleteFilter.
    /// </summary>
    private ConcurrentDictionary<Guid, UnsafeNativeMethods.FwpmFilter0> existingFilters = new();

    /// <summary>
    /// Null until Open succeeds; IsSealed checks for its presence.
    /// </summary>
    private FwpmEngineHandle? handle;

    public Session()
    {
    }

    internal Guid Key
    {
        get
        {
            return this.key;
        }

        set
        {
            if (this.IsSealed())
            {
                throw new InvalidOperationException(ErrorMessages.YouCantModifySessionKeyAfterItHasBeenOpened);
            }

            this.key = value;
        }
    }

    /// <summary>
    /// Closing the engine handle ends the session. For a dynamic session, WFP also removes the
    /// objects the session added.
    /// </summary>
    public void Dispose()
    {
        this.handle?.Dispose();
    }

    internal void Open()
    {
        this.Open(true);
    }

    /// <summary>
    /// If no display data was set, the assembly name is assigned as Name before the display data is
    /// read and passed on.
    /// </summary>
    internal void Open(bool dynamic)
    {
        if (this.DisplayData == null)
        {
            // The caller didn't specify the DisplayData so make one up ourselves.
            Name = GetType().Assembly.GetName().Name;
        }

        this.Open(this.DisplayData, dynamic);
    }

    internal void Open(DisplayData displayData, bool dynamic)
    {
        this.ThrowIfSealed();

        var session0 = default(UnsafeNativeMethods.FwpmSession0);

        // Flag 1 requests a dynamic session, whose objects WFP deletes when the session closes.
        if (dynamic)
        {
            session0.flags = 1;
        }

        session0.displayData.name = displayData.Name;
        session0.displayData.description = displayData?.Description;
        session0.sessionKey = this.Key;

        // Connects to the local engine with default authentication. Any failing result throws; on
        // success, the returned handle seals the session.
        UnsafeNativeMethods.FwpmEngineOpen0(
            serverName: null,
            authnService: UnsafeNativeMethods.RcpCAuthnDefault,
            authIdentity: null,
            session0: ref session0,
            engineHandle: out this.handle).ToHRESULT().ThrowIfFailed();
    }

    /// <summary>
    /// Requires an open session and an unsealed provider. A missing name becomes the assembly name
    /// followed by " WfpProvider".
    /// </summary>
    internal void RegisterProvider(WfpProvider provider)
    {
        Check.NotNull(provider, nameof(provider));

        this.ThrowIfNotSealed();
        provider!.ThrowIfSealed();

        if (provider != null && provider.Name == null)
        {
            // The caller didn't specify the Name so make one up ourselves.
            provider.Name = GetType().Assembly.GetName().Name + " WfpProvider";
        }

        Guid providerKey = provider.Key;

        // Looks up the provider by key first, so a provider left over from an earlier run is
        // reused instead of added again.
        var hr = UnsafeNativeMethods.FwpmProviderGetByKey0(this.handle!, ref providerKey, out UnsafeNativeMethods.FwpmProvider0 providerNative).ToHRESULT();

        // Any failed lookup leads to an add attempt, and a failure of that add throws.
        if (!hr.Succeeded)
        {
            providerNative.providerKey = provider.Key;
            providerNative.displayData.name = provider.Name;
            providerNative.displayData.description = provider.Description;

            UnsafeNativeMethods.FwpmProviderAdd0(
                engineHandle: this.handle!,
                provider0: ref providerNative,
                security: null).ToHRESULT().ThrowIfFailed();
        }

        // Seals the provider even when it already existed in the engine.
        provider.Seal(this);
    }

    /// <summary>
    /// Requires an open session, a registered provider and an unsealed sublayer. A missing name
    /// becomes the assembly name followed by " SubLayer".
    /// </summary>
    internal void AddSubLayer(WfpProvider provider, SubLayer subLayer)
    {
        this.ThrowIfNotSealed();
        provider.ThrowIfNotSealed();
        subLayer!.ThrowIfSealed();

        if (subLayer != null && subLayer.Name == null)
        {
            // The caller didn't specify the Name so make one up ourselves.
            subLayer.Name = GetType().Assembly.GetName().Name + " SubLayer";
        }

        // The native struct stores a pointer to the provider key, so the key bytes stay pinned for
        // the rest of the method, which covers the FwpmSubLayerAdd0 call. Each call pins a fresh
        // array from ToByteArray.
        using var providerKey = new PinnedHandle(provider.Key.ToByteArray());

        var subLayer0 = default(UnsafeNativeMethods.FwpmSublayer0);
        subLayer0.subLayerKey = subLayer.Key;
        subLayer0.displayData.name = subLayer.Name;
        subLayer0.displayData.description = subLayer.Description;
        subLayer0.providerKey = providerKey.Handle;

        // SubLayer.Weight accepts only 0 to 65535, so this cast keeps the value unchanged.
        subLayer0.weight = (ushort)subLayer.Weight;
        UnsafeNativeMethods.FwpmSubLayerAdd0(this.handle!, ref subLayer0, null).ToHRESULT().ThrowIfFailed();

        // Binds the sublayer to this session and provider, which TryAddFilter relies on later.
        subLayer.Seal(this, provider);
    }

    /// <summary>
    /// Returns false without changing anything when a filter with the same key is already known,
    /// and true after a successful native add. Native failures throw.
    /// </summary>
    internal bool TryAddFilter(SubLayer subLayer, Filter filter)
    {
        if (this.existingFilters.IsEmpty)
        {
            //In case the filter was already added and the application stopped before clearing the filters.
            this.LoadExistingFilters(subLayer);
        }

        this.ThrowIfNotSealed();
        subLayer.ThrowIfNotSealed();
        filter!.ThrowIfSealed();

        if (filter != null && filter.Name == null)
        {
            // The caller didn't specify the Name so make one up ourselves.
            filter.Name = GetType().Assembly.GetName().Name + " Filter";
        }

        // Pinned for the same reason as in AddSubLayer, so filter0.providerKey stays valid through
        // FwpmFilterAdd0.
        using var providerKey = new PinnedHandle(subLayer.Provider.Key.ToByteArray());

        var filter0 = default(UnsafeNativeMethods.FwpmFilter0);
        filter0.filterKey = filter.Key;
        filter0.displayData.name = filter.Name;
        filter0.displayData.description = filter.Description;
        filter0.providerKey = providerKey.Handle;
        filter0.layerKey = UnsafeNativeMethods.GetLayerGuid(filter.Layer);
        filter0.subLayerKey = subLayer.Key;
        filter.Weight.GetValue(ref filter0.weight);

        FwpmConditionPtr? conditions = null;

        try
        {
            // A filter without a condition is added with zero conditions and a null condition
            // pointer.
            if (filter.Condition != null)
            {
                conditions = filter.Condition.CreateConditionPtr();

                filter0.numFilterConditions = (uint)conditions.Count;
                filter0.filterCondition = conditions.DangerousGetHandle();
            }

            // GetActionType throws for any action other than Block or Permit, before the native
            // add is attempted.
            filter0.action = new UnsafeNativeMethods.FwpmAction0
            {
                type = GetActionType(filter.Action)
            };

            // Duplicates are detected by the filter key. A false return means nothing was added
            // and the filter stays unsealed.
            if (this.existingFilters.ContainsKey(filter0.filterKey))
            {
                return false;
           }

            var hr =  UnsafeNativeMethods.FwpmFilterAdd0(this.handle!, ref filter0, null, out _);


            hr.ToHRESULT().ThrowIfFailed();
            filter.Seal(this);

            // Recorded so that a later add with the same key returns false.
            this.existingFilters.TryAdd(filter0.filterKey, filter0);

            return true;
        }
        finally
        {
            // Frees the condition block after the native add returns or throws, and also on the
            // duplicate path.
            conditions?.Dispose();
        }
    }

    /// <summary>
    /// Reads every filter the engine enumerates for an empty template into the cache, so filters
    /// left behind by an earlier run count as duplicates. It uses the sublayer's session handle and
    /// returns quietly if enumeration cannot start.
    /// </summary>
    internal void LoadExistingFilters(SubLayer subLayer)
    {
        //In case there was an unhandle closing or a crash.
        var result = UnsafeNativeMethods.FwpmFilterCreateEnumHandle0(subLayer.Session?.handle!, IntPtr.Zero, out IntPtr filterEnumHandle);

        if (result != Win32Error.ERROR_SUCCESS)
        {
            return;
        }

        // Fetches pages of up to 100 entries. With 250 filters the calls return 100, 100 and 50,
        // and the short page ends the loop; a page of zero or a failing call also ends it.
        while (true)
        {
            result = UnsafeNativeMethods.FwpmFilterEnum0(
                engineHandle: subLayer.Session?.handle!,
                enumHandle: filterEnumHandle,
                numEntriesRequested: 100,
                entries: out IntPtr ptr,
                numEntriesReturned: out uint entriesReturned);

            if (result != Win32Error.ERROR_SUCCESS)
            {
                break;
            }

            for (int j = 0; j < entriesReturned; j++)
            {
                // The returned buffer is an array of pointers, one per filter struct.
                var arrayBase = Marshal.ReadIntPtr(ptr, j * IntPtr.Size);

                UnsafeNativeMethods.FwpmFilter0 filter = Marshal.PtrToStructure<UnsafeNativeMethods.FwpmFilter0>(arrayBase);

                this.existingFilters.TryAdd(filter.filterKey, filter);
            }

            // The native buffer is freed after each page's entries have been copied.
            UnsafeNativeMethods.FwpmFreeMemory0(ref ptr);

            if (entriesReturned < 100)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Deletes the filter by key in the engine first, then drops the key from the cache. A failed
    /// delete throws and leaves the cache unchanged.
    /// </summary>
    internal void DeleteFilter(Filter filter)
    {
        this.ThrowIfNotSealed();
        filter.ThrowIfNotSealed();

        var filterKey = filter.Key;

        UnsafeNativeMethods.FwpmFilterDeleteByKey0(this.handle!, ref filterKey).ToHRESULT().ThrowIfFailed();

        this.existingFilters.TryRemove(filter.Key, out _);
    }

    protected override bool IsSealed()
    {
        return this.handle != null;
    }

    /// <summary>
    /// Maps Block to 0x1001 and Permit to 0x1002, the native action type codes. A null or any other
    /// action throws NotSupportedException.
    /// </summary>
    private static uint GetActionType(FilterAction? action)
    {
        switch (action)
        {
            case FilterAction.Block:
                return 0x1001u;

            case FilterAction.Permit:
                return 0x1002u;

            default:
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Filter action {0:G} is not supported.", action));
        }
    }
}
