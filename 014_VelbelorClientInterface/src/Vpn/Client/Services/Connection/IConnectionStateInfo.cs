// Written for the callers in 014 (no file held it): the VPN's connection state and what is known of the last connection.
using System;
using Foundation.Common;

namespace Vpn.Client.Services.Connection
{
    public interface IConnectionStateInfo
    {
        ConnectionState State { get; }

        event EventHandler<ValueEventArgs<ConnectionState>> StateChanged;

        LastConnectionInfo LastConnectionInfo { get; }
    }
}
