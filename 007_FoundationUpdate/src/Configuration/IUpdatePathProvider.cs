/*
 * Turns an update file name, which may be null, into a path string.
 */
using System.Diagnostics.CodeAnalysis;

namespace Foundation.Update.Configuration;

internal interface IUpdatePathProvider
{
    string GetUpdatePath(string? updateFilename);
}
