// Stand-in for a module handle from kernel32 LoadLibraryEx/FreeLibrary. The loader's module table
// (path -> load count) is kept in memory; a module loads when its file exists, found as given or in
// the directory set with SetDllDirectory. The libraries' exports themselves are the stand-ins under
// stubs/ (NetFilter, WireGuard).
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace UnifiedSDK.Tunnel.Model.Interop;

internal sealed class SafeLoadLibrary : SafeHandleZeroOrMinusOneIsInvalid
{
    private const int ErrorModNotFound = 126;

    private static readonly Dictionary<string, (IntPtr Handle, int Count)> Modules = new(StringComparer.OrdinalIgnoreCase);
    private static long nextModule = 0x10000;

    private SafeLoadLibrary()
        : base(ownsHandle: true)
    {
    }

    internal string? Path { get; private set; }

    internal static SafeLoadLibrary LoadLibrary(string fileName, bool undoRedirection)
    {
        var library = new SafeLoadLibrary();
        var path = File.Exists(fileName) || UnsafeNativeMethods.DllDirectory is null
            ? fileName
            : System.IO.Path.Combine(UnsafeNativeMethods.DllDirectory, fileName);

        if (!File.Exists(path))
        {
            Marshal.SetLastPInvokeError(ErrorModNotFound);
            return library;
        }

        path = System.IO.Path.GetFullPath(path);
        lock (Modules)
        {
            var module = Modules.TryGetValue(path, out var loaded) ? (loaded.Handle, loaded.Count + 1) : ((IntPtr)(nextModule += 0x10000), 1);
            Modules[path] = module;
            library.Path = path;
            library.SetHandle(module.Item1);
        }

        return library;
    }

    protected override bool ReleaseHandle()
    {
        lock (Modules)
        {
            if (Path == null || !Modules.TryGetValue(Path, out var module))
                return false;
            if (module.Count == 1)
                Modules.Remove(Path);
            else
                Modules[Path] = (module.Handle, module.Count - 1);
            return true;
        }
    }
}
