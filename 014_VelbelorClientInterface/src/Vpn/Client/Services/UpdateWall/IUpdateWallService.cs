// Written for the callers in 014 (no file held it): the update wall asked for by the configuration; UpdateWallCanceled
// is raised when it is no longer asked for.
using System;
using Foundation.Common;

namespace Vpn.Client.Services.UpdateWall
{
    public interface IUpdateWallService
    {
        bool IsUpdateWallRequested { get; }

        Foundation.Common.Rpc.Update.UpdateWall UpdateWall { get; }

        event EventHandler<ValueEventArgs<Foundation.Common.Rpc.Update.UpdateWall>> UpdateWallRequested;

        event EventHandler UpdateWallCanceled;
    }
}
