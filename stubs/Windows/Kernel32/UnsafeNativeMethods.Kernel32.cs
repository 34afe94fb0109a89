// Stand-in for the kernel32.dll calls the engine makes: the system directory and the DLL search path
// (kept in memory), the DOS device table (one volume device per drive of this machine), the process
// calls on process handles (a handle table that maps each handle to the machine's process, kept so
// that its exit code can be read after it has ended), and the certificate lookup (crypt32/wintrust)
// the code-signing check reads.
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace UnifiedSDK.Tunnel.Model.Interop;

internal static partial class UnsafeNativeMethods
{
    private const uint StillActive = 259;
    private static readonly IntPtr CurrentProcessPseudoHandle = new(-1);

    private static readonly object KernelSync = new();
    private static string? dllDirectory;

    // The current-process pseudo handle; every other handle is looked up among the processes.
    private static readonly Dictionary<IntPtr, Process> ProcessHandles = new() { [CurrentProcessPseudoHandle] = Process.GetCurrentProcess() };

    internal static string? DllDirectory
    {
        get { lock (KernelSync) return dllDirectory; }
    }

    internal static int GetSystemDirectory(StringBuilder buffer, int size)
    {
        var directory = Environment.SystemDirectory;
        if (directory.Length >= size)
            return directory.Length + 1;
        buffer.Clear().Append(directory);
        return directory.Length;
    }

    internal static bool SetDefaultDllDirectories(uint directoryFlags)
    {
        // LOAD_LIBRARY_SEARCH_DEFAULT_DIRS is the search order this host always uses.
        return directoryFlags != 0;
    }

    internal static bool SetDllDirectory(string? pathName)
    {
        lock (KernelSync) dllDirectory = string.IsNullOrEmpty(pathName) ? null : pathName;
        return true;
    }

    internal static int QueryDosDeviceW(string deviceName, StringBuilder targetPath, int max)
    {
        var drives = DriveInfo.GetDrives().Select(p => p.Name.TrimEnd('\\').ToLowerInvariant()).ToList();
        var index = drives.IndexOf(deviceName.ToLowerInvariant());
        if (index < 0)
        {
            Marshal.SetLastPInvokeError(Win32Error.ERROR_FILE_NOT_FOUND);
            return 0;
        }

        var target = $@"\Device\HarddiskVolume{index + 1}";
        if (target.Length + 2 > max)
        {
            Marshal.SetLastPInvokeError(Win32Error.ERROR_INSUFFICIENT_BUFFER);
            return 0;
        }

        targetPath.Clear().Append(target);
        return target.Length + 2;
    }

    internal static IntPtr GetCurrentProcess() => CurrentProcessPseudoHandle;

    internal static bool DuplicateHandle(HandleRef sourceProcessHandle, SafeHandle sourceHandle, HandleRef targetProcessHandle, out SafeWaitHandle targetHandle, uint desiredAccess, bool inheritHandle, uint options)
    {
        // The duplicate refers to the same object; the original keeps ownership of it. A process
        // handle stays valid after its process has ended, so the process it names is noted now.
        TryGetProcess(sourceHandle, out _);
        var value = sourceHandle.DangerousGetHandle();
        targetHandle = new SafeWaitHandle(value, ownsHandle: false);
        return true;
    }

    internal static uint GetProcessId(SafeHandle process)
    {
        return TryGetProcess(process, out var target) ? (uint)target.Id : 0;
    }

    internal static bool GetExitCodeProcess(SafeHandle process, out uint exitCode)
    {
        exitCode = 0;
        if (!TryGetProcess(process, out var target))
            return false;
        exitCode = target.HasExited ? (uint)target.ExitCode : StillActive;
        return true;
    }

    internal static bool TerminateProcess(SafeHandle process, uint exitCode)
    {
        if (!TryGetProcess(process, out var target))
            return false;
        try
        {
            target.Kill();
            return true;
        }
        catch (Exception exception) when (exception is ArgumentException or InvalidOperationException)
        {
            Marshal.SetLastPInvokeError(Win32Error.ERROR_ACCESS_DENIED);
            return false;
        }
    }

    internal static bool QueryFullProcessImageName(SafeHandle process, uint flags, StringBuilder exeName, ref uint size)
    {
        if (!TryGetProcess(process, out var target))
            return false;
        string? name;
        try
        {
            name = target.MainModule?.FileName;
        }
        catch (Exception exception) when (exception is ArgumentException or InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            name = null;
        }

        if (name == null)
        {
            Marshal.SetLastPInvokeError(Win32Error.ERROR_ACCESS_DENIED);
            return false;
        }

        if (name.Length + 1 > size)
        {
            size = (uint)name.Length + 1;
            Marshal.SetLastPInvokeError(Win32Error.ERROR_INSUFFICIENT_BUFFER);
            return false;
        }

        exeName.Clear().Append(name);
        size = (uint)name.Length;
        return true;
    }

    internal static List<string> GetAllCertThumbprints(string filePath)
    {
        // The thumbprints of the certificates the file's Authenticode signature carries; an
        // unsigned file, or one this host cannot read a signature from, has none.
        var thumbprints = new List<string>();
        try
        {
#pragma warning disable SYSLIB0057
            using var certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
#pragma warning restore SYSLIB0057
            thumbprints.Add(certificate.Thumbprint);
        }
        catch (Exception exception) when (exception is System.Security.Cryptography.CryptographicException or PlatformNotSupportedException or IOException)
        {
        }

        return thumbprints;
    }

    private static bool TryGetProcess(SafeHandle process, [NotNullWhen(true)] out Process? target)
    {
        var value = process.DangerousGetHandle();
        lock (KernelSync)
        {
            if (ProcessHandles.TryGetValue(value, out target))
                return true;

            // A handle not seen before is looked up among this machine's processes, whose
            // handles are the same object for every holder of the same process.
            foreach (var candidate in Process.GetProcesses())
            {
                try
                {
                    if (candidate.Handle == value)
                    {
                        ProcessHandles[value] = target = candidate;
                        return true;
                    }
                }
                catch (Exception exception) when (exception is InvalidOperationException or System.ComponentModel.Win32Exception or NotSupportedException)
                {
                }

                candidate.Dispose();
            }
        }

        Marshal.SetLastPInvokeError(Win32Error.ERROR_INVALID_HANDLE);
        return false;
    }
}
