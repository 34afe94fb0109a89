// Written for the callers in 014 (no file held it): the update wall of the "update_wall"
// configuration section ({"Content", "IsBlocker"}), read from Initialize on (once the presenter
// listens) and again each time the server's answer runs out: a wall found is requested
// (UpdateWallRequested), a wall no longer there is canceled (UpdateWallCanceled).
using System;
using System.Threading.Tasks;
using Foundation.Common;
using Vpn.Client.Infrastructure.Initialization;
using Vpn.Client.Services.Sdk;

namespace Vpn.Client.Services.UpdateWall
{
    public sealed class UpdateWallService : IUpdateWallService, IInitializable
    {
        private readonly ConfigurationSections configuration;

        public UpdateWallService(ConfigurationSections configuration)
        {
            this.configuration = configuration;
        }

        public event EventHandler<ValueEventArgs<Foundation.Common.Rpc.Update.UpdateWall>> UpdateWallRequested;

        public event EventHandler UpdateWallCanceled;

        public bool IsUpdateWallRequested => UpdateWall != null;

        public Foundation.Common.Rpc.Update.UpdateWall UpdateWall { get; private set; }

        public void Initialize() => Task.Run(WatchAsync);

        /// <summary>
        /// Stops when the server gives no answer before the first one, or an answer that holds no time.
        /// </summary>
        private async Task WatchAsync()
        {
            var ttl = TimeSpan.Zero;

            do
            {
                await Task.Delay(ttl).ConfigureAwait(false);
                var answer = await configuration.QueryAsync<Foundation.Common.Rpc.Update.UpdateWall>("update_wall").ConfigureAwait(false);

                if (answer == null)
                {
                    continue;
                }

                ttl = answer.Value.Ttl;
                var wall = answer.Value.Value;

                if (wall != null && UpdateWall == null)
                {
                    UpdateWall = wall;
                    UpdateWallRequested?.Invoke(this, new ValueEventArgs<Foundation.Common.Rpc.Update.UpdateWall>(wall));
                }
                else if (wall == null && UpdateWall != null)
                {
                    UpdateWall = null;
                    UpdateWallCanceled?.Invoke(this, EventArgs.Empty);
                }
            }
            while (ttl > TimeSpan.Zero);
        }
    }
}
