/*
 * Supplies the update config asynchronously, either plainly or with a cancellation token, possibly
 * returning null, and signals changes through ConfigChanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Foundation.Update.Configuration;

internal interface IUpdateConfigProvider
{
    event EventHandler? ConfigChanged;

    Task<UpdateConfig?> GetConfig();

    Task<UpdateConfig?> GetConfig(CancellationToken token);
}
