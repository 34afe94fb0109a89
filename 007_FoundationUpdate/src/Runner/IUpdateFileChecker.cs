/*
 * Tells whether an update file exists for a config, either any file or the one for a specific
 * update.
 */
using System.Diagnostics.CodeAnalysis;
using Foundation.Update.Configuration;

namespace Foundation.Update.Runner;

internal interface IUpdateFileChecker
{
    bool CheckUpdateFileExists(UpdateConfig config);

    bool CheckUpdateFileExists(UpdateConfig config, IUpdateInfo update);
}
