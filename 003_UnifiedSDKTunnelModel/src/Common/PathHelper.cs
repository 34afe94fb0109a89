using System;
using System.IO;

using Backend.UserApi;

namespace UnifiedSDK.Tunnel.Model.Common;

/// <summary>
/// Helper methods for file system paths.
/// </summary>
public static class PathHelper
{
    /// <summary>
    /// Determines whether <paramref name="child"/> lies inside <paramref name="parent"/>.
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="child"></param>
    /// <returns></returns>
    public static bool IsChildPath(string parent, string child)
    {
        Check.NotEmpty(parent, nameof(parent));
        Check.NotEmpty(child,  nameof(child));

        // The trailing separator keeps "C:\app" from matching "C:\app2\x". The length check makes
        // the parent itself, or the parent plus a separator, return false. Comparison ignores
        // case.
        parent = NormalizeDirectoryPath(parent);
        child  = Path.GetFullPath(child);

        return child.Length > parent.Length && child.StartsWith(parent, StringComparison.OrdinalIgnoreCase);
    }

    internal static string NormalizeDirectoryPath(string path)
    {
        path = Path.GetFullPath(path);
        return path.EndsWith(Path.DirectorySeparatorChar) ? path : path + Path.DirectorySeparatorChar;
    }
}
