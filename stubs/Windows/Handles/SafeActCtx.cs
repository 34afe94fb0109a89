// Stand-in for a kernel32 activation context (CreateActCtx, ActivateActCtx, DeactivateActCtx,
// ReleaseActCtx): a context made from a manifest file, and each thread's stack of activations kept in
// memory; deactivation must undo the most recent activation on that thread.
using System.ComponentModel;
using Microsoft.Win32.SafeHandles;

namespace UnifiedSDK.Tunnel.Model.Interop;

internal sealed class SafeActCtx : SafeHandleZeroOrMinusOneIsInvalid
{
    private const int ErrorSxsEarlyDeactivation = 14084;
    private const int ErrorSxsInvalidDeactivation = 14085;

    [ThreadStatic]
    private static Stack<(UIntPtr Cookie, SafeActCtx Context)>? activations;
    private static long lastValue;

    private SafeActCtx()
        : base(ownsHandle: true)
    {
    }

    internal string Manifest { get; private set; } = string.Empty;

    internal static SafeActCtx Create(string manifest)
    {
        if (!File.Exists(manifest))
            throw new Win32Exception(Win32Error.ERROR_FILE_NOT_FOUND);

        var context = new SafeActCtx { Manifest = manifest };
        context.SetHandle((IntPtr)Interlocked.Increment(ref lastValue));
        return context;
    }

    internal static void Deactivate(UIntPtr cookie)
    {
        var stack = activations;
        if (stack == null || !stack.Any(p => p.Cookie == cookie))
            throw new Win32Exception(ErrorSxsInvalidDeactivation);
        if (stack.Peek().Cookie != cookie)
            throw new Win32Exception(ErrorSxsEarlyDeactivation);
        stack.Pop().Context.DangerousRelease();
    }

    internal UIntPtr Activate()
    {
        var added = false;
        DangerousAddRef(ref added);
        var cookie = (UIntPtr)(ulong)Interlocked.Increment(ref lastValue);
        (activations ??= new()).Push((cookie, this));
        return cookie;
    }

    protected override bool ReleaseHandle() => true;
}
