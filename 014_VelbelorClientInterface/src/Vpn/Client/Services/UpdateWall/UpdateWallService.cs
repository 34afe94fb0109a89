// Written for the callers in 014 (no file held it): the update wall of the "update_wall"
// configuration section ({"Content", "IsBlocker"}), read first by InitializeAsync (once the presenter
// listens, before the launch chain asks for it) and again each time the server's answer runs out: a
// wall found is requested (UpdateWallRequested), a wall no longer there is canceled (UpdateWallCanceled).
using System;
using System.Threading.Tasks;
using Foundation.Common;
using Vpn.Client.Services.Sdk;

namespace Vpn.Client.Services.UpdateWall
{
    public sealed class UpdateWallService : IUpdateWallService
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

        /// <summary>
        /// Reads the first answer (the launch chain runs once it is read), then watches on its TTL.
        /// </summary>
        public async Task InitializeAsync() => _ = WatchAsync(await ReadAsync(TimeSpan.Zero).ConfigureAwait(false));

        /// <summary>
        /// Stops when the server gives no answer before the first one, or an answer that holds no time.
        /// </summary>
        private async Task WatchAsync(TimeSpan ttl)
        {
            while (ttl > TimeSpan.Zero)
            {
                await Task.Delay(ttl).ConfigureAwait(false);
                ttl = await ReadAsync(ttl).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gives the time the answer holds; without an answer, the time given before.
        /// </summary>
        private async Task<TimeSpan> ReadAsync(TimeSpan ttl)
        {
            var answer = await configuration.QueryAsync<Foundation.Common.Rpc.Update.UpdateWall>("update_wall").ConfigureAwait(false);

            if (answer == null)
            {
                return ttl;
            }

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

            return answer.Value.Ttl;
        }
    }
}
