// Written for the callers in 014 (no file held it): the update wall of the "update_wall"
// configuration section ({"Content", "IsBlocker"}), read when the application starts; a wall found
// then is requested (UpdateWallRequested).
using System;
using System.Threading.Tasks;
using Foundation.Common;
using Vpn.Client.Services.Sdk;

namespace Vpn.Client.Services.UpdateWall
{
    public sealed class UpdateWallService : IUpdateWallService
    {
        public UpdateWallService(ConfigurationSections configuration)
        {
            Task.Run(async () =>
            {
                var wall = await configuration.GetAsync<Foundation.Common.Rpc.Update.UpdateWall>("update_wall").ConfigureAwait(false);

                if (wall != null)
                {
                    UpdateWall = wall;
                    UpdateWallRequested?.Invoke(this, new ValueEventArgs<Foundation.Common.Rpc.Update.UpdateWall>(wall));
                }
            });
        }

        public event EventHandler<ValueEventArgs<Foundation.Common.Rpc.Update.UpdateWall>> UpdateWallRequested;

        // Nothing withdraws a wall while the application runs.
#pragma warning disable CS0067
        public event EventHandler UpdateWallCanceled;
#pragma warning restore CS0067

        public bool IsUpdateWallRequested => UpdateWall != null;

        public Foundation.Common.Rpc.Update.UpdateWall UpdateWall { get; private set; }
    }
}
