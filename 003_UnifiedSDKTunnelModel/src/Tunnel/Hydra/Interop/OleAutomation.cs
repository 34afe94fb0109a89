/*
 * Thin wrappers over OLE Automation calls: creating a type-library marshaller from a file, looking
 * up the path of a registered type library, and fetching a live object from the running object
 * table by item name. Failed HRESULTs become exceptions, except in `TryQueryPathOfTypeLib`, which
 * returns false.
 */
using System;
using System.Runtime.InteropServices;
using UnifiedSDK.Tunnel.Model.Interop;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Interop
{
    /// <summary>
    /// Provides managed wrappers around some of the COM types.
    /// </summary>
    internal static class OleAutomation
    {
        /// <summary>
        /// Creates an instance of the object marshaler for the type library which
        /// can be found at the specified file.
        /// </summary>
        internal static IOleMarshaller CreateTypeLibMarshaller(string file)
        {
            return new UnsafeNativeMethods.TlbPSFactoryBuffer(file);
        }

        /// <summary>
        /// The unchecked casts reinterpret negative versions, so -1 becomes 65535; the locale
        /// passed is `MAKELCID(0, 0)`.
        /// </summary>
        internal static string QueryPathOfTypeLib(Guid guid, short major, short minor)
        {
            string path;
            HRESULT hr = UnsafeNativeMethods.QueryPathOfRegTypeLib(
                ref guid,
                unchecked((ushort) major),
                unchecked((ushort) minor),
                UnsafeNativeMethods.MAKELCID(0, 0),
                out path);

            hr.ThrowIfFailed();
            return path;
        }

        /// <summary>
        /// Same lookup as `QueryPathOfTypeLib`, but reports failure by returning false instead of
        /// throwing.
        /// </summary>
        internal static bool TryQueryPathOfTypeLib(Guid guid, short major, short minor, out string path)
        {
            return UnsafeNativeMethods.QueryPathOfRegTypeLib(
                ref guid,
                unchecked((ushort) major),
                unchecked((ushort) minor),
                UnsafeNativeMethods.MAKELCID(0, 0),
                out path).Succeeded;
        }

        /// <summary>
        /// Gets the running object table, builds an item moniker for `item` and looks it up; both
        /// COM references are released in finally blocks even when a step throws.
        /// </summary>
        internal static object GetRunningObject(string item)
        {
            HRESULT hr = UnsafeNativeMethods.GetRunningObjectTable(0, out var rotHandle);

            hr.ThrowIfFailed();

            try
            {
                hr = UnsafeNativeMethods.CreateItemMoniker(null, item, out var monikerHandle);

                hr.ThrowIfFailed();

                try
                {
                    hr = new HRESULT(rotHandle.GetObject(monikerHandle, out var runningObject));
                    // "Not registered as running" is turned into `InvalidOperationException` with
                    // the HRESULT exception inside; any other failure is thrown as is.
                    if (hr == HRESULT.MK_E_UNAVAILABLE)
                        throw new InvalidOperationException($"Object '{item}' is not running at the moment.", hr.GetException());

                    hr.ThrowIfFailed();

                    return runningObject;
                }
                finally
                {
                    // `Marshal.ReleaseComObject` is Windows-only, so the release is guarded by the
                    // platform check.
                    if (OperatingSystem.IsWindows())
                        Marshal.ReleaseComObject(monikerHandle);
                }
            }
            finally
            {
                if (OperatingSystem.IsWindows())
                    Marshal.ReleaseComObject(rotHandle);
            }
        }
    }
}
