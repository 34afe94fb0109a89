using System;
using System.IO;
using System.Net;
using System.Threading;
using UnifiedSDK.Tunnel.Model.Common;


namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras
{
    /// <summary>
    /// Dials an entry with credentials. Completion, errors and state changes arrive through events,
    /// and the returned handle can be passed to IConnectionWatcher.Watch.
    /// </summary>
    internal interface IDialer: IDisposable
    {
        event EventHandler<DialCompletedEventArgs> DialCompleted;
        event EventHandler<ErrorEventArgs> Error;
        event ValueEventHandler<RasDialState> StateChanged;

        /// <summary>
        /// Starts the dial.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <param name="credential">The credential.</param>
        /// <returns>ConnectionHandle.</returns>
        ConnectionHandle StartDial(IEntry entry, NetworkCredential credential);
        /// <summary>
        /// Cancels the dial.
        /// </summary>
        void CancelDial();
        /// <summary>
        /// Cancels the dial with.
        /// </summary>
        void CancelDialWith(CancellationToken cancellationToken);
    }
}
